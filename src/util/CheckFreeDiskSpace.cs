using System;
using System.IO;
using System.Threading;
using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// Checks the free space of the download folder's drive every minute and pauses the downloads
	/// when less than 100 MB are left.
	/// </summary>
	public class CheckFreeDiskSpace
	{
		public static readonly CheckFreeDiskSpace Instance = new CheckFreeDiskSpace();

		private const long MinFreeBytes = 100L * 1024 * 1024;

		private CheckFreeDiskSpace()
		{
		}

		public void Init()
		{
			ThreadUtil.StartThread("@CheckFreeDiskSpace", Run);
		}

		private void Run()
		{
			while (!AppEvents.ClosingApp)
			{
				Check();
				Thread.Sleep(60000);
			}
		}

		private void Check()
		{
			try
			{
				string folder = AppConfig.Instance.GetDownloadFolder();
				if (!Directory.Exists(folder) || AppEvents.IsPaused)
					return;
				// the drive is the one mounted nearest to the folder
				string path = Path.GetFullPath(folder);
				DriveInfo drive = null;
				foreach (DriveInfo d in DriveInfo.GetDrives())
				{
					if (path.StartsWith(d.Name) && (drive == null || d.Name.Length > drive.Name.Length))
						drive = d;
				}
				if (drive == null || drive.AvailableFreeSpace >= MinFreeBytes)
					return;
				AppLog.Log("Disk full, downloads paused: " + folder);
				AppEvents.SetPauseDownloads(true);
				AppEvents.FireAppStatusChanged(this, XResource.Section("Disk Space").GetString("disk_full"));
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}
	}
}
