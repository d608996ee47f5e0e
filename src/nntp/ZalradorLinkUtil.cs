using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// Opens links: zalrador: links by their kind, news: links as newsgroups, anything else in the
	/// browser.
	/// </summary>
	public static class ZalradorLinkUtil
	{
		public static bool IsValidLink(string link)
		{
			return ZalraDorLink.ParseLink(link) != null;
		}

		public static bool OpenIfValidLink(Control parent, string link, bool startQuery)
		{
			if (!IsValidLink(link))
				return false;
			OpenLink(parent, link, startQuery);
			return true;
		}

		public static void OpenLink(Control parent, string link, bool startDownload)
		{
			OpenLink(parent, link, startDownload, null);
		}

		/// <summary>
		/// startDownload lets the link act: a thread link opens the file group in a tab (filegroup,
		/// when given, is filled there) and downloads it when the link also has "dl"; a file link
		/// downloads the files; a search link runs the query.
		/// </summary>
		public static void OpenLink(Control parent, string link, bool startDownload, Filegroup filegroup)
		{
			ZalraDorLink zl = ZalraDorLink.ParseLink(link);
			if (zl == null)
			{
				if (link.StartsWith("news:"))
					ThreadUtilWindows.RunInMainThreadWait(delegate { AppCommandsWindows.Instance.OpenNewsgroup(link.Substring("news:".Length)); });
				else
					WinUtil.OpenURL(link);
			}
			else if (zl.IsThreadLink)
			{
				Filegroup fg = filegroup ?? new Filegroup();
				fg.FilegroupID = zl.ID;
				fg.MessageID = zl.ID.ToString();
				if (zl.Thumbnails)
				{
					fg.Newsgroup = zl.Newsgroup;
					fg.Title = zl.Title;
					ZalraDorUtil.OpenFilegroup(parent, fg, FilegroupView.IMAGES, false, false);
				}
				else
					ZalraDorUtil.OpenFilegroup(parent, fg, zl.StartDownload && startDownload, true);
			}
			else if (zl.IsFileLink && startDownload)
			{
				List<Article> articles = new List<Article>();
				foreach (long id in zl.IDs)
					articles.Add(new ServerArticle { FileID = id, Subject = id.ToString() });
				new TaskDownload("", null, link, articles, true).Run();
			}
			else if (zl.IsSearch)
				ThreadUtilWindows.RunInMainThreadWait(delegate { AppCommandsWindows.Instance.OpenSearchTab().OpenSearch(zl, startDownload); });
			else if (zl.IsNewsgroup)
				ThreadUtilWindows.RunInMainThreadWait(delegate { AppCommandsWindows.Instance.OpenNewsgroup(zl.Newsgroup); });
			else if (zl.IsConfigAccount)
				ThreadUtilWindows.RunInMainThreadWait(delegate { AppCommandsWindows.Instance.OpenConfigAccount(zl.User, zl.Password); });
		}

		public static void CopyThreadLink(Filegroup thread)
		{
			if (thread != null)
				WinUtil.SetClipboard(ZalraDorLink.NewThreadLink(thread.FilegroupID, false).ToString());
		}

		/// <summary>
		/// Only files the server knows (ServerArticle) have an ID for the link.
		/// </summary>
		public static void CopyFileLink(List<Article> articles)
		{
			List<long> ids = new List<long>();
			foreach (Article a in articles)
			{
				if (a is ServerArticle)
					ids.Add(((ServerArticle)a).FileID);
			}
			ZalraDorLink link = ZalraDorLink.NewFileLink(ids.ToArray(), false);
			if (link != null)
				WinUtil.SetClipboard(link.ToString());
		}
	}
}
