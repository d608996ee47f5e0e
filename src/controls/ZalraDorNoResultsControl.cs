/*
 * Fills a scrolling layout with a bold message that contains the search text, followed by three
 * links, each on its own line. Init has to run before a link is clicked, because the first two
 * links call into the stored form. SetSearchText replaces every element on each call, so only the
 * latest text is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.util.layout;

namespace NntpApp.controls
{
	/// <summary>
	/// Shown by the search page when a search found nothing: says so, and offers the search as a
	/// file search, as a file group search and on Google.
	/// </summary>
	public class ZalraDorNoResultsControl : UserControl
	{
		private static XResource resources = new XResource("Search No Results");

		private LayoutControl layoutControl;
		private ZalraDorSearchForm form;

		public ZalraDorNoResultsControl()
		{
			layoutControl = new LayoutControl();
			layoutControl.Dock = DockStyle.Fill;
			layoutControl.AutoScroll = true;
			Controls.Add(layoutControl);
		}

		public void Init(ZalraDorSearchForm form)
		{
			this.form = form;
		}

		public void SetSearchText(string text)
		{
			Font font = layoutControl.Font;
			// A new bold font is built from the layout's current font on each call.
			Font bold = new Font(font, FontStyle.Bold);
			List<Element> els = new List<Element>();
			els.Add(new ElVSpace(10));
			els.Add(new ElMargin(10));
			els.Add(new ElText(bold, resources.GetStringFormat("no_results", text)));
			els.Add(new ElNewLine());
			els.Add(new ElVSpace(10));
			// Each delegate captures text, so a link reruns exactly the query that found nothing,
			// with "ALL" as given.
			AddLink(els, resources["search_files"], delegate { form.OpenSearchFile(text, "ALL", true); });
			AddLink(els, resources["search_filegroups"], delegate { form.OpenSearchThread(text, "ALL", true); });
			AddLink(els, resources["search_google"], delegate { AppCommandsWindows.Instance.SearchGoogle(text); });
			layoutControl.RemoveAllElements();
			layoutControl.AddElements(els);
		}

		private void AddLink(List<Element> els, string text, ElText.ClickedDlg clicked)
		{
			// The handler is attached before the link is added, and a line break follows it so the
			// next link starts on its own line.
			ElLink link = new ElLink(layoutControl.Font, text);
			link.Clicked += clicked;
			els.Add(link);
			els.Add(new ElNewLine());
		}
	}
}
