/*
 * Finds the earliest link-like substring in a text and rewrites it into a site-relative path.
 * FindLink takes the lowest start offset among the LinkStart prefixes and gets the end from
 * LinkUtil.FindLinkEnd. It reports offset and length through out parameters, then TranslateLink
 * maps the substring by its prefix.
 */
using System;

using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// Summary description for FindLinkUtil.
	/// </summary>
	public class FindLinkUtil
	{
		private static string[] LinkStart = new string[]{"http://", "www.", "https://", "ftp://", "zalrador:", "news:", "ed2k://", "magnet:?", "alt.binaries."};

		public static string FindLink(string txt, out int off, out int len)
		{
			off = 0;
			len = 0;
			off = FirstIndexOf(txt, LinkStart);
			if (off == -1) {
				return null;
			}
			int lEnd = NntpApp.util.LinkUtil.FindLinkEnd(txt, off);
			// Here off keeps the match position while len stays 0.
			if (lEnd == -1) {
				return null;
			}
			len = lEnd - off;
			return TranslateLink(txt.Substring(off, len));
		}

		private static string TranslateLink(string link)
		{
			if (link == null) {
				return null;
			}
			if (link.StartsWith("zalrador:")) {
				return "/link/" + link;
			}
			if (link.StartsWith("alt.binaries.")) {
				return "/newsgroup/" + link;
			}
			if (link.StartsWith("news:")) {
				return "/newsgroup/" + link.Substring("news:".Length);
			}
			if (link.StartsWith("www.")) {
				link = "http://" + link;
			}
			if (link.StartsWith("http://") || link.StartsWith("https://")) {
				return "/redirect/" + link;
			}
			return link;
		}

		private static int FirstIndexOf(string txt, string[] findList)
		{
			int best = -1;
			foreach (string find in findList) {
				int pos = txt.IndexOf(find);
				if (pos != -1) {
					if ((best == -1) || (pos < best)) {
						best = pos;
					}
				}
			}
			return best;
		}
	}
}
