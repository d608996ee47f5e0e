using System;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp.scheduler
{
	/**
	 * Checks the scheduler every 10 seconds and runs each enabled action whose minute has come
	 * since the last check. The first check runs the actions of the current minute. After a gap
	 * of more than two minutes (sleep, clock change) only the current minute counts, so missed
	 * actions do not all run at once.
	 */
	public class SchedulerTimer
	{
		public static readonly SchedulerTimer Instance = new SchedulerTimer();

		static readonly TimeSpan MaxGap = new TimeSpan(0, 2, 0);

		bool started;
		DateTime lastCheck = DateTime.MinValue;

		private SchedulerTimer()
		{
		}

		public void Init()
		{
			lock (this)
			{
				if (!started)
				{
					started = true;
					ThreadUtil.StartThread("Scheduler", new ThreadStart(Run));
				}
			}
		}

		void Run()
		{
			while (true)
			{
				try
				{
					Check();
				}
				catch (Exception e)
				{
					AppLog.Log(e);
				}
				Thread.Sleep(10000);
			}
		}

		void Check()
		{
			DateTime now = DateTime.Now;
			DateTime prev;
			lock (this)
			{
				prev = lastCheck;
				lastCheck = now;
			}
			int to = now.Hour * 60 + now.Minute;
			int from = (prev == DateTime.MinValue || now < prev || now - prev > MaxGap) ? (to + 1439) % 1440 : prev.Hour * 60 + prev.Minute;
			if (from == to)
			{
				return;
			}
			foreach (SchedulerAction action in SchedulerManager.Instance.GetActions())
			{
				// the window (from, to] may wrap around midnight
				bool due = from < to ? action.Time > from && action.Time <= to : action.Time > from || action.Time <= to;
				if (action.Enabled && due)
				{
					try
					{
						AppLog.Log("Scheduler: " + action.Action);
						action.Run();
					}
					catch (Exception e)
					{
						AppLog.Log(e);
					}
				}
			}
		}
	} // class
} // ns
