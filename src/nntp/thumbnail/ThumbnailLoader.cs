using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.thumbnail
{
	/// <summary>
	/// Loads one page of thumbnails on its own thread and hands them to the panel on the panel's
	/// thread: first the page links, then the thumbnails in small batches as they arrive.
	/// </summary>
	public abstract class ThumbnailLoader
	{
		public delegate void FinishedDlg(ThumbnailLoader loader, bool isCanceled);

		private const int BatchSize = 8;

		public volatile bool Canceled;

		private FinishedDlg finished;
		private bool isFinished;
		private IThumbnailPanel panel;
		private int page;
		private int perPage;
		private int total;
		private bool pagesSet;
		private List<Thumbnail> pending = new List<Thumbnail>();

		/// <summary>
		/// A handler added after loading has ended is called at once, so it is never missed.
		/// </summary>
		public event FinishedDlg Finished
		{
			add
			{
				bool done;
				lock (this)
				{
					finished += value;
					done = isFinished;
				}
				if (done)
					value(this, Canceled);
			}
			remove
			{
				lock (this)
				{
					finished -= value;
				}
			}
		}

		protected ThumbnailLoader(IThumbnailPanel panel, int page)
		{
			this.panel = panel;
			this.page = page;
		}

		/// <summary>
		/// Called by the subclass once its own fields are set.
		/// </summary>
		protected void Start()
		{
			ThreadUtil.StartThread("ThumbnailLoader", new ThreadStart(Run));
		}

		/// <summary>
		/// Asks the backend for the thumbnails from offStart up to offEnd.
		/// </summary>
		protected abstract void Load(int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg);

		private void Run()
		{
			try
			{
				perPage = Math.Max(1, AppConfig.Instance.GetThumbnailsPerPage());
				Load((page - 1) * perPage, page * perPage, ref total, new ReceiveThumbnailDlg(Receive));
				Flush();
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			finally
			{
				FinishedDlg handler;
				lock (this)
				{
					isFinished = true;
					handler = finished;
				}
				if (handler != null)
					handler(this, Canceled);
			}
		}

		private bool Receive(object param, Thumbnail thumbnail, int total)
		{
			this.total = total;
			if (thumbnail != null && thumbnail.IsContent)
				pending.Add(thumbnail);
			if (pending.Count >= BatchSize)
				Flush();
			return !Canceled;
		}

		private void Flush()
		{
			if (Canceled)
				return;
			List<Thumbnail> list = pending;
			pending = new List<Thumbnail>();
			ThreadUtilWindows.RunInMainThreadWait(panel.GetControl(), delegate
			{
				if (Canceled)
					return;
				if (!pagesSet)
				{
					pagesSet = true;
					panel.SetupPages(page, (total + perPage - 1) / perPage, total);
				}
				if (list.Count > 0)
					panel.AddThumbnails(list);
			});
		}
	}
}
