/*
 * Runs a callback on its own thread after a delay and merges repeated requests. Calls made while
 * it is waiting are absorbed, and a call made while the callback runs schedules one more delayed
 * run afterwards. ApplicationExit wakes every waiting instance and skips all later delays, so
 * pending callbacks run at once.
 */
using System;
using System.Threading;
using NntpApp.nntp;

namespace NntpApp.util
{
	public class DelayedTask
	{
		public DelayedTask(int waitTimeMillis, ThreadStart task)
		{
			this.waitTime	= waitTimeMillis;
			this.task		= task;
		}

		public void SetWaitTime(int waitTimeMillis)
		{
			lock (syncWait)
			{
				waitTime	= waitTimeMillis;
			}
		}

		public static void ApplicationExit()
		{
			lock (syncWait)
			{
				exit	= true;
				Monitor.PulseAll(syncWait);
			}
		}

		public void Run()
		{
			lock (this)
			{
				if (status == StatusEnum.Waiting)
					return;

				if (status == StatusEnum.Inactive)
				{
					status	= StatusEnum.Waiting;
					new Thread(new ThreadStart(CallTask)) { Name = "DelayedTask" }.Start();
				}
				else if (status == StatusEnum.Running)
				{
					runAgain	= true;
				}
			}
		}

		private void CallTask()
		{
			Program.SetLanguage();
			while (true)
			{
				lock (syncWait)
				{
					// Once exit is set, no further delay occurs.
					if (exit == false)
						Monitor.Wait(syncWait, waitTime);
				}

				lock (this)
				{
					status	= StatusEnum.Running;
					runAgain = false;
				}

				try
				{
					this.task();
				}
				catch (Exception ex)
				{
					AppLog.Log(ex);
				}

				lock (this)
				{
					if (runAgain == true)
					{
						// Stays on the same thread and waits through the delay again before
						// rerunning.
						status = StatusEnum.Waiting;
						continue;
					}
					else
					{
						status = StatusEnum.Inactive; 
					}
				}
				break;
			}
		}

		private static Object	syncWait	= new object();
		private static volatile bool	exit		= false;

		private	int				waitTime;
		private ThreadStart		task;
		private StatusEnum		status;
		private bool			runAgain;


		private enum StatusEnum
		{
			Inactive,
			Waiting,
			Running
		}
	}
}
