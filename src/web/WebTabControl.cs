/*
 * Collects tabs in the order they are added and prints them as a list of links. Each item carries
 * its optional CSS class, with "selected" added to the one that is marked.
 */
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// A row of tabs, each a link; the selected one is marked by the class "selected".
	/// </summary>
	public class WebTabControl : WebElement
	{
		private class Tab
		{
			public string Class;
			public string Link;
			public string Caption;
			public bool Selected;
		}

		private List<Tab> tabs = new List<Tab>();

		public void Add(string link, string caption, bool selected)
		{
			Add(null, link, caption, selected);
		}

		public void Add(string cssClass, string link, string caption, bool selected)
		{
			tabs.Add(new Tab { Class = cssClass, Link = link, Caption = caption, Selected = selected });
		}

		public override void Print(WebContext ctx)
		{
			ctx.Write("<ul class=\"tabs\">\r\n");
			foreach (Tab tab in tabs)
			{
				// The class and the marker are joined and then trimmed, so a tab with no class
				// gives just "selected", and a tab with neither gives an empty attribute.
				string cls = ((tab.Class ?? "") + (tab.Selected ? " selected" : "")).Trim();
				// Link and caption are escaped; the class is written as given.
				ctx.Write("<li class=\"" + cls + "\"><a href=\"" + HttpUtil.Escape(tab.Link) + "\">" + HttpUtil.Escape(tab.Caption) + "</a></li>\r\n");
			}
			ctx.Write("</ul>\r\n");
		}
	}
}
