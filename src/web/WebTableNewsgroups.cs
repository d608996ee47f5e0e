/*
 * Table of newsgroups with an icon column and a name column. The name is linked through the
 * optional GetLink callback and underlined when the row is the Selected object.
 */
using System.Collections.Generic;

using NntpApp.nntp;
using NntpApp.util;
using NntpApp.web;

namespace NntpApp.web
{
	/// <summary>
	/// Summary description for WebTableNewsgroups.
	/// </summary>
	public class WebTableNewsgroups : WebTable<NntpApp.nntp.Newsgroup>
	{
		public delegate string GetLinkDlg(Newsgroup ng);

		/// <summary>
		/// When null, WebUtil.Link receives a null link.
		/// </summary>
		public GetLinkDlg GetLink;
		public Newsgroup Selected;


		public WebTableNewsgroups(List<Newsgroup> list) : base(list)
		{
		}

		public override void Print(WebContext ctx)
		{
			this.AddColumnImage("", "20px",     delegate(Newsgroup ng) {
				return WebNntpUtil.GetNewsgroupIcon(ng);
			});
			this.AddColumn(ctx.GetResource("Newsgroup Tab", "col_name"),     delegate(Newsgroup ng) {
				string link = null;
				if (this.GetLink != null) {
					link = this.GetLink(ng);
				}
				// Compares by reference, so an equal but distinct Newsgroup object is not
				// underlined.
				if (this.Selected != null && object.ReferenceEquals(this.Selected, ng)) {
					return WebUtil.Link(link, "<u>"+HttpUtil.Escape(ng.Name)+"</u>");
				}
				return WebUtil.Link(link, HttpUtil.Escape(ng.Name));
			});
			base.Print (ctx);
		}
	}
}
