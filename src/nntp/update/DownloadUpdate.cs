/*
 * Downloads an application update on a background thread and reports through four events. Start
 * stores the mode and launches Run. Run asks the update server for the setup bytes, writes them
 * into the download folder, and raises NotFound, Finished or Error. Cancel only sets a flag. That
 * flag is checked before each step and before each event, so after a cancel no further events fire
 * and InstallUpdate does nothing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp.update
{
	/**
	 * Downloads an update
	 */
	public class DownloadUpdate
	{
		private UpdateProgressDlg progress;
		public event UpdateProgressDlg Progress
		{
			// Synchronized add/remove lock on the instance, so handlers can be attached from any
			// thread while the worker runs.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.progress += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.progress -= value;
			}
		}
		private UpdateFinishedDlg finished;
		public event UpdateFinishedDlg Finished
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.finished += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.finished -= value;
			}
		}
		private UpdateErrorDlg error;
		public event UpdateErrorDlg Error
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.error += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.error -= value;
			}
		}
		private UpdateNotFoundDlg notFound;
		public event UpdateNotFoundDlg NotFound
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.notFound += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.notFound -= value;
			}
		}
		private UpdateVersionInfo info;
		private string setupPath;
		/// <summary>
		/// Volatile because Cancel runs on the caller's thread while Run and MyProgress read the
		/// flag on the worker thread.
		/// </summary>
		private volatile bool canceled;
		private UpdateCheckMode mode;

		public DownloadUpdate()
		{
		}

		public void Start(UpdateCheckMode mode)
		{
			this.mode = mode;
			ThreadUtil.StartThread("DownloadUpdate", new ThreadStart(Run));
		}

		public void Cancel()
		{
			canceled = true;
		}

		private void Run()
		{
			try
			{
				Program.SetLanguage();

				if (canceled)
				{
					return;
				}

				byte[] setup = null;
				using (RpcClient updateClient = new RpcClient(RpcClient.ServerType.Update))
				{
					// info is filled through the out parameter, and also by MyProgress during the
					// transfer, so an Error raised later can still pass the version that was being
					// fetched.
					setup = updateClient.UpdateDownload(new UpdateProgressDlg(MyProgress), mode, out this.info);
				}

				// A missing version info or missing data is reported as "not found" rather than as
				// an error.
				if (this.info == null || setup == null)
				{
					// not found
					if (notFound != null && !canceled)
					{
						notFound.Invoke();
					}
					return;
				}

				if (canceled)
				{
					return;
				}

				// setupPath is set before Finished fires, so a Finished handler can call
				// InstallUpdate right away.
				setupPath = WriteSetupToFile(setup, info);

				if (finished != null && !canceled)
				{
					finished.Invoke(info);
				}
			}
			catch (Exception e)
			{
				// Handlers are skipped after a cancel, but the exception is still logged.
				if (error != null && !canceled)
				{
					error.Invoke(info, e);
				}

				AppLog.Log("Update", e);
			}
		}

		private void MyProgress(UpdateVersionInfo info, int percent)
		{
			this.info = info;
			if ((progress != null) && !canceled)
			{
				progress.Invoke(info, percent);
			}
		}

		/**
		 * Called from GUI
		 */
		public void InstallUpdate()
		{
			// Does nothing unless the download completed and was written to disk and no cancel
			// happened.
			if (!canceled && setupPath != null)
			{
				PlatformSpecific.Instance.InstallSetup(setupPath);
			}
		}

		private string WriteSetupToFile(byte[] setupData, UpdateVersionInfo info)
		{
			// The name is the app link text plus "Setup_" and the version, checked by
			// CheckFilename, plus the platform's setup extension. For version 2.1 that gives the
			// app link text followed by "Setup_2.1" and the extension.
			string path = SecurityUtil.CheckFilename(Partner.Instance.GetAppNameLink() + "Setup_" + info.Version, true)
				+ PlatformSpecific.Instance.GetSetupFileExtension();
			string fullpath = Path.Combine(AppConfig.Instance.GetDownloadFolder(), path);
			FileUtil.SaveBytesToFile(setupData, fullpath);
			return fullpath;
		}
	} // class
} // ns
