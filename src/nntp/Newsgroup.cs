using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// A newsgroup as the group lists show it: name, activity (articles), type and the counts of
	/// the backend's index. Two instances with the same name are equal.
	/// </summary>
	public class Newsgroup {
		public string Name;
		public long Activity;
		/// <summary>MOVIE, GAME, APP, BOOK, MUSIC, EROTIC, "?" (unknown) or ALL.</summary>
		public string NewsgroupType;
		public int NumFileGroups;
		public int NumFiles;
		public bool Thumbnails;
		public int[] CategoryIDs;

		public Newsgroup() {
		}

		public Newsgroup(string name) {
			Name = name;
		}

		public override bool Equals(object obj) {
			Newsgroup o = obj as Newsgroup;
			return o != null && o.Name == Name;
		}

		public override int GetHashCode() {
			return Name == null ? 0 : Name.GetHashCode();
		}

		public override string ToString() {
			return Name;
		}

		public void Serialize(BinaryWriter w) {
			w.Write(Name);
			w.Write(Activity);
			SerializeUtil.WriteStringNull(w, NewsgroupType);
			w.Write(NumFileGroups);
			w.Write(NumFiles);
			w.Write(Thumbnails);
			int[] ids = CategoryIDs ?? new int[0];
			w.Write(ids.Length);
			foreach(int id in ids) {
				w.Write(id);
			}
		}

		public Newsgroup Deserialize(BinaryReader r, int version) {
			Name = r.ReadString();
			Activity = r.ReadInt64();
			NewsgroupType = SerializeUtil.ReadStringNull(r);
			NumFileGroups = r.ReadInt32();
			NumFiles = r.ReadInt32();
			Thumbnails = r.ReadBoolean();
			CategoryIDs = new int[r.ReadInt32()];
			for(int i = 0; i < CategoryIDs.Length; i++) {
				CategoryIDs[i] = r.ReadInt32();
			}
			return this;
		}

		#region Sorting
		public class SortName : IComparer<Newsgroup> {
			public int Compare(Newsgroup a, Newsgroup b) {
				return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>Most files first.</summary>
		public class SortSize : IComparer<Newsgroup> {
			public int Compare(Newsgroup a, Newsgroup b) {
				int ret = b.NumFiles.CompareTo(a.NumFiles);
				return ret != 0 ? ret : new SortName().Compare(a, b);
			}
		}

		/// <summary>Most active first.</summary>
		public class SortActivity : IComparer<Newsgroup> {
			public int Compare(Newsgroup a, Newsgroup b) {
				int ret = b.Activity.CompareTo(a.Activity);
				return ret != 0 ? ret : new SortName().Compare(a, b);
			}
		}

		/// <summary>Groups in the given set first, each part by name.</summary>
		public class SortSubscribedObject : IComparer<Newsgroup> {
			private Set<Newsgroup> subscribed;

			public SortSubscribedObject(Set<Newsgroup> subscribed) {
				this.subscribed = subscribed;
			}
			public int Compare(Newsgroup a, Newsgroup b) {
				int ret = subscribed.Contains(b).CompareTo(subscribed.Contains(a));
				return ret != 0 ? ret : new SortName().Compare(a, b);
			}
		}
		#endregion
	}
}
