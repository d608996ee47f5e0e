/*
 * Rate-limits an action: Check returns true at most once per Interval, the very first call always
 * passes, and Reset lets the next call pass immediately.
 */
using System;

namespace NntpApp.util
{
	public class EachInterval
	{


		public EachInterval(TimeSpan interval)
		{
			this.interval	= interval;
		}

		public TimeSpan Interval
		{
			get
			{
				return interval;
			}

			set
			{
				this.interval	= value;
			}
		}

		public void Reset()
		{
			lock (this)
			{
				next		= DateTime.MinValue;
			}
		}

		public bool Check()
		{
			lock (this)
			{
				if (DateTime.Now < next)
					return false;
				next	= DateTime.Now.Add(interval);
				return true;
			}
		}

		private TimeSpan interval;
		private DateTime next		= DateTime.MinValue;

	}
}
