/*
 * A single instance loads the map when it is constructed, then hands out Status objects that
 * callers change and pass back to Set. Every change schedules Save through a DelayedTask instead
 * of writing at once. One lock on the instance guards the map in lookups, changes and
 * serialization. Each entry is written as its ID, the two view states as integers, and an optional
 * download path.
 */
using System;
using System.IO;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// The view and download state of articles and filegroups, keyed by message ID and kept in
	/// articlestatus.dat (saved two minutes after a change).
	/// </summary>
	public class ArticleStatus : SerializeObject {
		public static readonly ArticleStatus Instance = new ArticleStatus();

		private const string FileName = "articlestatus.dat";

		public class Status {
			public ViewState ArticleState = ViewState.New;
			public ViewState ThreadState = ViewState.New;
			public string DownloadPath;
		}

		private Map<string, Status> map = new Map<string, Status>();
		private DelayedTask saveDelayed;

		private ArticleStatus() {
			// The wait time comes from PlatformSpecific; Save runs when the DelayedTask fires.
			saveDelayed = new DelayedTask(PlatformSpecific.Instance.GetDelayedSaveWait(DelayedSaveFile.ArticleStatus), new ThreadStart(Save));
			try {
				// A load error is only logged, so construction does not fail on a bad file.
				SerializeUtil.Load(this, Path.Combine(Program.CfgPath, FileName), false);
			}
			catch(Exception e) {
				AppLog.Log("ArticleStatus", e);
			}
		}

		/// <summary>
		/// The stored status, or with create a new one (stored only by Set); null otherwise.
		/// </summary>
		public Status Get(string id, bool create) {
			if(id != null) {
				lock(this) {
					// Returns the stored object itself, so changes to its fields show at once.
					// They reach the file only when a later Set or ClearFilegroupSeenFlag
					// schedules a save.
					Status status = map[id];
					if(status != null) {
						return status;
					}
				}
			}
			// A null id never reaches the map, but with create it still gets a fresh Status.
			return create ? new Status() : null;
		}

		public void Set(string id, Status status) {
			if(id == null) {
				return;
			}
			lock(this) {
				map[id] = status;
			}
			// The save is scheduled outside the lock.
			saveDelayed.Run();
		}

		/// <summary>
		/// Forgets which filegroups were seen.
		/// </summary>
		public void ClearFilegroupSeenFlag() {
			lock(this) {
				foreach(Status status in map.Values) {
					if(status.ThreadState == ViewState.Seen) {
						// Only Seen goes back to New; any other thread state is kept.
						status.ThreadState = ViewState.New;
					}
				}
			}
			saveDelayed.Run();
		}

		public void Save() {
			SerializeUtil.Save(this, Path.Combine(Program.CfgPath, FileName), true);
		}

		#region Serialization
		public void Serialize(BinaryWriter w) {
			lock(this) {
				w.Write(map.Count);
				foreach(string id in map.Keys) {
					Status status = map[id];
					w.Write(id);
					w.Write((int)status.ArticleState);
					w.Write((int)status.ThreadState);
					SerializeUtil.WriteStringNull(w, status.DownloadPath);
				}
			}
		}

		public void Deserialize(BinaryReader r, int version) {
			lock(this) {
				int count = r.ReadInt32();
				for(int i = 0; i < count; i++) {
					Status status = new Status();
					string id = r.ReadString();
					// Casting the stored integers back to ViewState relies on the enum keeping its
					// numeric values.
					status.ArticleState = (ViewState)r.ReadInt32();
					status.ThreadState = (ViewState)r.ReadInt32();
					status.DownloadPath = SerializeUtil.ReadStringNull(r);
					// If an ID appears twice in the file, the later entry wins.
					map[id] = status;
				}
			}
		}

		public int SerializeVersion() {
			return 102;
		}

		public void SerializeClear() {
			lock(this) {
				map.Clear();
			}
		}
		#endregion
	}
}
