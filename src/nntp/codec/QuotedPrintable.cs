/*
 * Decodes one quoted-printable line, turning =XX hex escapes into characters and reporting a
 * trailing = as a soft line break.
 */
using System;
using System.Text;

namespace NntpApp.nntp.codec
{
	public class QuotedPrintable
	{
		public static string Decode(string line, out bool softLineBreak) 
		{
			softLineBreak = false;
			int index = line.IndexOf('=');
			if(index == -1) {
				return line;
			}

			StringBuilder result = new StringBuilder(line.Length);
			for(int i = 0; i < line.Length; i++) 
			{
				char ch = line[i];
				if(ch != '=') 
				{
					result.Append(ch);
				} 
				else if(i < line.Length-2) 
				{
					int c1 = getHex(line[i+1]);
					int c2 = getHex(line[i+2]);
					if(c1 == -1 || c2 == -1) 
					{
						result.Append('=');
					} 
					else
					{
						// Two hex digits form one char with a code from 0 to 255, so =3D gives
						// 3*16+13 = 61, which is '='.
						result.Append((char)((c1 << 4) | c2));
						i += 2;
					}
				}
				else if(i == line.Length-1)
				{
					// soft line break
					softLineBreak = true;
				}
				else
				{
					// Here = is second to last with only one character after it, so it is kept
					// literally, as are escapes with non-hex digits above.
					result.Append('=');
				}
			}

			return result.ToString();
		}

		private static int getHex(char ch) 
		{
			if(ch >= '0' && ch <= '9') 
			{
				return ch-'0';
			} 
			else if(ch >= 'A' && ch <= 'F') 
			{
				return ch-'A'+10;
			} 
			else if(ch >= 'a' && ch <= 'f') 
			{
				return ch-'a'+10;
			} 
			else
			{
				return -1;
			}
		} 
	}
}
