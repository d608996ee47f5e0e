using System;
using NntpApp.util;

namespace NntpApp.nntp.newzbin
{
	/**
	 * Imports NZB files from newzbin.com
	 */
	public class NewzbinImport
	{
		/// <summary>
		/// A URL matches only with this exact prefix, "http" and "www" included.
		/// </summary>
		private const string PostIDPrefix = "http://www.newzbin.com/browse/post/";

		public NewzbinImport()
		{
		}

		/**
		 * @return post ID of the URL, -1 if the URL is no post URL
		 */
		public static long GetPostIDFromURL(string url)
		{
			if (StringUtil.IsEmpty(url))
			{
				return -1;
			}

			// only the first line is used
			url = url.Trim();
			int posNewline = url.IndexOf("\n");
			if (posNewline != -1)
			{
				url = url.Substring(0, posNewline).Trim();
			}

			if (!url.StartsWith(PostIDPrefix))
			{
				return -1;
			}
			url = url.Substring(PostIDPrefix.Length);

			// remove trailing slash
			if (url.EndsWith("/"))
			{
				url = url.Substring(0, url.Length - 1);
			}

			// E.g. ".../post/12345/" gives 12345; anything that isn't a number gives -1.
			return StringUtil.ToLong(url, -1);
		}

		public static bool IsNewzbinURL(string url)
		{
			long postID = GetPostIDFromURL(url);
			return (postID != -1);
		}

		/**
		 * @param url post URL, use IsNewzbinURL() to check before
		 */
		public static void ImportNewzbin(string url)
		{
			long postID = GetPostIDFromURL(url);
		}

		private static string GetNZBDownloadURL(long postID)
		{
			// E.g. post 12345 gives the prefix plus "12345/msgids/msgidlist_post.nzb".
			return PostIDPrefix + postID + "/msgids/msgidlist_post.nzb";
		}
	} // class
} // ns
