/*
 * Percent-encodes and decodes strings, UTF-8 by default. Encode turns text into bytes and leaves
 * only 0-9, A-Z, a-z, "." and "_" as they are. Every other byte becomes %XX in upper-case hex, so
 * "a b" → "a%20b" and "ü" → "%C3%BC". Decode reverses this and also reads "+" as a space.
 */
using System;
using System.Text;

namespace NntpApp.util
{
	/**
	 * Encodes/decodes urls
	 */
	public class URLEncoding
	{
		private URLEncoding()
		{
		}

		/**
		 * Decodes from UTF-8 encoded urls.
		 */
		public static string Decode(string str)
		{
			return Decode(str, Encoding.UTF8);
		}

		/**
		 * Decodes using the specified encoding.
		 */
		public static string Decode(string str, Encoding encoding)
		{
			if (str == null)
			{
				return "";
			}

			// Each input character yields at most one byte, so str.Length bytes are always enough.
			byte[] result = new byte[str.Length];
			int resIdx = 0;

			for (int i = 0; i < str.Length; i++)
			{
				char ch = str[i];

				// there's no utf-8 == "+" url encoding, tested!
				if (ch == '+')
				{
					ch = ' ';
				}
				else if (ch == '%' && i < str.Length - 2)
				{
					int v1 = FromHex(str[i + 1]);
					int v2 = FromHex(str[i + 2]);

					if (v1 != -1 && v2 != -1)
					{
						ch = (char)((v1 << 4) | v2);
						i += 2;
					}
				}
				result[resIdx++] = (byte)ch;
			}
			return encoding.GetString(result, 0, resIdx);
		}

		/**
		 * Encodes into UTF-8 encoded urls.
		 */
		public static string Encode(string str)
		{
			return Encode(str, Encoding.UTF8);
		}

		/**
		 * Encodes using the specified encoding.
		 */
		public static string Encode(string str, Encoding encoding)
		{
			if (str == null)
			{
				return "";
			}

			StringBuilder result = new StringBuilder();

			foreach (byte b in encoding.GetBytes(str))
			{
				if (IsUrlSafe((char)b))
				{
					result.Append((char)b);
				}
				else
				{
					result.Append("%");
					result.Append(ToHex((b >> 4) & 0x0f));
					result.Append(ToHex(b & 0x0f));
				}
			}
			return result.ToString();
		}

		private static bool IsUrlSafe(char ch)
		{
			if (ch >= '0' && ch <= '9')
			{
				return true;
			}
			if (ch >= 'A' && ch <= 'Z')
			{
				return true;
			}
			if (ch >= 'a' && ch <= 'z')
			{
				return true;
			}
			// Everything else, including "-" and "~", is percent-encoded.
			if ("._".IndexOf(ch) != -1)
			{
				return true;
			}
			return false;
		}

		private static int FromHex(char ch)
		{
			if (ch >= '0' && ch <= '9')
			{
				return ch - '0';
			}
			// Accepts both lower- and upper-case hex digits, so "%2b" decodes like "%2B".
			if (ch >= 'a' && ch <= 'f')
			{
				return (ch - 'a') + 10;
			}
			if (ch >= 'A' && ch <= 'F')
			{
				return (ch - 'A') + 10;
			}
			return -1;
		}

		private static char ToHex(int val)
		{
			val = val & 0x0f;
			if (val >= 0 && val <= 9)
			{
				return (char)('0' + val);
			}
			if (val >= 10 && val <= 15)
			{
				return (char)((val - 10) + 'A');
			}
			return '?';
		}
	} // class
} // ns
