/*
 * Picks a text encoding for news articles, either guessed from substrings of the newsgroup name or
 * taken from the charset parameter of an article's Content-Type header. ConvertArticleEncoding
 * then reinterprets the article text in that encoding. The static encodings are looked up once,
 * through GetEncoding, which falls back to ISO-8859-1 or the platform default, so none of them is
 * null. The conversion treats each char of the text as one byte value, and the byte cast keeps
 * only the low 8 bits.
 */
using System;
using System.Text;
using NntpApp.util;

namespace NntpApp.nntp {
public class NewsgroupEncoding {
	// single-byte
	private static Encoding ISO_8859_1 = GetEncoding("ISO-8859-1", true);
	private static Encoding ISO_8859_5 = GetEncoding("ISO-8859-5", true);
	// multi-byte
	private static Encoding GB2312 = GetEncoding("GB2312", true);
	private static Encoding Big5 = GetEncoding("BIG5", true);
	private static Encoding ISO_2022_JP = GetEncoding("ISO-2022-JP", true);
	private static Encoding EUC_KR = GetEncoding("EUC-KR", true);

	public static Encoding GetEncodingForNewsgroup(String newsgroup) {
		if (StringUtil.IsEmpty(newsgroup)) {
			return ISO_8859_1;
		} else if (newsgroup.StartsWith("cn.") || newsgroup.Contains(".cn.") || newsgroup.Contains("chinese") || newsgroup.Contains("china")) {
			return GB2312;
		} else if (newsgroup.StartsWith("hk.") || newsgroup.Contains(".hk.")) {
			return Big5;
		} else if (newsgroup.StartsWith("tw.") || newsgroup.Contains(".tw.")) {
			return Big5;
		} else if (newsgroup.StartsWith("ru.") || newsgroup.Contains(".ru.")) {
			return ISO_8859_5;
		} else if (newsgroup.StartsWith("jp.") || newsgroup.Contains(".jp") || newsgroup.Contains("japan")) {
			return ISO_2022_JP;
		} else if (newsgroup.Contains("korea")) {
			return EUC_KR;
		}
		return ISO_8859_1;
	}

	public static Encoding GetEncodingFromHeader(String[] article) {
		Encoding enc = null;
		try {
			MailHeader header = new MailHeader();
			header.Parse(article, 0);

			String charset = null;
			String contentType = header.Get("content-type");
			if (contentType != null) {
				contentType = contentType.ToLower();
				int i = contentType.IndexOf("charset=");
				if (i != -1) {
					// Example: for 'text/plain; charset="utf-8"' the rest after "charset=" is
					// '"utf-8"', and the quoted branch below yields utf-8.
					contentType = contentType.Substring(i + "charset=".Length).Trim();
					if (contentType.StartsWith("\"")) {
						i = contentType.IndexOf("\"", 1);
						// An empty pair of quotes gives i == 1 and leaves charset null.
						if (i >= 2) {
							charset = contentType.Substring(1, i - 1);
						}
					} else {
						i = contentType.IndexOfAny(new char[] {' ', '\t', '\r', '\n', ';', ','});
						if (i >= 1) {
							charset = contentType.Substring(0, i);
						} else if (i == -1 && contentType.Length >= 1) {
							charset = contentType;
						}
					}
				}
			}
			if (charset != null) {
				// An unknown charset name throws here. The catch logs it, and the method returns
				// null, as it also does when no charset is found.
				enc = Encoding.GetEncoding(charset);
			}

		} catch (Exception ex) {
			AppLog.Log(ex);
		}
		return enc;
	}

	public static String ConvertArticleEncoding(String articleText, Encoding targetEncoding) {
		// ISO-8859-1 is skipped because reinterpreting its byte values in the same encoding gives
		// the text back unchanged.
		if (articleText == null || targetEncoding == null || targetEncoding == ISO_8859_1) {
			return articleText;
		}
		int n = articleText.Length;
		byte[] buffer = new byte[n];
		for (int i = 0; i < n; i++) {
			buffer[i] = (byte) articleText[i];
		}
		return targetEncoding.GetString(buffer, 0, n);
	}

	/// <summary>
	/// If the name is unknown, useDefault chooses between a fallback encoding and null.
	/// </summary>
	private static Encoding GetEncoding(String name, bool useDefault) {
		try {
			return Encoding.GetEncoding(name);
		} catch {
		}
		if (useDefault) {
			try {
				return Encoding.GetEncoding("ISO-8859-1");
			} catch {
				return Encoding.Default;
			}
		} else {
			return null;
		}
	}
}
}
