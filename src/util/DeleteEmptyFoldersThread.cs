using System;
using System.IO;
using System.Threading;
using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// After a file in the download folder is deleted, removes the folders below it that are left
	/// empty (and untouched for a minute, so a folder made for a starting download stays).
	/// </summary>
	public class DeleteEmptyFoldersThread
	{
		public static readonly DeleteEmptyFoldersThread Instance = new DeleteEmptyFoldersThread();

		private bool pending;
		private bool exit;

		private DeleteEmptyFoldersThread()
		{
		}

		public void Init()
		{
			AppEvents.FileDeleted += delegate(string path)
			{
				lock (this)
				{
					pending = true;
					Monitor.PulseAll(this);
				}
			};
			ThreadUtil.StartThread("DeleteEmptyFolders", Run, Exit);
		}

		public void Exit()
		{
			lock (this)
			{
				exit = true;
				Monitor.PulseAll(this);
			}
		}

		private void Run()
		{
			while (true)
			{
				lock (this)
				{
					while (!pending && !exit)
						Monitor.Wait(this);
					pending = false;
					// the emptied folders are untouched for a minute by then
					DateTime until = DateTime.Now.AddSeconds(61);
					while (!exit && DateTime.Now < until)
						Monitor.Wait(this, until - DateTime.Now);
					if (exit)
						return;
				}
				try
				{
					DirectoryInfo root = new DirectoryInfo(AppConfig.Instance.GetDownloadFolder());
					if (root.Exists)
					{
						foreach (DirectoryInfo dir in root.GetDirectories())
							DeleteEmpty(dir);
					}
				}
				catch (Exception e)
				{
					AppLog.Log("DeleteEmptyFolders", e);
				}
			}
		}

		private static void DeleteEmpty(DirectoryInfo dir)
		{
			foreach (DirectoryInfo sub in dir.GetDirectories())
				DeleteEmpty(sub);
			dir.Refresh();
			if (dir.GetFileSystemInfos().Length == 0 && DateTime.Now - dir.LastWriteTime > TimeSpan.FromMinutes(1))
				dir.Delete();
		}
	}
}
