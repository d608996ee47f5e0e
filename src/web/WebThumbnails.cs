/*
 * Registers its thumbnails with ThumbnailServlet as soon as it is built, then prints them as a
 * grid of images. Each image is linked to ViewServlet by the number WebCache gives its article.
 */
using System.Collections.Generic;
using NntpApp.nntp.thumbnail;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// A grid of thumbnails, served by ThumbnailServlet, each linked to its file's view.
	/// </summary>
	public class WebThumbnails : WebElement
	{
		private List<Thumbnail> thumbnails;

		public WebThumbnails(List<Thumbnail> thumbnails)
		{
			this.thumbnails = thumbnails;
			// Registration happens in the constructor, not in Print, so the servlet holds the
			// thumbnails however the element is later used.
			ThumbnailServlet.Instance.AddThumbnails(thumbnails);
		}

		public override void Print(WebContext ctx)
		{
			ctx.Write("<div class=\"thumbnails\">\r\n");
			foreach (Thumbnail t in thumbnails)
			{
				// Each Print adds the article to WebCache again and links whatever number it
				// returns; the title is escaped for the attribute.
				ctx.Write("<a href=\"" + ViewServlet.Prefix + WebCache.Instance.AddArticle(t.GetArticle()) + "\" title=\"" + HttpUtil.Escape(t.Title) + "\">"
					+ "<img src=\"" + ThumbnailServlet.GetLink(t.FileID) + "\" border=\"0\"/></a>\r\n");
			}
			ctx.Write("</div>\r\n");
		}
	}
}
