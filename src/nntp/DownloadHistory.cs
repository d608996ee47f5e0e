/*
 * Keeps two parallel lists: the paths, and the time each was added, with index 0 the newest. Every
 * removal goes through RemovePath, which keeps the lists aligned and lets Add keep each path once.
 * Add is reached only through the FileDownloaded event, which Init subscribes after loading the
 * file once. Each change saves the whole file at once. Queries copy the lists under the lock and
 * filter out missing files afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// The files downloaded so far, newest first, as the Files tab lists them; kept in
	/// downloadhistory.dat. Files downloaded in the last NewDays days count as new.
	/// </summary>
	public class DownloadHistory : SerializeObject {
		public static readonly DownloadHistory Instance = new DownloadHistory();

		private const string FileName = "downloadhistory.dat";
		private const int NewDays = 7;

		private List<string> files = new List<string>();
		private List<DateTime> dates = new List<DateTime>();
		private bool loaded;

		private DownloadHistory() {
		}

		/// <summary>
		/// Loads the history and follows downloads and deletions.
		/// </summary>
		public void Init() {
			lock(this) {
				// A second call returns here, so the event handlers are attached only once.
				if(loaded) {
					return;
				}
				loaded = true;
				SerializeUtil.Load(this, Path.Combine(Program.CfgPath, FileName), false);
			}
			// Subscribing happens outside the lock, after the load.
			AppEvents.FileDownloaded += Add;
			AppEvents.FileDeleted += Remove;
		}

		private void Add(string path) {
			lock(this) {
				// Removing first moves a re-downloaded path to the top with a new date, instead of
				// listing it twice.
				RemovePath(path);
				files.Insert(0, path);
				dates.Insert(0, DateTime.Now);
			}
			Save();
		}

		public List<string> GetNewFiles() {
			List<string> result = new List<string>();
			lock(this) {
				for(int i = 0; i < files.Count; i++) {
					// For example, a file added 6.9 days ago is new, while one added exactly 7
					// days ago is not.
					if((DateTime.Now - dates[i]).TotalDays < NewDays) {
						result.Add(files[i]);
					}
				}
			}
			// File existence is checked after the lock is released, on the copied list.
			return FileUtil.RemoveNonExistingFiles(result);
		}

		/// <summary>
		/// With includeMissing, files that no longer exist are listed as well.
		/// </summary>
		public List<string> GetAllFiles(bool includeMissing) {
			List<string> result;
			lock(this) {
				result = new List<string>(files);
			}
			return includeMissing ? result : FileUtil.RemoveNonExistingFiles(result);
		}

		public void Remove(string path) {
			lock(this) {
				RemovePath(path);
			}
			Save();
		}

		public void Remove(List<string> paths) {
			lock(this) {
				foreach(string path in paths) {
					RemovePath(path);
				}
			}
			Save();
		}

		private void RemovePath(string path) {
			// IndexOf removes only the first match, and paths added through Add occur at most
			// once.
			int i = files.IndexOf(path);
			if(i != -1) {
				files.RemoveAt(i);
				dates.RemoveAt(i);
			}
		}

		private void Save() {
			// The lock is reentrant, so Save works whether or not the caller already holds it, and
			// Serialize takes it again.
			lock(this) {
				SerializeUtil.Save(this, Path.Combine(Program.CfgPath, FileName), false);
			}
		}

		#region Serialization
		public void Serialize(BinaryWriter w) {
			lock(this) {
				w.Write(files.Count);
				for(int i = 0; i < files.Count; i++) {
					w.Write(files[i]);
					// Each path is followed by its date, and Deserialize reads them back pair by
					// pair.
					SerializeUtil.WriteDate(w, dates[i]);
				}
			}
		}

		public void Deserialize(BinaryReader r, int version) {
			// Entries are appended in file order, so the newest-first order written by Serialize
			// is kept.
			int count = r.ReadInt32();
			for(int i = 0; i < count; i++) {
				files.Add(r.ReadString());
				dates.Add(SerializeUtil.ReadDate(r));
			}
		}

		public int SerializeVersion() {
			return 102;
		}

		public void SerializeClear() {
			files.Clear();
			dates.Clear();
		}
		#endregion
	}
}
