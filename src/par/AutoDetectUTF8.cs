/*
 * Repairs strings whose characters each hold one raw byte of UTF-8 text. Only strings with a
 * character of 128 or more that pass IsValidUTF8 are converted; anything else is returned
 * unchanged.
 */
using System.Text;
using System;

namespace NntpApp.par 
{

	public class AutoDetectUTF8 
	{
		private AutoDetectUTF8() 
		{
		}

		public static string Convert(string str) 
		{
			if (str == null) return null;
			if (!ContainsHighBit(str)) return str;
			if (!IsValidUTF8(str)) return str;
			byte[] b = new byte[str.Length];
			for (int i=0; i<str.Length; i++) 
			{
				b[i] = (byte)(str[i]);
			}
			try 
			{
				return Encoding.UTF8.GetString(b);
			} 
			catch (Exception) 
			{ 
				return str; 
			}
		}

		private static bool ContainsHighBit(string str) 
		{
			foreach (char c in str) 
			{
				if (c >= 128) return true;
			}
			return false;
		}

		/// <summary>
		/// Accepts only 2- and 3-byte sequences and rejects any character above 255, so strings
		/// already holding real Unicode stay as they are; for example, 0xC3 0xA9 passes and becomes
		/// "é".
		/// </summary>
		private static bool IsValidUTF8(string str) 
		{
			int len = str.Length;
			for (int i=0; i<len; i++) 
			{
				char c = str[i];
				if (c >= 128) 
				{
					if (c > 255) return false;
					if ((c & 0xe0) == 0xc0) 
					{ // 110xxxxx: two byte character
						if (i+1 >= len) return false;
						if ((str[i+1] & 0xc0) != 0x80) return false;
						i++;
					} 
					else if ((c & 0xf0) == 0xe0) 
					{ // 1110xxxx: three byte character
						if (i+2 >= len) return false;
						if ((str[i+1] & 0xc0) != 0x80) return false;
						if ((str[i+2] & 0xc0) != 0x80) return false;
						i+=2;
					} 
					else 
					{ // illegal byte: no four+ byte support here
						return false;
					}
				}
			}
			return true;
		}

	}
}
