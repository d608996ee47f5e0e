using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// One file group, as the window's FilegroupTab shows it: its files (queued with the article
	/// toolbar), with view=info its NFO file, with view=comments its comments.
	/// </summary>
	public class ViewFilegroup : WebPage
	{
		private long filegroupID;

		public ViewFilegroup(long filegroupID)
		{
			this.filegroupID = filegroupID;
		}

		public override void Print(WebContext ctx)
		{
			string view = ctx.GetParam("view");
			Template template = ctx.GetTemplate("filegroup");
			// The group as a table listed it; its files are asked for when they are shown.
			Filegroup fg = WebCache.Instance.GetFilegroup(filegroupID);
			if (fg == null || StringUtil.IsEmpty(view)) {
				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA3))
					rpc.GetThreadFiles(filegroupID, out fg);
				WebCache.Instance.SetFilegroup(fg);
			}
			this.Title = fg.Title;
			if (view == "info") {
				byte[] nfo;
				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.WebServer))
					nfo = rpc.GetNfoFile(filegroupID);
				TemplateWrapper wrapper = new TemplateWrapper(ctx.GetTemplate("viewer").Get("NFO"));
				wrapper.SetNoEsc("nfo", nfo != null ? WebNfoFile.Convert(nfo) : "");
				this.Add(wrapper);
			} else if (view == "comments") {
				foreach (Comment c in WebRpcUtil.GetCommentsForFilegroup(filegroupID)) {
					TemplateWrapper wrapper = new TemplateWrapper(template.Get("Comment"));
					wrapper.Set("user", c.User);
					wrapper.SetNoEsc("date", WebNntpUtil.FormatDate(c.Date));
					wrapper.Set("text", c.Text);
					this.Add(wrapper);
				}
			} else {
				this.Toolbar = new WebToolbarArticles(ctx);
				ctx.Set("files", new WebTableArticles(fg.Articles));
				this.Add(template.Get("Files"));
			}
			base.Print(ctx);
		}
	}
}
