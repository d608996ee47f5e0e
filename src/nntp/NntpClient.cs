/*
 * Runs NNTP commands against a set of news servers, choosing which servers to use, retrying after
 * failures and rethrowing the first error when nothing succeeds. Each public method wraps its
 * request in a Command subclass. The command records the kind of server it may use (flatrate,
 * streaming, header-capable or posting-capable) and is passed to Run. Run checks the account state
 * and then hands each candidate server to TryRun, which borrows a pooled connection, executes the
 * command and releases every connection it borrows. With single-server mode on, the first server
 * that succeeds is remembered and later calls go only to it. GetArticleLines keeps first parts in
 * a small static cache shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp.nntp {
	public class NntpClient {
		public enum Priority {
			Low, Normal, High, Highest
		}
		/// <summary>
		/// In single-server mode, Run keeps retrying the remembered server until this many
		/// exceptions have been collected in the status, then throws the first of them.
		/// </summary>
		private const int MaxErrors = 30;

		/// <summary>
		/// Handed to the connection pool with every GetConnection request this client makes.
		/// </summary>
		private Priority priority;
		/// <summary>
		/// Set by TryRun after the first success while singleServerEnabled is true; once it is
		/// non-null, Run skips server discovery, and nothing in this class resets it.
		/// </summary>
		private NewsServer singleServer;
		private bool singleServerEnabled;

		public NntpClient(Priority priority) {
			this.priority = priority;
		}

		/// <summary>
		/// Turning this off does not clear a server that was already remembered, so Run keeps using
		/// that server.
		/// </summary>
		public void SetSingleServerEnabled(bool singleServerEnabled) {
			this.singleServerEnabled = singleServerEnabled;
		}
		/// <summary>
		/// Group selection goes only to header-capable servers (with the late fallback in
		/// FilterServerList), and the result is whatever SelectGroup returns.
		/// </summary>
		public NntpProtocol.GroupInfo GetGroupInfo(string newsgroup) {
			CmdGroupInfo cmd = new CmdGroupInfo(newsgroup);
			return Run<NntpProtocol.GroupInfo>(cmd, newsgroup, false);
		}
		/// <summary>
		/// The groups the server carries (LIST ACTIVE on a server that accepts header commands).
		/// </summary>
		public List<NntpProtocol.GroupInfo> GetGroupList() {
			return Run<List<NntpProtocol.GroupInfo>>(new CmdGroupList(), null, false);
		}
		/// <summary>
		/// Fetches the header of an article from the news server
		/// </summary>
		public string GetArticleHeader(string newsgroup, string messageID, bool isUpload) {
			CmdGetArticle cmd = new CmdGetArticle(newsgroup, messageID, CmdGetArticle.CmdType.Header);
			return Run<string>(cmd, newsgroup, isUpload);
		}
		/// <summary>
		/// Fetches the complete article from the news server
		/// </summary>
		public string GetArticleComplete(string newsgroup, string messageID, bool isUpload) {
			CmdGetArticle cmd = new CmdGetArticle(newsgroup, messageID, CmdGetArticle.CmdType.Complete);
			return Run<string>(cmd, newsgroup, isUpload);
		}
		/// <summary>
		/// Fetches the lines of an article from the news server
		/// </summary>
		public string[] GetArticleLines(string newsgroup, string messageID, bool isUpload,
				int articleSize, NntpProtocol.ProgressHandler progress, bool firstPart, 
				long fileID, long filegroupID, bool useFlatrate, bool useStreaming) {
			string[] lines;
			// Only first parts use the cache, so other parts always go to a server.
			if(firstPart) {
				lines = GetCachedArticle(messageID);
				if(lines != null) {
					return lines;
				}
			}
			// UseStreaming and UseFlatrate decide which servers GetServerList asks the pool for.
			Command<string[]> cmd = new CmdGetArticleLines(newsgroup, messageID, articleSize, progress, useFlatrate);
			cmd.FileID = fileID;
			cmd.FilegroupID = filegroupID;
			cmd.UseStreaming = useStreaming;
			lines = Run<string[]>(cmd, newsgroup, isUpload);
			// If succeeded to fetches the article then cache it such that another call will return the cached value
			if(firstPart && lines != null) {
				SetCachedArticle(messageID, lines);
			}
			return lines;
		}
		public bool ExistsMessage(string newsgroup, string messageID, bool isUpload) {
			CmdExistsMessage cmd = new CmdExistsMessage(newsgroup, messageID);
			return Run<bool>(cmd, newsgroup, isUpload);
		}
		public List<NntpProtocol.MessageInfo> GetOverviewAsList(string newsgroup, string range, Encoding encoding) {
			CmdGetOverviewAsList cmd = new CmdGetOverviewAsList(newsgroup, range, encoding);
			return Run<List<NntpProtocol.MessageInfo>>(cmd, newsgroup, false);
		}

		/// <summary>
		/// The bool result is ignored; a failure reaches the caller only as an exception thrown by
		/// Run.
		/// </summary>
		public void PostMessage(string newsgroup, string[] lines) {
			CmdPostMessage cmd = new CmdPostMessage(newsgroup, lines);
			Run<bool>(cmd, newsgroup, false);
		}

		/// <summary>
		/// Tries the command in stages and returns the first result obtained: the remembered single
		/// server, then one pass over the filtered server list, then counted retry rounds. If none
		/// succeeds, it throws the first recorded exception, or returns default(T) when no attempt
		/// recorded one.
		/// </summary>
		private T Run<T>(Command<T> cmd, string newsgroup, bool isUpload) {
			// Convert message to a download if posting to freezone is disabled
			if(isUpload && !Settings.FreezoneEnabled) {
				isUpload = false;
			}
			// The trial and account checks apply only to downloads, so an upload that stays an
			// upload skips them.
			if(!isUpload) {
				// Downloaded used exceeded
				if(AppConfig.Instance.IsTrialExpired()) {
					throw new AppException(ErrorCode.ErrDownloadLimit);
				}
				// Download aborted due to invalid user credentials
				if(!AppConfig.Instance.IsAccountConfigured()) {
					throw new AppException(ErrorCode.ErrLoginFailed);
				}
			}
			// Collects the result and every exception from all attempts, so the first error can be
			// rethrown at the end.
			Status<T> status = new Status<T>();
			if(singleServer != null) {
				do {
					if(AppEvents.ClosingApp) {
						throw new AppException(ErrorCode.ErrConnectionClosed);
					}
					// Passes a 2000 timeout to the pool and no tried-server set, because only one
					// server is in play.
					if(TryRun(cmd, newsgroup, singleServer, 2000, status, null)) {
						return status.Result;
					}
				} while(status.Errors.Count < MaxErrors);
				// The loop exits only once at least MaxErrors exceptions exist, so index 0 is
				// present.
				throw status.Errors[0];
			}

			// Holds servers from which a connection was actually obtained; it picks the shorter
			// retry timeout and decides whether a round counts.
			Set<NewsServer> triedServers = new Set<NewsServer>();
			// The first pass uses retry 0 for filtering and timeout 0 for every connection
			// request.
			List<NewsServer> servers = GetServerList(cmd, isUpload, 0);
			foreach(NewsServer server in servers) {
				if(TryRun(cmd, newsgroup, server, 0, status, triedServers)) {
					return status.Result;
				}
			}

			// A round sleeps one second and is not counted when the server list is empty or no
			// server has yet given a connection. The loop therefore ends only on a result, after
			// seven counted rounds, or by an exception such as the one thrown when the app closes.
			int retry = 0;
			while(retry < 7) {
				if(AppEvents.ClosingApp) {
					throw new AppException(ErrorCode.ErrConnectionClosed);
				}
				// Filtering gets retry + 1 because the first pass used 0, so header commands fall
				// back to all servers once retry reaches 2.
				servers = GetServerList(cmd, isUpload, retry + 1);
				if(servers.Count == 0) {
					System.Threading.Thread.Sleep(1000);
				}
				else {
					foreach(NewsServer server in servers) {
						// For example, on round 1 a server already connected to gets 1000 and a
						// new one 1500, while on round 0 every server gets timeout 0.
						int timeout = (triedServers.Contains(server) ? 1000 : 1500);
						if(retry == 0) {
							timeout = 0;
						}
						if(TryRun(cmd, newsgroup, server, timeout, status, triedServers)) {
							return status.Result;
						}
					}
					// A retry only counts once at least one server has been tried
					if(triedServers.Count == 0) {
						System.Threading.Thread.Sleep(1000);
					}
					else {
						retry++;
					}
				}
			}
			if(status.Errors.Count > 0) {
				throw status.Errors[0];
			}
			// Reached only when no attempt threw, giving null for reference results and false for
			// bool.
			return default(T);
		}

		/// <summary>
		/// Copies the pool's list for the command's flatrate, upload and streaming flags, then
		/// applies the command's server filter.
		/// </summary>
		private List<NewsServer> GetServerList<T>(Command<T> cmd, bool uploadServer, int retry) {
			List<NewsServer> servers = new List<NewsServer>();
			foreach(NewsServer server in NewsServerList.Instance.GetList(cmd.UseFlatrate, uploadServer, cmd.UseStreaming)) {
				servers.Add(server);
			}
			servers = FilterServerList(servers, cmd.FilterServers, retry);
			return servers;
		}

		/// <summary>
		/// With Headers, servers with ClientHeaders come first. From retry 3 onward every server is
		/// appended, sorted by ID, so header servers appear twice. Posting keeps only ClientPosting
		/// servers with no fallback, so its list can be empty.
		/// </summary>
		private List<NewsServer> FilterServerList(List<NewsServer> servers, FilterServerEnum filter, int retry) {
			if(filter == FilterServerEnum.All) {
				// No filtering
				return servers;
			}
			else if(filter == FilterServerEnum.Headers) {
				List<NewsServer> dest = new List<NewsServer>();
				foreach(NewsServer server in servers) {
					if(server.ClientHeaders) {
						dest.Add(server);
					}
				}
				// Fallback to all servers after a while
				if(retry >= 3) {
					// Sorts a copy so the caller's list keeps its order.
					List<NewsServer> temp = new List<NewsServer>(servers);
					temp.Sort(delegate(NewsServer a, NewsServer b) { return a.ID.CompareTo(b.ID); } );
					dest.AddRange(temp);
				}
				return dest;
			}
			else if(filter == FilterServerEnum.Posting) {
				List<NewsServer> dest = new List<NewsServer>();
				foreach(NewsServer server in servers) {
					if(server.ClientPosting) {
						dest.Add(server);
					}
				}
				return dest;
			}
			return servers;
		}
		/// <summary>
		/// Returns true on success, and also after a thread abort. It returns false when the pool
		/// gives no connection or the command fails with any error other than ErrConnectionClosed;
		/// that error instead retries the same server with a fresh connection, up to seven times.
		/// </summary>
		private bool TryRun<T>(Command<T> cmd, string newsgroup, NewsServer server, int timeout, Status<T> status, Set<NewsServer> triedServers) {
			if(server == null) {
				return false;
			}
			// Try up to X times if there are any connections available
			for(int i = 0; i < 7; i++) {
				// Disable pipelining on 2nd attempt
				bool pipelining = cmd.UsePipelining;
				// The same flag goes to GetConnection and ReleaseConnection, so the pool gets the
				// connection back in the mode it handed out.
				if(i > 0) {
					pipelining = false;
				}
				NntpProtocol nntp = NntpConnectionPool.Instance.GetConnection(server, priority, timeout, pipelining);
				// No connection within the timeout records no error, so Run cannot tell this apart
				// from an untried server.
				if(nntp == null) {
					return false;
				}
				// A server counts as tried only after a connection was obtained from it.
				if(triedServers != null) {
					triedServers.Add(server);
				}
				try {
					try {
						status.Result = cmd.Run(nntp);
					}
					catch(System.Threading.ThreadAbortException) {
						// Thread was aborted (meaning that the app was shutdown)
						nntp.Close();
						// Returning true makes Run return whatever status.Result holds at that
						// moment.
						return true;	// do not use this server again
					}
					// Found working server - disable discovery
					if(singleServerEnabled && singleServer == null) {
						singleServer = server;
					}
					return true;
				}
				catch(Exception e) {
					AppLog.Log(server.Name, e);
					status.Errors.Add(e);
					// The exception is logged and kept in every case.
					if(AppException.IsCode(e, ErrorCode.ErrConnectionClosed)) {
						// Retry
						continue;
					}
					return false;	// do not use this server again
				}
				finally {
					// Runs on success, on continue and on return, so each borrowed connection goes
					// back to the pool.
					NntpConnectionPool.Instance.ReleaseConnection(nntp, pipelining);
				}
			}
			return false;
		}


		#region Private classes
		/// <summary>
		/// Base of all request objects: UseFlatrate defaults to true and the filter to All, and
		/// subclasses change these in their constructors. Any exception thrown by Run counts as a
		/// failed attempt in TryRun.
		/// </summary>
		private abstract class Command<T> {
			public bool UsePipelining;
			public bool UseStreaming;
			public bool UseFlatrate = true;
			public FilterServerEnum FilterServers = FilterServerEnum.All;
			public long FileID;
			public long FilegroupID;
			public abstract T Run(NntpProtocol nntp);
		}

		/// <summary>
		/// Shared by all attempts of one Run call; Result is overwritten by each successful command
		/// run.
		/// </summary>
		private class Status<T> {
			public T Result;
			public List<Exception> Errors = new List<Exception>();
		}

		/// <summary>
		/// Selects the group only when the connection needs it, then issues the request matching
		/// the type; a type that matches no branch returns null.
		/// </summary>
		private class CmdGetArticle : Command<string> {
			public enum CmdType { Header, Body, Complete };
			private CmdType cmd;
			private string newsgroup;
			private string messageID;

			public CmdGetArticle(string newsgroup, string messageID, CmdType cmd) {
				this.newsgroup = newsgroup;
				this.messageID = messageID;
				this.cmd = cmd;
			}
			public override string Run(NntpProtocol nntp) {
				nntp.SelectGroupIfRequired(newsgroup);
				if(cmd == CmdType.Body) {
					return nntp.GetArticleBody(messageID, null);
				}
				else if(cmd == CmdType.Header) {
					return nntp.GetArticleHeader(messageID);
				}
				else if(cmd == CmdType.Complete) {
					return nntp.GetArticleComplete(messageID);
				}
				return null;
			}
		}

		/// <summary>
		/// UsePipelining is true, so the first connection attempt asks the pool for pipelining and
		/// later attempts do not.
		/// </summary>
		private class CmdGetArticleLines : Command<string[]> {
			private string newsgroup;
			private string messageID;
			private NntpProtocol.ProgressHandler progress;
			/// <summary>In bytes. 0 mean unknown</summary>
			private int articleSize;

			public CmdGetArticleLines(string newsgroup, string messageID, int articleSize, NntpProtocol.ProgressHandler progress,
				bool useFlatrate
			) {
				this.newsgroup = newsgroup;
				this.messageID = messageID;
				this.progress = progress;
				this.articleSize = articleSize;
				this.UseFlatrate = useFlatrate;
				UsePipelining = true;
			}
			public override string[] Run(NntpProtocol nntp) {
				string[] lines = nntp.GetArticleLinesPipeline(newsgroup, messageID, progress);
				// For example, with articleSize 400000 a result measured under 200000 bytes
				// throws. The exception is not ErrConnectionClosed, so TryRun gives up on that
				// server and Run moves on.
				if(articleSize > 0 && NntpUtil.GetArticleSize(lines) < articleSize / 2) {
					AppLog.Log("Article is incomplete: " + messageID);
					throw new Exception("Article is incomplete: " + messageID);
				}
				return lines;
			}
		}
		private class CmdExistsMessage : Command<bool> {
			private string newsgroup;
			private string messageID;

			public CmdExistsMessage(string newsgroup, string messageID) {
				this.newsgroup = newsgroup;
				this.messageID = messageID;
			}
			public override bool Run(NntpProtocol nntp) {
				nntp.SelectGroupIfRequired(newsgroup);
				return nntp.ExistsMessage(messageID);
			}
		}
		/// <summary>
		/// Runs only on header-capable servers, outside flatrate, and selects the group through
		/// SelectGroup with true before reading the overview range.
		/// </summary>
		private class CmdGetOverviewAsList : Command<List<NntpProtocol.MessageInfo>> {
			private string newsgroup;
			private string range;
			private Encoding encoding;

			public CmdGetOverviewAsList(string newsgroup, string range, Encoding encoding) {
				this.newsgroup = newsgroup;
				this.range = range;
				this.encoding = encoding;
				FilterServers = FilterServerEnum.Headers;
				UseFlatrate = false;
			}
			public override List<NntpProtocol.MessageInfo> Run(NntpProtocol nntp) {
				nntp.SelectGroup(newsgroup, true);
				return nntp.GetOverviewAsList(range, encoding);
			}
		}

		/// <summary>
		/// Limited to posting-capable servers, with no fallback to other servers.
		/// </summary>
		private class CmdPostMessage : Command<bool> {
			private string newsgroup;
			private string[] lines;

			public CmdPostMessage(string newsgroup, string[] lines) {
				this.newsgroup = newsgroup;
				this.lines = lines;
				FilterServers = FilterServerEnum.Posting;
				UseFlatrate = false;
			}
			public override bool Run(NntpProtocol nntp) {
				nntp.SelectGroup(newsgroup);
				nntp.PostMessage(lines);
				return true;
			}
		}

		private class CmdGroupInfo : Command<NntpProtocol.GroupInfo> {
			private string newsgroup;

			public CmdGroupInfo(string newsgroup) {
				this.newsgroup = newsgroup;
				FilterServers = FilterServerEnum.Headers;
				UseFlatrate = false;
			}
			public override NntpProtocol.GroupInfo Run(NntpProtocol nntp) {
				return nntp.SelectGroup(newsgroup);
			}
		}

		private class CmdGroupList : Command<List<NntpProtocol.GroupInfo>> {
			public CmdGroupList() {
				FilterServers = FilterServerEnum.Headers;
				UseFlatrate = false;
			}
			public override List<NntpProtocol.GroupInfo> Run(NntpProtocol nntp) {
				return nntp.GetGroupList();
			}
		}

		private enum FilterServerEnum {
			All, Posting, Headers,
		}
		#endregion

		#region Article cache
		/// <summary>
		/// The cache is static, so every NntpClient instance shares it, and all access locks on the
		/// list.
		/// </summary>
		private const int MaxCachedMessages = 10;
		private static List<CachedMessage> cachedMessages = new List<CachedMessage>();
		private class CachedMessage {
			public string MessageID;
			public string[] Article;
		}
		private string[] GetCachedArticle(string messageID) {
			lock(cachedMessages) {
				foreach(CachedMessage cm in cachedMessages) {
					// Returns the first match; SetCachedArticle does not check for duplicates, so
					// the same ID can be stored more than once.
					if(cm.MessageID == messageID) {
						return cm.Article;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Appends and then evicts from index 0 once the count passes 10, so the oldest insertion
		/// goes first; lookups do not change the order.
		/// </summary>
		private void SetCachedArticle(string messageID, string[] article) {
			lock(cachedMessages) {
				CachedMessage cm = new CachedMessage();
				cm.MessageID = messageID;
				cm.Article = article;
				cachedMessages.Add(cm);
				if(cachedMessages.Count > MaxCachedMessages) {
					cachedMessages.RemoveAt(0);
				}
			}
		}
		#endregion
	}
}
