using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.nntp.audio;
using NntpApp.nntp.autodl;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.task;
using NntpApp.util;
using NntpApp.util.bass;

namespace NntpApp.nntp
{
	//*************************************************************
	//** AppEvents
	//*************************************************************
	//--- GroupSelected - [ Event ] - Called when user select a newsgroup in UI
	//--- GroupUnselected - [ Event ] - Called when user deselect a newsgroup in UI
	//--- FileDownloaded - [ Event ] - Called when a file is downloaded
	//--- ThreadSelected - [ Event ] - Called when user select a thread in UI
	//--- ThreadSelectedInfo - [ Event ] - Called when user select a thread in UI
	//--- ThreadUpdated - [ Event ] - Called when temporary thread is completed
	//--- QueueUpdated - [ Event ] - Called when download queue changed ( Added, removed or finished files )
	//--- StatusChanged - [ Event ] - Called when download count changes
	//--- ServerListChanged - [ Event ] - Called when server list changes
	//--- SubscribedChanged - [ Event ] - Called when subscribed list changes
	//--- FailedDownload - [ Event ] - Called when a file failed to download
	//--- HeaderDownloadChanged - [ Event ] - Called when headers are downloaded from a server
	//--- ConfigChanged - [ Event ] - Called when a setting changes
	//--- FileDeleted - [ Event ] - Called when a file is deleted
	//--- ClientUpdated - [ Event ] - Called when the client is detected as outdated
	//--- GroupCategoriesChanged - [ Event ] - Called when group categories are changed
	//--- DownloadFolderChanged - [ Event ] - Called when folders are changed
	//--- AccountChanged - [ Event ] - Called when username or password changes
	//--- PauseChanged - [ Event ] - notify ui form that Pause has been clicked
	//--- FlatrateChanged - [ Event ] - notify ui that flatrate has changed
	//--- PartnerInfoChanged - [ Event ] - notify ui that partner info has changed
	//--- AppStatusChanged
	public static class AppEvents
	{
		// Whether to fire ThreadUpdated
		public static bool EnableThreadUpdated = true;
		
		// Objects need to be locked to only let one thread run the init/exit code
		private static readonly object syncInit = new object();
		
		// Whether init/exit code has been initialized
		private static bool isInit = false;
		private static bool isExit = false;
		
		/// <summary>
		/// True when app is closing
		/// </summary>
		public static volatile bool ClosingApp = false;
		
		// Currently selected group
		public static Newsgroup CurrentGroup = null;

		// Events
		public static event GroupSelectedHandler GroupSelected;
		public static event GroupUnselectedHandler GroupUnselected;
		public static event FileDownloadedHandler FileDownloaded;
		public static event ThreadSelectedHandler ThreadSelected;
		public static event ThreadSelectedInfoHandler ThreadSelectedInfo;
		public static event ThreadUpdatedHandler ThreadUpdated;
		public static event QueueUpdatedHandler QueueUpdated;
		public static event StatusChangedHandler StatusChanged;
		public static event ServerListChangedHandler ServerListChanged = null;
		public static event SubscribedChangedHandler SubscribedChanged = null;
		public static event FailedDownloadHandler FailedDownload = null;
		public static event HeaderDownloadChangedHandler HeaderDownloadChanged = null;
		public static event ConfigChangedHandler ConfigChanged = null;
		public static event FileDeletedHandler FileDeleted = null;
		public static event ClientUpdatedHandler ClientUpdated = null;
		public static event GroupCategoriesChangedHandler GroupCategoriesChanged = null;
		public static event DownloadFolderChangedHandler DownloadFolderChanged = null;
		public static event AccountChangedHandler AccountChanged = null;
		public static event PauseChangedHandler PauseChanged = null;
		public static event FlatrateChangedHandler FlatrateChanged = null;
		public static event PartnerInfoChangedHandler PartnerInfoChanged = null;
		public static event WebserverSettingsChangedHandler WebserverSettingsChanged = null;
		public static event AccountStatusChangedHandler AccountStatusChanged = null;
		public static event AudioPlayerModeChangedHandler AudioPlayerModeChanged = null;
		public static event AudioPlayerStatusChangedHandler AudioPlayerStatusChanged = null;
		public static event AppStatusChangedHandler AppStatusChanged = null;
		public static event AppError AppError = null;
		public static GetRpcServerForTypeHandler GetRpcServerForType = null;
		public static event RpcServerConnectFailedHandler RpcServerConnectFailed = null;
		
		/// <summary>
		/// Fire GroupSelected event
		/// </summary>
		public static void FireGroupSelected(Newsgroup group)
		{
			if (GroupSelected != null)
			{
				// Handlers run before CurrentGroup is updated, so during GroupSelected
				// CurrentGroup still holds the previous group.
				GroupSelected(group);
			}
			
			// Store for later use
			CurrentGroup = group;
		}
		
		/// <summary>
		/// Fire GroupUnselected event
		/// </summary>
		public static void FireGroupUnselected()
		{
			if (GroupUnselected != null)
			{
				// CurrentGroup is cleared only after handlers run, so they can still read the
				// group being deselected.
				GroupUnselected();
			}

			// Store for later use
			CurrentGroup = null;
		}
		
		/// <summary>
		/// Fire FileDownloaded event
		/// </summary>
		public static void FireFileDownloaded(String path)
		{
			if (FileDownloaded != null)
			{
				FileDownloaded(path);
			}
		}
		
		/// <summary>
		/// Fire ThreadUpdated event
		/// </summary>
		public static void FireThreadUpdated(String threadID)
		{
			if (ThreadUpdated != null && EnableThreadUpdated)
			{
				ThreadUpdated(threadID);
			}
		}
		
		/// <summary>
		/// Fire QueueUpdated event
		/// </summary>
		public static void FireQueueUpdated()
		{
			// QueueUpdated is not gated by EnableThreadUpdated, so turning that flag off leaves
			// queue notifications active.
			if (QueueUpdated != null)
			{
				QueueUpdated();
			}
		}
		
		/// <summary>
		/// Fire ThreadSelected event
		/// </summary>
		public static void FireThreadSelected(String groupName, Filegroup thread)
		{
			if (ThreadSelected != null)
			{
				ThreadSelected(groupName, thread);
			}
		}
		
		/// <summary>
		/// Fire ThreadSelectedInfo event
		/// </summary>
		public static void FireThreadSelectedInfo(String groupName, Filegroup thread, ThreadAnalyser info)
		{
			if (ThreadSelectedInfo != null)
			{
				ThreadSelectedInfo(groupName, thread, info);
			}
		}
		
		/// <summary>
		/// Fire HeaderDownloadChanged event
		/// </summary>
		public static void FireHeaderDownloadChanged()
		{
			if (HeaderDownloadChanged != null)
			{
				HeaderDownloadChanged();
			}
		}
		
		/// <summary>
		/// Fire StatusChanged event
		/// </summary>
		public static void FireStatusChanged()
		{
			if (StatusChanged != null)
			{
				StatusChanged();
			}
		}
		
		/// <summary>
		/// Fire ServerListChanged event
		/// </summary>
		public static void FireServerListChanged()
		{
			if (ServerListChanged != null)
			{
				ServerListChanged();
			}
		}
		
		/// <summary>
		/// Fire SubscribedChanged event
		/// </summary>
		public static void FireSubscribedChanged()
		{
			if (SubscribedChanged != null)
			{
				SubscribedChanged();
			}
		}
		
		/// <summary>
		/// Fire FailedDownload event
		/// </summary>
		public static void FireFailedDownload(TaskDownload task)
		{
			if (FailedDownload != null)
			{
				FailedDownload(task);
			}
		}
		
		/// <summary>
		/// Fire ConfigChanged event
		/// </summary>
		public static void FireConfigChanged()
		{
			if (ConfigChanged != null)
			{
				ConfigChanged();
			}
		}
		
		/// <summary>
		/// Fire FileDeleted event
		/// </summary>
		public static void FireFileDeleted(String path)
		{
			if (FileDeleted != null)
			{
				FileDeleted(path);
			}
		}
		
		/// <summary>
		/// Fire ClientUpdated event
		/// </summary>
		public static void FireClientUpdated(String newsgroup)
		{
			if (ClientUpdated != null)
			{
				ClientUpdated(newsgroup);
			}
		}
		
		/// <summary>
		/// Fire GroupCategoriesChanged event
		/// </summary>
		public static void FireGroupCategoriesChanged()
		{
			if (GroupCategoriesChanged != null)
			{
				GroupCategoriesChanged();
			}
		}
		
		/// <summary>
		/// Fire DownloadFolderChanged event
		/// </summary>
		public static void FireDownloadFolderChanged()
		{
			if (DownloadFolderChanged != null)
			{
				DownloadFolderChanged();
			}
		}
		
		/// <summary>
		/// Fire AccountChanged event
		/// </summary>
		public static void FireAccountChanged()
		{
			if (AccountChanged != null)
			{
				AccountChanged();
			}
		}
		
		/// <summary>
		/// Fire FlatrateChanged event
		/// </summary>
		public static void FireFlatrateChanged()
		{
			if (FlatrateChanged != null)
			{
				FlatrateChanged();
			}
		}
		
		/// <summary>
		/// Fire PartnerInfoChanged event
		/// </summary>
		public static void FirePartnerInfoChanged()
		{
			if (PartnerInfoChanged != null)
			{
				PartnerInfoChanged();
			}
		}
		
		/// <summary>
		/// Fire WebserverSettingsChanged event
		/// </summary>
		public static void FireWebserverSettingsChanged()
		{
			if (WebserverSettingsChanged != null)
			{
				WebserverSettingsChanged();
			}
		}

		/// <summary>
		/// Fire AccountStatusChanged event
		/// </summary>
		public static void FireAccountStatusChanged(AccountStatusEnum status,
			long bytesLeft, bool canRename)
		{
			if (AccountStatusChanged != null)
			{
				AccountStatusChanged(status, bytesLeft, canRename);
			}
		}

		/// <summary>
		/// Fire AudioPlayerModeChanged event
		/// </summary>
		public static void FireAudioPlayerModeChanged(AudioPlayerObject audio)
		{
			if (AudioPlayerModeChanged != null)
			{
				AudioPlayerModeChanged(audio);
			}
		}

		/// <summary>
		/// Fire AudioPlayerStatusChanged event
		/// </summary>
		public static void FireAudioPlayerStatusChanged(AudioPlayerInfo info)
		{
			if (AudioPlayerStatusChanged != null)
			{
				AudioPlayerStatusChanged(info);
			}
		}

		/// <summary>
		/// Fire AppStatusChanged event
		/// </summary>
		public static void FireAppStatusChanged(Object sender, String text)
		{
			if (AppStatusChanged != null)
			{
				AppStatusChanged(sender, text);
			}
		}

		/// <summary>
		/// Fire RpcServerConnectFailed event
		/// </summary>
		public static void FireRpcServerConnectFailed(String server, int port)
		{
			if (RpcServerConnectFailed != null)
			{
				RpcServerConnectFailed(server, port);
			}
		}

		/// <summary>
		/// Fire AppError event
		/// </summary>
		public static void Error(Exception e)
		{
			if (AppError != null)
			{
				AppError(e);
			}
		}

		private static bool pauseDownloads = false;
		private static readonly object syncPause = new object();

		/// <summary>
		/// Specifies whether downloads should be paused
		/// </summary>
		public static void SetPauseDownloads(bool pause)
		{
			// Use the sync object in case a background thread is currently checking this
			lock (AppEvents.syncPause)
			{
				// Setting the same state again returns early, so PauseChanged fires only on a real
				// change.
				if (pause == AppEvents.pauseDownloads)
				{
					// Nothing to do here
					return;
				}

				// Store it
				AppEvents.pauseDownloads = pause;

				// Only a resume pulses waiters; pausing needs no wake-up because waiters recheck
				// the flag in a loop.
				if (!pause)
				{
					// Unblock any waiting thread
					System.Threading.Monitor.PulseAll(syncPause);
				}
			}

			// Notify the rest
			if (PauseChanged != null)
			{
				// Raised outside the lock so handlers cannot deadlock against threads waiting in
				// BlockWhenDownloadsPaused.
				PauseChanged(pause);
			}
		}
		
		/// <summary>
		/// Negates the current state of pauseDownloads
		/// </summary>
		/// <returns>True if new state is paused</returns>
		public static bool TogglePauseDownloads()
		{
			// Read and set are two separate lock sections, so a concurrent SetPauseDownloads
			// between them can make the returned state stale.
			bool newState = !IsPaused;
			
			SetPauseDownloads(newState);
			
			return newState;
		}

		/// <summary>
		/// True if downloads are currently paused
		/// </summary>
		public static bool IsPaused
		{
			get
			{
				bool paused = false;

				// Use a lock so we don't get incorrect values
				lock (syncPause)
				{
					paused = AppEvents.pauseDownloads;
				}

				return paused;
			}
		}

		/// <summary>
		/// If downloads are paused, block the calling thread until they
		/// are resumed, rechecking the state at least once a second
		/// </summary>
		public static void BlockWhenDownloadsPaused()
		{
			// Use the object as a lock
			lock (syncPause)
			{
				// Loop so we can recheck for spurious wakeups
				while (AppEvents.pauseDownloads)
				{
					// Wait here until notified that it's allowed to proceed
					System.Threading.Monitor.Wait(syncPause, 1000);
				}
				// AppEvents.pauseDownloads was false - return
			}
		}

		/// <summary>
		/// Delete unused files and directories in cache folder
		/// </summary>
		private static void CleanupCacheFolder()
		{
			try
			{
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.IO.Path.Combine(Program.CfgPath, "cache"));

				if (dir.Exists == false)
				{
					dir.Create();
				}
				else
				{
					_CleanupCacheFolder(dir, true);
				}
			}
			catch (Exception e)
			{
				AppLog.Log("Cleanup cache folder", e);
			}
		}

		private static void _CleanupCacheFolder(System.IO.DirectoryInfo dir, bool isRoot)
		{
			foreach (System.IO.FileInfo file in dir.GetFiles())
			{
				// Files last written 30 or more days ago are removed; a failed delete is ignored
				// so one locked file does not stop the sweep.
				if ((DateTime.Now - file.LastWriteTime).TotalDays >= 30)
				{
					try { file.Delete(); }
					catch { }
				}
			}

			// Recursion runs before the empty check so a subfolder emptied by its own cleanup can
			// itself be removed in the same pass.
			foreach (System.IO.DirectoryInfo subDir in dir.GetDirectories())
			{
				_CleanupCacheFolder(subDir, false);
			}

			// Delete empty directories
			if (isRoot == false && dir.GetFiles().Length == 0 && dir.GetDirectories().Length == 0)
			{
				dir.Delete();
			}
		}

		/// <summary>
		/// Init functions called when app starts
		/// </summary>
		/// <returns>False if init has already been called</returns>
		public static bool Init(params ThreadStart[] initFunctions)
		{
			try
			{
				// isInit is set before any step runs, so a failing Init is never retried by a
				// second call.
				lock (syncInit)
				{
					// Don't allow this function to run twice
					if (isInit)
					{
						return false;
					}
					isInit = true;

					List<ThreadStart> functions = new List<ThreadStart>();


					// ------------------------------------------
					// Add generic init functions
					functions.AddRange(new ThreadStart[] {
						() => AppLog.OpenLogFile(),
						() => NewsServerList.Instance.Init(),
						() => TaskManager.Instance.Init(),
						() => TaskDownloadScheduler.Instance.Init(),
						() => DownloadHistory.Instance.Init(),
						() => NewsgroupList.AllGroups.Init(),
						() => AccountStatusUpdater.Instance.Init(),
						() => Settings.MaxConnections = AppConfig.Instance.GetNntpConnections(),
						() => CleanupCacheFolder(),
						() => ServerStatus.Instance.Init(),
						() => NntpConnectionPool.Instance.Init(),
					});

					// ------------------------------------------

					// Add the functions passed in
					if (initFunctions != null)
					{
						// Caller-supplied steps run after the built-in ones, so they can rely on
						// the core services being initialized.
						functions.AddRange(initFunctions);
					}

					// Start running
					Run(functions);

				}
			}
			catch (Exception err)
			{
				AppLog.Log("Init", err);
			}

			// Also returns true when an exception was caught, so true means only that this was the
			// first call.
			return true;
		}

		/// <summary>
		/// Exit functions called when app exits
		/// </summary>
		/// <returns>False if exit has already been called</returns>
		public static bool Exit(params ThreadStart[] exitFunctions)
		{
			// Prevent the exit code from being run twice
			lock (syncInit)
			{
				try
				{
					// Don't allow this function to run twice
					if (isExit)
					{
						return false;
					}

					isExit = true;

					// Set before any exit step so background loops checking ClosingApp can stop
					// while shutdown proceeds.
					ClosingApp = true;

					List<ThreadStart> functions = new List<ThreadStart>();

					if (exitFunctions != null)
					{
						// Caller-supplied steps run first, while core services such as the log are
						// still open.
						functions.AddRange(exitFunctions);
					}

					// Settings are saved before the connection pool closes, and the log closes
					// last so earlier steps can still log.
					functions.AddRange(new ThreadStart[] {
						() => AudioPlayer.Instance.Exit(),
						() => DelayedTask.ApplicationExit(),
						() => TaskDownloadScheduler.Instance.Exit(),
						() => AutoDownloadManager.Instance.Exit(),
						() => NewsgroupList.Subscribed.Save(),
						() => AppConfig.Instance.Save(),
						() => NntpConnectionPool.Instance.Exit(),
						() => DeleteEmptyFoldersThread.Instance.Exit(),
						() => BassController.Instance.Exit(),
						() => AppLog.CloseLogFile(),
					});

					// Start running
					Run(functions);
				}
				catch (Exception err)
				{
					AppLog.Log(err);
				}
			}

			return true;
		}

		/// <summary>
		/// Run the functions in the list
		/// </summary>
		/// <param name="functions">Thread funcions to run</param>
		private static void Run(List<ThreadStart> functions)
		{
			// Each step is isolated: a null entry is skipped and an exception is logged, then the
			// next step still runs.
			foreach (ThreadStart f in functions)
			{
				try
				{
					if (f != null)
					{
						f();
					}
				}
				catch (Exception e)
				{
					AppLog.Log(e);
				}
			}
		}
	}
}
