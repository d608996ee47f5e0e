using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace NntpApp.util
{
	/// <summary>
	/// Decodes RFC 2047 encoded words in a header, e.g. "=?utf-8?Q?M=C3=BCller?=" to "Müller".
	/// Blanks between two encoded words are dropped; a word with an unknown charset stays as is.
	/// </summary>
	public class MailHeaderCharset
	{
		private static readonly Regex EncodedWord = new Regex(@"=\?([^?]+)\?([BbQq])\?([^?]*)\?=(\s+(?==\?))?");

		public static string Decode(string text)
		{
			if (text == null || text.IndexOf("=?") == -1)
				return text;
			return EncodedWord.Replace(text, delegate(Match m)
			{
				try
				{
					Encoding enc = Encoding.GetEncoding(m.Groups[1].Value.Split('*')[0]);
					MemoryStream bytes = new MemoryStream();
					string data = m.Groups[3].Value;
					if (m.Groups[2].Value.ToUpper() == "B")
					{
						Base64Encoding.DecodeLine(data, bytes);
					}
					else
					{
						bool soft;
						foreach (char c in nntp.codec.QuotedPrintable.Decode(data.Replace('_', ' '), out soft))
							bytes.WriteByte((byte)c);
					}
					return enc.GetString(bytes.ToArray());
				}
				catch (Exception)
				{
					return m.Value;
				}
			});
		}
	}
}
