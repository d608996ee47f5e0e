/*
 * Table of file groups with icon, linked title, optional newsgroup, size, file count, info link,
 * rating link and date columns. The constructor hands every filegroup to
 * WebCache.Instance.SetFilegroup before any printing. Columns are added in Print just before the
 * base table renders, so ShowColumnNewsgroup must be set before Print is called.
 */
using System.Collections.Generic;

using NntpApp.nntp;
using NntpApp.util;
using NntpApp.web;

namespace NntpApp.web
{
	/// <summary>
	/// Summary description for WebTableFilegroups.
	/// </summary>
	public class WebTableFilegroups : WebTable<NntpApp.nntp.Filegroup>
	{
		/// <summary>
		/// When false, Print adds no newsgroup column.
		/// </summary>
		public bool ShowColumnNewsgroup = true;

		public WebTableFilegroups(List<Filegroup> filegroups) : base(filegroups)
		{
			foreach (Filegroup fg in filegroups) {
				WebCache.Instance.SetFilegroup(fg);
			}
		}

		public override void Print(WebContext ctx)
		{
			AddColumnImage("", "20px",     delegate(NntpApp.nntp.Filegroup fg) {
				return WebNntpUtil.GetFilegroupIcon(fg);
			});
			AddColumn(ctx.GetResource("File Search", "colthread_title"),     delegate(NntpApp.nntp.Filegroup fg) {
				return "<a href=\"" + WebNntpUtil.GetFilegroupLink(fg) + "\">" + HttpUtil.Escape(fg.Title) + "</a>";
			});
			if (ShowColumnNewsgroup) {
				AddColumn(ctx.GetResource("File Search", "colthread_newsgroup"),	delegate(NntpApp.nntp.Filegroup fg) {
					return WebNntpUtil.FormatNewsgroup(fg.Newsgroup);
				});
			}
			AddColumn(ctx.GetResource("File Search", "colthread_size"),	delegate(NntpApp.nntp.Filegroup fg) {
				return WebNntpUtil.FormatSize(fg.Size);
			});
			AddColumn(ctx.GetResource("File Search", "colthread_count"),	delegate(NntpApp.nntp.Filegroup fg) {
				return fg.CountFiles.ToString();
			});
			AddColumn("",
			    delegate(NntpApp.nntp.Filegroup fg) {
				// Only groups flagged IsNfo get an info icon, linking to the info view of that
				// filegroup.
				if (fg.IsNfo) {
				    return "<a href=\"/filegroup/" + fg.FilegroupID + "?view=info\">" + WebUtil.Image(WebImages.Info) + "</a>";
				}
				return "";
			    }
			);
			AddColumn("",
			    delegate(NntpApp.nntp.Filegroup fg) {
				string icon = WebNntpUtil.GetFilegroupRatingStars(fg);
				// An empty rating yields an empty cell with no link; otherwise the stars link to
				// the comments view.
				if (StringUtil.IsEmpty(icon)) {
				    return "";
				}
				return "<a href=\"/filegroup/" + fg.FilegroupID + "?view=comments\">" + WebUtil.Image(icon) + "</a>";
			});
			AddColumn(ctx.GetResource("File Search", "colthread_date"),	delegate(NntpApp.nntp.Filegroup fg) {
				return WebNntpUtil.FormatDate(fg.LastDate);
			});
			base.Print (ctx);
		}
	}
}
