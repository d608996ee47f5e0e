/*
 * Wraps one socket connection to a backend server and speaks its request and reply protocol over
 * an RpcStream. The constructor resolves a host and port for a ServerType, connects and sends the
 * handshake. Every call then writes a method name, the gzip flag and its arguments, checks the
 * status code, and reads typed results in exactly the order the server writes them. Invoke, End,
 * Send, GetList and SendStringList are the shared building blocks, and the Read helpers decode
 * records that several calls share. An instance carries one call at a time over str. GetLog and
 * ChatReceive stream until their callback stops and then close the socket, so the instance is
 * spent after either of them.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;
using NntpApp.nntp.chat;
using NntpApp.nntp.proxy;
using NntpApp.nntp.thumbnail;
using NntpApp.nntp.update;
using NntpApp.nntp.watch;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Called once per thumbnail received; returning false skips the rest of the reply.
	/// </summary>
	public delegate bool ReceiveThumbnailDlg(object param, Thumbnail thumbnail, int total);

	/// <summary>
	/// One connection to a backend server, chosen by ServerType through
	/// AppEvents.GetRpcServerForType.
	/// <para>On connect the client sends the protocol version, login, password, chat nickname and
	/// chat room. A call is the method name and the gzip flag (Call), then its arguments;
	/// CheckError flushes and reads an int code, 0 for success, else a message for RpcException.
	/// The results follow. Lists go as (true, item)* false.</para>
	/// </summary>
	public class RpcClient : IDisposable
	{
		/// <summary>
		/// Written as the first int of every handshake in Connect.
		/// </summary>
		public const int ProtocolVersion = 1;
		/// <summary>
		/// Passed unchanged to SocketFactory.Instance.Connect as its timeout argument.
		/// </summary>
		const int ConnectTimeout = 20;

		/// <summary>
		/// What a connection is for; ZalraDorSettings maps each to a host. Names spelled two ways
		/// by the callers share one value.
		/// </summary>
		public enum ServerType
		{
			/// <summary>
			/// An alias such as COMMENTS = Comment has the same value as the member it names, so
			/// both select one host. Members without an explicit value count on from the one
			/// before, so inserting a member shifts the values of every member after it.
			/// </summary>
			Search, Bookmark, Edit, Comment, COMMENTS = Comment, Upload, UploadAuthorize, Chat,
			Statistics, Thumbnail, THUMBNAILS = Thumbnail, ThumbnailCategoryDispatcher, Update,
			Account, Admin, ADMIN = Admin, Data, DATA = Data, AutoDownload, CACHE, Channel, Client,
			DNS, FREEZONE, Files, FilesUnsynchronized, GuestReader, LoggedIn, LoggedOut, Misc, NA3,
			NA4, NEWSGROUP_FILE, NGDATABASE, NntpCache, NntpProxyTest, NzbLIST, PRIMARY_NEWSSERVER,
			SearchAnonymous, SearchThreads, SearchThumbnails, UpdateMonitor, UploadLogin,
			UploadNoLogin, UploadSuggestion, WebServer
		}

		/// <summary>
		/// Test casts the server's int to this enum, so 0 reads as ConnectFail, 1 as ConfigOk and 2
		/// as ConfigOkNntpRetryOk; reordering the members changes what a reply means.
		/// </summary>
		public enum TestResultEnum
		{
			ConnectFail,
			ConfigOk,
			ConfigOkNntpRetryOk
		}

		/// <summary>
		/// Returning false ends ChatReceive.
		/// </summary>
		public delegate bool ChatMessageReceivedDlg(ChatMessage msg);

		/// <summary>
		/// One record of GetLog; its fields arrive in the order they are declared here.
		/// </summary>
		public class LogEntry
		{
			public string Message;
			public bool IsError;
			public string ErrMessage;
			public string ErrType;
			public string ErrStacktrace;
		}

		public class ChatBannedStatus
		{
			public DateTime BannedUntil;
			public string Comment;
		}

		public class GroupOverview
		{
			public bool ExistsThumbnails;
			public bool ExistsFiles;
			public int NumThreads;
			public int NumFiles;
		}

		public class GroupThreadsResult
		{
			public List<Filegroup> Threads = new List<Filegroup>();
			public int NumThreads;

			/// <summary>
			/// A new result with an empty, non-null Threads list and NumThreads 0.
			/// </summary>
			public static GroupThreadsResult Empty()
			{
				return new GroupThreadsResult();
			}
		}

		/// <summary>
		/// Created in Connect over the socket's stream. Every call writes and reads through it, and
		/// Call switches its gzip mode.
		/// </summary>
		public RpcStream str;
		Socket socket;

		/// <summary>
		/// Without a type, the client connects to the Account server.
		/// </summary>
		public RpcClient() : this(ServerType.Account)
		{
		}

		public RpcClient(ServerType type)
		{
			string server;
			int port;
			// Connecting happens inside the constructor, so creating a client may already throw
			// RpcConnectException.
			AppEvents.GetRpcServerForType(type, out server, out port);
			Connect(server, port, type);
		}

		/// <summary>
		/// A host typed by the user (server log); the port is the one of the admin server.
		/// </summary>
		public RpcClient(string host)
		{
			string server;
			int port;
			// Only the port from the admin lookup is used. The looked-up host is dropped in favour
			// of the typed one, and the handshake follows the Admin rules.
			AppEvents.GetRpcServerForType(ServerType.Admin, out server, out port);
			Connect(host, port, ServerType.Admin);
		}

		public static RpcClient Edit() { return new RpcClient(ServerType.Edit); }
		public static RpcClient Upload() { return new RpcClient(ServerType.Upload); }
		public static RpcClient Chat() { return new RpcClient(ServerType.Chat); }
		public static RpcClient SearchAnonymous() { return new RpcClient(ServerType.SearchAnonymous); }

		void Connect(string server, int port, ServerType type)
		{
			try
			{
				// Any connect failure is first reported through FireRpcServerConnectFailed with
				// the host and port tried, then rethrown wrapped in RpcConnectException.
				socket = SocketFactory.Instance.Connect(server, port, false, ConnectTimeout, false, null, SSLFlagsEnum.None);
			}
			catch (Exception ex)
			{
				AppEvents.FireRpcServerConnectFailed(server, port);
				throw new RpcConnectException(ex);
			}
			str = new RpcStream(socket.GetStream());
			// Anonymous kinds never carry the account, even when one is configured.
			bool login = AppConfig.Instance.IsAccountConfigured() && type != ServerType.LoggedOut
				&& type != ServerType.SearchAnonymous && type != ServerType.FREEZONE
				&& type != ServerType.UploadNoLogin && type != ServerType.NntpProxyTest
				&& type != ServerType.GuestReader;
			// The handshake order is version, login, password, nickname, chat room ID. When login
			// is false the two account fields go as empty strings, but the nickname and room are
			// still sent.
			str.SendInt(ProtocolVersion);
			str.SendString(login ? AppConfig.Instance.GetLogin() : "");
			str.SendString(login ? PlatformSpecific.Instance.GetUser() : "");
			str.SendString(ChatUtil.GetNickname());
			str.SendLong(Settings.ChatRoomID);
		}

		public void Call(string method, bool gzip)
		{
			// The method name and flag are written before compression is switched, and the mode
			// stays set for the writes and reads that follow. Every method here passes false
			// through Invoke.
			str.SendString(method);
			str.SendBool(gzip);
			str.EnableGZipCompression = gzip;
		}

		public void CheckError()
		{
			// Flush pushes the buffered request out before blocking on the reply code. On any
			// nonzero code, the message is read and the call is closed with EndOfMethodCall before
			// RpcException is thrown, so the stream is left at the start of the next reply. On 0,
			// the caller still has to read the results.
			str.Flush();
			int code = str.GetInt();
			if (code != 0)
			{
				string msg = str.GetString();
				str.EndOfMethodCall();
				throw new RpcException(msg, code);
			}
		}

		public void Close()
		{
			if (socket != null)
			{
				// socket is set to null, so a second Close or Dispose does nothing.
				socket.Close();
				socket = null;
			}
		}

		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Sends a call whose arguments were written by send and reads its error code.
		/// </summary>
		void Invoke(string method, Action send)
		{
			// The order is fixed: name, then arguments, then the status check. After this returns,
			// the caller reads the results and must finish with End or EndOfMethodCall; Send does
			// that itself.
			Call(method, false);
			if (send != null) send();
			CheckError();
		}

		T End<T>(T result)
		{
			// Arguments are evaluated before the body runs, so in End(GetList(...)) all reads
			// finish before the call is closed. This lets a method read and close in one return.
			str.EndOfMethodCall();
			return result;
		}

		public List<T> GetList<T>(Func<T> read)
		{
			List<T> list = new List<T>();
			// Each item is preceded by true and the list ends with false. For example, true, A,
			// true, B, false gives [A, B], and a lone false gives an empty list, never null.
			while (str.GetBool())
			{
				list.Add(read());
			}
			return list;
		}

		void SendStringList(List<string> list)
		{
			// Uses the same framing that GetList reads: true before each string and false at the
			// end.
			foreach (string s in list)
			{
				str.SendBool(true);
				str.SendString(s);
			}
			str.SendBool(false);
		}

		#region Account

		/// <summary>
		/// The two values depend on the caller: bytes left and rename allowed for the status
		/// poller, the expiry and flatrate for the settings page.
		/// </summary>
		public AccountStatusEnum GetAccountStatus(out long value, out bool flag)
		{
			Invoke("get_account_status", null);
			AccountStatusEnum status = (AccountStatusEnum)str.GetInt();
			value = str.GetLong();
			flag = str.GetBool();
			return End(status);
		}

		/// <summary>
		/// Stores the partner's window title and link and tells the windows.
		/// </summary>
		public void GetPartnerInfo()
		{
			// The three strings are stored in the order they arrive. The change event fires only
			// after the call is closed, so listeners see all three values.
			Invoke("get_partner_info", delegate { str.SendString(Settings.PartnerID); });
			AppConfig.Instance.Set("Partner.WindowTitle", str.GetString());
			AppConfig.Instance.Set("Partner.LinkTitle", str.GetString());
			AppConfig.Instance.Set("Partner.LinkURL", str.GetString());
			str.EndOfMethodCall();
			AppEvents.FirePartnerInfoChanged();
		}

		/// <summary>
		/// ConnectFail when the call does not get through (for example the proxy refuses).
		/// </summary>
		public TestResultEnum Test()
		{
			try
			{
				Invoke("test", null);
				return End((TestResultEnum)str.GetInt());
			}
			catch (RpcException)
			{
				// Errors reported by the server pass on to the caller. Only other failures during
				// the call, such as a broken stream, are logged and turned into ConnectFail.
				throw;
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
				return TestResultEnum.ConnectFail;
			}
		}

		public string CreateTestAccount(string email)
		{
			Invoke("create_test_account", delegate { str.SendString(email); });
			return End(str.GetString());
		}

		#endregion

		#region Servers and update

		public List<NewsServer> GetServerList(out int speedParam)
		{
			Invoke("get_server_list", null);
			// The speed parameter follows the list's closing false, so it can only be read after
			// the whole list.
			List<NewsServer> list = GetList(ReadNewsServer);
			speedParam = str.GetInt();
			return End(list);
		}

		NewsServer ReadNewsServer()
		{
			NewsServer s = new NewsServer();
			s.ID = str.GetLong();
			s.Name = str.GetString();
			s.Flatrate = str.GetBool();
			s.UploadServer = str.GetBool();
			s.ClientHeaders = str.GetBool();
			s.ClientPosting = str.GetBool();
			s.ClientStreaming = str.GetBool();
			s.SelectGroup = str.GetBool();
			s.LoginAvi = str.GetBool();
			s.LimitError = str.GetBool();
			s.AccountTest = str.GetBool();
			s.LoginPrefix = str.GetString();
			s.LoginPostfix = str.GetString();
			s.Weight = str.GetInt();
			// C# evaluates constructor arguments left to right, so the host string is read before
			// the port int, matching the wire order.
			s.Addresses = GetList(delegate {
				NewsServer.Address a = new NewsServer.Address(str.GetString(), str.GetInt());
				a.SSL = str.GetBool();
				a.SSLName = str.GetString();
				a.SSLFlags = (SSLFlagsEnum)str.GetInt();
				a.IsTimeZone = str.GetBool();
				a.TimeZoneStart = str.GetInt();
				a.TimeZoneEnd = str.GetInt();
				return a;
			});
			return s;
		}

		public void SendServerStatistics(List<ServerStatistics> stats)
		{
			Invoke("send_server_statistics", delegate {
				foreach (ServerStatistics st in stats)
				{
					str.SendBool(true);
					// Each statistic is true followed by provider ID, bytes downloaded and speed,
					// all as longs; a closing false ends the list.
					str.SendLong(st.ProviderID);
					str.SendLong(st.BytesDownloaded);
					str.SendLong(st.Speed);
				}
				str.SendBool(false);
			});
			str.EndOfMethodCall();
		}

		void SendUpdateRequest(string method, UpdateCheckMode mode)
		{
			// Only sends the request and checks the status; the callers read the version record
			// and close the call themselves.
			Invoke(method, delegate {
				str.SendInt((int)mode);
				str.SendInt((int)PlatformSpecific.Instance.GetProgramVariant());
				str.SendString(PlatformSpecific.Instance.GetProgramVersion());
				str.SendBool(AppConfig.Instance.GetInstallBetaVersions());
			});
		}

		/// <summary>
		/// Null when the server offers no version.
		/// </summary>
		UpdateVersionInfo ReadUpdateVersionInfo()
		{
			if (!str.GetBool()) return null;
			UpdateVersionInfo info = new UpdateVersionInfo();
			info.Version = str.GetString();
			info.ReleaseType = (ReleaseType)str.GetInt();
			// A positive result from CompareStringNumbers against the running program's version
			// marks the offer as newer.
			info.IsNewerThanCurrentVersion = StringUtil.CompareStringNumbers(info.Version, PlatformSpecific.Instance.GetProgramVersion()) > 0;
			return info;
		}

		public UpdateVersionInfo UpdateCheck(UpdateCheckMode mode)
		{
			SendUpdateRequest("update_check", mode);
			return End(ReadUpdateVersionInfo());
		}

		/// <summary>
		/// The setup program in chunks, with progress; null (and info null) when there is none.
		/// </summary>
		public byte[] UpdateDownload(UpdateProgressDlg progress, UpdateCheckMode mode, out UpdateVersionInfo info)
		{
			SendUpdateRequest("update_download", mode);
			info = ReadUpdateVersionInfo();
			// No version means no data follows; the call is still closed through End.
			if (info == null) return End<byte[]>(null);
			int size = str.GetInt();
			System.IO.MemoryStream data = new System.IO.MemoryStream();
			// The loop ends on the stream's false flag, not on size; size only feeds the progress
			// value. With size 4,000,000 and 1,000,000 bytes received, the callback gets 25, and
			// with size 0 it always gets 0. data.Length is a long, so multiplying by 100 does not
			// overflow an int.
			while (str.GetBool())
			{
				byte[] chunk = str.GetByteArray(1024 * 1024);
				data.Write(chunk, 0, chunk.Length);
				progress(info, size > 0 ? (int)(data.Length * 100 / size) : 0);
			}
			return End(data.ToArray());
		}

		public List<UpdateStat> GetUpdateStat()
		{
			Invoke("get_update_stat", null);
			return End(GetList(delegate {
				UpdateStat st = new UpdateStat();
				st.Version = str.GetString();
				st.Count = str.GetInt();
				st.Percent = str.GetInt();
				return st;
			}));
		}

		#endregion

		#region Files and file groups

		Article ReadArticle()
		{
			ServerArticle a = new ServerArticle();
			a.FileID = str.GetLong();
			a.ThreadID = str.GetLong();
			a.MessageID = str.GetString();
			a.Subject = str.GetString();
			a.Author = str.GetString();
			a.Date = str.GetDate();
			a.Size = str.GetInt();
			a.Newsgroup = str.GetString();
			a.TotalParts = str.GetInt();
			a.Complete = str.GetBool();
			a.IsUploadFile = str.GetBool();
			return a;
		}

		Filegroup ReadFilegroup()
		{
			Filegroup fg = new Filegroup();
			fg.FilegroupID = str.GetLong();
			fg.MessageID = str.GetString();
			fg.Title = str.GetString();
			fg.User = str.GetString();
			fg.Newsgroup = str.GetString();
			fg.Size = str.GetLong();
			fg.CountFiles = str.GetInt();
			fg.FirstDate = str.GetDate();
			fg.LastDate = str.GetDate();
			fg.NumComments = str.GetInt();
			fg.AvgRating = str.GetInt();
			fg.Flags = str.GetInt();
			fg.ThreadType = str.GetInt();
			fg.IsNfo = str.GetBool();
			fg.IsIndex = str.GetBool();
			return fg;
		}

		/// <summary>
		/// The files of a file group; thread gets the group as the server has it now.
		/// </summary>
		public List<Article> GetThreadFiles(long filegroupID, out Filegroup thread)
		{
			Invoke("get_thread_files", delegate { str.SendLong(filegroupID); });
			// The group record comes before the file list. The same list object is both stored in
			// thread.Articles and returned.
			thread = ReadFilegroup();
			List<Article> files = GetList(ReadArticle);
			thread.Articles = files;
			return End(files);
		}

		ServerPart ReadPart()
		{
			ServerPart p = new ServerPart();
			p.PartNum = str.GetInt();
			p.MessageID = str.GetString();
			p.Size = str.GetInt();
			return p;
		}

		public List<ServerPart> GetParts(long fileID)
		{
			Invoke("get_parts", delegate { str.SendLong(fileID); });
			return End(GetList(ReadPart));
		}

		public Map<long, List<ServerPart>> GetPartsBatch(long[] fileIDs)
		{
			Invoke("get_parts_batch", delegate { str.SendLongList(fileIDs); });
			Map<long, List<ServerPart>> map = new Map<long, List<ServerPart>>();
			// Each entry is true, the file ID, then that file's part list; false ends the map.
			while (str.GetBool())
			{
				long id = str.GetLong();
				map[id] = GetList(ReadPart);
			}
			return End(map);
		}

		/// <summary>
		/// A page of the file groups sorted by date (sortDate) or rating, oldest or lowest first.
		/// Mode "start" counts offset from the first, "last" and "end" from the last.
		/// </summary>
		public GroupThreadsResult GetGroupThreads(string newsgroup, string mode, long offset, int count, bool sortDate)
		{
			// Wraps the single group in a one-element list for the shared call.
			return GetGroupThreadsVirtual(new List<string>(new string[] { newsgroup }), mode, offset, count, sortDate);
		}

		public GroupThreadsResult GetGroupThreadsVirtual(List<string> newsgroups, string mode, long offset, int count, bool sortDate)
		{
			Invoke("get_group_threads", delegate {
				SendStringList(newsgroups);
				str.SendString(mode);
				str.SendLong(offset);
				str.SendInt(count);
				str.SendBool(sortDate);
			});
			GroupThreadsResult result = new GroupThreadsResult();
			// NumThreads comes before the page's list and counts all file groups, not only those
			// on this page.
			result.NumThreads = str.GetInt();
			result.Threads = GetList(ReadFilegroup);
			return End(result);
		}

		/// <summary>
		/// A page of the files of a group, newest first; total gets the number of all files.
		/// </summary>
		public List<Article> GetGroupFiles(string newsgroup, int offset, int count, out int total)
		{
			Invoke("get_group_files", delegate {
				str.SendString(newsgroup);
				str.SendInt(offset);
				str.SendInt(count);
			});
			// total precedes the list; DeleteUploaderForm uses it to decide how many pages to
			// fetch.
			total = str.GetInt();
			return End(GetList(ReadArticle));
		}

		public GroupOverview GetGroupOverview(string newsgroup)
		{
			Invoke("get_group_overview", delegate { str.SendString(newsgroup); });
			GroupOverview ov = new GroupOverview();
			ov.ExistsThumbnails = str.GetBool();
			ov.ExistsFiles = str.GetBool();
			ov.NumThreads = str.GetInt();
			ov.NumFiles = str.GetInt();
			return End(ov);
		}

		public List<Article> SearchFiles(string query, string category, bool noLimit, bool completeOnly)
		{
			Invoke("search_files", delegate {
				str.SendString(query);
				str.SendString(category);
				str.SendBool(noLimit);
				str.SendBool(completeOnly);
			});
			return End(GetList(ReadArticle));
		}

		/// <summary>
		/// more tells whether the limit cut off further results.
		/// </summary>
		public List<Filegroup> SearchFilegroups(string query, string category, bool noLimit, out bool more, bool completeOnly)
		{
			Invoke("search_filegroups", delegate {
				str.SendString(query);
				str.SendString(category);
				str.SendBool(noLimit);
				str.SendBool(completeOnly);
			});
			// The more flag is read before the list.
			more = str.GetBool();
			return End(GetList(ReadFilegroup));
		}

		public List<Filegroup> GetSimilarFilegroups(long filegroupID, int max, int minComments)
		{
			Invoke("get_similar_filegroups", delegate {
				str.SendLong(filegroupID);
				str.SendInt(max);
				str.SendInt(minComments);
			});
			return End(GetList(ReadFilegroup));
		}

		/// <summary>
		/// Null when the file group has no NFO file.
		/// </summary>
		public byte[] GetNfoFile(long filegroupID)
		{
			Invoke("get_nfo", delegate { str.SendLong(filegroupID); });
			// A leading false means there is no NFO; otherwise the bytes follow.
			byte[] nfo = str.GetBool() ? str.GetByteArray(1024 * 1024) : null;
			return End(nfo);
		}

		public List<Comment> GetComments(long filegroupID)
		{
			Invoke("get_comments", delegate { str.SendLong(filegroupID); });
			return End(GetList(delegate {
				Comment c = new Comment();
				c.CommentID = str.GetLong();
				c.FilegroupID = str.GetLong();
				c.User = str.GetString();
				c.Date = str.GetDate();
				c.Text = str.GetString();
				c.Rating = str.GetInt();
				return c;
			}));
		}

		/// <summary>
		/// Of the given file groups, which the server still has and which it has erased.
		/// </summary>
		public void FilegroupExists(long[] filegroupIDs, out Set<long> existing, out Set<long> erased)
		{
			Invoke("filegroup_exists", delegate { str.SendLongList(filegroupIDs); });
			// The method group str.GetLong becomes the item reader. Two lists arrive in turn:
			// existing first, erased second.
			existing = new Set<long>(GetList(str.GetLong));
			erased = new Set<long>(GetList(str.GetLong));
			str.EndOfMethodCall();
		}

		public Map<int, List<ServerGroup>> GetPresetGroups(List<int> categoryIDs, int max)
		{
			Invoke("get_preset_groups", delegate {
				str.SendIntList(categoryIDs);
				str.SendInt(max);
			});
			Map<int, List<ServerGroup>> map = new Map<int, List<ServerGroup>>();
			// Each entry is true, a category ID, then that category's group list; false ends the
			// map.
			while (str.GetBool())
			{
				int id = str.GetInt();
				map[id] = GetList(delegate {
					ServerGroup g = new ServerGroup();
					g.Name = str.GetString();
					g.ID = str.GetLong();
					g.NumFiles = str.GetInt();
					g.NumThreads = str.GetInt();
					g.NumArticles = str.GetInt();
					g.Thumbnails = str.GetBool();
					g.Search = str.GetBool();
					g.LastUpdated = str.GetDate();
					g.NewsgroupType = str.GetString();
					// The category IDs arrive as a framed list and are stored as an array.
					g.PresetCategoryIDs = GetList(str.GetInt).ToArray();
					return g;
				});
			}
			return End(map);
		}

		#endregion

		#region Thumbnails

		public List<ThumbnailOverview> GetThumbnailOverview(string newsgroup)
		{
			return GetThumbnailOverviewVirtual(new List<string>(new string[] { newsgroup }));
		}

		public List<ThumbnailOverview> GetThumbnailOverviewVirtual(List<string> newsgroups)
		{
			Invoke("get_thumbnail_overview", delegate { SendStringList(newsgroups); });
			return End(GetList(delegate {
				ThumbnailOverview ov = new ThumbnailOverview();
				ov.GroupID = str.GetLong();
				// Date comes as an int here, unlike the GetDate values in the other records.
				ov.Date = str.GetInt();
				ov.FileIDFirst = str.GetLong();
				ov.FileIDLast = str.GetLong();
				ov.NumFiles = str.GetInt();
				return ov;
			}));
		}

		public void GetThumbnailsForGroup(string newsgroup, int date, int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg, object param)
		{
			// Single-group form of GetThumbnailsForGroupVirtual; total is passed by ref so the
			// caller receives the server's count.
			GetThumbnailsForGroupVirtual(new List<string>(new string[] { newsgroup }), date, offStart, offEnd, ref total, dlg, param);
		}

		public void GetThumbnailsForGroupVirtual(List<string> newsgroups, int date, int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg, object param)
		{
			Invoke("get_thumbnails", delegate {
				SendStringList(newsgroups);
				str.SendInt(date);
				str.SendInt(offStart);
				str.SendInt(offEnd);
			});
			ReceiveThumbnails(ref total, dlg, param);
		}

		public void SearchThumbnails(string query, int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg, object param)
		{
			Invoke("search_thumbnails", delegate {
				str.SendString(query);
				str.SendInt(offStart);
				str.SendInt(offEnd);
			});
			ReceiveThumbnails(ref total, dlg, param);
		}

		public void GetThumbnailsForThread(long threadID, int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg, object param)
		{
			Invoke("get_thread_thumbnails", delegate {
				str.SendLong(threadID);
				str.SendInt(offStart);
				str.SendInt(offEnd);
			});
			ReceiveThumbnails(ref total, dlg, param);
		}

		void ReceiveThumbnails(ref int total, ReceiveThumbnailDlg dlg, object param)
		{
			// total is read first and handed to every call of the callback.
			total = str.GetInt();
			bool more = true;
			while (str.GetBool())
			{
				Thumbnail t = new Thumbnail();
				t.FileID = str.GetLong();
				t.GroupID = str.GetLong();
				t.ThreadID = str.GetLong();
				t.FileName = str.GetString();
				t.FileFormat = str.GetString();
				t.FileSize = str.GetInt();
				t.FileDate = str.GetDate();
				t.OrigWidth = str.GetInt();
				t.OrigHeight = str.GetInt();
				t.ThumbWidth = str.GetInt();
				t.ThumbHeight = str.GetInt();
				t.IsMovie = str.GetBool();
				t.MovieLength = str.GetInt();
				t.Title = str.GetString();
				t.Author = str.GetString();
				t.AuthorID = str.GetLong();
				t.TotalParts = str.GetInt();
				t.MessageID = str.GetString();
				t.Newsgroup = str.GetString();
				t.Content = str.GetByteArray(1024 * 1024);
				t.IsLoaded = true;
				// Once dlg returns false it is not called again, but the remaining records are
				// still read and dropped. This keeps the stream aligned so it reaches the end of
				// the reply before EndOfMethodCall.
				if (more) more = dlg(param, t, total);
			}
			str.EndOfMethodCall();
		}

		#endregion

		#region RAR passwords and watch

		public string[] QueryRarPassword(string hash)
		{
			Invoke("query_rar_password", delegate { str.SendString(hash); });
			// The strings arrive as a framed list and are returned as an array.
			return End(GetList(() => str.GetString()).ToArray());
		}

		public void SendRarPassword(string hash, string password)
		{
			Invoke("send_rar_password", delegate {
				str.SendString(hash);
				str.SendString(password);
			});
			str.EndOfMethodCall();
		}

		public WatchConfig WatchGetCfg()
		{
			Invoke("watch_get_cfg", null);
			WatchConfig cfg = new WatchConfig();
			cfg.NotifyMail = str.GetBool();
			cfg.MailAddress = str.GetString();
			cfg.MailDaily = str.GetBool();
			cfg.MailTime = str.GetInt();
			cfg.Language = str.GetString();
			return End(cfg);
		}

		public void WatchSetCfg(WatchConfig cfg)
		{
			Invoke("watch_set_cfg", delegate {
				str.SendBool(cfg.NotifyMail);
				str.SendString(cfg.MailAddress);
				str.SendBool(cfg.MailDaily);
				str.SendInt(cfg.MailTime);
				str.SendString(cfg.Language);
			});
			str.EndOfMethodCall();
		}

		/// <summary>
		/// The file groups found by the account's watches; onlyNew leaves out those already
		/// reported, markSeen has them not reported as new again.
		/// </summary>
		public List<WatchResult> WatchResults(bool onlyNew, bool markSeen)
		{
			Invoke("watch_results", delegate {
				str.SendBool(onlyNew);
				str.SendBool(markSeen);
			});
			return End(GetList(delegate {
				WatchResult r = new WatchResult();
				r.Watch = ReadWatch();
				r.Thread = ReadFilegroup();
				return r;
			}));
		}

		Watch ReadWatch()
		{
			Watch w = new Watch();
			w.WatchID = str.GetLong();
			w.Category = str.GetString();
			w.QueryStr = str.GetString();
			w.Enabled = str.GetBool();
			w.Name = str.GetString();
			w.MaxResults = str.GetInt();
			w.ValidUntil = str.GetDate();
			return w;
		}

		/// <summary>
		/// The account's watches (saved searches).
		/// </summary>
		public List<Watch> WatchGetList()
		{
			Invoke("watch_get_list", null);
			return End(GetList(ReadWatch));
		}

		/// <summary>
		/// Replaces the account's watches; those with WatchID 0 are new and get an ID.
		/// </summary>
		public void WatchSetList(List<Watch> watches)
		{
			// Uses Send, so nothing is read from the reply beyond the status code.
			Send("watch_set_list", delegate {
				foreach (Watch w in watches)
				{
					str.SendBool(true);
					str.SendLong(w.WatchID);
					str.SendString(w.Category);
					str.SendString(w.QueryStr);
					str.SendBool(w.Enabled);
					str.SendString(w.Name);
					str.SendInt(w.MaxResults);
					str.SendDate(w.ValidUntil);
				}
				str.SendBool(false);
			});
		}

		#endregion

		#region Editing and admin

		void Send(string method, Action send)
		{
			// For calls that return nothing: the status is checked, then the call is closed at
			// once.
			Invoke(method, send);
			str.EndOfMethodCall();
		}

		/// <summary>
		/// A single ID goes as a one-element list to the same delete_threads call that
		/// BatchDeleteThread uses.
		/// </summary>
		public void DeleteThread(long filegroupID) { Send("delete_threads", delegate { str.SendLongList(new long[] { filegroupID }); }); }
		public void BatchDeleteThread(long[] filegroupIDs) { Send("delete_threads", delegate { str.SendLongList(filegroupIDs); }); }
		/// <summary>
		/// DeleteUploaderForm sends the uploader's files through here in batches.
		/// </summary>
		public void DeleteFiles(List<long> fileIDs) { Send("delete_files", delegate { str.SendLongList(fileIDs); }); }
		public void DeleteComment(long commentID) { Send("delete_comment", delegate { str.SendLong(commentID); }); }
		public void BanComment(long commentID) { Send("ban_comment", delegate { str.SendLong(commentID); }); }

		public void JoinThreads(long[] filegroupIDs, string title)
		{
			// RenameThreadForm calls this with one file group ID to give that group a new title.
			Send("join_threads", delegate {
				str.SendLongList(filegroupIDs);
				str.SendString(title);
			});
		}

		public void SplitThread(long filegroupID, long[] fileIDs, string title)
		{
			Send("split_thread", delegate {
				str.SendLong(filegroupID);
				str.SendLongList(fileIDs);
				str.SendString(title);
			});
		}

		/// <summary>
		/// Null when the server knows no such account.
		/// </summary>
		public AdminAccountInfo GetAccount(string login)
		{
			Invoke("get_account", delegate { str.SendString(login); });
			// An unknown account is a false flag with no record after it; the call is still closed
			// through End.
			if (!str.GetBool()) return End<AdminAccountInfo>(null);
			AdminAccountInfo a = new AdminAccountInfo();
			a.Login = str.GetString();
			a.FoundDatabase = str.GetBool();
			a.AllowRenameFilegroups = str.GetBool();
			a.AllowThumbnails = str.GetBool();
			a.ChatBanned = str.GetBool();
			a.Role = str.GetString();
			a.PPType = str.GetString();
			a.PP = str.GetString();
			a.OS = str.GetString();
			a.Version = str.GetString();
			a.TrialExpired = str.GetBool();
			a.FoundRadius = str.GetBool();
			a.RadiusEnabled = str.GetBool();
			a.Flatrate = str.GetBool();
			a.BytesDownloaded = str.GetLong();
			a.BytesRemaining = str.GetLong();
			a.BytesUploaded = str.GetLong();
			a.UploadEnabled = str.GetBool();
			a.Flags = str.GetInt();
			return End(a);
		}

		public void SetAccountAllowRename(string login, bool allow)
		{
			Send("set_account_allow_rename", delegate {
				str.SendString(login);
				str.SendBool(allow);
			});
		}

		public void SetAccountRemoveChatBan(string login) { Send("set_account_remove_chat_ban", delegate { str.SendString(login); }); }

		public void SetAccountUploadEnabled(string login, bool enabled)
		{
			Send("set_account_upload_enabled", delegate {
				str.SendString(login);
				str.SendBool(enabled);
			});
		}

		public string GetServerVersion()
		{
			Invoke("get_server_version", null);
			return End(str.GetString());
		}

		/// <summary>
		/// Streams the server's log, the kept entries first, until dlg returns false.
		/// </summary>
		public void GetLog(Func<LogEntry, bool> dlg)
		{
			Invoke("get_log", null);
			// The reply has no end marker, so the loop stops only when dlg returns false or a read
			// throws. The socket is then closed instead of ending the call, since unread entries
			// may follow, and the client cannot be used afterwards.
			do
			{
				LogEntry e = new LogEntry();
				e.Message = str.GetString();
				e.IsError = str.GetBool();
				e.ErrMessage = str.GetString();
				e.ErrType = str.GetString();
				e.ErrStacktrace = str.GetString();
				if (!dlg(e)) break;
			} while (true);
			Close();
		}

		#endregion

		#region Chat

		/// <summary>
		/// Streams the chat room's messages until dlg returns false; the server sends PING
		/// messages while the room is quiet, so the check comes regularly.
		/// </summary>
		public void ChatReceive(ChatMessageReceivedDlg dlg)
		{
			Invoke("chat_receive", null);
			// The message for which dlg returns false has been read in full. The socket is then
			// closed as in GetLog, leaving the client unusable.
			while (dlg(ReadChatMessage()))
			{
			}
			Close();
		}

		ChatMessage ReadChatMessage()
		{
			ChatMessage m = new ChatMessage();
			m.MessageType = (ChatMessage.MessageTypeEnum)str.GetInt();
			m.User = str.GetString();
			m.UserIsAdmin = str.GetBool();
			m.Message = str.GetString();
			m.Date = str.GetDate();
			// ShowTime is set here and not read from the stream.
			m.ShowTime = true;
			m.IsColor = str.GetBool();
			int argb = str.GetInt();
			// The colour is one packed int with alpha in the top byte. For 0xFF336699 the int is
			// negative, but >> 24 followed by & 0xff still yields 255, and the other bytes give
			// 51, 102 and 153.
			m.Color = XColor.FromArgb((argb >> 24) & 0xff, (argb >> 16) & 0xff, (argb >> 8) & 0xff, argb & 0xff);
			// Arguments are evaluated left to right, so each user's name is read before that
			// user's flag.
			m.UserList = GetList(() => new ChatUser(str.GetString(), str.GetBool())).ToArray();
			m.LinkToThread = new Map<string, Filegroup>();
			while (str.GetBool())
			{
				string link = str.GetString();
				m.LinkToThread[link] = ReadFilegroup();
			}
			// An optional block flagged by a bool: a rated comment together with its file group.
			// The thread ID and title are copied from that group.
			if (str.GetBool())
			{
				m.CommentID = str.GetLong();
				m.CommentUser = str.GetString();
				m.CommentText = str.GetString();
				m.CommentRating = str.GetInt();
				m.CommentThread = ReadFilegroup();
				m.CommentThreadID = m.CommentThread.FilegroupID;
				m.CommentThreadTitle = m.CommentThread.Title;
			}
			// A second optional file group, present when the message carries a rename.
			if (str.GetBool())
			{
				m.RenameFilegroup = ReadFilegroup();
			}
			return m;
		}

		/// <summary>
		/// Null when the message was sent; otherwise the ban that kept it back.
		/// </summary>
		public ChatBannedStatus ChatSendMessage(string message)
		{
			// The colour settings are read before the call starts, outside the argument writer.
			bool color = AppConfig.Instance.GetUseChatColors();
			XColor c = AppConfig.Instance.GetChatColor();
			Invoke("chat_send_message", delegate {
				str.SendString(message);
				str.SendBool(color);
				// The packing mirrors ReadChatMessage. Alpha 255, red 51, green 102 and blue 153
				// give 0xFF336699, which is a negative int on the wire.
				str.SendInt((c.A << 24) | (c.R << 16) | (c.G << 8) | c.B);
			});
			ChatBannedStatus banned = null;
			// true means the message was refused, and the ban's end date and comment follow.
			if (str.GetBool())
			{
				banned = new ChatBannedStatus();
				banned.BannedUntil = str.GetDate();
				banned.Comment = str.GetString();
			}
			return End(banned);
		}

		/// <summary>
		/// False when the user is not online.
		/// </summary>
		public bool ChatSendPrivateMessage(string message, string toUser)
		{
			Invoke("chat_send_private_message", delegate {
				str.SendString(message);
				str.SendString(toUser);
			});
			return End(str.GetBool());
		}

		public void ChatNotify(string user) { Send("chat_notify", delegate { str.SendString(user); }); }

		public void ChatBanUser(string nickname, int days, string comment, bool kickVote, bool silent)
		{
			Send("chat_ban_user", delegate {
				str.SendString(nickname);
				str.SendInt(days);
				str.SendString(comment);
				str.SendBool(kickVote);
				str.SendBool(silent);
			});
		}

		public string ChatGetWelcomeMessage()
		{
			Invoke("chat_get_welcome", null);
			return End(str.GetString());
		}

		public void ChatSetWelcomeMessage(string message) { Send("chat_set_welcome", delegate { str.SendString(message); }); }

		/// <summary>
		/// False when no such user is in the room.
		/// </summary>
		public bool SetChatAdmin(string nickname)
		{
			Invoke("chat_set_admin", delegate { str.SendString(nickname); });
			return End(str.GetBool());
		}

		public void ChatSetNickname(string nickname, bool register)
		{
			Send("chat_set_nickname", delegate {
				str.SendString(nickname);
				str.SendBool(register);
			});
		}

		#endregion
	}
}
