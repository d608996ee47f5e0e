using System;
using System.IO;

namespace NntpApp.util
{
	/// <summary>
	/// Base64 decoding line by line; characters outside the alphabet (padding, spaces) are skipped.
	/// </summary>
	public class Base64Encoding
	{
		private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

		public static void DecodeLine(string line, Stream streamOut)
		{
			int acc = 0;
			int bits = 0;
			foreach (char c in line)
			{
				int v = Alphabet.IndexOf(c);
				if (v < 0)
					continue;
				acc = (acc << 6) | v;
				bits += 6;
				if (bits >= 8)
				{
					bits -= 8;
					streamOut.WriteByte((byte)(acc >> bits));
					acc &= (1 << bits) - 1;
				}
			}
		}
	}
}
