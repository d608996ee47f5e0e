using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.par;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	/// <summary>
	/// One auto-download: a PAR set whose missing files are searched, downloaded, verified,
	/// repaired and (optionally) extracted. AutoDownloadManager drives it.
	/// </summary>
	public class DownloadTask
	{
		private static XResource resources = new XResource("Download Wizard");

		public class FileItem
		{
			public string Name;
			public string Path;
			public long Size;
		}

		/// <summary>
		/// Last result the repair engine reported for the set.
		/// </summary>
		public class RepairState
		{
			public RepairStatus Status = RepairStatus.Before;
			public List<FileDescription> FileDescriptions = new List<FileDescription>();
			public long NeededRepairBytes;
			public long RecoveryBytes;
		}

		public long ID;
		public string Name;
		public string BaseName;
		public string ParFile;
		public string OutFolder;
		public string NfoFile;
		public string PreviewFile;
		public long KnownThreadID;
		public long Size;
		public DownloadState State = DownloadState.NEW;
		public bool Pause;
		public int Progress = -1;
		public int AvailablePercent;
		public int CompletePercent;
		public RepairState ParRepairStatus = new RepairState();
		public SearchResultDatabase SearchDatabase;
		public int NumSearches;
		public DateTime SearchLastTime = DateTime.MinValue;
		public DateTime SearchNextTime = DateTime.MinValue;
		public List<FileItem> FileItems = new List<FileItem>();
		public List<string> LogMessages = new List<string>();

		/// <summary>
		/// Set while the manager works on the task (scan, search, repair, extraction).
		/// </summary>
		internal volatile bool Working;

		/// <summary>
		/// True while the manager works on the task or one of its downloads is running.
		/// </summary>
		public bool IsRunning
		{
			get
			{
				if (Working)
					return true;
				foreach (Task t in GetQueueTasks())
				{
					if (t.Status == Task.StatusEnum.Running)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The download queue entries that belong to this task.
		/// </summary>
		internal List<Task> GetQueueTasks()
		{
			return ListUtil.Filter<Task>(TaskManager.Instance.GetVisibleTasks(), delegate(Task t) { return t.DownloadTask == this; });
		}

		public void Log(string key, params object[] args)
		{
			// A missing text shows its key, followed by the values it would have shown.
			string text = resources.Contains(key) ? string.Format(resources[key], args) : key + " " + string.Join(" ", Array.ConvertAll(args, a => "" + a));
			lock (LogMessages)
			{
				LogMessages.Add(DateTime.Now.ToString("HH:mm:ss") + "  " + text.Trim());
			}
		}

		public void LogError(Exception e)
		{
			AppLog.Log(e);
			Log("log_error", e.Message);
		}

		/// <summary>
		/// Recomputes the found and complete percentages from the last scan and the search
		/// results. Found counts files that are here or located on the server plus the recovery
		/// data, so it can pass 100.
		/// </summary>
		public void UpdateProgress()
		{
			long total = 0, complete = 0, available = 0;
			foreach (FileDescription fd in ParRepairStatus.FileDescriptions)
			{
				long done = IsComplete(fd) ? fd.FileLength : (fd.NumSlices > 0 ? fd.FileLength * fd.NumFoundSlices / fd.NumSlices : 0);
				total += fd.FileLength;
				complete += done;
				available += (SearchDatabase != null && SearchDatabase.IsFileLocated(fd)) ? fd.FileLength : done;
			}
			available += ParRepairStatus.RecoveryBytes;
			if (SearchDatabase != null)
				available += SearchDatabase.GetRecoveryBytes();
			Size = total;
			AvailablePercent = total > 0 ? (int)(available * 100 / total) : 0;
			CompletePercent = total > 0 ? (int)(complete * 100 / total) : 0;
		}

		public static bool IsComplete(FileDescription fd)
		{
			return fd.Status == FileStatus.Complete || fd.Status == FileStatus.Repaired
				|| fd.Status == FileStatus.Renamed || fd.Status == FileStatus.Local;
		}

		/// <summary>
		/// Folder of the PAR file; the set's files are gathered there.
		/// </summary>
		public string GetSetFolder()
		{
			return Path.GetDirectoryName(ParFile);
		}

		public override string ToString()
		{
			return Name;
		}

		internal void Serialize(BinaryWriter w)
		{
			w.Write(ID);
			foreach (string s in new string[] { Name, BaseName, ParFile, OutFolder, NfoFile, PreviewFile })
				SerializeUtil.WriteStringNull(w, s);
			w.Write(KnownThreadID);
			w.Write((int)State);
			w.Write(Pause);
			w.Write(NumSearches);
			SerializeUtil.WriteDate(w, SearchLastTime);
			SerializeUtil.WriteDate(w, SearchNextTime);
			lock (LogMessages)
			{
				w.Write(LogMessages.Count);
				foreach (string s in LogMessages)
					w.Write(s);
			}
			w.Write(FileItems.Count);
			foreach (FileItem item in FileItems)
			{
				w.Write(item.Name);
				w.Write(item.Path);
				w.Write(item.Size);
			}
			w.Write(SearchDatabase != null);
			if (SearchDatabase != null)
				SearchDatabase.Serialize(w);
		}

		internal void Deserialize(BinaryReader r, int version)
		{
			ID = r.ReadInt64();
			string[] s = new string[6];
			for (int i = 0; i < s.Length; i++)
				s[i] = SerializeUtil.ReadStringNull(r);
			Name = s[0]; BaseName = s[1]; ParFile = s[2]; OutFolder = s[3]; NfoFile = s[4]; PreviewFile = s[5];
			KnownThreadID = r.ReadInt64();
			State = (DownloadState)r.ReadInt32();
			Pause = r.ReadBoolean();
			NumSearches = r.ReadInt32();
			SearchLastTime = SerializeUtil.ReadDate(r);
			SearchNextTime = SerializeUtil.ReadDate(r);
			for (int n = r.ReadInt32(); n > 0; n--)
				LogMessages.Add(r.ReadString());
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				FileItem item = new FileItem();
				item.Name = r.ReadString();
				item.Path = r.ReadString();
				item.Size = r.ReadInt64();
				FileItems.Add(item);
			}
			if (r.ReadBoolean())
			{
				SearchDatabase = new SearchResultDatabase(this);
				SearchDatabase.Deserialize(r, version);
			}
		}
	}
}
