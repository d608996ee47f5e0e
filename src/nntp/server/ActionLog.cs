using System;
using System.Collections.Generic;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// One admin action sent to the server in the background (rename, join, split, delete) and
	/// how it ended. The last entries of this run are kept in memory.
	/// </summary>
	public class ActionLog
	{
		private const int MaxEntries = 500;
		private static List<ActionLog> entries = new List<ActionLog>();

		public DateTime Date = DateTime.Now;
		public string Action;
		public string Text;
		public bool IsError;

		public static void Add(string action, string text, bool isError)
		{
			ActionLog entry = new ActionLog();
			entry.Action = action;
			entry.Text = text;
			entry.IsError = isError;
			lock (entries)
			{
				entries.Insert(0, entry);
				if (entries.Count > MaxEntries)
					entries.RemoveAt(MaxEntries);
			}
		}

		/// <summary>The entries, newest first.</summary>
		public static List<ActionLog> GetList()
		{
			lock (entries)
			{
				return new List<ActionLog>(entries);
			}
		}
	}
}
