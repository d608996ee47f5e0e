using System;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.codec
{
	/// <summary>
	/// BinHex 4.0: after "(This file must be converted with BinHex 4.0)" the data runs from ':' to
	/// ':' in 6-bit chars; 0x90 marks a run. It holds the name, the data fork and the resource
	/// fork; the data fork is the file.
	/// </summary>
	public class BinHex: Decoder
	{
		private const string Alphabet = "!\"#$%&'()*+,-012345689@ABCDEFGHIJKLMNPQRSTUVXYZ[`abcdefhijklmpqr";

		private string[] lines;
		private int lineIndex;
		private byte[] data;
		private int dataStart;

		public override string GetName() { return "binhex"; }

		public override void Init(string[] lines, int index)
		{
			this.lines = lines;
			this.lineIndex = index;
		}

		public override bool FindStart(DecoderFileInfo info)
		{
			for (int i = lineIndex; i < lines.Length; i++)
			{
				if (!lines[i].StartsWith("(This file must be converted with BinHex")) continue;
				try
				{
					data = Expand(Read6Bit(i + 1));
					int nameLen = data[0];
					info.FileName = Latin1(data, 1, nameLen);
					int pos = 1 + nameLen + 1 + 4 + 4 + 2;
					info.FileSize = ReadInt(data, pos);
					dataStart = pos + 4 + 4 + 2;
					if (info.FileName.Length == 0 || dataStart + info.FileSize > data.Length) return false;
					info.LineBegin = i;
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			return false;
		}

		public override void Decode(DecoderFileInfo info, Stream streamOut)
		{
			streamOut.Write(data, dataStart, (int)info.FileSize);
		}

		/// <summary>Bits of the chars between the two colons.</summary>
		private byte[] Read6Bit(int start)
		{
			MemoryStream ms = new MemoryStream();
			int acc = 0, bits = 0;
			bool started = false;
			for (int i = start; i < lines.Length; i++)
			{
				foreach (char c in lines[i])
				{
					if (c == ':')
					{
						if (started)
						{
							lineIndex = i + 1;
							return ms.ToArray();
						}
						started = true;
						continue;
					}
					int v = Alphabet.IndexOf(c);
					if (!started || v < 0) continue;
					acc = (acc << 6) | v;
					bits += 6;
					if (bits >= 8)
					{
						bits -= 8;
						ms.WriteByte((byte)(acc >> bits));
						acc &= (1 << bits) - 1;
					}
				}
			}
			throw new AppException(ErrorCode.ErrDecoder, "BinHex: end missing");
		}

		/// <summary>0x90 n repeats the byte before n-1 more times; 0x90 0 is a literal 0x90.</summary>
		private static byte[] Expand(byte[] packed)
		{
			MemoryStream ms = new MemoryStream();
			byte last = 0;
			for (int i = 0; i < packed.Length; i++)
			{
				if (packed[i] == 0x90 && i + 1 < packed.Length)
				{
					int n = packed[++i];
					if (n == 0)
					{
						last = 0x90;
						ms.WriteByte(last);
					}
					for (int k = 1; k < n; k++)
						ms.WriteByte(last);
				}
				else
				{
					last = packed[i];
					ms.WriteByte(last);
				}
			}
			return ms.ToArray();
		}

		private static long ReadInt(byte[] b, int pos)
		{
			return ((long)b[pos] << 24) | ((long)b[pos + 1] << 16) | ((long)b[pos + 2] << 8) | b[pos + 3];
		}

		private static string Latin1(byte[] b, int pos, int len)
		{
			char[] c = new char[len];
			for (int i = 0; i < len; i++)
				c[i] = (char)b[pos + i];
			return new string(c);
		}
	}
}
