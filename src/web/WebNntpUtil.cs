/*
 * Turns NntpUtil's plain texts and icon names into HTML for the web pages. Texts are HTML-escaped
 * and kept on one line with WebUtil.Nobr, and icons are resolved through WebImages.Get. Newsgroup
 * names become links to the dispatcher's /newsgroup/ pages, and file groups map to /filegroup/
 * paths. FindArticleByID turns the number that pages put into links and checkboxes back into an
 * article through WebCache.
 */
using System;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// NntpUtil's texts and icons as HTML for the pages.
	/// </summary>
	public class WebNntpUtil
	{
		/// <summary>
		/// All members are static; the private constructor keeps the class from being instantiated.
		/// </summary>
		private WebNntpUtil()
		{
		}

		/// <summary>
		/// The article a page showed under this number (WebCache), or null.
		/// </summary>
		public static Article FindArticleByID(string id)
		{
			// An ID that is not a number is looked up as 0, the default given to ToLong.
			return WebCache.Instance.GetArticle(StringUtil.ToLong(id, 0));
		}

		public static string FormatSize(long size)
		{
			return WebUtil.Nobr(HttpUtil.Escape(NntpUtil.FormatSize(size)));
		}

		public static string FormatDate(DateTime date)
		{
			return WebUtil.Nobr(HttpUtil.Escape(NntpUtil.FormatDate(date)));
		}

		public static string FormatColor(string text, XColor color)
		{
			// Each channel becomes two lower-case hex digits, so R=255, G=128, B=0 gives "color:
			// #ff8000"; only the text is escaped.
			return "<span style=\"color: #" + color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2") + "\">" + HttpUtil.Escape(text) + "</span>";
		}

		public static string FormatNewsgroup(string newsgroup)
		{
			// When StringUtil.IsEmpty holds, no link is made and the result is an empty string.
			if (StringUtil.IsEmpty(newsgroup))
				return "";
			// The name is URL-encoded for the path and HTML-escaped for the caption, so a name
			// with special characters stays both a valid link and valid text.
			return WebUtil.Link("/newsgroup/" + URLEncoding.Encode(newsgroup), HttpUtil.Escape(newsgroup));
		}

		public static string GetFileIcon(string filename)
		{
			return WebImages.Get(NntpUtil.GetFileIcon(filename));
		}

		public static string GetFilegroupIcon(Filegroup fg)
		{
			return WebImages.Get(NntpUtil.GetThreadIcon(fg, true, true));
		}

		public static string GetFilegroupRatingStars(Filegroup fg)
		{
			return WebImages.Get(NntpUtil.GetThreadRatingStars(fg));
		}

		public static string GetNewsgroupIcon(Newsgroup ng)
		{
			return WebImages.Get(NntpUtil.GetNewsgroupIcon(ng));
		}

		public static string GetFilegroupLink(Filegroup fg)
		{
			return "/filegroup/" + fg.FilegroupID;
		}
	}
}
