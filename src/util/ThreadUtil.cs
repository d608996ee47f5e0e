/*
 * Starts named background threads through a wrapper that sets the language, logs start and finish,
 * and catches and logs exceptions. When a thread ends, the wrapper removes it from a shared
 * registry. StartThread adds each thread and its optional stop callback to that registry under the
 * threadList lock before starting it. StopAllThreads walks a copy of the registry again and again,
 * calling each live thread's stop callback, then Interrupt, then Abort. It stops when the registry
 * is empty or 30 seconds have passed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.nntp;

namespace NntpApp.util {
public static class ThreadUtil {
	private class StartThreadWrapper {
		private String name;
		private ThreadStart run;

		public StartThreadWrapper(String name, ThreadStart run) {
			this.name = name;
			this.run = run;
		}

		public void Run() {
			// Names starting with "@" run without start and finish log entries.
			if (name != null && !name.StartsWith("@")) {
				AppLog.Log("Thread started: " + name);
			}
			try {
				try {
					Program.SetLanguage();
					run();
				} catch (ThreadAbortException) {
				} catch (Exception ex) {
					AppLog.Log(name, ex);
				}
			} finally {
				if (name != null && !name.StartsWith("@")) {
					AppLog.Log("Thread finished: " + name);
				}
				// threadList also serves as the lock for threadStopFunction.
				lock (threadList) {
					Thread cur = Thread.CurrentThread;
					threadList.Remove(cur);
					threadStopFunction.Remove(cur);
				}
			}
		}
	}

	private static List<Thread> threadList = new List<Thread>();
	private static Dictionary<Thread, ThreadStop> threadStopFunction = new Dictionary<Thread, ThreadStop>();

	public static Thread StartThread(String name, ThreadStart run) {
		return StartThread(name, run, null);
	}

	public static Thread StartThread(String name, ThreadStart run, ThreadStop stop) {
		Thread t = new Thread(WrapThread(name, run));
		if (name != null) {
			t.Name = name;
		}
		t.IsBackground = true;
		Program.SetLanguage(t);
		// The thread is registered before Start, so one that ends quickly cannot try to remove
		// itself before it is added.
		lock (threadList) {
			threadList.Add(t);
			if (stop != null) {
				threadStopFunction[t] = stop;
			}
		}
		t.Start();
		return t;
	}

	public static void StopAllThreads() {
		DateTime startTime = DateTime.Now;
		while (true) {
			List<Thread> tmpList;
			lock (threadList) {
				tmpList = new List<Thread>(threadList);
			}
			foreach (Thread x in tmpList) {
				try {
					if (!x.IsAlive) {
						lock (threadList) {
							threadList.Remove(x);
						}
						continue;
					}
					AppLog.Log("Stopping thread: " + x.Name);

					try {
						ThreadStop stop = null;
						lock (threadList) {
							if (threadStopFunction.ContainsKey(x)) {
								stop = threadStopFunction[x];
							}
						}
						if (stop != null) {
							stop();
						}
					} catch {
					}
					try {
						if (x.IsAlive) {
							x.Interrupt();
						}
					} catch {
					}
					try {
						if (x.IsAlive) {
							#pragma warning disable 0618
							x.Abort();
							#pragma warning restore 0618
						}
					} catch {
					}
				} catch (Exception ex) {
					AppLog.Log("Thread: " + x.Name, ex);
				}
			}
			lock (threadList) {
				if (threadList.Count == 0) {
					break;
				}
			}
			// Waits 200 ms between passes and gives up after 30 seconds even if threads remain.
			Thread.Sleep(200);
			TimeSpan waitTime = DateTime.Now - startTime;
			if (waitTime.TotalSeconds >= 30) {
				break;
			}
		}
	}

	public static ThreadStart WrapThread(ThreadStart run) {
		return WrapThread(null, run);
	}

	public static ThreadStart WrapThread(String name, ThreadStart run) {
		// Threads built with this wrapper outside StartThread are not registered, though the
		// wrapper still removes the current thread from the registry when it ends.
		return new StartThreadWrapper(name, run).Run;
	}
}
}
