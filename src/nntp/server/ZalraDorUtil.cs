/*
 * Static helpers that open, rename, join, split and delete filegroups through RpcClient, and that
 * turn exceptions into message boxes. Opening runs on a background thread: CmdOpenThread either
 * reuses an existing tab or fetches the filegroup's articles and metadata, then fills the tab on
 * the main thread. Join and split show an InputTextForm whose callback is a ZalraDorAction. That
 * action runs its RPC on a new thread, with up to three attempts. Deleting one filegroup happens
 * on the calling thread, while deleting several happens in background batches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	public static class ZalraDorUtil
	{
		private static XResource resources = new XResource("Util");

		public static void OpenFilegroup(Control panel, Filegroup thread, FilegroupView view)
		{
			// Thumbnails are allowed only when the requested view is Files, and no download is
			// started.
			OpenFilegroup(panel, thread, view, false, (view == FilegroupView.Files));
		}

		public static void OpenFilegroup(Control panel, Filegroup thread, bool startDownload, bool allowThumbnails)
		{
			OpenFilegroup(panel, thread, FilegroupView.Files, startDownload, allowThumbnails);
		}


		public static void OpenFilegroup(Control panel, Filegroup thread, FilegroupView view, bool startDownload, bool allowThumbnails)
		{
			if (thread == null)
				return;

			// Thumbnails can only promote the Files view to FilesImages, and only when
			// ContainsThumbnails holds.
			if (allowThumbnails && ContainsThumbnails(thread) && (view == FilegroupView.Files))
			{
				view = FilegroupView.FilesImages;
			}
			ThreadUtil.StartThread("OpenFilegroup", new CmdOpenThread(panel, thread, view, startDownload).Run);
		}

		/// <summary>
		/// Carries the open request onto a worker thread. Run performs the RPC there and sends
		/// every tab change back to the main thread.
		/// </summary>
		private class CmdOpenThread
		{
			Control panel;
			Filegroup thread;
			FilegroupView view;
			bool startDownload;

			public CmdOpenThread(Control panel, Filegroup thread, FilegroupView view, bool startDownload)
			{
				this.panel = panel;
				this.thread = thread;
				this.view = view;
				this.startDownload = startDownload;
			}

			public void Run()
			{
				FilegroupTab tab = null;

				long threadID = StringUtil.ToLong(thread.MessageID, 0);
				// A MessageID that does not parse as a number, or parses to 0, ends the request
				// before any tab is touched.
				if (threadID == 0)
					return;

				try
				{
					bool create;
					tab = AppCommandsWindows.Instance.ShowThreadFiles(thread.Newsgroup, thread, thread.Title, view, out create);
					if (tab == null)
						return;

					// create is false when a tab for this filegroup already exists. That tab only
					// switches to the requested view and is not reloaded.
					if (!create)
					{
						ThreadUtilWindows.RunInMainThreadWait(delegate() {
							tab.SelectView(view);
						});

						return;
					}

					// Busy is set before the RPC. The finally block clears it on every path after
					// this point, including failures.
					WinUtil.SetBusy(tab, true);

					Filegroup newThread;
					List<Article> articles;

					using (RpcClient client = new RpcClient(RpcClient.ServerType.FilesUnsynchronized))
					{
						articles = client.GetThreadFiles(threadID, out newThread);

						// The caller's Filegroup object is updated in place, so other holders of
						// it see the new articles and metadata.
						thread.Articles = articles;

						if (newThread != null)
						{
							// A title already set is kept. Only an empty title takes the server's
							// title.
							if (StringUtil.IsEmpty(thread.Title))
							{
								thread.Title = newThread.Title;
							}

							thread.ThreadType = newThread.ThreadType;
							thread.Newsgroup = newThread.Newsgroup;
							thread.NumComments = newThread.NumComments;
							thread.AvgRating = newThread.AvgRating;
							thread.Flags = newThread.Flags;
							thread.Size = newThread.Size;
							thread.FirstDate = newThread.FirstDate;
							thread.LastDate = newThread.LastDate;
							thread.MessageID = newThread.MessageID;
							thread.Upload = newThread.Upload;
							thread.User = newThread.User;
							thread.IsNfo = newThread.IsNfo;
							thread.IsIndex = newThread.IsIndex;
							thread.FilegroupID = newThread.FilegroupID;
						}
					}

					if (StringUtil.IsEmpty(thread.Title))
					{
						// Last fallback for the title: the subject of the first article, if there
						// is one.
						if (articles.Count > 0)
						{
							thread.Title = articles[0].Subject;
						}
					}

					// The tab may have been closed while the RPC ran. In that case nothing is
					// opened.
					if (tab.IsDisposed)
						return;

					ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate()
					{
						tab.Open(thread.Newsgroup, thread, view);
						ZalraDor.Instance.SetTabTitle(tab, thread.Title);
						ZalraDor.Instance.SetTabIcon(tab, Images.Get(NntpUtil.GetThreadIcon(thread, false, true)));
					});

					if (startDownload)
					{
						NntpApp.nntp.autodl.AutoDownloadManagerWindows.AddThread(thread, NntpApp.nntp.autodl.FailedStartAction.SetStateError);
					}
				}
				catch (Exception e)
				{
					// Errors are reported against the caller's panel. Error falls back to the main
					// window when the panel is null.
					Error(panel, e);
				}
				finally
				{
					if (tab != null)
					{
						WinUtil.SetBusy(tab, false);
					}
				}
			}
		}

		private static bool ContainsThumbnails(Filegroup thread)
		{
			if (thread == null)
				return false;

			// Needs both the thumbnails flag and a ThreadType of 0 or 1.
			return (thread.FlagContainsThumbnails && (thread.ThreadType == 1 || thread.ThreadType == 0));
		}

		public static void OpenThread(Control panel, Filegroup thread, bool allowThumbails)
		{
			OpenFilegroup(panel, thread, false, allowThumbails);
		}

		private static bool HasNewsgroupThumbnails(string newsgroup)
		{
			if (StringUtil.IsEmpty(newsgroup))
				return false;

			{
				Newsgroup ng = NewsgroupList.AllGroups.Find(newsgroup);
				if (ng != null)
					return ng.Thumbnails;
			}

			{
				Newsgroup ng = NewsgroupList.Subscribed.Find(newsgroup);
				return (ng != null ? ng.Thumbnails : false);
			}
		}

		/// <summary>
		/// Base for actions passed to an InputTextForm as callbacks. Run stores the name and
		/// returns at once. Run_2 then tries up to NumRetries times on a new thread, each attempt
		/// with a fresh Files RpcClient. The first attempt that does not throw is logged and ends
		/// the loop. Each exception is logged with the error flag, followed by a 30 second wait, so
		/// three failures take about 90 seconds.
		/// </summary>
		abstract class ZalraDorAction
		{
			const int NumRetries = 3;

			string name;

			protected abstract bool _Run(RpcClient client, string name);

			public bool Run(string name)
			{
				this.name = name;
				ThreadUtil.StartThread("ZalraDorAction", Run_2);
				// Returns true before the RPC has run, so the form cannot learn whether the action
				// succeeded.
				return true;
			}

			void Run_2()
			{
				for (int i=0; i < NumRetries; i++)
				{
					try
					{
						using (RpcClient client = new RpcClient(RpcClient.ServerType.Files))
						{
							_Run(client, this.name);
							ActionLog.Add(GetType().Name, this.name, false);

							break;
						}
					}
					catch (Exception e)
					{
						ActionLog.Add(GetType().Name, this.name + ": " + e.Message, true);
						System.Threading.Thread.Sleep(new TimeSpan(0, 0, 30));
					}
				}
			}
		}

		/// <summary>
		/// A null panel falls back to the main window. RpcException code 12 shows
		/// InfoMultipleTestAccountForm instead of a message, even if the panel is disposed.
		/// Otherwise the text is chosen by exception type: connect failure, RPC error with its
		/// message, or the chat message. Any other exception gets the timeout text. Failures while
		/// showing the message are swallowed.
		/// </summary>
		public static void Error(Control panel, Exception e)
		{
			if (panel == null)
				panel = ZalraDor.Instance;

			try
			{
				if (e is RpcException)
				{
					int errorCode = ((RpcException)e).ErrorCode;
					if (errorCode == 12)
					{
						using (InfoMultipleTestAccountForm dlg = new InfoMultipleTestAccountForm())
						{
							dlg.ShowDialog();
						}
						return;
					}
				}

				if (panel.IsDisposed)
					return;

				string text;

				if (e is RpcConnectException)
				{
					text = GetErrorConnect();
				}
				else if (e is RpcException)
				{
					text = resources.GetString("error") + " " + e.Message;
				}
				else if (e is nntp.chat.ChatException)
				{
					text = e.Message;
				}
				else
				{
					text = GetErrorTimeout();
				}

				MessageBox.Show(panel, text, resources.GetString("error_title"));
			}
			catch (Exception)
			{
			}
		}

		public static string GetErrorConnect()
		{
			// Each "$" in the resource string becomes a line break before the app name is filled
			// in.
			return resources.TranslateAppName(resources.GetString("connect_err").Replace("$", "\n"), false);
		}

		public static string GetErrorTimeout()
		{
			return resources.TranslateAppName(resources.GetString("timeout_err").Replace("$", "\n"), false);
		}

		public static void RenameThread(Filegroup thread)
		{
			RenameThread(thread, null);
		}

		public static void RenameThread(Filegroup thread, ThreadRenamedDlg threadRenamed)
		{
			if (thread == null)
				return;

			// Returns without any message when renaming is not permitted.
			if (!ServerPermission.FilegroupRenameAllowed)
				return;

			try
			{
				RenameThreadForm form = new RenameThreadForm(thread, threadRenamed);
				form.Show();
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		public static void JoinThreads(List<Filegroup> threads)
		{
			// Joining needs at least two filegroups. The largest by Size supplies the default name
			// shown in the form.
			if (threads.Count <= 1)
				return;

			Filegroup bigThread = GetBiggestThread(threads);

			InputTextForm form = new InputTextForm(
				resources.GetString("jointhread"),
				resources.GetString("jointhread_name"),
				bigThread.Title,
				(new JoinThreadAction(threads)).Run
			);
			form.Show();
		}

		class JoinThreadAction : ZalraDorAction
		{
			long[] threadIDs;
			string newsgroup;

			public JoinThreadAction(List<Filegroup> threads)
			{
				// Copies the list so the caller's order is left unchanged. Sorting by SortCount
				// and then reversing puts the IDs in descending SortCount order.
				threads = new List<Filegroup>(threads);
				threads.Sort(new Filegroup.SortCount());
				threads.Reverse();

				this.threadIDs = new long[threads.Count];
				for (int i = 0; i < threads.Count; i++)
				{
					this.threadIDs[i] = threads[i].FilegroupID;
				}

				if (threads.Count > 0)
					newsgroup = threads[0].Newsgroup;
			}

			protected override bool _Run(RpcClient client, string name)
			{
				if (StringUtil.IsEmpty(name))
					return false;

				client.JoinThreads(threadIDs, name);

				return true;
			}
		}

		static Filegroup GetBiggestThread(List<Filegroup> threads)
		{
			Filegroup thread = null;
			foreach (Filegroup t in threads)
			{
				// The strict comparison keeps the first of equal sizes. For sizes 5, 9, 9 the
				// first 9 is returned.
				if (thread == null || t.Size > thread.Size)
				{
					thread = t;
				}
			}

			return thread;
		}

		public static void DeleteThread(Filegroup thread)
		{
			if (thread == null)
				return;

			if (MessageBox.Show(ZalraDor.Instance, resources["delthread", thread.Title], resources["delthread_title"], MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				try
				{
					// The delete RPC runs on the calling thread. The filegroup is marked deleted
					// locally only after the RPC returns.
					using (RpcClient client = new RpcClient(RpcClient.ServerType.Files))
					{
						client.DeleteThread(thread.FilegroupID);
					}

					AdminDeleteFileStatus.Instance.SetFilegroupDeleted(thread);

					AppEvents.FireStatusChanged();
				}
				catch (Exception e)
				{
					MessageBox.Show(ZalraDor.Instance, resources.GetString("error") + " " + e.Message, resources.GetString("error_title"));
				}
			}
		}

		public static void DeleteThreads(List<Filegroup> threads)
		{
			if (threads == null || threads.Count == 0)
				return;

			// A single filegroup goes through DeleteThread and its own confirmation text.
			if (threads.Count == 1)
			{
				DeleteThread(threads[0]);
				return;
			}

			if (MessageBox.Show(ZalraDor.Instance, resources["delthreads", threads.Count], resources["delthreads_title"], MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				ThreadUtil.StartThread("DeleteFilegroups", delegate() {
					try
					{
						using (RpcClient client = new RpcClient(RpcClient.ServerType.Files))
						{
							// Works in batches of 1000, so 2500 filegroups become batches of 1000,
							// 1000 and 500. Each batch is marked deleted after its RPC. A failure
							// stops the remaining batches, while earlier batches stay marked.
							foreach (List<Filegroup> part in ListUtil.Split<Filegroup>(threads, 1000))
							{
								long[] IDs = new long[part.Count];
								for (int i = 0; i < part.Count; i++)
								{
									IDs[i] = part[i].FilegroupID;
								}

								client.BatchDeleteThread(IDs);

								foreach (Filegroup filegroup in part)
								{
									AdminDeleteFileStatus.Instance.SetFilegroupDeleted(filegroup);
								}
							}
						}
					}
					catch (Exception e)
					{
						ThreadUtilWindows.RunInMainThreadWait(delegate() {
							MessageBox.Show(WinUtil.MainWindow.GetForm(), resources.GetString("error") + " " + e.Message, resources.GetString("error_title"));
						});
					}

					// Status changed is fired whether or not a batch failed.
					ThreadUtilWindows.RunInMainThreadWait(delegate() {
						AppEvents.FireStatusChanged();
					});
				});
			}
		}

		public static void SplitThread(List<Article> articles)
		{
			if (articles.Count == 0)
				return;

			List<long> articleIDs = new List<long>();
			long threadID = 0;
			// Only ServerArticle entries count. threadID is taken from the last one found.
			foreach (Article a in articles)
			{
				if (a is ServerArticle)
				{
					ServerArticle file = (ServerArticle)a;
					threadID = file.ThreadID;
					articleIDs.Add(file.FileID);
				}
			}

			if (articleIDs.Count == 0 || threadID == 0)
				return;

			long[] fileIDs = articleIDs.ToArray();

			// The default title and the newsgroup come from articles[0], whether or not that
			// article is a ServerArticle.
			string title = SubjectToTitle.Convert(articles[0].Subject);
			string newsgroup = articles[0].Newsgroup;
			
			InputTextForm form = new InputTextForm(
				resources.GetString("splitthread"),
				resources.GetString("splitthread_name"),
				title,
				(new SplitThreadAction(threadID, fileIDs, newsgroup, articles)).Run
			);
			
			form.Show();
		}

		class SplitThreadAction : ZalraDorAction
		{
			long threadID;
			long[] fileIDs;
			string newsgroup;
			List<Article> articles;

			public SplitThreadAction(long threadID, long[] fileIDs, string newsgroup, List<Article> articles)
			{
				this.threadID = threadID;
				this.fileIDs = fileIDs;
				this.newsgroup = newsgroup;
				this.articles = articles;
			}

			protected override bool _Run(RpcClient client, string name)
			{
				if (StringUtil.IsEmpty(name))
					return false;

				client.SplitThread(threadID, fileIDs, name);

				// After a successful split, the local articles are blanked: empty subject and
				// author, and size 0.
				foreach (Article a in articles)
				{
					a.Subject = "";
					a.Size = 0;
					a.Author = "";
				}

				return true;
			}
		}
	}
}
