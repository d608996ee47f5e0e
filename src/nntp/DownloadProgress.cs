using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// Progress of the downloads of each filegroup (keyed by its message ID): the files queued,
	/// running and done, and their bytes.
	/// </summary>
	public static class DownloadProgress {
		private static Map<string, ProgressEntry> entries = new Map<string, ProgressEntry>();

		public class ProgressEntry {
			public string groupName;
			public string ThreadID;
			// per file (see Key): size, bytes done, state (0 waiting, 1 running, 2 done)
			private Map<string, long[]> files = new Map<string, long[]>();

			public bool IsFinished {
				get { lock(this) { return files.Count > 0 && Count(2) == files.Count; } }
			}

			public bool IsActive {
				get { lock(this) { return Count(1) > 0; } }
			}

			/// <summary>0-100, -1 while nothing is known.</summary>
			public int Percent {
				get {
					lock(this) {
						long size = 0, done = 0;
						foreach(long[] f in files.Values) {
							size += f[0];
							done += Math.Min(f[1], f[0]);
						}
						return size > 0 ? (int)(done * 100 / size) : -1;
					}
				}
			}

			internal long SizeLeft {
				get {
					lock(this) {
						long left = 0;
						foreach(long[] f in files.Values) {
							left += Math.Max(0, f[0] - f[1]);
						}
						return left;
					}
				}
			}

			/// <summary>Adds a file as waiting unless it is already there.</summary>
			internal void AddFile(Article article) {
				string id = Key(article);
				lock(this) {
					if(files[id] == null || files[id][2] == 2) {
						files[id] = new long[] { article.Size, 0, 0 };
					}
				}
			}

			internal void SetRunning(Article article) {
				lock(this) {
					files[Key(article)] = new long[] { article.Size, 0, 1 };
				}
			}

			internal void AddBytes(Article article, int bytes) {
				lock(this) {
					long[] f = files[Key(article)];
					if(f != null) {
						f[1] += bytes;
					}
				}
			}

			internal void SetFinished(Article article) {
				lock(this) {
					long[] f = files[Key(article)];
					if(f != null) {
						f[1] = f[0];
						f[2] = 2;
					}
				}
			}

			/// <summary>A file that failed or was canceled no longer counts.</summary>
			internal void RemoveFile(Article article) {
				lock(this) {
					files.Remove(Key(article));
				}
			}

			private static string Key(Article article) {
				return article.MessageID ?? article.ID ?? article.Subject;
			}

			private int Count(int state) {
				int n = 0;
				foreach(long[] f in files.Values) {
					if(f[2] == state) {
						n++;
					}
				}
				return n;
			}
		}

		public static ProgressEntry GetEntry(string threadID) {
			if(threadID == null) {
				return null;
			}
			lock(entries) {
				return entries[threadID];
			}
		}

		public static ProgressEntry GetEntry(string threadID, string group, bool create) {
			if(threadID == null) {
				threadID = "";
			}
			lock(entries) {
				ProgressEntry entry = entries[threadID];
				if(entry == null && create) {
					entry = new ProgressEntry();
					entry.ThreadID = threadID;
					entry.groupName = group;
					entries[threadID] = entry;
				}
				return entry;
			}
		}

		/// <summary>Bytes still to download in all filegroups.</summary>
		public static long GetSizeLeft() {
			long left = 0;
			lock(entries) {
				foreach(ProgressEntry entry in entries.Values) {
					left += entry.SizeLeft;
				}
			}
			return left;
		}
	}
}
