using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// Links to the pages (or dates) of a result; the item whose ID is SelectedItem is shown
	/// without a link, with links to the one before and after it.
	/// </summary>
	public class WebPaging : WebElement
	{
		private class Item
		{
			public string Caption;
			public string ID;
			public string Link;
		}

		public string SelectedItem;
		public bool NoBox;
		public bool ShowPreviousNextLinks = true;

		private string paramName;
		private int numPages;
		private List<Item> items = new List<Item>();

		public WebPaging(string paramName)
		{
			this.paramName = paramName;
		}

		public void Add(string caption, string id, string link)
		{
			items.Add(new Item { Caption = caption, ID = id, Link = link });
		}

		/// <summary>
		/// Pages 1 to num, linked through the page's Params.
		/// </summary>
		public void AddNumPages(int num)
		{
			numPages = num;
		}

		public override void Print(WebContext ctx)
		{
			List<Item> all = new List<Item>(items);
			for (int i = 1; i <= numPages; i++)
			{
				string link = ctx.Params + (ctx.Params.IndexOf('?') == -1 ? "?" : "&") + paramName + "=" + i;
				all.Add(new Item { Caption = i.ToString(), ID = i.ToString(), Link = link });
			}
			if (all.Count == 0)
				return;
			int selected = all.FindIndex(delegate(Item item) { return item.ID == SelectedItem; });

			ctx.Write(NoBox ? "<div class=\"paging\">" : "<div class=\"paging box\">");
			if (ShowPreviousNextLinks && selected > 0)
				Write(ctx, all[selected - 1].Link, "&laquo;");
			for (int i = 0; i < all.Count; i++)
			{
				if (i == selected)
					ctx.Write("<b>" + HttpUtil.Escape(all[i].Caption) + "</b> ");
				else
					Write(ctx, all[i].Link, HttpUtil.Escape(all[i].Caption));
			}
			if (ShowPreviousNextLinks && selected != -1 && selected < all.Count - 1)
				Write(ctx, all[selected + 1].Link, "&raquo;");
			ctx.Write("</div>\r\n");
		}

		private static void Write(WebContext ctx, string link, string html)
		{
			ctx.Write("<a href=\"" + HttpUtil.Escape(link) + "\">" + html + "</a> ");
		}
	}
}
