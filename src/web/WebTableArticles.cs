using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// Files in a table: checkbox (for the article toolbar), icon, subject linked to its view,
	/// size, newsgroup and date. The articles go into WebCache, whose numbers the checkboxes and
	/// links carry.
	/// </summary>
	public class WebTableArticles : WebTable<Article>
	{
		private Dictionary<Article, long> keys = new Dictionary<Article, long>();

		public WebTableArticles(List<Article> articles) : base(articles)
		{
			foreach (Article a in articles)
				keys[a] = WebCache.Instance.AddArticle(a);
		}

		public override void Print(WebContext ctx)
		{
			AddColumnCheckbox("", delegate(Article a) { return keys[a].ToString(); });
			AddColumnImage("", "20px", delegate(Article a) { return WebImages.Get(NntpUtil.GetArticleIcon(a, true, null)); });
			AddColumn(GetRes(ctx, "title"), delegate(Article a) {
				return WebUtil.Link(ViewServlet.Prefix + keys[a], HttpUtil.Escape(a.Subject));
			});
			AddColumn(GetRes(ctx, "size"), delegate(Article a) { return WebNntpUtil.FormatSize(a.Size); });
			AddColumn(GetRes(ctx, "newsgroup"), delegate(Article a) { return WebNntpUtil.FormatNewsgroup(a.Newsgroup); });
			AddColumn(GetRes(ctx, "date"), delegate(Article a) { return WebNntpUtil.FormatDate(a.Date); });
			base.Print(ctx);
		}

		private static string GetRes(WebContext ctx, string name)
		{
			return ctx.GetResource("File Search", "colfile_" + name);
		}
	}
}
