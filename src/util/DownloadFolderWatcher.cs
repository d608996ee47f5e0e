using System;
using System.IO;
using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// Watches the download folder: a deleted file fires FileDeleted, a new or renamed one
	/// DownloadFolderChanged. Init again for another folder.
	/// </summary>
	public class DownloadFolderWatcher
	{
		public static readonly DownloadFolderWatcher Instance = new DownloadFolderWatcher();

		private FileSystemWatcher watcher;

		private DownloadFolderWatcher()
		{
		}

		public void Init(string folder)
		{
			lock (this)
			{
				if (watcher != null)
				{
					watcher.Dispose();
					watcher = null;
				}
				if (!Directory.Exists(folder))
					return;
				watcher = new FileSystemWatcher(folder);
				watcher.IncludeSubdirectories = true;
				watcher.Deleted += delegate(object sender, FileSystemEventArgs e) { AppEvents.FireFileDeleted(e.FullPath); };
				watcher.Created += delegate(object sender, FileSystemEventArgs e) { AppEvents.FireDownloadFolderChanged(); };
				watcher.Renamed += delegate(object sender, RenamedEventArgs e) { AppEvents.FireDownloadFolderChanged(); };
				watcher.EnableRaisingEvents = true;
			}
		}
	}
}
