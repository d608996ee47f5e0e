/*
 * A blocking FIFO that spaces out removals. Dequeue waits until an item exists, then sleeps as
 * needed so that consecutive items are handed out at least the configured number of milliseconds
 * apart.
 */
using System;
using System.Collections;
using System.Threading;
using System.Collections.Generic;

namespace NntpApp.util
{
	public class DelayQueue
	{
		public DelayQueue()
		{
		}

		public void	SetWaitTime(long waitTime)
		{
			lock (this)
			{
				this.waitTime	= waitTime;
			}
		}

		public void	Enqueue(Object obj)
		{
			lock (this)
			{
				queue.Enqueue(obj);
				// Consumers wait only while the queue is empty, so they need waking only when it
				// goes from empty to one item.
				if (queue.Count == 1)
					Monitor.PulseAll(this);
			}
		}

		public Object Dequeue()
		{
			Object	obj;
			int	waitTime;
			lock (this)
			{
				obj	= GetNext();
				waitTime	= GetWaitTime();
				// The hand-out time is reserved before sleeping, so a concurrent consumer computes
				// its own wait from it. Example: with a 500 ms interval and the previous removal
				// at T, a call at T+200 sleeps 300 ms.
				if (waitTime > 0)
					lastRemoved	= DateTime.Now.AddMilliseconds(waitTime);
				else
					lastRemoved	= DateTime.Now;
			}

			if (waitTime > 0)
				Thread.Sleep(waitTime);

			lock (this)
			{
				DateTime	now	= DateTime.Now;
				if (now > lastRemoved)
					lastRemoved	= now;
			}

			return obj;
		}

		private Object GetNext()
		{
			while (queue.Count == 0)
				Monitor.Wait(this);
			return queue.Dequeue();
		}

		private int GetWaitTime()
		{
			if (lastRemoved == DateTime.MinValue)
				return 0;
			if (waitTime <= 0)
				return 0;

			DateTime	next	= lastRemoved.AddMilliseconds(waitTime);
			return (int)(next - DateTime.Now).TotalMilliseconds;
		}

		private long		waitTime;
		private Queue		queue			= new Queue();
		private DateTime	lastRemoved		= DateTime.MinValue;

		public int Count
		{
			get 
			{
				int count;
				lock (this)
				{
					count = queue.Count;
				}
				return count;
			}
		}

	}
}
