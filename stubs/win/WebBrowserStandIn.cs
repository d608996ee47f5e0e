// Stand-in for the embedded web browser (System.Windows.Forms.WebBrowser), which does not work
// under Mono: WebbrowserControl uses it there. It fetches nothing; it shows the address of the
// page it was sent to, with a link that opens it in the user's own browser, and keeps the
// history for back and forward.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.Stubs.Win
{
	public class WebBrowserStandIn : UserControl
	{
		private List<string> history = new List<string>();
		private int position = -1;
		private LinkLabel link = new LinkLabel();

		public WebBrowserStandIn()
		{
			link.Dock = DockStyle.Top;
			link.Height = 40;
			link.LinkClicked += delegate { if (Url != null) WinUtil.OpenURL(Url); };
			Controls.Add(link);
		}

		public string Url
		{
			get { return position >= 0 ? history[position] : null; }
		}

		public void Navigate(string url)
		{
			history.RemoveRange(position + 1, history.Count - position - 1);
			history.Add(url);
			position++;
			ShowUrl(url);
		}

		public void GoBack()
		{
			if (position > 0)
				ShowUrl(history[--position]);
		}

		public void GoForward()
		{
			if (position < history.Count - 1)
				ShowUrl(history[++position]);
		}

		private void ShowUrl(string url)
		{
			link.Text = url;
			link.LinkArea = new LinkArea(0, url.Length);
		}
	}
}
