using System;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.Stubs.Win;

namespace NntpApp.controls
{
	/// <summary>
	/// An embedded web page, with an optional address line (ShowURL) and status line
	/// (ShowStatusBar). On Windows it is the system's web browser; under Mono, where that does not
	/// work, the browser stand-in of stubs/win.
	/// </summary>
	public class WebbrowserControl : UserControl
	{
		private WebBrowser webBrowser;
		private WebBrowserStandIn standIn;
		private TextBox textURL = new TextBox();
		private Label labelStatus = new Label();
		private string url;

		/// <summary>The embedded browser has no favourites and no icon bar; kept for the designer.</summary>
		public bool ShowFavorites;
		public bool ShowIcons;

		public WebbrowserControl()
		{
			SuspendLayout();
			Control browser;
			if (Type.GetType("Mono.Runtime") == null)
			{
				webBrowser = new WebBrowser();
				webBrowser.ScriptErrorsSuppressed = true;
				webBrowser.StatusTextChanged += delegate { labelStatus.Text = webBrowser.StatusText; };
				webBrowser.Navigated += delegate { textURL.Text = webBrowser.Url != null ? webBrowser.Url.ToString() : ""; };
				browser = webBrowser;
			}
			else
			{
				standIn = new WebBrowserStandIn();
				browser = standIn;
			}
			browser.Dock = DockStyle.Fill;
			textURL.Dock = DockStyle.Top;
			textURL.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter)
					URL = textURL.Text;
			};
			labelStatus.Dock = DockStyle.Bottom;
			labelStatus.Height = 18;
			Controls.Add(browser);
			Controls.Add(textURL);
			Controls.Add(labelStatus);
			ResumeLayout(false);
		}

		public bool ShowURL
		{
			get { return textURL.Visible; }
			set { textURL.Visible = value; }
		}

		public bool ShowStatusBar
		{
			get { return labelStatus.Visible; }
			set { labelStatus.Visible = value; }
		}

		/// <summary>
		/// The page shown; setting it loads that page.
		/// </summary>
		public string URL
		{
			get { return url; }
			set
			{
				url = value;
				textURL.Text = value;
				if (webBrowser != null)
					webBrowser.Navigate(value);
				else
					standIn.Navigate(value);
			}
		}

		public void GoBack()
		{
			if (webBrowser != null)
				webBrowser.GoBack();
			else
				standIn.GoBack();
		}

		public void GoForward()
		{
			if (webBrowser != null)
				webBrowser.GoForward();
			else
				standIn.GoForward();
		}

		/// <summary>
		/// Loads the page again; the stand-in has nothing to reload.
		/// </summary>
		public void RefreshURL()
		{
			if (webBrowser != null)
				webBrowser.Refresh();
		}
	}
}
