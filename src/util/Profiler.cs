/*
 * Times code sections coarsely per thread. Each Check call charges the time since the same
 * thread's previous Check to that previous checkpoint's name. Totals and call counts accumulate in
 * a shared table keyed by name. Times are DateTime ticks of 100 ns.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace NntpApp.util
{
	public class Profiler
	{
		public static readonly Profiler	Instance	= new Profiler();

		public class ProfEntry
		{
			public string Name;
			public long TotalTime;
			public long Calls;

			public double AverageTime
			{
				get
				{
					lock (this)
					{
						if (Calls == 0)
							return 0;
						// This is integer division, so the average is truncated to whole ticks.
						return TotalTime / Calls;
					}
				}
			}
		}

		private class ThreadEntry
		{
			public string lastCheck;
			public long lastTime = DateTime.Now.Ticks;
		}


		public void Check(string name)
		{
			ThreadEntry	te	= GetThreadEntry();
			long		now	= DateTime.Now.Ticks;

			// Example: Check("A") followed 50 ticks later by Check("B") adds 50 ticks and one call
			// to "A". A thread's first Check only records a starting point.
			if (te.lastCheck != null)
				AddProfEntry(te.lastCheck, now - te.lastTime);

			te.lastCheck = name;
			te.lastTime  = now;
		}

		public void Reset()
		{
			// Clearing threads also drops each thread's pending checkpoint, so that thread's next
			// Check starts fresh.
			lock (entries)
				entries.Clear();
			lock (threads)
				threads.Clear();
		}

		public List<ProfEntry> GetProfEntries()
		{
			List<ProfEntry>	list;
			lock (entries)
				list = new List< ProfEntry >(entries.Values);
			return list;
		}


		private ThreadEntry GetThreadEntry()
		{
			Thread	th	= Thread.CurrentThread;

			ThreadEntry	te;
			lock (threads)
			{
				te = threads[th];
				if (te == null)
				{
					te = new ThreadEntry();
					threads[th] = te;
				}
			}
			return te;
		}

		private void AddProfEntry(string name, long time)
		{
			ProfEntry	pe;
			lock (entries)
			{
				pe = entries[name];
				if (pe == null)
				{
					pe = new ProfEntry();
					pe.Name = name;
					entries[name] = pe;
				}
				lock (pe)
				{
					pe.TotalTime += time;
					pe.Calls++;
				}
			}
		}


		private Map<string, ProfEntry>	entries		= new Map<string, ProfEntry>();
		private Map< Thread, ThreadEntry>		threads		= new Map<Thread, ThreadEntry>();
	}
}
