using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// File groups renamed in the chat while the program runs, so that search results fetched
	/// before show the new title.
	/// </summary>
	public class ServerFilegroupRename
	{
		static Map<long, string> renamed = new Map<long, string>();

		public static void AddSearchResultFilter(long filegroupID, string title)
		{
			lock (renamed)
			{
				renamed[filegroupID] = title;
			}
		}

		public static void Filter(List<Filegroup> filegroups)
		{
			lock (renamed)
			{
				foreach (Filegroup fg in filegroups)
				{
					string title = renamed[fg.FilegroupID];
					if (title != null)
					{
						fg.Title = title;
						fg.NiceTitle = null;
					}
				}
			}
		}
	}
}
