/*
 * Starts a drag of news articles from a table to other applications. SetupDragAndDropForTable
 * hooks the table's DragDropItems event to a private handler object that keeps the table and the
 * command source. The handler drops null items, falls back to the command source's articles, and
 * collects the group and thread names. DoDragDrop then calls GetArticleURLs, which turns each
 * article into its downloaded file path or, if it has none, a streaming URL. One article is
 * dragged as that single path or URL. Two or more are first written to a playlist file. Errors are
 * swallowed, so a failed drag does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.video;
using NntpApp.util;

namespace NntpApp.nntp.audio
{
	public class ArticleDragAndDrop
	{
		/// <summary>
		/// Upper bound on articles per drag; OnDragDrop and DoDragDrop both return silently for
		/// zero or more than this many.
		/// </summary>
		private const int MaxFiles = 3000;


		private ArticleDragAndDrop() {}


		//======================= Setup D&D Routines ==========================

		public static void SetupDragAndDropForTable (Table<Article> table, ArticleCommands cmds)
		{
			table.AllowDrop = true;
			// The handler object captures the table as the control that the drag starts from.
			table.DragDropItems += new Table<Article>.DragDropItemsHandler (new DragDropArticles (table, cmds).OnDragDrop);
		}


		private class DragDropArticles {
			private Control control;
			private ArticleCommands articleCommands;

			public DragDropArticles (Control control, ArticleCommands cmds)
			{
				this.control = control;
				this.articleCommands = cmds;
			}

			public void OnDragDrop (List<Article> items)
			{
				// Counted before nulls are removed, so a list of only nulls passes here and is
				// then replaced by the fallback in GetArticles.
				if (items.Count == 0 || items.Count > MaxFiles)
					return;

				// Empty strings stand in when there is no command source or no current thread.
				string newsgroup = "";
				string threadName = "";
				string threadID = "";
				if (articleCommands != null) {
					newsgroup = articleCommands.GetGroupName();
					Filegroup thread = articleCommands.GetThread();
					if (thread != null) {
						threadName = thread.Title;
						threadID = thread.MessageID;
					}
				}
				ArticleDragAndDrop.DoDragDrop (control, GetArticles(items), newsgroup, threadName, threadID);
			}

			private List<Article> GetArticles (List<Article> items)
			{
				List<Article> articles = new List<Article>();
				foreach (Article article in items) {
					if (article != null)
						articles.Add (article);
				}
				// If every dropped item was null, the command source's full article list is used;
				// DoDragDrop checks that list's size against MaxFiles again.
				if (articles.Count == 0 && articleCommands != null)
					articles = articleCommands.GetArticles();
				return articles;
			}
		}

		//======================= Start D&D Routines ==========================

		public static void DoDragDrop (Control control, List<Article> articles, string newsgroup, string threadName, string threadID)
		{
			if (articles.Count == 0 || articles.Count > MaxFiles)
				return;
			try {
				bool isStream;
				List<string> urls = GetArticleURLs (articles, newsgroup, threadName, threadID, out isStream);
				// urls is parallel to articles by index; with two or more articles, url is the
				// path of a temporary playlist built from all of them.
				string url = (articles.Count == 1) ? urls[0] : CreatePlaylist (articles, urls, null);

				DataObject obj = new DataObject();
				obj.SetData (DataFormats.Text, url);
				obj.SetData ("URL", url);
				// If any article had to be streamed, FileDrop carries only the single url;
				// otherwise it carries every downloaded path.
				if (isStream)
					obj.SetData (DataFormats.FileDrop, new string[] { url });  
				else
					obj.SetData (DataFormats.FileDrop, urls.ToArray());  

				control.DoDragDrop (obj, DragDropEffects.All);
			} catch (Exception) {
				// ignore
			}
		}


		//=========================== Support Routines ==========================

		public static string CreatePlaylist (List<Article> articles, string newsgroup, string threadName, string threadID, string filename)
		{
			try {
				bool isStream;
				List<string> urls = GetArticleURLs (articles, newsgroup, threadName, threadID, out isStream);
				// Returns null if building the URLs or writing the playlist throws.
				return CreatePlaylist (articles, urls, filename);
			} catch (Exception) {
				return null;
			}
		}


		private static List<string> GetArticleURLs (List<Article> articles, string newsgroup, string threadName, string threadID, out bool isStream)
		{
			// A port of 0 means the server has not been started yet. For three articles where only
			// the first is downloaded, the server is started once at the second, and the result is
			// [path, URL, URL] with isStream true.
			int port = 0;
			isStream = false;
			List<string> urls = new List<string>();

			foreach (Article article in articles) {
				string file = GetDownloadedFile (article);
				if (file == null) {
					isStream = true;
					if (port == 0) {
						VideoServer.Instance.Start();
						port = VideoServer.Instance.GetPort();
					}
					// The whole articles list is passed along with each single article.
					file = FileStreamServlet.Instance.CreateURL (article, newsgroup, threadName, threadID, port, null, articles);
				}
				urls.Add (file);
			}
			return urls;
		}


		private static String GetDownloadedFile (Article article)
		{
			try {
				// A throwing DownloadFile getter counts as not downloaded, so the article is
				// streamed.
				String file = article.DownloadFile;
				if (file != null)
					return file;
			} catch (Exception) {
				// ignore
			}
			return null;
		}


		private static string CreatePlaylist (List<Article> articles, List<string> urls, string filename)
		{
			PLSPlaylistCreator plsCreator = new PLSPlaylistCreator();
			// Relies on urls having the same count and order as articles.
			for (int i = 0; i < articles.Count; i++) {
				Article article = articles[i];
				string url = urls[i];
				plsCreator.AddEntry (url, article.Subject);
			}

			// With no filename, the playlist goes to a temporary file and that path is returned.
			if (filename == null)
				return plsCreator.GetAsTempFile();
			plsCreator.SaveToFile (filename);
			return filename;
		}
	}
}
