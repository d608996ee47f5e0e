using System;
using System.Collections.Generic;

namespace NntpApp.util
{
	/// <summary>
	/// A HashSet; Add says whether the entry was added.
	/// </summary>
	public class Set<T> : HashSet<T>
	{
		public Set()
		{
		}

		public Set(IEnumerable<T> entries) : base(entries)
		{
		}

		public IEnumerable<T> GetEntries()
		{
			return this;
		}

		public List<T> GetEntriesSortedList()
		{
			List<T> list = new List<T>(this);
			list.Sort();
			return list;
		}
	}
}
