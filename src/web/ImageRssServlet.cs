using System;
using System.Collections.Generic;
using System.Text;
using NntpApp.nntp;
using NntpApp.nntp.thumbnail;
using NntpApp.util;
using NntpApp.util.httpd;
using HttpUtil = NntpApp.util.HttpUtil;

namespace NntpApp.web
{
	/// <summary>
	/// RSS 2.0 feeds of the image pages: an image search, a newsgroup's or a category's images of
	/// one day. Each item shows the thumbnail and links to the file's view.
	/// </summary>
	public class ImageRssServlet : HttpServlet
	{
		public const string Prefix = "/rss/";

		public static void SetRSSLink(WebContext ctx, string link)
		{
			ctx.SetNoEsc("rssLink", "<link rel=\"alternate\" type=\"application/rss+xml\" title=\"RSS\" href=\"" + HttpUtil.Escape(link) + "\"/>");
		}

		public static string GetLinkSearch(string query, int page)
		{
			return Prefix + "search?q=" + URLEncoding.Encode(query) + "&page=" + page;
		}

		public static string GetLinkCategory(int categoryID, int date, int page)
		{
			return Prefix + "category/" + categoryID + "?date=" + date + "&page=" + page;
		}

		public static string GetLinkNewsgroup(string newsgroup, int date, int page)
		{
			return Prefix + "newsgroup/" + URLEncoding.Encode(newsgroup) + "?date=" + date + "&page=" + page;
		}

		public override void Run(HttpRequest req, HttpResponse res)
		{
			string path = req.Path.Substring(Prefix.Length);
			int page = Math.Max(1, StringUtil.ToInt(req.Params.Get("page"), 1));
			int date = StringUtil.ToInt(req.Params.Get("date"), 0);
			int perPage = AppConfig.Instance.GetThumbnailsPerPageWeb();
			List<Thumbnail> thumbnails;
			if (path == "search")
				thumbnails = ViewSearch.SearchImages(null, req.Params.Get("q") ?? "", page).Thumbnails;
			else if (path.StartsWith("newsgroup/"))
				thumbnails = ViewNewsgroup.GetThumbnails(path.Substring("newsgroup/".Length), date, (page - 1) * perPage, perPage).Thumbnails;
			else
			{
				NewsgroupList.Category cat = path.StartsWith("category/") ? NewsgroupList.Subscribed.FindCategoryByID(StringUtil.ToInt(path.Substring("category/".Length), -1)) : null;
				if (cat == null)
				{
					res.SetStatus(404, "Not found");
					return;
				}
				thumbnails = ViewNewsgroup.GetThumbnailsVirtual(new CategoryNewsgroup(cat), date, (page - 1) * perPage, perPage).Thumbnails;
			}
			ThumbnailServlet.Instance.AddThumbnails(thumbnails);

			string host = "http://" + (req.Header["Host"] ?? "localhost");
			StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<rss version=\"2.0\"><channel>\r\n");
			sb.Append("<title>" + HttpUtil.Escape(path) + "</title><link>" + host + "/</link><description/>\r\n");
			foreach (Thumbnail t in thumbnails)
			{
				string img = "<img src=\"" + host + ThumbnailServlet.GetLink(t.FileID) + "\"/>";
				sb.Append("<item><title>" + HttpUtil.Escape(t.Title) + "</title><link>" + host + ViewServlet.Prefix + WebCache.Instance.AddArticle(t.GetArticle()) + "</link>"
					+ "<description>" + HttpUtil.Escape(img) + "</description><pubDate>" + Rfc822Date.Format(t.FileDate) + "</pubDate></item>\r\n");
			}
			sb.Append("</channel></rss>\r\n");
			res.Header["Content-Type"] = "application/rss+xml; charset=utf-8";
			res.Writer.Write(sb.ToString());
		}
	}
}
