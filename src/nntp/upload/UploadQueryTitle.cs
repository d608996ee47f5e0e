using System;
using System.Net;
using System.Text;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// Reads the title of the web page an upload links to, on its own thread. The result (null
	/// when there is none) goes to the delegate unless Cancel was called first.
	/// </summary>
	public class UploadQueryTitle
	{
		public delegate void TitleQueriedDlg(string title);

		private string link;
		private TitleQueriedDlg queried;
		private volatile bool cancel;

		public UploadQueryTitle(string link, TitleQueriedDlg queried)
		{
			this.link = link;
			this.queried = queried;
		}

		public void Start()
		{
			ThreadUtil.StartThread("UploadQueryTitle", Run);
		}

		public void Cancel()
		{
			cancel = true;
		}

		private void Run()
		{
			string title = null;
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					title = GetTitle(client.DownloadString(link));
				}
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			if (!cancel)
				queried(title);
		}

		public static string GetTitle(string html)
		{
			WebScraper scraper = new WebScraper(html);
			if (!scraper.Find("<title") || !scraper.Find(">"))
				return null;
			string title = scraper.GetUntil("</title>");
			return title != null ? StringUtil.CondenseSpaces(title).Trim() : null;
		}
	}
}
