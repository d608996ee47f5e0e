/*
 * Keeps one shared list of news servers, fetched over RPC and refreshed by a background thread,
 * and gives each caller its own ordering of them. Init starts the thread once. Run retries
 * GetServerList every 15 seconds until a fetch succeeds, then wakes every 30 seconds or when
 * pulsed, and fetches again when the interval has elapsed or no servers are known. Each fetch
 * first uploads and clears the per-provider byte counts. Filter then trims addresses to the
 * configured SSL mode and port, and the result is split into upload, flatrate and normal lists
 * under the instance lock. GetList blocks until a list exists, then orders servers by weight
 * scaled by measured speed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp
{
	public class NewsServerList
	{
		/// <summary>
		/// The constructor is private, so this is the only instance.
		/// </summary>
		public static readonly NewsServerList Instance = new NewsServerList();

		bool startedThread;
		/// <summary>
		/// Null means no list has been fetched yet or ForceReload cleared it. GetList waits while
		/// it is null. This field and the three partitions below are only written under lock(this).
		/// </summary>
		List<NewsServer> list;
		/// <summary>
		/// Rebuilt together with list on each fetch. A server with UploadServer set goes only into
		/// listUpload, even if it is also flatrate.
		/// </summary>
		List<NewsServer> listNormal;
		List<NewsServer> listFlatrate;
		List<NewsServer> listUpload;
		bool sslAvailable;
		/// <summary>
		/// Volatile because GetServerList reads it outside the lock, before and after the RPC call.
		/// </summary>
		volatile bool stop;
		EachInterval checkServerList = new EachInterval(new TimeSpan(0,5,0));
		/// <summary>
		/// The lock on providerToSpeed also guards providerToBytes.
		/// </summary>
		Map<long,double> providerToSpeed = new Map<long,double>();
		Map<long,long> providerToBytes = new Map<long,long>();
		Set<long> providerDisabled = new Set<long>();
		/// <summary>
		/// Lower bound for a provider's speed quotient in _MixProviders. Each fetch sets it to the
		/// server-sent speedParam / 100.
		/// </summary>
		public double AdjustSpeedParam = 0.5;
		Set<int> availablePortsNormal = new Set<int>();
		Set<int> availablePortsSSL = new Set<int>();

		NewsServerList()
		{
			// An account change resets the refresh interval and wakes Run, so the next loop pass
			// fetches again.
			AppEvents.AccountChanged += AccountChanged;
		}

		public void Init()
		{
			lock (this) {
				if (!startedThread) {
					ThreadUtil.StartThread("NewsServerList", Run, StopThread);
					startedThread = true;
				}
			}
		}
		public void ForceReload()
		{
			lock (this) {
				// Clearing list makes later GetList calls block until the next successful fetch.
				// Run sees the empty list on waking and fetches at once.
				list = null;
				Monitor.PulseAll(this);
			}
		}
		public void UpdateSpeed(long providerID, double speed, int bytes)
		{
			if (providerID <= 0)
				return;
			lock (providerToSpeed) {
				// Exponential moving average weighting the new sample by 0.1. For example, a
				// previous 1000 and a sample of 2000 give 1100; a first sample of 2000 starting
				// from 0 gives 200.
				speed = speed*0.1 + GetSpeed(providerID)*0.9;
				providerToSpeed[providerID] = speed;
				// Bytes accumulate until GetServerStatistics reports and clears them.
				providerToBytes[providerID] = GetDownloadedBytes(providerID) + bytes;
			}
		}
		public long GetDownloadedBytes(long providerID)
		{
			lock (providerToSpeed) {
				return providerToBytes.ContainsKey(providerID) ? providerToBytes[providerID] : 0;
			}
		}
		public void ResetSpeed(long providerID)
		{
			if (providerID == 0)
				return;
			lock (providerToSpeed) {
				providerToSpeed.Remove(providerID);
			}
		}
		public void ResetDownloaded()
		{
			lock (providerToSpeed) {
				providerToBytes.Clear();
			}
		}
		public double GetSpeed(long providerID)
		{
			lock (providerToSpeed) {
				return providerToSpeed.ContainsKey(providerID) ? providerToSpeed[providerID] : 0;
			}
		}
		public void SetEnabled(long providerID, bool enabled)
		{
			lock (providerDisabled) {
				if (enabled)
					providerDisabled.Remove(providerID);
				else
					providerDisabled.Add(providerID);
			}
			// Disabling a provider also drops its speed average, so after re-enabling it starts
			// again from 0.
			if (!enabled)
				ResetSpeed(providerID);
		}
		public bool IsEnabled(long providerID)
		{
			lock (providerDisabled) {
				return !providerDisabled.Contains(providerID);
			}
		}
		public Set<int> GetAvailablePorts(bool ssl)
		{
			// Returns the live set, not a copy. Filter replaces it with a new set on the next
			// fetch.
			return ssl ? availablePortsSSL : availablePortsNormal;
		}
		public bool GetSSLAvailable()
		{
			return sslAvailable;
		}

		public List<NewsServer> GetList(bool useFlatrate, bool useUploadServer, bool useStreaming)
		{
			List<NewsServer> newList;
			lock (this) {
				// Monitor.Wait releases the lock. A successful fetch pulses after storing the
				// list.
				while (list == null)
					Monitor.Wait(this);

				// Runs under the lock so a concurrent fetch cannot swap the partitions while they
				// are being read.
				newList = MixProviders(useFlatrate, useUploadServer, useStreaming);
			}
			return newList;
		}
		public List<NewsServer> GetListNoWait()
		{
			List<NewsServer> newList;
			lock (this) {
				if (list == null)
					newList = new List<NewsServer>();
				else
					newList = new List<NewsServer>(list);
			}
			return newList;
		}
		void AccountChanged()
		{
			checkServerList.Reset();
			Wakeup();
		}
		void Wakeup()
		{
			lock (this) {
				Monitor.PulseAll(this);
			}
		}

		void Run()
		{
			try {
				Program.SetLanguage();

				try {
					// Initial loop: retries every 15 seconds until the first fetch succeeds,
					// checking stop before and after each wait.
					while (!GetServerList()) {
						lock (this) {
							if (stop)
								return;
							Monitor.Wait(this, new TimeSpan(0,0,15));
							if (stop)
								return;
						}
					}
				} catch (ThreadAbortException) {
					return;
				} catch (Exception exc) {
					// An unexpected error here is logged and Run moves on to the periodic loop.
					AppLog.Log(exc);
				}

				checkServerList.Check();
				while (true) {
					lock (this) {
						if (stop)
							return;
						Monitor.Wait(this, new TimeSpan(0,0,30));
						if (stop)
							return;
					}
					bool hasNoServers = false;
					lock (this) {
						if (list == null || list.Count == 0)
							hasNoServers = true;
					}
					// Refetches when the interval has passed, or at once when the list is missing
					// or empty, for example after ForceReload.
					if (checkServerList.Check() || hasNoServers)
						GetServerList();
				}
			} catch (ThreadAbortException) {
			} catch (Exception exc) {
				AppLog.Log(exc);
			}
		}

		void StopThread()
		{
			lock (this) {
				// Set and pulsed under the lock so a Run blocked in Monitor.Wait wakes, sees stop
				// and returns.
				stop = true;
				Monitor.PulseAll(this);
			}
		}

		List<ServerStatistics> GetServerStatistics()
		{
			List<ServerStatistics> stats = new List<ServerStatistics>();
			lock (providerToSpeed) {
				// Monitor locks are reentrant, so the getters called here re-take providerToSpeed
				// without blocking. Byte counts are taken and cleared in one step; speeds are
				// kept.
				foreach (long id in providerToBytes.Keys) {
					ServerStatistics st = new ServerStatistics();
					st.ProviderID = id;
					st.BytesDownloaded = GetDownloadedBytes(id);
					st.Speed = (long)GetSpeed(id);
					stats.Add(st);
				}
				ResetDownloaded();
			}
			return stats;
		}

		bool GetServerList()
		{
			List<NewsServer> newList;
			int speedParam;
			try {
				if (stop)
					return false;
				List<ServerStatistics> stats = GetServerStatistics();
				using (RpcClient client = new RpcClient(RpcClient.ServerType.DNS)) {
					newList = client.GetServerList(out speedParam);
					try {
						// Statistics are sent only when some provider recorded bytes. A failed
						// send is logged and does not fail the fetch.
						if (stats.Count >= 1)
							client.SendServerStatistics(stats);
					} catch (Exception exc) {
						AppLog.Log(exc);
					}
				}
				if (stop)
					return false;

				// Clamped to 1..100, so AdjustSpeedParam ends up between 0.01 and 1.0. For
				// example, 0 becomes 0.01 and 250 becomes 1.0.
				speedParam = Math.Max(1, speedParam);
				speedParam = Math.Min(100, speedParam);
				AdjustSpeedParam = speedParam/100.0;

				newList = Filter(newList);
				lock (this) {
					list = newList;
					listNormal = new List<NewsServer>();
					listFlatrate = new List<NewsServer>();
					listUpload = new List<NewsServer>();
					foreach (NewsServer pr in newList) {
						if (pr.UploadServer)
							listUpload.Add(pr);
						else if (pr.Flatrate)
							listFlatrate.Add(pr);
						else
							listNormal.Add(pr);
					}
					// Wakes GetList callers blocked waiting for a list.
					Monitor.PulseAll(this);
				}
				return true;
			} catch (ThreadAbortException) {
				// Rethrown so that Run's outer handler ends the thread.
				throw;
			} catch (Exception exc) {
				AppLog.Log(exc);
				// False makes Run's initial loop retry after 15 seconds.
				return false;
			}
		}

		private List<NewsServer> Filter(List<NewsServer> serverList)
		{
			// First pass: collects the ports offered by non-upload servers, split by SSL, and
			// notes whether any upload or flatrate server offers SSL at all.
			Set<int> portsOnlyNormal = new Set<int>();
			Set<int> portsOnlySSL = new Set<int>();
			bool hasSSLUpload = false;
			bool hasSSLFlatrate = false;
			foreach (NewsServer pr in serverList) {
				foreach (NewsServer.Address addr in pr.Addresses) {
					if (!pr.UploadServer) {
						if (addr.SSL)
							portsOnlySSL.Add(addr.Port);
						else
							portsOnlyNormal.Add(addr.Port);
					}
					if (addr.SSL && pr.UploadServer)
						hasSSLUpload = true;
					if (addr.SSL && pr.Flatrate)
						hasSSLFlatrate = true;
				}
			}

			bool wantSSL = AppConfig.Instance.GetEnableSSL();
			// If SSL is configured but no non-upload server offers an SSL port, the setting is
			// turned off and saved.
			if (wantSSL && portsOnlySSL.Count == 0) {
				AppConfig.Instance.SetEnableSSL(false);
				AppConfig.Instance.Save();
				wantSSL = false;
			}

			Set<int> ports = wantSSL ? portsOnlySSL : portsOnlyNormal;
			availablePortsNormal = portsOnlyNormal;
			availablePortsSSL = portsOnlySSL;
			sslAvailable = portsOnlySSL.Count > 0;

			int userPort = AppConfig.Instance.GetNntpPort();
			// An invalid or unoffered port falls back to the default for the chosen mode. If that
			// is not offered either, the smallest offered port is used. For example, offered {443}
			// with SSL on ends at 443.
			if (userPort <= 0 || userPort >= 65536 || !ports.Contains(userPort))
				userPort = wantSSL ? 563 : 119;
			if (!ports.Contains(userPort) && ports.Count > 0)
				userPort = ports.GetEntriesSortedList()[0];
			List<NewsServer> newList = new List<NewsServer>();
			foreach (NewsServer pr in serverList) {
				// Each server keeps its addresses on the chosen port and mode. Failing that, it
				// keeps any address in that mode. Failing that, with SSL on, an upload or flatrate
				// server whose kind has no SSL address anywhere keeps all its addresses. A server
				// left with no addresses is dropped.
				List<NewsServer.Address> newAdrs = new List<NewsServer.Address>();
				foreach (NewsServer.Address addr in pr.Addresses) {
					if (addr.Port == userPort && addr.SSL == wantSSL)
						newAdrs.Add(addr);
				}
				if (newAdrs.Count == 0) {
					foreach (NewsServer.Address addr in pr.Addresses) {
						if (addr.SSL == wantSSL)
							newAdrs.Add(addr);
					}
				}
				if (newAdrs.Count == 0) {
					if (wantSSL) {
						if ((pr.UploadServer && !hasSSLUpload) || (pr.Flatrate && !hasSSLFlatrate))
							newAdrs.AddRange(pr.Addresses);
					}
				}
				if (newAdrs.Count >= 1) {
					// Changes the NewsServer objects passed in, then refreshes their connection ID
					// for the new address set.
					pr.Addresses = newAdrs;
					pr.UpdateConnectionID();
					newList.Add(pr);
				}
			}
			return newList;
		}

		private List<NewsServer> MixProviders(bool useFlatrate, bool useUploadServer, bool useStreaming)
		{
			List<List<NewsServer>> sources = new List<List<NewsServer>>();
			// Upload requests get only upload servers. Flatrate requests need flatrate enabled and
			// activated; normal servers are appended only when flatrate is optional and the
			// download limit has not been reached.
			if (useUploadServer) {
				sources.Add(listUpload);
			} else if (useFlatrate && AppConfig.Instance.GetFlatrateEnabled() && AppConfig.Instance.GetFlatrateActivated()) {
				sources.Add(listFlatrate);
				if (AppConfig.Instance.GetFlatrateOptional() && !AccountStatusUpdater.Instance.DownloadLimitReached)
					sources.Add(listNormal);
			} else {
				sources.Add(listNormal);
			}

			List<NewsServer> newList = new List<NewsServer>();
			foreach (List<NewsServer> serverList in sources)
				newList.AddRange(_MixProviders(serverList));
			if (useStreaming)
				newList = FilterStreaming(newList);
			return newList;
		}
		private List<NewsServer> FilterStreaming(List<NewsServer> list)
		{
			// Stable partition: streaming-capable servers first, each group keeping its mixed
			// order.
			List<NewsServer> newList = new List<NewsServer>(list.Count);
			foreach (NewsServer ns in list) {
				if (ns.ClientStreaming)
					newList.Add(ns);
			}
			foreach (NewsServer ns in list) {
				if (!ns.ClientStreaming)
					newList.Add(ns);
			}
			return newList;
		}
		/// <summary>
		/// Mischt die Provider so, dass die statistisch auf lange Sichte gleichmäßig dem
		/// eingestellten Gewicht hergehen. Bei mehreren Providern kann sich ein kurzzeitiges 
		/// Ungleichgewicht ergeben, dass erst nach einer gewissen Zeit ausgeglichen wird.
		/// Langsame Provider aber auch liegen in der Probabilität 
		/// (Geschwindigkeitsmessung erfolgt automatisch)
		/// Provider mit einer Weight von 0 werden ans Ende gestellt, gestoppte Provider werden nicht verwendet.
		/// 
		/// Verwendet ein abwandelten Algorithmus des d'Hondtschen Verfahrens
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		List<NewsServer> _MixProviders(List<NewsServer> list)
		{
			if (list == null || list.Count == 0)
				return new List<NewsServer>();
			// Beste Geschindigkeit holen
			NewsServer fastest = null;
			// Picks the fastest enabled provider with positive weight. When all speeds are 0, the
			// first such provider is chosen.
			double fastestSpeed = 0;
			foreach (NewsServer pr in list) {
				if (pr.Weight <= 0 || !IsEnabled(pr.ID))
					continue;
				double speed = GetSpeed(pr.ID);
				if (fastest == null || speed > fastestSpeed) {
					fastestSpeed = speed;
					fastest = pr;
				}
			}

			// Gewichtung errechnen (statisch und dynamisch wird gemischt)
			if (fastest != null) {
				foreach (NewsServer pr in list) {
					pr.WeightSpeed = pr.Weight;
					if (pr.Weight <= 0 ) {
						continue;
					}
					if (!IsEnabled(pr.ID)) {
						pr.WeightSpeed = 0;
						continue;
					}

					double speed = GetSpeed(pr.ID);
					// Scales the weight by speed relative to the fastest, clamped to
					// [AdjustSpeedParam, 1]. For example, with speeds 800 and 200 and a param of
					// 0.5, 0.25 is raised to 0.5, so weight 10 becomes 5. Max(...,1) avoids
					// dividing by zero when no speed has been measured.
					double quotient = speed / Math.Max(fastestSpeed, 1);
					quotient = Math.Max(quotient, AdjustSpeedParam); // min AdjustSpeedParam
					quotient = Math.Min(quotient, 1); // max 100%
					pr.WeightSpeed = (int)(pr.WeightSpeed * quotient);
				}
			}

			// d'Hondtsches verfahren für mischung:
			List<NewsServer> newList = new List<NewsServer>();
			// Each output position has its own accumulator in DistIndex. Every round, each
			// provider adds its WeightSpeed; the highest unpicked, enabled provider with positive
			// weight is taken and its accumulator lowered by the round's total. For example, with
			// A=3 and B=1, position 0 goes A, A, B, A over four calls.
			while (newList.Count < list.Count) {
				int curIndex = newList.Count;
				int distSum = 0;
				foreach (NewsServer pr in list) {
					if (pr.WeightSpeed > 0) {
						distSum += pr.WeightSpeed;
						pr.DistIndex[curIndex] += pr.WeightSpeed;
					}
				}

				NewsServer maxPrv = null;
				int maxPrvDist = 0;
				foreach (NewsServer pr in list) {
					if (pr.Weight <= 0)
						continue;
					if (newList.Contains(pr))
						continue;
					if (!IsEnabled(pr.ID))
						continue;
					if (maxPrv == null || pr.DistIndex[curIndex] > maxPrvDist) {
						maxPrv = pr;
						maxPrvDist = pr.DistIndex[curIndex];
					}
				}

				// prv ist null wenn alle Provider vergeben wurden 
				// oder "Weight == 0"
				if (maxPrv == null)
					break;
				newList.Add(maxPrv);
				maxPrv.DistIndex[curIndex] -= distSum;
			}

			// Enabled providers not yet placed, such as those with zero weight, go last in list
			// order. Disabled ones are left out.
			foreach (NewsServer pr in list) {
				if (!newList.Contains(pr) && IsEnabled(pr.ID))
					newList.Add(pr);
			}

			return newList;
		}
	}
}
