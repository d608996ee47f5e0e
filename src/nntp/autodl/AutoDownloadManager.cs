/*
 * Runs auto-downloads of PAR sets on one background thread, with this object's monitor guarding
 * the task list, the per-task Work entries and the loop position. Init loads the stored tasks
 * once, attaches the download event handlers and starts Run. Run picks a task that NeedsWork under
 * the lock and calls Step outside it. Step either reads the PAR file, scans newly arrived files or
 * runs a search, and Evaluate then picks the next state. OnFileDownloaded and OnFailedDownload
 * update a task's Work and pulse the monitor so the waiting worker looks again, and after every
 * step and every change the list is saved, but only once it was loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NntpApp.nntp.audio;
using NntpApp.nntp.rar;
using NntpApp.nntp.verify;
using NntpApp.par;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	/// <summary>
	/// The auto-download engine. One worker thread takes the tasks in turn: it reads the PAR
	/// file, searches the missing files (DownloadFileSearch), queues their downloads once enough
	/// is found, verifies each file that arrives, repairs, extracts (AppConfig AutoDLUnrar) and
	/// marks the task FINISHED. The tasks are kept in autodownload.dat.
	/// </summary>
	public class AutoDownloadManager : SerializeObject
	{
		/// <summary>
		/// The single instance. Its own monitor locks the shared state, and Monitor.PulseAll on it
		/// wakes the worker.
		/// </summary>
		public static readonly AutoDownloadManager Instance = new AutoDownloadManager();

		const string CfgFile = "autodownload.dat";

		/// <summary>
		/// How long queued downloads may be missing from the queue before they count as gone.
		/// </summary>
		static readonly TimeSpan QueueTimeout = new TimeSpan(0, 0, 30);

		/// <summary>
		/// What the worker keeps in memory for a task.
		/// </summary>
		class Work
		{
			/// <summary>
			/// Created by the first Step of a task and reused afterwards, so later scans only add
			/// files. A null value means the PAR file is read again.
			/// </summary>
			public ParRepair Repair;
			/// <summary>
			/// Step takes this list and puts a fresh one in its place under the lock, so the event
			/// handlers can keep adding while a scan runs.
			/// </summary>
			public List<string> NewFiles = new List<string>();
			/// <summary>
			/// Queued articles not yet seen arriving or failing. While any remain, a RUNNING task
			/// is not stepped.
			/// </summary>
			public List<Article> Outstanding = new List<Article>();
			public DateTime QueuedAt;
		}

		/// <summary>
		/// Both the user's order (MoveTask) and the order in which the worker looks for work.
		/// </summary>
		private List<DownloadTask> tasks = new List<DownloadTask>();
		/// <summary>
		/// Runtime state only: it is not serialized, so after loading, every open task begins with
		/// a fresh scan of its PAR file.
		/// </summary>
		private Map<DownloadTask, Work> work = new Map<DownloadTask, Work>();
		/// <summary>
		/// Highest ID handed out. It is stored so that IDs keep rising across runs.
		/// </summary>
		private long lastID;
		private bool loaded;
		private bool started;
		private volatile bool stop;
		/// <summary>
		/// Where the next search of the task list starts, so needy tasks are served in turn instead
		/// of the first one always winning.
		/// </summary>
		private int nextIndex;

		private AutoDownloadManager()
		{
		}

		public void Init()
		{
			lock (this)
			{
				// A second call returns at once, so the handlers are attached and the thread
				// started only once.
				if (started)
					return;
				started = true;
				EnsureLoaded();
				AppEvents.FileDownloaded += new FileDownloadedHandler(OnFileDownloaded);
				AppEvents.FailedDownload += new FailedDownloadHandler(OnFailedDownload);
				ThreadUtil.StartThread("AutoDownload", new ThreadStart(Run));
			}
		}

		public void Exit()
		{
			lock (this)
			{
				// The loop checks stop only between steps. The pulse ends a 5 second wait at once,
				// and repairs are told to stop.
				stop = true;
				foreach (Work w in work.Values)
				{
					if (w.Repair != null)
						w.Repair.Stop();
				}
				Monitor.PulseAll(this);
			}
			Save();
		}

		/// <summary>
		/// Nothing is written before the stored tasks were read, so they are never overwritten by
		/// an empty list.
		/// </summary>
		public void Save()
		{
			lock (this)
			{
				if (loaded)
					SerializeUtil.Save(this, GetPath(), true);
			}
		}

		private void EnsureLoaded()
		{
			lock (this)
			{
				// The flag is set before reading, so a file that fails to load is logged once and
				// not tried again.
				if (loaded)
					return;
				loaded = true;
				try
				{
					SerializeUtil.Load(this, GetPath(), false);
				}
				catch (Exception e)
				{
					AppLog.Log(e);
				}
			}
		}

		/// <summary>
		/// True while a task that is not paused still has work to do now; tasks that wait for
		/// their next search do not count.
		/// </summary>
		public bool IsRunning()
		{
			lock (this)
			{
				// Does not call EnsureLoaded, so before loading it sees an empty list and answers
				// false.
				foreach (DownloadTask t in tasks)
				{
					DownloadState s = t.State;
					if (!t.Pause && s != DownloadState.READY && s != DownloadState.FINISHED && s != DownloadState.ABORTED)
						return true;
				}
				return false;
			}
		}

		public List<DownloadTask> GetTasks()
		{
			lock (this)
			{
				EnsureLoaded();
				// A copy, so callers can iterate while the worker or the event handlers change the
				// list.
				return new List<DownloadTask>(tasks);
			}
		}

		/// <returns>true if a new task was added</returns>
		public bool AddTask(string path, long threadID, string name, bool freezone)
		{
			return AddTask(path, threadID, name, null, freezone);
		}

		public bool AddTask(string path, long threadID, string name, string folder, bool freezone)
		{
			DownloadTask task;
			return AddTask(path, threadID, name, folder, freezone, out task);
		}

		/// <summary>
		/// Adds a task for the PAR set of the given file. A set that is already listed (same
		/// file or same set hash) is not added again; its task is returned instead.
		/// </summary>
		public bool AddTask(string path, long threadID, string name, string folder, bool freezone, out DownloadTask task)
		{
			task = null;
			if (!FileUtil.ExistsFile(path))
				return false;
			// Hashed before taking the lock because it reads the file. A differently named PAR
			// file of the same set matches by hash; a null hash never matches.
			string hash = GetHash(path);
			lock (this)
			{
				EnsureLoaded();
				foreach (DownloadTask t in tasks)
				{
					if (t.ParFile == path || (hash != null && hash == GetHash(t.ParFile)))
					{
						task = t;
						return false;
					}
				}
				task = new DownloadTask();
				// IDs start at 1 on an empty store, since lastID is then 0.
				task.ID = ++lastID;
				task.ParFile = path;
				// Used later by BelongsToSet to recognise further .par2 volumes of the set.
				task.BaseName = Par2Util.GetBasename(FileNameUtil.GetFilenameWithoutFolder(path));
				task.Name = StringUtil.IsNotEmpty(name) ? name : task.BaseName;
				task.KnownThreadID = threadID;
				task.OutFolder = folder;
				task.Log("log_added", path);
				tasks.Add(task);
				Monitor.PulseAll(this);
			}
			Save();
			return true;
		}

		public void RemoveTask(DownloadTask task, bool deleteFiles)
		{
			lock (this)
			{
				// The Work entry is dropped under the lock so the worker cannot pick the task
				// again. Its queue entries are canceled after the lock is released.
				tasks.Remove(task);
				Work w = work[task];
				if (w != null && w.Repair != null)
					w.Repair.Stop();
				work.Remove(task);
				Monitor.PulseAll(this);
			}
			foreach (Task t in task.GetQueueTasks())
				t.Canceled = true;
			// Deletes the PAR file, every described file and every output item that exists. Each
			// failure is logged and the rest still go.
			if (deleteFiles)
			{
				List<string> files = new List<string>();
				files.Add(task.ParFile);
				foreach (FileDescription fd in task.ParRepairStatus.FileDescriptions)
					files.Add(fd.FilePath);
				foreach (DownloadTask.FileItem item in task.FileItems)
					files.Add(item.Path);
				foreach (string file in files)
				{
					try
					{
						if (FileUtil.ExistsFile(file))
							File.Delete(file);
					}
					catch (Exception e)
					{
						AppLog.Log(e);
					}
				}
			}
			Save();
		}

		public void PauseTask(DownloadTask task, bool pause)
		{
			// Unpausing lets NeedsWork choose the task again, and the pulse makes the worker check
			// right away.
			task.Pause = pause;
			foreach (Task t in task.GetQueueTasks())
				t.Paused = pause;
			lock (this)
			{
				Monitor.PulseAll(this);
			}
			Save();
		}

		/// <summary>
		/// Starts the task again from reading the PAR file, with a fresh search.
		/// </summary>
		public void RestartTask(DownloadTask task)
		{
			lock (this)
			{
				task.Pause = false;
				// Step sees RESTART, drops the Work and resets the search fields.
				task.State = DownloadState.RESTART;
				Monitor.PulseAll(this);
			}
			Save();
		}

		public void MoveTask(DownloadTask task, bool up)
		{
			lock (this)
			{
				int idx = tasks.IndexOf(task);
				int other = up ? idx - 1 : idx + 1;
				// Does nothing for an unknown task, or when moving the first task up or the last
				// one down. Example: [A,B,C] with MoveTask(C, true) gives idx 2, other 1, and the
				// list becomes [A,C,B].
				if (idx == -1 || other < 0 || other >= tasks.Count)
					return;
				tasks[idx] = tasks[other];
				tasks[other] = task;
			}
			Save();
		}

		// ------------------------------------------------------------------
		// worker
		// ------------------------------------------------------------------

		private void Run()
		{
			Program.SetLanguage();
			while (!stop)
			{
				DownloadTask next = null;
				lock (this)
				{
					for (int i = 0; i < tasks.Count && next == null; i++)
					{
						// Round robin example: with 3 tasks, nextIndex 1 and only tasks[2] needy,
						// i is 1, next is tasks[2], and nextIndex becomes (1+1+1)%3 = 0.
						DownloadTask t = tasks[(nextIndex + i) % tasks.Count];
						if (NeedsWork(t))
						{
							next = t;
							nextIndex = (nextIndex + i + 1) % tasks.Count;
						}
					}
					if (next == null)
					{
						// Wait releases the lock. After a pulse or 5 seconds the list is checked
						// again, which lets searches that have come due start without a pulse.
						Monitor.Wait(this, 5000);
						continue;
					}
				}
				// Step runs outside the lock, so scans, searches and extraction do not block the
				// UI or the events. An exception aborts only this task, and the loop goes on.
				try
				{
					next.Working = true;
					Step(next);
				}
				catch (Exception e)
				{
					next.LogError(e);
					next.State = DownloadState.ABORTED;
				}
				finally
				{
					next.Working = false;
				}
				Save();
			}
		}

		private bool NeedsWork(DownloadTask t)
		{
			DownloadState s = t.State;
			// The order matters: a pending restart, a missing scan or newly arrived files always
			// win. KNOWN and READY tasks wait until the search says its wait is over
			// (TimeSpan.MinValue). NEW, PENDING and RESTART tasks fall through to true.
			if (t.Pause || s == DownloadState.FINISHED || s == DownloadState.ABORTED)
				return false;
			Work w = work[t];
			if (s == DownloadState.RESTART || w == null || w.Repair == null || w.NewFiles.Count > 0)
				return true;
			if (s == DownloadState.KNOWN || s == DownloadState.READY)
				return new DownloadFileSearch(t).GetWaitTime() == TimeSpan.MinValue;
			if (s == DownloadState.RUNNING)
				return !HasOutstanding(t, w);
			return true;
		}

		/// <summary>
		/// True while queued downloads of the task have neither arrived nor failed. Downloads that
		/// left the queue some time ago without either are given up.
		/// </summary>
		private bool HasOutstanding(DownloadTask t, Work w)
		{
			// Gives up only when no queue entry of the task is left and more than 30 seconds
			// passed since the last queueing. Example: queued 20 seconds ago with an empty queue,
			// the articles still count; after 31 seconds the list is cleared and the task can be
			// evaluated again.
			if (w.Outstanding.Count > 0 && t.GetQueueTasks().Count == 0 && DateTime.Now - w.QueuedAt > QueueTimeout)
				w.Outstanding.Clear();
			return w.Outstanding.Count > 0;
		}

		private void Step(DownloadTask task)
		{
			Work w;
			List<string> files = null;
			lock (this)
			{
				w = work[task];
				// Stops any running repair and forgets its work. Clearing SearchNextTime lets the
				// next search start at once.
				if (task.State == DownloadState.RESTART)
				{
					if (w != null && w.Repair != null)
						w.Repair.Stop();
					w = null;
					task.NumSearches = 0;
					task.SearchNextTime = DateTime.MinValue;
					task.SearchDatabase = null;
					task.Log("log_restart");
				}
				if (w == null)
					work[task] = w = new Work();
				// Files that arrived before the first scan stay in NewFiles. The next step then
				// sees them, because NeedsWork still finds the list non-empty.
				if (w.Repair != null && w.NewFiles.Count > 0)
				{
					files = w.NewFiles;
					w.NewFiles = new List<string>();
				}
			}
			if (w.Repair == null)
			{
				w.Repair = CreateRepair(task);
				task.Log("log_scan");
				w.Repair.InitialScan();
				Evaluate(task, w);
			}
			else if (files != null)
			{
				w.Repair.ScanNewFiles(files, false);
				Evaluate(task, w);
			}
			else if (task.State == DownloadState.KNOWN || task.State == DownloadState.READY)
			{
				// KNOWN during the search. Afterwards the task becomes PENDING when at least 100%
				// is found, and the next Evaluate queues the downloads; otherwise it is READY and
				// waits for the next search.
				task.State = DownloadState.KNOWN;
				new DownloadFileSearch(task).Run();
				task.UpdateProgress();
				task.State = task.AvailablePercent >= 100 ? DownloadState.PENDING : DownloadState.READY;
			}
			else
			{
				Evaluate(task, w);
			}
		}

		private ParRepair CreateRepair(DownloadTask task)
		{
			ParRepair repair;
			// Any other file type throws, and Run then aborts the task.
			if (Par2Util.IsPar2File(task.ParFile))
				repair = new Par2Repair(task.ParFile);
			else if (Par2Util.IsPar1File(task.ParFile))
				repair = new Par1Repair(task.ParFile);
			else
				throw new Exception("No PAR file: " + task.ParFile);
			repair.Progress.Changed += delegate(string title, int percent) { task.Progress = percent; };
			// Writes each reported status into the task. SetStatus keeps the old file list when
			// the report carries none.
			repair.StatusChanged += delegate(RepairStatus status, long needed, List<FileDescription> list, long recovery) { SetStatus(task, status, needed, list, recovery); };
			return repair;
		}

		private static void SetStatus(DownloadTask task, RepairStatus status, long needed, List<FileDescription> list, long recovery)
		{
			DownloadTask.RepairState rs = task.ParRepairStatus;
			rs.Status = status;
			rs.NeededRepairBytes = needed;
			rs.RecoveryBytes = recovery;
			if (list != null)
				rs.FileDescriptions = list;
		}

		/// <summary>
		/// Decides the next state from the last scan: finish a complete set, repair a repairable
		/// one, otherwise download what was found, or search again.
		/// </summary>
		private void Evaluate(DownloadTask task, Work w)
		{
			DownloadTask.RepairState rs = task.ParRepairStatus;
			task.UpdateProgress();
			// The repair runs first so that the checks below see its result. A status that is
			// still Repairable or RepairNeeded afterwards counts as a failed repair.
			if (rs.Status == RepairStatus.Repairable || rs.Status == RepairStatus.RepairNeeded)
			{
				task.State = DownloadState.RUNNING;
				task.Log("log_repair");
				w.Repair.Repair();
				task.UpdateProgress();
			}
			if (rs.Status == RepairStatus.Repaired || rs.Status == RepairStatus.Finished)
			{
				Finish(task, w);
				return;
			}
			if (rs.Status == RepairStatus.RepairFailed || rs.Status == RepairStatus.Repairable || rs.Status == RepairStatus.RepairNeeded)
			{
				task.Log("log_repair_failed");
				task.State = DownloadState.ABORTED;
				return;
			}
			// Outstanding downloads or a successful queueing keep the task RUNNING. Otherwise it
			// goes back to KNOWN for the next search.
			if (HasOutstanding(task, w) || (task.AvailablePercent >= 100 && QueueDownloads(task, w)))
			{
				task.State = DownloadState.RUNNING;
				task.Progress = task.CompletePercent;
				return;
			}
			task.State = DownloadState.KNOWN;
		}

		/// <summary>
		/// Queues the located files of the set that are still missing; when none is left, the
		/// recovery volumes that cover the bytes the repair still needs.
		/// </summary>
		private bool QueueDownloads(DownloadTask task, Work w)
		{
			SearchResultDatabase db = task.SearchDatabase;
			if (db == null)
				return false;
			List<Article> list = new List<Article>();
			foreach (FileDescription fd in task.ParRepairStatus.FileDescriptions)
			{
				// Files already complete are skipped. Only articles for which SetRequested returns
				// true are queued.
				Article a = DownloadTask.IsComplete(fd) ? null : db.GetArticle(fd);
				if (a != null && db.SetRequested(a))
					list.Add(a);
			}
			if (list.Count == 0)
			{
				// At least 1, so one recovery article is queued even when no bytes are reported as
				// needed. Example: 5 MB needed and volumes of 2, 2 and 4 MB leave 3, then 1, then
				// -3, so all three are queued.
				long need = Math.Max(1, task.ParRepairStatus.NeededRepairBytes);
				foreach (Article a in db.GetRecoveryArticles())
				{
					if (need <= 0)
						break;
					db.SetRequested(a);
					list.Add(a);
					need -= a.Size;
				}
			}
			if (list.Count == 0)
				return false;
			lock (this)
			{
				// Recorded before the download starts, so events that arrive during Run find the
				// articles.
				w.Outstanding.AddRange(list);
				w.QueuedAt = DateTime.Now;
			}
			task.Log("log_download", list.Count);
			// One queue entry for all the articles, under the first article's newsgroup and the
			// thread ID as text.
			TaskDownload download = new TaskDownload(list[0].Newsgroup, "" + task.KnownThreadID, task.Name, list, true);
			download.DownloadTask = task;
			download.Run();
			return true;
		}

		/// <summary>
		/// The set is complete: extract its archives or move its files to the output folder.
		/// </summary>
		private void Finish(DownloadTask task, Work w)
		{
			task.State = DownloadState.RUNNING;
			task.Log("log_verified");
			string folder = task.GetSetFolder();
			// Trailing separators are trimmed so that the comparison with the set folder below can
			// match.
			string target = StringUtil.IsNotEmpty(task.OutFolder) ? task.OutFolder.TrimEnd('\\', '/') : folder;
			FileUtil.CreateFolder(target);
			List<string> files = new List<string>();
			foreach (FileDescription fd in task.ParRepairStatus.FileDescriptions)
			{
				if (DownloadTask.IsComplete(fd) && FileUtil.ExistsFile(fd.FilePath))
					files.Add(fd.FilePath);
			}
			List<string> result = new List<string>();
			Set<string> firstParts = new Set<string>();
			foreach (string file in files)
			{
				// Volumes of one archive share their first part, so the set makes each archive
				// extract only once.
				if (AppConfig.Instance.GetAutoDLUnrar() && UnRarUtil.IsRarFile(file))
				{
					string first = UnRarUtil.FindFirstPart(file);
					if (first != null && firstParts.Add(first))
						result.AddRange(Extract(task, first, target));
				}
				else if (target != folder && !FileUtil.ExistsFile(Path.Combine(target, Path.GetFileName(file))))
				{
					string dest = Path.Combine(target, Path.GetFileName(file));
					File.Move(file, dest);
					result.Add(dest);
				}
				else
				{
					result.Add(file);
				}
			}
			List<DownloadTask.FileItem> items = new List<DownloadTask.FileItem>();
			foreach (string file in result)
			{
				DownloadTask.FileItem item = new DownloadTask.FileItem();
				item.Name = Path.GetFileName(file);
				item.Path = file;
				// A listed file that no longer exists gets size 0.
				item.Size = FileUtil.ExistsFile(file) ? new FileInfo(file).Length : 0;
				items.Add(item);
				// The first .nfo and the first playable file are kept, unless these were already
				// set.
				if (task.NfoFile == null && file.ToLower().EndsWith(".nfo"))
					task.NfoFile = file;
				if (task.PreviewFile == null && Player.CanPlayFile(file))
					task.PreviewFile = file;
			}
			task.FileItems = items;
			task.OutFolder = target;
			task.Progress = 100;
			task.State = DownloadState.FINISHED;
			task.Log("log_finished");
			lock (this)
			{
				// Without a Work entry, and with state FINISHED, NeedsWork never picks the task
				// again.
				work.Remove(task);
			}
		}

		private List<string> Extract(DownloadTask task, string firstPart, string target)
		{
			List<string> extracted = new List<string>();
			task.Log("log_extract", Path.GetFileName(firstPart));
			Unrar unrar = new Unrar();
			try
			{
				unrar.Open(firstPart, Unrar.OpenMode.Extract);
				unrar.DestinationPath = target;
				// Every entry is extracted, but only non-directory entries are listed, as target
				// plus the stored name.
				while (unrar.ReadHeader())
				{
					if (!unrar.CurrentFile.IsDirectory)
						extracted.Add(Path.Combine(target, unrar.CurrentFile.FileName));
					unrar.Extract();
				}
			}
			finally
			{
				try { unrar.Close(); } catch (Exception) {}
				try { unrar.Dispose(); } catch (Exception) {}
			}
			return extracted;
		}

		// ------------------------------------------------------------------
		// download events
		// ------------------------------------------------------------------

		/// <summary>
		/// A downloaded file of a task's set is moved into the set's folder (when it landed
		/// elsewhere) and handed to the worker for verification.
		/// </summary>
		private void OnFileDownloaded(string path)
		{
			// Names are compared in lower case. Only the first open task the file belongs to gets
			// it, because of the return below.
			string name = FileNameUtil.GetFilenameWithoutFolder(path).ToLower();
			lock (this)
			{
				foreach (DownloadTask task in tasks)
				{
					if (task.State == DownloadState.FINISHED || task.State == DownloadState.ABORTED || !BelongsToSet(task, name))
						continue;
					string dest = Path.Combine(task.GetSetFolder(), FileNameUtil.GetFilenameWithoutFolder(path));
					try
					{
						// The file is moved into the set folder unless it already lies there or a
						// file of that name exists there; in either case the downloaded path is
						// used.
						if (dest != path && !File.Exists(dest))
							File.Move(path, dest);
						else
							dest = path;
					}
					catch (Exception e)
					{
						AppLog.Log(e);
						dest = path;
					}
					Work w = work[task];
					if (w == null)
						work[task] = w = new Work();
					w.NewFiles.Add(dest);
					// Clears every outstanding article whose subject contains the file name,
					// ignoring case.
					w.Outstanding.RemoveAll(delegate(Article a) { return a.Subject.ToLower().IndexOf(name) != -1; });
					Monitor.PulseAll(this);
					return;
				}
			}
		}

		private static bool BelongsToSet(DownloadTask task, string name)
		{
			foreach (FileDescription fd in task.ParRepairStatus.FileDescriptions)
			{
				if (fd.FileName.ToLower() == name)
					return true;
			}
			// Also takes further PAR2 volumes. Example: base name "movie" matches
			// "movie.vol03+04.par2".
			return task.BaseName != null && name.StartsWith(task.BaseName.ToLower()) && name.EndsWith(".par2");
		}

		private void OnFailedDownload(TaskDownload download)
		{
			DownloadTask task = download.DownloadTask;
			Article article = download.GetArticle();
			// Downloads not queued by a task, or without an article, are ignored.
			if (task == null || article == null)
				return;
			lock (this)
			{
				Work w = work[task];
				if (w != null)
					w.Outstanding.RemoveAll(delegate(Article a) { return a.MessageID == article.MessageID; });
				if (task.SearchDatabase != null)
					task.SearchDatabase.Remove(article.MessageID);
				Monitor.PulseAll(this);
			}
			task.Log("log_download_failed", article.Subject);
		}

		// ------------------------------------------------------------------
		// storage
		// ------------------------------------------------------------------

		private static string GetPath()
		{
			return Path.Combine(Program.CfgPath, CfgFile);
		}

		private static string GetHash(string parFile)
		{
			try
			{
				// Null when the file is missing or hashing throws.
				return FileUtil.ExistsFile(parFile) ? VerifyUtil.GetFileHash(parFile) : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Serialize(BinaryWriter w)
		{
			// Layout: lastID, the task count, then each task in list order.
			w.Write(lastID);
			w.Write(tasks.Count);
			foreach (DownloadTask task in tasks)
				task.Serialize(w);
		}

		public void Deserialize(BinaryReader r, int version)
		{
			// Appends to tasks. SerializeClear empties the list and resets lastID.
			lastID = r.ReadInt64();
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				DownloadTask task = new DownloadTask();
				task.Deserialize(r, version);
				tasks.Add(task);
			}
		}

		/// <summary>
		/// Also the version the stored articles are read with, so it never falls below
		/// Article.SerializeVersion.
		/// </summary>
		public int SerializeVersion()
		{
			return 102;
		}

		public void SerializeClear()
		{
			tasks.Clear();
			lastID = 0;
		}
	}
}
