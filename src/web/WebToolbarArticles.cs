/*
 * Toolbar for article lists: two buttons run page scripts on the form's ID checkboxes to select
 * all or a range, and one sends the "article.download" command.
 */
using NntpApp.nntp;
using NntpApp.util;
using NntpApp.web;

namespace NntpApp.web
{
	/// <summary>
	/// Summary description for WebToolbarArticles.
	/// </summary>
	public class WebToolbarArticles : WebToolbar
	{
		public WebToolbarArticles(WebContext ctx)
		{
			this.Add("toolbar-checkall", ctx.GetResource("Web", "select_all"), "javascript:checkAll(f.ID)");
			this.Add("toolbar-checkrange", ctx.GetResource("Web", "select_range"), "javascript:checkRange(f.ID)");
			this.AddCmd("toolbar-download", ctx.GetResource("Article Toolbar", "bDownload"), "article.download");
		}
	}
}
