// Stand-in for the maker's backend, the servers that RpcClient talks to (accounts, server list,
// search, file groups, comments, chat, watch, uploads, update). It is not that service: it speaks
// RpcClient's protocol, lists the one news server it is given, builds its files and file groups
// from that server's overview, scales its image files into thumbnails, and keeps everything else
// in memory while it runs. Every login is unpaid (not valid) until a test calls SetAccountPaid;
// trial accounts are refused; the update check never offers a newer version. Replies are never compressed.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using NntpApp.nntp;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.nntp.thumbnail;
using NntpApp.nntp.upload;
using NntpApp.nntp.watch;

namespace NntpApp.Stubs.Backend
{
	public class BackendServer
	{
		class Account
		{
			public string Login;
			public bool Paid, AllowRename, UploadEnabled = true;
			public DateTime BannedUntil;
			public string BanComment;
			public long BytesDownloaded;
			public bool NotifyMail, MailDaily;
			public string MailAddress = "", Language = "";
			public int MailTime;
			public List<Watch> Watches = new List<Watch>();
			public HashSet<string> Seen = new HashSet<string>();
		}

		class Comment
		{
			public long ID;
			public FGroup Filegroup;
			public string User, Text;
			public DateTime Date;
		}

		class ChatMsg
		{
			public ChatMessage.MessageTypeEnum Type;
			public string User = "", Text = "";
			public bool Admin, IsColor;
			public int Color;
			public List<Session> Users;
			public Dictionary<string, FGroup> Links = new Dictionary<string, FGroup>();
			public FGroup Rename;
			public Comment Comment;
		}

		class Transfer
		{
			public Session Sender, Receiver;
			public string To, FileName;
			public long Size;
			public bool? Accepted;
			public bool Done;
		}

		class Session
		{
			public RpcStream Str;
			public string Login, Nick;
			public long Room;
			public bool InChat, Replied;
			public Queue<ChatMsg> Queue = new Queue<ChatMsg>();
		}

		static readonly Regex QueryToken = new Regex("\"([^\"]*)\"|(\\S+)");
		const int ChatPingSeconds = 5;
		const int SearchLimit = 500;

		readonly NewsIndex index;
		readonly string nntpHost;
		readonly int nntpPort;
		TcpListener listener;
		volatile bool stopped;
		int anonymous;
		long nextID = 1;
		readonly List<Session> sessions = new List<Session>();
		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, string> registeredNicks = new Dictionary<string, string>();
		readonly Dictionary<string, bool> chatAdmins = new Dictionary<string, bool>();
		readonly List<Comment> comments = new List<Comment>();
		readonly Dictionary<string, List<string>> rarPasswords = new Dictionary<string, List<string>>();
		readonly Dictionary<string, int> clientVersions = new Dictionary<string, int>();
		readonly List<Upload> uploads = new List<Upload>();
		readonly Dictionary<long, string> uploadOwner = new Dictionary<long, string>();
		readonly Dictionary<long, StringBuilder> uploadLog = new Dictionary<long, StringBuilder>();
		readonly List<UploadWishlist> wishlist = new List<UploadWishlist>();
		readonly List<RpcClient.LogEntry> log = new List<RpcClient.LogEntry>();
		readonly List<Transfer> transfers = new List<Transfer>();
		string welcome = "";

		public BackendServer(string nntpHost, int nntpPort)
		{
			this.nntpHost = nntpHost;
			this.nntpPort = nntpPort;
			index = new NewsIndex(nntpHost, nntpPort);
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Listens on a free loopback port.
		/// </summary>
		public void Start()
		{
			Start(IPAddress.Loopback, 0);
		}

		public void Start(IPAddress address, int port)
		{
			listener = new TcpListener(address, port);
			listener.Start();
			new Thread(Accept) { IsBackground = true, Name = "Backend" }.Start();
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
			lock (this)
			{
				foreach (Session s in sessions)
					s.Str.Close();
				Monitor.PulseAll(this);
			}
		}

		public void SetAccountPaid(string login, bool paid)
		{
			lock (this)
			{
				GetAccount(login).Paid = paid;
			}
		}

		void Accept()
		{
			while (!stopped)
			{
				try
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true, Name = "Backend session" }.Start();
				}
				catch (Exception)
				{
				}
			}
		}

		Account GetAccount(string login)
		{
			login = login.ToLowerInvariant();
			Account a;
			if (!accounts.TryGetValue(login, out a))
			{
				a = new Account();
				a.Login = login;
				accounts[login] = a;
			}
			return a;
		}

		void Serve(TcpClient client)
		{
			Session s = new Session();
			s.Str = new RpcStream(client.GetStream());
			try
			{
				if (s.Str.GetInt() != RpcClient.ProtocolVersion) return;
				s.Login = Read(s);
				Read(s);
				s.Nick = ChatUtil.NormalizeNickname(Read(s));
				s.Room = s.Str.GetLong();
				lock (this)
				{
					if (s.Nick == null) s.Nick = "~" + (++anonymous);
					if (s.Login != "") GetAccount(s.Login);
					sessions.Add(s);
				}
				while (!stopped)
				{
					string method = Read(s);
					if (s.Str.GetBool()) return;
					Log(s.Login + ": " + method, null);
					s.Replied = false;
					try
					{
						if (!Handle(s, method)) return;
					}
					catch (Exception ex)
					{
						// Only a call that has not begun its reply can still get the error.
						if (s.Replied) throw;
						if (!(ex is RpcException)) Log(method, ex);
						s.Str.SendInt(ex is RpcException ? ((RpcException)ex).ErrorCode : RpcException.ErrGeneral);
						Write(s, ex.Message);
					}
					s.Str.Flush();
				}
			}
			catch (Exception ex)
			{
				if (!stopped && !(ex is System.IO.EndOfStreamException) && !(ex is System.IO.IOException))
					Log("session", ex);
			}
			finally
			{
				lock (this)
				{
					sessions.Remove(s);
					if (s.InChat) Broadcast(s, ChatMessage.MessageTypeEnum.RemoveUser, "");
				}
				client.Close();
			}
		}

		#region Wire

		static string Read(Session s)
		{
			int n = s.Str.GetInt();
			if (n < 0 || n > 1024 * 1024) throw new Exception("Invalid string length: " + n);
			char[] c = new char[n];
			for (int i = 0; i < n; i++) c[i] = (char)s.Str.GetWord();
			return new string(c);
		}

		static List<string> ReadStrings(Session s)
		{
			List<string> list = new List<string>();
			while (s.Str.GetBool()) list.Add(Read(s));
			return list;
		}

		static List<long> ReadLongs(Session s)
		{
			List<long> list = new List<long>();
			while (s.Str.GetBool()) list.Add(s.Str.GetLong());
			return list;
		}

		/// <summary>
		/// Strings go to the client as new (never by cache ID) UTF-8.
		/// </summary>
		static void Write(Session s, string value)
		{
			byte[] b = Encoding.UTF8.GetBytes(value ?? "");
			s.Str.SendBool(false);
			s.Str.SendByteArray(b, 0, b.Length);
		}

		static void Ok(Session s)
		{
			s.Replied = true;
			s.Str.SendInt(0);
		}

		static void WriteList<T>(Session s, IEnumerable<T> list, Action<T> write)
		{
			foreach (T item in list)
			{
				s.Str.SendBool(true);
				write(item);
			}
			s.Str.SendBool(false);
		}

		void WriteFile(Session s, NFile f)
		{
			s.Str.SendLong(f.ID);
			s.Str.SendLong(f.Filegroup.ID);
			Write(s, FirstPart(f).MessageID);
			Write(s, f.Subject);
			Write(s, f.Author);
			s.Str.SendDate(f.Date);
			s.Str.SendInt((int)f.Size);
			Write(s, f.Group.Name);
			s.Str.SendInt(f.Total);
			s.Str.SendBool(f.Complete);
			s.Str.SendBool(false);
		}

		static Part FirstPart(NFile f)
		{
			foreach (Part p in f.Parts.Values) return p;
			return null;
		}

		void WriteFilegroup(Session s, FGroup fg)
		{
			List<NFile> files = fg.Live;
			List<Comment> list = comments.FindAll(c => c.Filegroup == fg);
			long size = 0;
			foreach (NFile f in files) size += f.Size;
			s.Str.SendLong(fg.ID);
			// The program opens a server's file group by this ID (ZalraDorUtil.OpenFilegroup).
			Write(s, fg.ID.ToString());
			Write(s, fg.Title);
			Write(s, fg.User);
			Write(s, fg.Group.Name);
			s.Str.SendLong(size);
			s.Str.SendInt(files.Count);
			s.Str.SendDate(fg.FirstDate);
			s.Str.SendDate(fg.LastDate);
			s.Str.SendInt(list.Count);
			s.Str.SendInt(-1);
			// The thumbnails tab is shown for a group that holds an image get_thread_thumbnails can scale.
			s.Str.SendInt(new Filegroup { FlagContainsThumbnails = files.Exists(f => f.Complete && ImageName.IsMatch(f.FileName) && Thumb(f, new int[4]) != null) }.Flags);
			s.Str.SendInt(0);
			s.Str.SendBool(files.Exists(f => f.FileName.ToLower().EndsWith(".nfo")));
			s.Str.SendBool(false);
		}

		void WriteParts(Session s, NFile f)
		{
			WriteList(s, f.Parts.Values, p => {
				s.Str.SendInt(p.Num);
				Write(s, p.MessageID);
				s.Str.SendInt(p.Size);
			});
		}

		void WriteChat(Session s, ChatMsg m)
		{
			s.Str.SendInt((int)m.Type);
			Write(s, m.User);
			s.Str.SendBool(m.Admin);
			Write(s, m.Text);
			s.Str.SendDate(DateTime.Now);
			s.Str.SendBool(m.IsColor);
			s.Str.SendInt(m.Color);
			WriteList(s, m.Users ?? new List<Session>(), u => {
				Write(s, u.Nick);
				s.Str.SendBool(chatAdmins.ContainsKey(u.Nick));
			});
			WriteList(s, m.Links, l => {
				Write(s, l.Key);
				WriteFilegroup(s, l.Value);
			});
			s.Str.SendBool(m.Comment != null);
			if (m.Comment != null)
			{
				s.Str.SendLong(m.Comment.ID);
				Write(s, m.Comment.User);
				Write(s, m.Comment.Text);
				s.Str.SendInt(0);
				WriteFilegroup(s, m.Comment.Filegroup);
			}
			s.Str.SendBool(m.Rename != null);
			if (m.Rename != null) WriteFilegroup(s, m.Rename);
		}

		#endregion

		void Log(string message, Exception ex)
		{
			RpcClient.LogEntry e = new RpcClient.LogEntry();
			e.Message = message;
			e.IsError = ex != null;
			e.ErrMessage = ex != null ? ex.Message : "";
			e.ErrType = ex != null ? ex.GetType().Name : "";
			e.ErrStacktrace = ex != null ? ex.StackTrace : "";
			lock (this)
			{
				log.Add(e);
				if (log.Count > 1000) log.RemoveAt(0);
				Monitor.PulseAll(this);
			}
		}

		Account Paid(Session s)
		{
			Account a = s.Login != "" ? GetAccount(s.Login) : null;
			if (a == null || !a.Paid) throw new RpcException("The account is not valid", RpcException.ErrNoPermission);
			return a;
		}

		FGroup FindFilegroup(long id)
		{
			FGroup fg;
			if (!index.Filegroups.TryGetValue(id, out fg) || fg.Deleted)
				throw new RpcException("File group not found", RpcException.ErrThreadNotFound);
			return fg;
		}

		Session FindUser(string nick, long room)
		{
			return sessions.Find(u => u.InChat && u.Nick == nick && u.Room == room);
		}

		/// <summary>
		/// True while the session should go on; false ends it (streams that were stopped).
		/// </summary>
		bool Handle(Session s, string method)
		{
			switch (method)
			{
			case "get_account_status":
				lock (this)
				{
					Account a = s.Login != "" ? GetAccount(s.Login) : null;
					Ok(s);
					if (a == null) s.Str.SendInt((int)AccountStatusEnum.NoAccount);
					else s.Str.SendInt((int)(a.Paid ? AccountStatusEnum.OK : AccountStatusEnum.NonPremium));
					s.Str.SendLong(a != null && a.Paid ? 100L * 1024 * 1024 * 1024 - a.BytesDownloaded : 0);
					s.Str.SendBool(a != null && a.Paid && a.AllowRename);
				}
				return true;
			case "get_partner_info":
				Read(s);
				Ok(s);
				Write(s, "");
				Write(s, "");
				Write(s, "");
				return true;
			case "test":
				lock (this)
				{
					bool paid = s.Login != "" && GetAccount(s.Login).Paid;
					Ok(s);
					s.Str.SendInt((int)(paid ? RpcClient.TestResultEnum.ConfigOkNntpRetryOk : RpcClient.TestResultEnum.ConfigOk));
				}
				return true;
			case "create_test_account":
				Read(s);
				Ok(s);
				Write(s, "error-disabled");
				return true;
			case "get_server_list":
				lock (this) Paid(s);
				Ok(s);
				s.Str.SendBool(true);
				s.Str.SendLong(1);
				Write(s, nntpHost);
				foreach (bool flag in new bool[] { false, false, true, true, false, false, false, false, false })
					s.Str.SendBool(flag);
				Write(s, "");
				Write(s, "");
				s.Str.SendInt(100);
				s.Str.SendBool(true);
				Write(s, nntpHost);
				s.Str.SendInt(nntpPort);
				s.Str.SendBool(false);
				Write(s, "");
				s.Str.SendInt(0);
				s.Str.SendBool(false);
				s.Str.SendInt(0);
				s.Str.SendInt(0);
				s.Str.SendBool(false);
				s.Str.SendBool(false);
				s.Str.SendInt(50);
				return true;
			case "send_server_statistics":
			{
				long bytes = 0;
				while (s.Str.GetBool())
				{
					s.Str.GetLong();
					bytes += s.Str.GetLong();
					s.Str.GetLong();
				}
				lock (this)
				{
					if (s.Login != "") GetAccount(s.Login).BytesDownloaded += bytes;
				}
				Ok(s);
				return true;
			}
			case "update_check":
			case "update_download":
			{
				s.Str.GetInt();
				s.Str.GetInt();
				string version = Read(s);
				s.Str.GetBool();
				lock (this)
				{
					int n;
					clientVersions.TryGetValue(version, out n);
					clientVersions[version] = n + 1;
				}
				Ok(s);
				s.Str.SendBool(false);
				return true;
			}
			case "get_update_stat":
				lock (this)
				{
					int total = 0;
					foreach (int n in clientVersions.Values) total += n;
					Ok(s);
					WriteList(s, clientVersions, v => {
						Write(s, v.Key);
						s.Str.SendInt(v.Value);
						s.Str.SendInt(v.Value * 100 / total);
					});
				}
				return true;
			case "get_thread_files":
			{
				long id = s.Str.GetLong();
				lock (this)
				{
					FGroup fg = FindFilegroup(id);
					index.Refresh(new string[] { fg.Group.Name });
					Ok(s);
					WriteFilegroup(s, fg);
					WriteList(s, fg.Live, f => WriteFile(s, f));
				}
				return true;
			}
			case "get_parts":
			{
				long id = s.Str.GetLong();
				lock (this)
				{
					NFile f;
					if (!index.Files.TryGetValue(id, out f)) throw new RpcException("File not found", RpcException.ErrFileNotFound);
					Ok(s);
					WriteParts(s, f);
				}
				return true;
			}
			case "get_parts_batch":
			{
				List<long> ids = ReadLongs(s);
				lock (this)
				{
					Ok(s);
					WriteList(s, ids.FindAll(index.Files.ContainsKey), id => {
						s.Str.SendLong(id);
						WriteParts(s, index.Files[id]);
					});
				}
				return true;
			}
			case "get_group_threads":
			{
				List<string> groups = ReadStrings(s);
				string mode = Read(s);
				long offset = s.Str.GetLong();
				int count = s.Str.GetInt();
				bool sortDate = s.Str.GetBool();
				lock (this)
				{
					index.Refresh(groups);
					List<FGroup> list = new List<FGroup>();
					foreach (string g in groups)
					{
						NGroup ng;
						if (index.Groups.TryGetValue(g, out ng))
							list.AddRange(ng.Filegroups.FindAll(fg => !fg.Deleted && fg.Live.Count > 0));
					}
					list.Sort((a, b) => sortDate ? a.LastDate.CompareTo(b.LastDate) : CompareRating(a, b));
					long start = mode == "start" ? offset : list.Count - offset - count;
					long end = Math.Min(list.Count, start + count);
					start = Math.Max(0, start);
					Ok(s);
					s.Str.SendInt(list.Count);
					WriteList(s, start < end ? list.GetRange((int)start, (int)(end - start)) : new List<FGroup>(), fg => WriteFilegroup(s, fg));
				}
				return true;
			}
			case "get_group_files":
			{
				string group = Read(s);
				int offset = s.Str.GetInt();
				int count = s.Str.GetInt();
				lock (this)
				{
					index.Refresh(new string[] { group });
					NGroup ng;
					List<NFile> files = index.Groups.TryGetValue(group, out ng) ? ng.Files.FindAll(f => !f.Deleted) : new List<NFile>();
					files.Reverse();
					Ok(s);
					s.Str.SendInt(files.Count);
					WriteList(s, files.GetRange(Math.Min(offset, files.Count), Math.Max(0, Math.Min(count, files.Count - offset))), f => WriteFile(s, f));
				}
				return true;
			}
			case "get_group_overview":
			{
				string group = Read(s);
				lock (this)
				{
					index.Refresh(new string[] { group });
					NGroup ng;
					index.Groups.TryGetValue(group, out ng);
					int files = ng != null ? ng.Files.FindAll(f => !f.Deleted).Count : 0;
					Ok(s);
					s.Str.SendBool(false);
					s.Str.SendBool(files > 0);
					s.Str.SendInt(ng != null ? ng.Filegroups.FindAll(fg => !fg.Deleted && fg.Live.Count > 0).Count : 0);
					s.Str.SendInt(files);
				}
				return true;
			}
			case "search_files":
			case "search_filegroups":
			{
				string query = Read(s);
				string category = Read(s);
				bool noLimit = s.Str.GetBool();
				bool completeOnly = s.Str.GetBool();
				lock (this)
				{
					index.Refresh(null);
					List<NFile> found = new List<NFile>();
					foreach (NGroup g in index.Groups.Values)
					{
						if (!InCategory(g.Name, category)) continue;
						found.AddRange(g.Files.FindAll(f => !f.Deleted && (!completeOnly || f.Complete) && Matches(query, f.Subject)));
					}
					found.Sort((a, b) => b.Date.CompareTo(a.Date));
					Ok(s);
					if (method == "search_files")
					{
						WriteList(s, noLimit ? found : found.GetRange(0, Math.Min(SearchLimit, found.Count)), f => WriteFile(s, f));
						return true;
					}
					List<FGroup> fgs = new List<FGroup>();
					foreach (NFile f in found)
						if (!f.Filegroup.Deleted && !fgs.Contains(f.Filegroup)) fgs.Add(f.Filegroup);
					s.Str.SendBool(!noLimit && fgs.Count > SearchLimit);
					WriteList(s, noLimit ? fgs : fgs.GetRange(0, Math.Min(SearchLimit, fgs.Count)), fg => WriteFilegroup(s, fg));
				}
				return true;
			}
			case "get_similar_filegroups":
			{
				long id = s.Str.GetLong();
				int max = s.Str.GetInt();
				int minComments = s.Str.GetInt();
				lock (this)
				{
					FGroup fg = FindFilegroup(id);
					NntpApp.util.QGram q = NntpApp.util.QGram.Create(fg.Title);
					List<FGroup> similar = new List<FGroup>();
					foreach (FGroup o in index.Filegroups.Values)
						if (o != fg && !o.Deleted && similar.Count < max && comments.FindAll(c => c.Filegroup == o).Count >= minComments
							&& q.Equals(NntpApp.util.QGram.Create(o.Title), 1.0) > 0)
							similar.Add(o);
					Ok(s);
					WriteList(s, similar, o => WriteFilegroup(s, o));
				}
				return true;
			}
			case "get_nfo":
			{
				long id = s.Str.GetLong();
				NFile nfo;
				lock (this) nfo = FindFilegroup(id).Live.Find(f => f.FileName.ToLower().EndsWith(".nfo"));
				byte[] data = nfo != null ? index.Fetch(nfo) : null;
				Ok(s);
				s.Str.SendBool(data != null);
				if (data != null) s.Str.SendByteArray(data, 0, data.Length);
				return true;
			}
			case "get_comments":
			{
				long id = s.Str.GetLong();
				lock (this)
				{
					FGroup fg = FindFilegroup(id);
					Ok(s);
					WriteList(s, comments.FindAll(c => c.Filegroup == fg), c => {
						s.Str.SendLong(c.ID);
						s.Str.SendLong(fg.ID);
						Write(s, c.User);
						s.Str.SendDate(c.Date);
						Write(s, c.Text);
						s.Str.SendInt(0);
					});
				}
				return true;
			}
			case "filegroup_exists":
			{
				List<long> ids = ReadLongs(s);
				lock (this)
				{
					Ok(s);
					WriteList(s, ids.FindAll(id => index.Filegroups.ContainsKey(id) && !index.Filegroups[id].Deleted), s.Str.SendLong);
					WriteList(s, ids.FindAll(id => index.Filegroups.ContainsKey(id) && index.Filegroups[id].Deleted), s.Str.SendLong);
				}
				return true;
			}
			case "get_preset_groups":
			{
				List<int> ids = new List<int>();
				while (s.Str.GetBool()) ids.Add(s.Str.GetInt());
				int max = s.Str.GetInt();
				lock (this)
				{
					index.Refresh(null);
					Ok(s);
					WriteList(s, ids, id => {
						s.Str.SendInt(id);
						List<NGroup> list = new List<NGroup>(index.Groups.Values).FindAll(g => (id < 40) == g.Name.Contains("binaries"));
						WriteList(s, list.GetRange(0, Math.Min(max, list.Count)), g => {
							Write(s, g.Name);
							s.Str.SendLong(0);
							s.Str.SendInt(g.Files.Count);
							s.Str.SendInt(g.Filegroups.Count);
							s.Str.SendInt((int)g.Last);
							s.Str.SendBool(false);
							s.Str.SendBool(true);
							s.Str.SendDate(DateTime.Now);
							Write(s, "?");
							WriteList(s, new int[] { id }, s.Str.SendInt);
						});
					});
				}
				return true;
			}
			case "get_thumbnail_overview":
			{
				List<string> groups = ReadStrings(s);
				SortedDictionary<int, List<NFile>> days = new SortedDictionary<int, List<NFile>>();
				lock (this)
				{
					foreach (NFile f in Images(groups, null))
					{
						int day = ThumbnailOverview.FromDateTime(f.Date);
						if (!days.ContainsKey(day)) days[day] = new List<NFile>();
						days[day].Add(f);
					}
				}
				Ok(s);
				WriteList(s, days, d => {
					s.Str.SendLong(0);
					s.Str.SendInt(d.Key);
					s.Str.SendLong(d.Value[0].ID);
					s.Str.SendLong(d.Value[d.Value.Count - 1].ID);
					s.Str.SendInt(d.Value.Count);
				});
				return true;
			}
			case "get_thumbnails":
			case "search_thumbnails":
			case "get_thread_thumbnails":
			{
				List<NFile> images;
				lock (this)
				{
					if (method == "get_thumbnails")
					{
						List<string> groups = ReadStrings(s);
						int day = s.Str.GetInt();
						images = Images(groups, f => ThumbnailOverview.FromDateTime(f.Date) == day);
					}
					else if (method == "search_thumbnails")
					{
						string query = Read(s);
						images = Images(null, f => Matches(query, f.Subject));
					}
					else
					{
						long id = s.Str.GetLong();
						images = Images(null, f => f.Filegroup.ID == id);
					}
				}
				int start = Math.Max(0, s.Str.GetInt()), end = Math.Min(images.Count, s.Str.GetInt());
				Ok(s);
				s.Str.SendInt(images.Count);
				for (int i = start; i < end; i++)
				{
					NFile f = images[i];
					int[] size = new int[4];
					byte[] thumb = Thumb(f, size);
					s.Str.SendBool(true);
					s.Str.SendLong(f.ID);
					s.Str.SendLong(0);
					s.Str.SendLong(f.Filegroup.ID);
					Write(s, f.FileName);
					Write(s, System.IO.Path.GetExtension(f.FileName).TrimStart('.').ToUpperInvariant());
					s.Str.SendInt((int)f.Size);
					s.Str.SendDate(f.Date);
					foreach (int n in size) s.Str.SendInt(n);
					s.Str.SendBool(false);
					s.Str.SendInt(0);
					Write(s, f.Subject);
					Write(s, f.Author);
					s.Str.SendLong(0);
					s.Str.SendInt(f.Total);
					Write(s, FirstPart(f).MessageID);
					Write(s, f.Group.Name);
					s.Str.SendByteArray(thumb, 0, thumb != null ? thumb.Length : 0);
				}
				s.Str.SendBool(false);
				return true;
			}
			case "query_rar_password":
			{
				string hash = Read(s);
				lock (this)
				{
					List<string> list;
					rarPasswords.TryGetValue(hash, out list);
					Ok(s);
					WriteList(s, list ?? new List<string>(), p => Write(s, p));
				}
				return true;
			}
			case "send_rar_password":
			{
				string hash = Read(s);
				string password = Read(s);
				lock (this)
				{
					if (!rarPasswords.ContainsKey(hash)) rarPasswords[hash] = new List<string>();
					if (!rarPasswords[hash].Contains(password)) rarPasswords[hash].Add(password);
				}
				Ok(s);
				return true;
			}
			case "watch_get_cfg":
				lock (this)
				{
					Account a = Paid(s);
					Ok(s);
					s.Str.SendBool(a.NotifyMail);
					Write(s, a.MailAddress);
					s.Str.SendBool(a.MailDaily);
					s.Str.SendInt(a.MailTime);
					Write(s, a.Language);
				}
				return true;
			case "watch_set_cfg":
			{
				bool notify = s.Str.GetBool();
				string mail = Read(s);
				bool daily = s.Str.GetBool();
				int time = s.Str.GetInt();
				string language = Read(s);
				lock (this)
				{
					Account a = Paid(s);
					a.NotifyMail = notify;
					a.MailAddress = mail;
					a.MailDaily = daily;
					a.MailTime = time;
					a.Language = language;
				}
				Ok(s);
				return true;
			}
			case "watch_get_list":
				lock (this)
				{
					Account a = Paid(s);
					Ok(s);
					WriteList(s, a.Watches, w => WriteWatch(s, w));
				}
				return true;
			case "watch_set_list":
			{
				List<Watch> list = new List<Watch>();
				while (s.Str.GetBool())
				{
					Watch w = new Watch();
					w.WatchID = s.Str.GetLong();
					w.Category = Read(s);
					w.QueryStr = Read(s);
					w.Enabled = s.Str.GetBool();
					w.Name = Read(s);
					w.MaxResults = s.Str.GetInt();
					w.ValidUntil = s.Str.GetDate();
					list.Add(w);
				}
				lock (this)
				{
					Account a = Paid(s);
					foreach (Watch w in list)
						if (w.WatchID == 0) w.WatchID = nextID++;
					a.Watches = list;
				}
				Ok(s);
				return true;
			}
			case "watch_results":
			{
				bool onlyNew = s.Str.GetBool();
				bool markSeen = s.Str.GetBool();
				lock (this)
				{
					Account a = Paid(s);
					index.Refresh(null);
					List<KeyValuePair<Watch, FGroup>> results = new List<KeyValuePair<Watch, FGroup>>();
					foreach (Watch w in a.Watches)
					{
						if (!w.Enabled || (w.ValidUntil != DateTime.MinValue && w.ValidUntil < DateTime.Now)) continue;
						List<FGroup> found = new List<FGroup>(index.Filegroups.Values).FindAll(fg => !fg.Deleted && fg.Live.Count > 0
							&& InCategory(fg.Group.Name, w.Category) && Matches(w.QueryStr, fg.Title));
						found.Sort((x, y) => y.LastDate.CompareTo(x.LastDate));
						if (w.MaxResults > 0 && found.Count > w.MaxResults) found = found.GetRange(0, w.MaxResults);
						foreach (FGroup fg in found)
						{
							string key = w.WatchID + ":" + fg.ID;
							if (onlyNew && a.Seen.Contains(key)) continue;
							if (markSeen) a.Seen.Add(key);
							results.Add(new KeyValuePair<Watch, FGroup>(w, fg));
						}
					}
					Ok(s);
					WriteList(s, results, r => {
						WriteWatch(s, r.Key);
						WriteFilegroup(s, r.Value);
					});
				}
				return true;
			}
			case "delete_threads":
			{
				List<long> ids = ReadLongs(s);
				lock (this)
				{
					foreach (long id in ids)
						if (index.Filegroups.ContainsKey(id)) index.Filegroups[id].Deleted = true;
				}
				Ok(s);
				return true;
			}
			case "delete_files":
			{
				List<long> ids = ReadLongs(s);
				lock (this)
				{
					foreach (long id in ids)
						if (index.Files.ContainsKey(id)) index.Files[id].Deleted = true;
				}
				Ok(s);
				return true;
			}
			case "join_threads":
			{
				List<long> ids = ReadLongs(s);
				string title = Read(s);
				lock (this)
				{
					FGroup fg = FindFilegroup(ids[0]);
					foreach (long id in ids.GetRange(1, ids.Count - 1))
					{
						FGroup other = FindFilegroup(id);
						foreach (NFile f in other.Files) f.Filegroup = fg;
						fg.Files.AddRange(other.Files);
						other.Deleted = true;
					}
					fg.Files.Sort((a, b) => a.Date.CompareTo(b.Date));
					fg.Title = title;
					ChatMsg m = new ChatMsg();
					m.Type = ChatMessage.MessageTypeEnum.RenameFilegroup;
					m.User = s.Nick;
					m.Text = title;
					m.Rename = fg;
					Send(m, sessions.FindAll(u => u.InChat));
				}
				Ok(s);
				return true;
			}
			case "split_thread":
			{
				long id = s.Str.GetLong();
				List<long> ids = ReadLongs(s);
				string title = Read(s);
				lock (this)
				{
					FGroup fg = FindFilegroup(id);
					List<NFile> moved = fg.Files.FindAll(f => ids.Contains(f.ID));
					FGroup n = index.NewFilegroup(fg.Group, title, fg.User);
					foreach (NFile f in moved)
					{
						fg.Files.Remove(f);
						n.Files.Add(f);
						f.Filegroup = n;
					}
				}
				Ok(s);
				return true;
			}
			case "delete_comment":
			case "ban_comment":
			{
				long id = s.Str.GetLong();
				lock (this)
				{
					Comment c = comments.Find(x => x.ID == id);
					if (c != null)
					{
						comments.Remove(c);
						if (method == "ban_comment")
						{
							Session writer = sessions.Find(u => u.Nick == c.User && u.Login != "");
							if (writer != null) GetAccount(writer.Login).BannedUntil = DateTime.Now.AddDays(30);
						}
					}
				}
				Ok(s);
				return true;
			}
			case "get_account":
			{
				string login = Read(s).ToLowerInvariant();
				lock (this)
				{
					Account a;
					accounts.TryGetValue(login, out a);
					Ok(s);
					s.Str.SendBool(a != null);
					if (a == null) return true;
					Write(s, a.Login);
					s.Str.SendBool(true);
					s.Str.SendBool(a.AllowRename);
					s.Str.SendBool(false);
					s.Str.SendBool(a.BannedUntil > DateTime.Now);
					Write(s, "");
					Write(s, "");
					Write(s, "");
					Write(s, "");
					Write(s, "");
					s.Str.SendBool(false);
					// Its news server logins are the stand-in's own accounts, open while paid.
					s.Str.SendBool(true);
					s.Str.SendBool(a.Paid);
					s.Str.SendBool(false);
					s.Str.SendLong(a.BytesDownloaded);
					s.Str.SendLong(a.Paid ? 100L * 1024 * 1024 * 1024 - a.BytesDownloaded : 0);
					s.Str.SendLong(0);
					s.Str.SendBool(a.UploadEnabled);
					s.Str.SendInt(0);
				}
				return true;
			}
			case "set_account_allow_rename":
			case "set_account_upload_enabled":
			case "set_account_remove_chat_ban":
			{
				string login = Read(s);
				bool value = method != "set_account_remove_chat_ban" && s.Str.GetBool();
				lock (this)
				{
					Account a = GetAccount(login);
					if (method == "set_account_allow_rename") a.AllowRename = value;
					else if (method == "set_account_upload_enabled") a.UploadEnabled = value;
					else a.BannedUntil = DateTime.MinValue;
				}
				Ok(s);
				return true;
			}
			case "get_server_version":
				Ok(s);
				Write(s, "backend stand-in " + RpcClient.ProtocolVersion);
				return true;
			case "get_log":
				return StreamLog(s);
			case "chat_receive":
				return ChatReceive(s);
			case "chat_send_message":
			{
				string text = ChatUtil.NormalizeMessage(Read(s));
				bool isColor = s.Str.GetBool();
				int color = s.Str.GetInt();
				lock (this)
				{
					CheckNick(s);
					Account a = s.Login != "" ? GetAccount(s.Login) : null;
					Ok(s);
					s.Str.SendBool(a != null && a.BannedUntil > DateTime.Now);
					if (a != null && a.BannedUntil > DateTime.Now)
					{
						s.Str.SendDate(a.BannedUntil);
						Write(s, a.BanComment);
						return true;
					}
					ChatMsg m = new ChatMsg();
					m.Type = ChatMessage.MessageTypeEnum.Message;
					m.User = s.Nick;
					m.Admin = chatAdmins.ContainsKey(s.Nick);
					m.Text = text;
					m.IsColor = isColor;
					m.Color = color;
					List<ChatMsg> added = AddLinks(m, s.Nick);
					List<Session> room = sessions.FindAll(u => u.InChat && u.Room == s.Room);
					Send(m, room);
					foreach (ChatMsg c in added) Send(c, room);
				}
				return true;
			}
			case "chat_send_private_message":
			case "chat_notify":
			{
				string text = method == "chat_notify" ? "" : ChatUtil.NormalizeMessage(Read(s));
				string to = Read(s);
				lock (this)
				{
					CheckNick(s);
					Session target = FindUser(to, s.Room);
					if (target != null)
					{
						ChatMsg m = new ChatMsg();
						m.Type = method == "chat_notify" ? ChatMessage.MessageTypeEnum.Notify : ChatMessage.MessageTypeEnum.PrivateMessage;
						m.User = s.Nick;
						m.Text = text;
						Send(m, new List<Session> { target });
					}
					Ok(s);
					if (method != "chat_notify") s.Str.SendBool(target != null);
				}
				return true;
			}
			case "chat_ban_user":
			{
				string nick = Read(s);
				int days = s.Str.GetInt();
				string comment = Read(s);
				bool kickVote = s.Str.GetBool();
				bool silent = s.Str.GetBool();
				lock (this)
				{
					Session target = FindUser(nick, s.Room);
					if (!kickVote && target != null && target.Login != "")
					{
						Account a = GetAccount(target.Login);
						a.BannedUntil = DateTime.Now.AddDays(days);
						a.BanComment = comment;
					}
					// Votes cast on a kick vote come silent and start no new one.
					if (!silent)
					{
						ChatMsg m = new ChatMsg();
						m.Type = kickVote ? ChatMessage.MessageTypeEnum.KickVote : ChatMessage.MessageTypeEnum.Ban;
						m.User = kickVote ? s.Nick : nick;
						m.Text = kickVote ? nick : days.ToString();
						Send(m, sessions.FindAll(u => u.InChat && u.Room == s.Room));
					}
				}
				Ok(s);
				return true;
			}
			case "chat_get_welcome":
				Ok(s);
				lock (this) Write(s, welcome);
				return true;
			case "chat_set_welcome":
			{
				string text = Read(s);
				lock (this) welcome = text;
				Ok(s);
				return true;
			}
			case "chat_set_admin":
			{
				string nick = Read(s);
				lock (this)
				{
					Session target = FindUser(nick, s.Room);
					if (target != null)
					{
						chatAdmins[nick] = true;
						SendUserList(target.Room);
					}
					Ok(s);
					s.Str.SendBool(target != null);
				}
				return true;
			}
			case "chat_set_nickname":
			{
				string nick = ChatUtil.NormalizeNickname(Read(s));
				bool register = s.Str.GetBool();
				lock (this)
				{
					string owner;
					if (nick == null) throw new RpcException("Invalid nickname", RpcException.ErrChatNickNotSet);
					if (registeredNicks.TryGetValue(nick, out owner) && owner != s.Login)
						throw new RpcException("Nickname is registered", RpcException.ErrChatNickAlreadyUsed);
					if (register && s.Login != "") registeredNicks[nick] = s.Login;
					foreach (Session u in sessions.FindAll(x => (x == s || (s.Login != "" && x.Login == s.Login)) && x.Nick != nick))
					{
						if (u.InChat) Broadcast(u, ChatMessage.MessageTypeEnum.ChangeNickname, nick);
						u.Nick = nick;
					}
				}
				Ok(s);
				return true;
			}
			case "chat_send_file":
				return SendFile(s);
			case "chat_receive_file":
				return ReceiveFile(s);
			case "upload_list":
			{
				string procedure = Read(s);
				long id = s.Str.GetLong();
				int offset = s.Str.GetInt();
				int count = s.Str.GetInt();
				lock (this)
				{
					List<Upload> list = uploads.FindAll(u => procedure == "admin"
						|| (procedure == "my_uploads" ? uploadOwner[u.ID] == s.Login.ToLowerInvariant()
						: u.State == Upload.StateOnline && (id == 0 || u.CategoryID == id)));
					if (procedure == "best_uploads_by_category") list.Sort((a, b) => b.AvgRating.CompareTo(a.AvgRating));
					else list.Sort((a, b) => b.Created.CompareTo(a.Created));
					Ok(s);
					s.Str.SendInt(list.Count);
					WriteList(s, list.GetRange(Math.Min(offset, list.Count), Math.Max(0, Math.Min(count, list.Count - offset))), u => WriteUpload(s, u));
				}
				return true;
			}
			case "upload_save":
			{
				Upload u = new Upload();
				u.ID = s.Str.GetLong();
				u.Title = Read(s);
				u.Links = ReadStrings(s).ToArray();
				u.Comment = Read(s);
				u.Newsgroup = Read(s);
				u.CategoryID = s.Str.GetLong();
				u.IsComment = s.Str.GetBool();
				u.Author = Read(s);
				u.Flags = s.Str.GetInt();
				u.Type = s.Str.GetInt();
				u.AddSignature = s.Str.GetBool();
				lock (this)
				{
					Account a = Paid(s);
					if (!a.UploadEnabled) throw new RpcException("Uploads are disabled for the account", RpcException.ErrNoPermission);
					Upload old = uploads.Find(x => x.ID == u.ID);
					if (old != null && uploadOwner[old.ID] != a.Login) throw new RpcException("Not your upload", RpcException.ErrNoPermission);
					if (old != null) uploads.Remove(old);
					if (old == null)
					{
						u.ID = nextID++;
						u.Created = DateTime.Now;
						u.State = Upload.StateNew;
						uploadOwner[u.ID] = a.Login;
						uploadLog[u.ID] = new StringBuilder();
					}
					else
					{
						u.Created = old.Created;
						u.State = old.State;
						u.StateParam = old.StateParam;
					}
					uploads.Add(u);
					uploadLog[u.ID].AppendLine(DateTime.Now + " saved");
					Ok(s);
					s.Str.SendLong(u.ID);
				}
				return true;
			}
			case "upload_delete":
			case "upload_set_state":
			case "upload_set_auto":
			{
				long id = s.Str.GetLong();
				string state = method == "upload_set_state" ? Read(s) : null;
				string param = method == "upload_set_state" ? Read(s) : null;
				bool auto = method == "upload_set_auto" && s.Str.GetBool();
				lock (this)
				{
					Upload u = uploads.Find(x => x.ID == id);
					if (u == null) throw new RpcException("Upload not found", RpcException.ErrFileNotFound);
					if (method == "upload_delete") uploads.Remove(u);
					else if (state != null)
					{
						u.State = state;
						u.StateParam = param;
						if (state == Upload.StateOnline) u.Uploaded = DateTime.Now;
					}
					else u.FlagAutoUpload = auto;
					uploadLog[id].AppendLine(DateTime.Now + " " + method + " " + (state ?? auto.ToString()) + " " + param);
				}
				Ok(s);
				return true;
			}
			case "upload_log":
			case "upload_nfo":
			{
				long id = s.Str.GetLong();
				lock (this)
				{
					Upload u = uploads.Find(x => x.ID == id);
					if (u == null) throw new RpcException("Upload not found", RpcException.ErrFileNotFound);
					Ok(s);
					Write(s, method == "upload_log" ? uploadLog[id].ToString() : u.Comment);
				}
				return true;
			}
			case "upload_websites":
			{
				// upload-websites.txt beside the stand-in: a website a line, by tabs the fields
				// GetUploadWebsites reads (ID, name, link, link patterns, category, language).
				string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(BackendServer).Assembly.Location), "upload-websites.txt"));
				Ok(s);
				WriteList(s, lines, l => {
					string[] f = l.Split('\t');
					s.Str.SendLong(long.Parse(f[0]));
					for (int i = 1; i < 6; i++) Write(s, f[i]);
				});
				return true;
			}
			case "wishlist_create":
			{
				UploadWishlist w = new UploadWishlist();
				w.Link = Read(s);
				w.Comment = Read(s);
				w.Email = Read(s);
				w.Created = DateTime.Now;
				lock (this)
				{
					w.ID = nextID++;
					wishlist.Add(w);
				}
				Ok(s);
				return true;
			}
			case "wishlist_query":
				lock (this)
				{
					Ok(s);
					WriteList(s, wishlist, w => {
						s.Str.SendLong(w.ID);
						Write(s, w.Link);
						Write(s, w.Comment);
						Write(s, w.Email);
						s.Str.SendDate(w.Created);
					});
				}
				return true;
			case "wishlist_delete":
			{
				List<long> ids = ReadLongs(s);
				lock (this) wishlist.RemoveAll(w => ids.Contains(w.ID));
				Ok(s);
				return true;
			}
			default:
				throw new RpcException("Unknown method " + method, RpcException.ErrGeneral);
			}
		}

		/// <summary>
		/// No ratings are given here, so the most discussed (commented) come last, as the best.
		/// </summary>
		int CompareRating(FGroup a, FGroup b)
		{
			int c = comments.FindAll(x => x.Filegroup == a).Count.CompareTo(comments.FindAll(x => x.Filegroup == b).Count);
			return c != 0 ? c : a.LastDate.CompareTo(b.LastDate);
		}

		/// <summary>
		/// The program's own newsgroup filter decides which groups a search category covers.
		/// </summary>
		static readonly Regex ImageName = new Regex(@"\.(jpe?g|png|gif|bmp)$", RegexOptions.IgnoreCase);
		readonly Dictionary<long, KeyValuePair<byte[], int[]>> thumbs = new Dictionary<long, KeyValuePair<byte[], int[]>>();

		/// <summary>
		/// The complete image files of the groups (all when null) that pass the filter, oldest first.
		/// </summary>
		List<NFile> Images(List<string> groups, Predicate<NFile> filter)
		{
			index.Refresh(groups);
			List<NFile> images = new List<NFile>();
			foreach (NGroup g in index.Groups.Values)
				if (groups == null || groups.Contains(g.Name))
					images.AddRange(g.Files.FindAll(f => !f.Deleted && f.Complete && ImageName.IsMatch(f.FileName) && (filter == null || filter(f))));
			images.Sort((a, b) => a.Date != b.Date ? a.Date.CompareTo(b.Date) : a.ID.CompareTo(b.ID));
			return images;
		}

		/// <summary>
		/// The image fetched from the news server and scaled into 160x160 as JPEG; size gets the
		/// original and the thumbnail's width and height. Null when it can't be read as an image.
		/// </summary>
		byte[] Thumb(NFile f, int[] size)
		{
			KeyValuePair<byte[], int[]> t;
			lock (thumbs)
				if (thumbs.TryGetValue(f.ID, out t))
				{
					t.Value.CopyTo(size, 0);
					return t.Key;
				}
			byte[] jpeg = null;
			try
			{
				using (System.Drawing.Image image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(index.Fetch(f))))
				{
					double scale = Math.Min(1.0, 160.0 / Math.Max(image.Width, image.Height));
					size[0] = image.Width;
					size[1] = image.Height;
					size[2] = Math.Max(1, (int)(image.Width * scale));
					size[3] = Math.Max(1, (int)(image.Height * scale));
					using (System.Drawing.Bitmap small = new System.Drawing.Bitmap(image, size[2], size[3]))
					{
						System.IO.MemoryStream m = new System.IO.MemoryStream();
						small.Save(m, System.Drawing.Imaging.ImageFormat.Jpeg);
						jpeg = m.ToArray();
					}
				}
			}
			catch (Exception ex)
			{
				Log("thumbnail " + f.FileName, ex);
			}
			lock (thumbs) thumbs[f.ID] = new KeyValuePair<byte[], int[]>(jpeg, (int[])size.Clone());
			return jpeg;
		}

		static bool InCategory(string group, string category)
		{
			NewsgroupFilter filter = category == "MUSIC" ? NewsgroupFilter.Music : category == "MOVIE" ? NewsgroupFilter.Movies
				: category == "EROTIC" ? NewsgroupFilter.Pictures : category == "APP" ? NewsgroupFilter.Applications
				: category == "GAME" ? NewsgroupFilter.Games : category == "BOOK" ? NewsgroupFilter.Books : null;
			Newsgroup ng = new Newsgroup(group);
			ng.NewsgroupType = "?";
			return filter == null || filter.Filter(ng, false);
		}

		/// <summary>
		/// Every word or "quoted phrase" must be in the text, ignoring case; OR separates
		/// alternatives.
		/// </summary>
		static bool Matches(string query, string text)
		{
			text = text.ToLowerInvariant();
			bool match = true;
			int words = 0;
			foreach (Match m in QueryToken.Matches(query + " OR"))
			{
				if (m.Value == "OR")
				{
					if (match && words > 0) return true;
					match = true;
					words = 0;
					continue;
				}
				words++;
				match &= text.Contains((m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToLowerInvariant());
			}
			return false;
		}

		void WriteWatch(Session s, Watch w)
		{
			s.Str.SendLong(w.WatchID);
			Write(s, w.Category);
			Write(s, w.QueryStr);
			s.Str.SendBool(w.Enabled);
			Write(s, w.Name);
			s.Str.SendInt(w.MaxResults);
			s.Str.SendDate(w.ValidUntil);
		}

		void WriteUpload(Session s, Upload u)
		{
			s.Str.SendLong(u.ID);
			Write(s, u.Title);
			WriteList(s, u.Links, l => Write(s, l));
			Write(s, u.Comment);
			Write(s, u.Newsgroup);
			s.Str.SendLong(u.CategoryID);
			s.Str.SendBool(u.IsComment);
			Write(s, u.State);
			Write(s, u.StateParam);
			s.Str.SendDate(u.Uploaded);
			s.Str.SendDate(u.Created);
			s.Str.SendLong(u.FilegroupID);
			s.Str.SendLong(u.FileSize);
			Write(s, u.Author);
			s.Str.SendBool(uploadOwner[u.ID] == s.Login.ToLowerInvariant());
			s.Str.SendInt(u.NumComments);
			s.Str.SendInt(u.AvgRating);
			s.Str.SendInt(u.Flags);
			s.Str.SendInt(u.Type);
			s.Str.SendBool(u.AddSignature);
		}

		#region Chat

		static void CheckNick(Session s)
		{
			if (ChatUtil.IsAnonymous(s.Nick)) throw new RpcException("No nickname set", RpcException.ErrChatNickNotSet);
		}

		/// <summary>
		/// Thread links in a chat message are resolved and the message kept as a comment of each
		/// file group it links.
		/// </summary>
		/// <summary>
		/// A message that links a file group is a comment on it; the room gets each comment too.
		/// </summary>
		List<ChatMsg> AddLinks(ChatMsg m, string user)
		{
			List<ChatMsg> added = new List<ChatMsg>();
			foreach (string word in m.Text.Split(' '))
			{
				if (!word.StartsWith("zalrador:")) continue;
				ZalraDorLink link = ZalraDorLink.ParseLink(word);
				FGroup fg;
				if (link == null || !link.IsThreadLink || !index.Filegroups.TryGetValue(link.ID, out fg) || fg.Deleted) continue;
				m.Links[word] = fg;
				Comment c = new Comment();
				c.ID = nextID++;
				c.Filegroup = fg;
				c.User = user;
				c.Text = m.Text;
				c.Date = DateTime.Now;
				comments.Add(c);
				ChatMsg cm = new ChatMsg();
				cm.Type = ChatMessage.MessageTypeEnum.Comment;
				cm.User = user;
				cm.Comment = c;
				added.Add(cm);
			}
			return added;
		}

		void Send(ChatMsg m, List<Session> to)
		{
			foreach (Session u in to)
				u.Queue.Enqueue(m);
			Monitor.PulseAll(this);
		}

		void Broadcast(Session from, ChatMessage.MessageTypeEnum type, string text)
		{
			ChatMsg m = new ChatMsg();
			m.Type = type;
			m.User = from.Nick;
			m.Admin = chatAdmins.ContainsKey(from.Nick);
			m.Text = text;
			Send(m, sessions.FindAll(u => u.InChat && u != from && u.Room == from.Room));
		}

		void SendUserList(long room)
		{
			ChatMsg m = new ChatMsg();
			m.Type = ChatMessage.MessageTypeEnum.UserList;
			m.Users = sessions.FindAll(u => u.InChat && u.Room == room);
			Send(m, m.Users);
		}

		/// <summary>
		/// Pushes the room's messages to the client, a PING when the room is quiet, until the
		/// connection ends.
		/// </summary>
		bool ChatReceive(Session s)
		{
			Ok(s);
			lock (this)
			{
				s.InChat = true;
				Broadcast(s, ChatMessage.MessageTypeEnum.AddUser, "");
				SendUserList(s.Room);
				if (welcome != "")
				{
					ChatMsg m = new ChatMsg();
					m.Type = ChatMessage.MessageTypeEnum.Info;
					m.Text = welcome;
					s.Queue.Enqueue(m);
				}
			}
			while (!stopped)
			{
				List<ChatMsg> pending = new List<ChatMsg>();
				lock (this)
				{
					if (s.Queue.Count == 0) Monitor.Wait(this, TimeSpan.FromSeconds(ChatPingSeconds));
					while (s.Queue.Count > 0) pending.Add(s.Queue.Dequeue());
					if (pending.Count == 0)
					{
						ChatMsg ping = new ChatMsg();
						ping.Type = ChatMessage.MessageTypeEnum.PING;
						pending.Add(ping);
					}
					foreach (ChatMsg m in pending) WriteChat(s, m);
				}
				s.Str.Flush();
			}
			return false;
		}

		bool StreamLog(Session s)
		{
			Ok(s);
			int sent = 0;
			while (!stopped)
			{
				List<RpcClient.LogEntry> pending;
				lock (this)
				{
					if (sent >= log.Count) Monitor.Wait(this, TimeSpan.FromSeconds(ChatPingSeconds));
					sent = Math.Min(sent, log.Count);
					pending = log.GetRange(sent, log.Count - sent);
					sent = log.Count;
				}
				foreach (RpcClient.LogEntry e in pending)
				{
					Write(s, e.Message);
					s.Str.SendBool(e.IsError);
					Write(s, e.ErrMessage);
					Write(s, e.ErrType);
					Write(s, e.ErrStacktrace);
				}
				s.Str.Flush();
			}
			return false;
		}

		/// <summary>
		/// The sender's side of a file transfer (statuses as ChatFileSender reads them): the
		/// receiver is told by a PrivateFile message, connects with chat_receive_file and accepts;
		/// then the data is asked from the sender and passed on, and both ends are closed.
		/// </summary>
		bool SendFile(Session s)
		{
			Transfer t = new Transfer();
			t.To = Read(s);
			long room = s.Str.GetLong();
			t.FileName = Read(s);
			t.Size = s.Str.GetLong();
			t.Sender = s;
			Ok(s);
			lock (this)
			{
				Session target = FindUser(t.To, room);
				if (ChatUtil.IsAnonymous(s.Nick) || target == null)
				{
					s.Str.SendInt(ChatUtil.IsAnonymous(s.Nick) ? 1 : 4);
					return true;
				}
				transfers.Add(t);
				ChatMsg m = new ChatMsg();
				m.Type = ChatMessage.MessageTypeEnum.PrivateFile;
				m.User = s.Nick;
				m.Text = t.FileName;
				Send(m, new List<Session> { target });
			}
			s.Str.SendInt(6);
			s.Str.Flush();
			lock (this)
			{
				DateTime until = DateTime.Now.AddMinutes(5);
				while (t.Accepted == null && !stopped && DateTime.Now < until)
					Monitor.Wait(this, TimeSpan.FromSeconds(1));
				transfers.Remove(t);
			}
			try
			{
				if (t.Accepted == true) Pass(s, t);
				s.Str.SendInt(9);
			}
			finally
			{
				lock (this)
				{
					t.Done = true;
					Monitor.PulseAll(this);
				}
			}
			return true;
		}

		static void Pass(Session s, Transfer t)
		{
			RpcStream dst = t.Receiver.Str;
			long sent = 0;
			while (sent < t.Size)
			{
				s.Str.SendInt(7);
				s.Str.SendInt(64 * 1024);
				s.Str.SendInt(16);
				s.Str.Flush();
				long before = sent;
				while (s.Str.GetBool())
				{
					byte[] data = s.Str.GetByteArray(1024 * 1024);
					dst.SendBool(true);
					dst.SendByteArray(data, 0, data.Length);
					sent += data.Length;
				}
				dst.Flush();
				if (sent == before) break;
			}
			dst.SendBool(false);
			dst.Flush();
		}

		bool ReceiveFile(Session s)
		{
			s.Str.GetLong();
			Transfer t;
			lock (this)
			{
				t = transfers.Find(x => x.Receiver == null && x.To == s.Nick);
				if (t != null) t.Receiver = s;
			}
			Ok(s);
			s.Str.SendBool(t != null);
			if (t == null) return true;
			Write(s, t.Sender.Nick);
			Write(s, t.FileName);
			s.Str.SendLong(t.Size);
			s.Str.Flush();
			bool accept = s.Str.GetBool();
			lock (this)
			{
				t.Accepted = accept;
				Monitor.PulseAll(this);
				// The sender's session passes the data on; this one ends after it.
				while (!t.Done && !stopped)
					Monitor.Wait(this, TimeSpan.FromSeconds(1));
			}
			return false;
		}

		#endregion
	}
}
