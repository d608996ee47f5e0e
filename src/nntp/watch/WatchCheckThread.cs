/*
 * A singleton that polls the server in the background for watch results and opens the results
 * window when there are any. The constructor starts the polling thread only under the Windows GUI.
 * Init exists only to force creation of the static instance. Run waits 10 seconds, then checks
 * once an hour. After an unexpected error it logs and retries a minute later. Thread abort or
 * interrupt ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.watch
{
	public class WatchCheckThread
	{
		public static WatchCheckThread Instance = new WatchCheckThread();

		private delegate void OpenWatchResultsDlg(List<WatchResult> list, bool onlyNew, bool flash);

		private WatchCheckThread()
		{
			if (PlatformSpecific.Instance.IsWindowsGUI)
			{
				ThreadUtil.StartThread("WatchCheck", new ThreadStart(Run));
			}
		}

		public void Init()
		{
			//empty, just to start instance	
		}

		private void Run()
		{
			// Initial delay before the first check.
			Thread.Sleep(new TimeSpan(0, 0, 10));

			while (true)
			{
				try
				{
					CheckNewResults();
					Thread.Sleep(new TimeSpan(0, 60, 0));
				}
				catch (ThreadAbortException)
				{
					break;
				}
				catch (ThreadInterruptedException)
				{
					break;
				}
				catch (Exception e)
				{
					AppLog.Log(e);
					// After an error, the next attempt comes one minute later instead of one hour
					// later.
					Thread.Sleep(new TimeSpan(0, 1, 0));
				}
			}
		}

		private void CheckNewResults()
		{
			try
			{
				List<WatchResult> list;
				if (AppConfig.Instance.IsAccountConfigured() == true)
				{
					// Polling is skipped while the results window is open, and also when no
					// account is configured.
					if (WatchResultsForm.Instance == null)
					{
						using (RpcClient client = new RpcClient())
						{
							list = client.WatchResults(true, true);
						}

						if (list.Count != 0)
						{
							if (!ZalraDor.Instance.IsDisposed)
							{
								// BeginInvoke returns without waiting, so the poller does not
								// block on the main window.
								ZalraDor.Instance.BeginInvoke(new OpenWatchResultsDlg(AppCommandsWindows.Instance.OpenWatchResults), list, true, true);
							}
						}
					}
				}
			}
			catch (ThreadInterruptedException)
			{
				// Rethrown so that Run can leave its loop.
				throw;
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}
	}
}
