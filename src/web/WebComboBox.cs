/*
 * Renders an HTML select whose options keep the order they were added in. FindSelected takes the
 * selected ID from the request parameter that shares the control's name. Print marks the option
 * whose ID matches it.
 */
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.web
{
	public class WebComboBox : WebElement
	{
		private string name;
		private List<Entry> entries = new List<Entry>();
		public string SelectedID;

		public WebComboBox(string name)
		{
			this.name = name;
		}

		public void FindSelected(WebContext ctx)
		{
			SelectedID = ctx.Request.Params.Get(name);
		}

		public void AddEntry(string ID, string caption)
		{
			entries.Add(new Entry(ID, caption));
		}

		public override void Print(WebContext ctx)
		{
			ctx.Write("<select name=\"" + name + "\" id=\"" + name + "\">\r\n");
			foreach (Entry entry in entries)
			{
				// A null SelectedID matches no entry unless an entry's ID is also null.
				string selected = (entry.ID == SelectedID)? "selected " : "";
				ctx.Write(string.Format("<option {2}value=\"{0}\">{1}</option>\r\n", entry.ID, HttpUtil.Escape(entry.Caption), selected));
			}
			ctx.Write("</select>\r\n");
		}

		private class Entry
		{
			public string ID;
			public string Caption;

			public Entry(string id, string caption)
			{
				ID = id;
				Caption = caption;
			}
		}
	}
}
