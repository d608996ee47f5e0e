using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// Keeps the open connections of each server (keyed by NewsServer.ConnectionID), at most
	/// Settings.MaxConnections per server. A connection is handed to one user at a time; with
	/// pipelining (Settings.EnablePipelining) up to PipelineDepth users share a connection.
	/// A waiting request of higher priority is served before lower ones for the same server.
	/// </summary>
	public class NntpConnectionPool {
		public static readonly NntpConnectionPool Instance = new NntpConnectionPool();

		public const int PipelineDepth = 2;

		public class Statistics {
			public int ActiveConnections;
			public int AllConnections;
		}

		private Map<string, List<NntpProtocol>> connections = new Map<string, List<NntpProtocol>>();
		private Map<string, int[]> waiting = new Map<string, int[]>();
		private bool closed;

		private NntpConnectionPool() {
		}

		public void Init() {
			lock(this) {
				closed = false;
			}
		}

		/// <summary>
		/// Closes every connection; until Init is called again no connection is handed out.
		/// </summary>
		public void Exit() {
			List<NntpProtocol> all = new List<NntpProtocol>();
			lock(this) {
				closed = true;
				foreach(List<NntpProtocol> list in connections.Values) {
					all.AddRange(list);
				}
				connections.Clear();
				Monitor.PulseAll(this);
			}
			foreach(NntpProtocol nntp in all) {
				nntp.Close();
			}
		}

		/// <summary>
		/// Returns a connection for the server, or null if none became free within timeoutMs.
		/// The connection is opened on its first command.
		/// </summary>
		public NntpProtocol GetConnection(NewsServer server, NntpClient.Priority priority, int timeoutMs, bool pipelining) {
			DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
			string key = GetKey(server);
			lock(this) {
				int[] waiters = waiting[key];
				if(waiters == null) {
					waiters = new int[Enum.GetValues(typeof(NntpClient.Priority)).Length];
					waiting[key] = waiters;
				}
				waiters[(int)priority]++;
				try {
					for(;;) {
						if(closed) {
							return null;
						}
						if(!HigherWaiting(waiters, priority)) {
							NntpProtocol nntp = Take(server, key, pipelining && Settings.EnablePipelining);
							if(nntp != null) {
								return nntp;
							}
						}
						TimeSpan left = end - DateTime.Now;
						if(left <= TimeSpan.Zero) {
							return null;
						}
						Monitor.Wait(this, left);
					}
				}
				finally {
					waiters[(int)priority]--;
					Monitor.PulseAll(this);
				}
			}
		}

		public void ReleaseConnection(NntpProtocol nntp, bool pipelining) {
			if(nntp == null) {
				return;
			}
			bool close = false;
			lock(this) {
				nntp.Users--;
				nntp.LastUsed = DateTime.Now;
				if(nntp.IsBroken || closed) {
					List<NntpProtocol> list = connections[GetKey(nntp.Server)];
					if(list != null) {
						list.Remove(nntp);
					}
					close = true;
				}
				Monitor.PulseAll(this);
			}
			if(close) {
				nntp.Close();
			}
		}

		/// <summary>
		/// Closes the idle connections of the chosen kinds of servers unused for maxAge.
		/// </summary>
		public void CloseOldConnections(TimeSpan maxAge, bool normal, bool flatrate, bool upload) {
			List<NntpProtocol> old = new List<NntpProtocol>();
			lock(this) {
				foreach(List<NntpProtocol> list in connections.Values) {
					foreach(NntpProtocol nntp in list.ToArray()) {
						NewsServer s = nntp.Server;
						bool kind = (normal && s.NormalServer) || (flatrate && s.Flatrate && !s.UploadServer) || (upload && s.UploadServer);
						if(kind && nntp.Users == 0 && DateTime.Now - nntp.LastUsed >= maxAge) {
							list.Remove(nntp);
							old.Add(nntp);
						}
					}
				}
			}
			foreach(NntpProtocol nntp in old) {
				nntp.Close();
			}
		}

		public Statistics GetStatistics(NewsServer server) {
			Statistics stats = new Statistics();
			lock(this) {
				List<NntpProtocol> list = connections[GetKey(server)];
				if(list != null) {
					foreach(NntpProtocol nntp in list) {
						stats.AllConnections++;
						if(nntp.Users > 0) {
							stats.ActiveConnections++;
						}
					}
				}
			}
			return stats;
		}

		private NntpProtocol Take(NewsServer server, string key, bool pipelining) {
			List<NntpProtocol> list = connections[key];
			if(list == null) {
				list = new List<NntpProtocol>();
				connections[key] = list;
			}
			NntpProtocol shared = null;
			foreach(NntpProtocol nntp in list) {
				if(nntp.IsBroken) {
					continue;
				}
				if(nntp.Users == 0) {
					return Use(nntp, pipelining);
				}
				if(pipelining && nntp.Pipelined && nntp.Users < PipelineDepth && (shared == null || nntp.Users < shared.Users)) {
					shared = nntp;
				}
			}
			if(list.Count < Math.Max(1, Settings.MaxConnections)) {
				NntpProtocol nntp = new NntpProtocol(server);
				list.Add(nntp);
				return Use(nntp, pipelining);
			}
			return shared == null ? null : Use(shared, true);
		}

		private static NntpProtocol Use(NntpProtocol nntp, bool pipelining) {
			if(nntp.Users == 0) {
				nntp.Pipelined = pipelining;
			}
			nntp.Users++;
			return nntp;
		}

		private static bool HigherWaiting(int[] waiters, NntpClient.Priority priority) {
			for(int i = (int)priority + 1; i < waiters.Length; i++) {
				if(waiters[i] > 0) {
					return true;
				}
			}
			return false;
		}

		private static string GetKey(NewsServer server) {
			if(StringUtil.IsEmpty(server.ConnectionID)) {
				server.UpdateConnectionID();
			}
			return server.ConnectionID;
		}
	}
}
