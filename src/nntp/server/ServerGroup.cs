/*
 * Holds one newsgroup's server-side statistics and converts them to the client's Newsgroup type;
 * the nested classes supply sort keys for lists of groups.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.server
{

	public class ServerGroup
	{
		public String Name;
		public long ID;
		public int NumFiles;
		public int NumThreads;
		public int NumArticles;
		public bool Thumbnails;
		public bool Search;
		public DateTime LastUpdated;
		public string NewsgroupType;
		public int[] PresetCategoryIDs;

		public ServerGroup() {}

		/// <summary>
		/// Article count becomes Activity and thread count becomes NumFileGroups. ID, Search and
		/// LastUpdated are not carried over, and the category array reference is shared, not
		/// copied.
		/// </summary>
		public Newsgroup ToNewsgroup()
		{
			return new Newsgroup() {
				Name = this.Name, 
				Activity = this.NumArticles,
				NewsgroupType = this.NewsgroupType,
				NumFileGroups = this.NumThreads,
				NumFiles = this.NumFiles, 
				Thumbnails = this.Thumbnails,
				CategoryIDs = this.PresetCategoryIDs
			};
		}

		public static List<Newsgroup> ToNewsgroup(List<ServerGroup> list)
		{
			List<Newsgroup> l = new List<Newsgroup>();
			foreach (ServerGroup ug in list) 
			{
				l.Add(ug.ToNewsgroup());
			}
			return l;
		}

		public class SortName: DelegateComparer<ServerGroup>
		{
			public override IComparable Get(ServerGroup ug) { return ug.Name; }
		}

		public class SortFiles: DelegateComparer<ServerGroup>
		{
			public override IComparable Get(ServerGroup ug) { return ug.NumFiles; }
		}

		public class SortThreads: DelegateComparer<ServerGroup>
		{
			public override IComparable Get(ServerGroup ug) { return ug.NumThreads; }
		}

		public class SortArticles: DelegateComparer<ServerGroup>
		{
			public override IComparable Get(ServerGroup ug) { return ug.NumArticles; }
		}

		/// <summary>
		/// Groups with thumbnails sort as 1 and those without as 0, and Get2 supplies article count
		/// as a second key.
		/// </summary>
		public class SortThumbnails: DelegateComparer<ServerGroup>
		{
			public override IComparable Get(ServerGroup ug) { return ug.Thumbnails ? 1 : 0; }
			public override IComparable Get2(ServerGroup ug) { return ug.NumArticles; }
		}
	}

}
