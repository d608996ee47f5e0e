using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using NntpApp.nntp.proxy;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// One connection to a news server (RFC 3977): MODE READER, AUTHINFO USER/PASS, GROUP, LIST
	/// ACTIVE, XOVER, ARTICLE, HEAD, BODY, STAT, POST and QUIT. It connects on the first command. Lines are read
	/// as Latin-1, one char per byte, which is what the decoders expect.
	/// With pipelining several threads may share the connection: each sends its commands at
	/// once and reads its replies in the order they were sent.
	/// Drops and timeouts throw AppException(ErrConnectionClosed) and mark the connection broken,
	/// so that the pool discards it; a refused login throws ErrLoginFailed, other refusals ErrServer.
	/// </summary>
	public class NntpProtocol : IDisposable {
		public class Config {
			public string Server;
			public int Port;
			public bool SSL;
			public string SSLName;
			public SSLFlagsEnum SSLFlags;
			public string Login;
			public string Password;
			public bool UploadNewsserver;
		}

		public class GroupInfo {
			public string Name;
			public long Count;
			public long First;
			public long Last;
		}

		public class MessageInfo {
			public long Number;
			public string Subject;
			public string From;
			public DateTime Date;
			public string MessageID;
			public string References;
			public int Bytes;
			public int Lines;
		}

		/// <summary>
		/// Called while a long reply arrives, with the lines read so far and their size.
		/// </summary>
		public delegate void ProgressHandler(List<string> lines, int bytesDone);

		private const int ConnectTimeout = 30;
		private const int ProgressInterval = 64 * 1024;
		private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

		private static long bytesNormal;
		private static long bytesFlatrate;

		private NewsServer server;
		private Socket socket;
		private Stream stream;
		private byte[] buf = new byte[64 * 1024];
		private int bufPos, bufLen;
		private byte[] lineBuf = new byte[1024];
		private int lineLen;
		private string currentGroup;
		private GroupInfo currentGroupInfo;
		private volatile bool broken;
		private bool closed;
		private object syncConnect = new object();
		private object syncSend = new object();
		private object syncRead = new object();
		private long nextSend, nextRead;

		// kept by NntpConnectionPool
		internal int Users;
		internal bool Pipelined;
		internal DateTime LastUsed = DateTime.Now;

		public NntpProtocol(NewsServer server) {
			this.server = server;
		}

		public NewsServer Server {
			get { return server; }
		}

		public bool IsBroken {
			get { return broken; }
		}

		/// <summary>
		/// Bytes of articles received from normal and/or flatrate servers since the start.
		/// </summary>
		public static long GetBytesReceived(bool normal, bool flatrate) {
			return (normal ? Interlocked.Read(ref bytesNormal) : 0) + (flatrate ? Interlocked.Read(ref bytesFlatrate) : 0);
		}

		#region Commands
		public GroupInfo SelectGroup(string group) {
			return SelectGroup(group, true);
		}

		/// <summary>
		/// Sends GROUP and returns the counts it gives; without force a group that is selected
		/// already keeps the counts it had then.
		/// </summary>
		public GroupInfo SelectGroup(string group, bool force) {
			if(!force && group == currentGroup && currentGroupInfo != null) {
				return currentGroupInfo;
			}
			string reply = Command("GROUP " + group, 211)[0];
			string[] f = reply.Split(' ');
			GroupInfo info = new GroupInfo();
			info.Count = ParseLong(f, 1);
			info.First = ParseLong(f, 2);
			info.Last = ParseLong(f, 3);
			info.Name = f.Length > 4 ? f[4] : group;
			currentGroup = group;
			currentGroupInfo = info;
			return info;
		}

		/// <summary>
		/// LIST ACTIVE: name, last and first article number of every group.
		/// </summary>
		public List<GroupInfo> GetGroupList() {
			List<string> lines = Command("LIST ACTIVE", 215, true, null);
			List<GroupInfo> result = new List<GroupInfo>();
			for(int i = 1; i < lines.Count; i++) {
				string[] f = lines[i].Split(' ');
				GroupInfo info = new GroupInfo();
				info.Name = f[0];
				info.Last = ParseLong(f, 1);
				info.First = ParseLong(f, 2);
				info.Count = Math.Max(0, info.Last - info.First + 1);
				result.Add(info);
			}
			return result;
		}

		/// <summary>
		/// Selects the group only on servers that need a group before article commands.
		/// </summary>
		public void SelectGroupIfRequired(string group) {
			if(server.SelectGroup && group != null) {
				SelectGroup(group, false);
			}
		}

		public string GetArticleHeader(string messageID) {
			return Join(Command("HEAD " + FormatID(messageID), 221, true, null));
		}

		public string GetArticleBody(string messageID, ProgressHandler progress) {
			return Join(Command("BODY " + FormatID(messageID), 222, true, progress));
		}

		public string GetArticleComplete(string messageID) {
			return Join(Command("ARTICLE " + FormatID(messageID), 220, true, null));
		}

		/// <summary>
		/// Fetches the whole article (header, blank line, body) as lines; the GROUP a server may
		/// need is sent in the same batch.
		/// </summary>
		public string[] GetArticleLinesPipeline(string group, string messageID, ProgressHandler progress) {
			DateTime start = DateTime.Now;
			bool selectGroup = server.SelectGroup && group != null && group != currentGroup;
			List<string> cmds = new List<string>();
			if(selectGroup) {
				cmds.Add("GROUP " + group);
				currentGroup = group;
				currentGroupInfo = null;
			}
			cmds.Add("ARTICLE " + FormatID(messageID));
			long ticket = Send(cmds.ToArray());
			if(selectGroup) {
				try {
					Receive(ticket++, 211, false, null);
				}
				catch(Exception) {
					// the ARTICLE reply is left unread
					Broken(new IOException("GROUP " + group + " failed"));
					throw;
				}
			}
			List<string> lines = Receive(ticket, 220, true, progress);
			lines.RemoveAt(0);
			CountReceived(lines, start);
			return lines.ToArray();
		}

		public bool ExistsMessage(string messageID) {
			long ticket = Send("STAT " + FormatID(messageID));
			List<string> reply = Receive(ticket, -1, false, null);
			int code = GetCode(reply[0]);
			if(code == 223) {
				return true;
			}
			if(code == 430 || code == 423) {
				return false;
			}
			throw Refused(reply[0]);
		}

		/// <summary>
		/// XOVER for a range "first-last" of the selected group; subject and sender are decoded
		/// with the given charset. An empty range gives an empty list.
		/// </summary>
		public List<MessageInfo> GetOverviewAsList(string range, Encoding encoding) {
			List<MessageInfo> result = new List<MessageInfo>();
			long ticket = Send("XOVER " + range);
			List<string> lines = Receive(ticket, -1, true, null);
			int code = GetCode(lines[0]);
			if(code == 420 || code == 423) {
				return result;
			}
			if(code != 224) {
				throw Refused(lines[0]);
			}
			for(int i = 1; i < lines.Count; i++) {
				string[] f = lines[i].Split('\t');
				if(f.Length < 8) {
					continue;
				}
				MessageInfo info = new MessageInfo();
				info.Number = ParseLong(f, 0);
				info.Subject = Recode(f[1], encoding);
				info.From = Recode(f[2], encoding);
				info.Date = ParseDate(f[3]);
				info.MessageID = f[4];
				info.References = f[5];
				info.Bytes = (int)ParseLong(f, 6);
				info.Lines = (int)ParseLong(f, 7);
				result.Add(info);
			}
			return result;
		}

		/// <summary>
		/// Posts an article given as lines (header, blank line, body); lines starting with a dot
		/// are dot-stuffed.
		/// </summary>
		public void PostMessage(string[] lines) {
			Command("POST", 340);
			StringBuilder sb = new StringBuilder();
			foreach(string line in lines) {
				if(line.StartsWith(".")) {
					sb.Append('.');
				}
				sb.Append(line).Append("\r\n");
			}
			sb.Append(".");
			long ticket = Send(sb.ToString());
			List<string> reply = Receive(ticket, -1, false, null);
			if(GetCode(reply[0]) != 240) {
				throw new AppException(ErrorCode.ErrServer, "Posting failed: " + reply[0]);
			}
		}

		/// <summary>
		/// Says QUIT (if the connection is usable) and closes it.
		/// </summary>
		public void Close() {
			lock(syncConnect) {
				if(closed) {
					return;
				}
				closed = true;
			}
			try {
				if(socket != null && !broken && Monitor.TryEnter(syncSend, 1000)) {
					try {
						Write("QUIT\r\n");
					}
					finally {
						Monitor.Exit(syncSend);
					}
				}
			}
			catch(Exception) {
			}
			broken = true;
			if(socket != null) {
				socket.Close();
			}
			lock(syncRead) {
				Monitor.PulseAll(syncRead);
			}
		}

		public void Dispose() {
			Close();
		}
		#endregion

		#region Connection
		private void Connect() {
			lock(syncConnect) {
				if(broken) {
					throw new AppException(ErrorCode.ErrConnectionClosed, server.Name + ": connection closed");
				}
				if(socket != null) {
					return;
				}
				Config cfg = server.GetConfig();
				try {
					socket = SocketFactory.Instance.Connect(cfg.Server, cfg.Port, true, ConnectTimeout,
						cfg.SSL, cfg.SSLName ?? cfg.Server, cfg.SSLFlags);
					stream = socket.GetStream();
				}
				catch(AppException) {
					throw;
				}
				catch(Exception e) {
					broken = true;
					throw new AppException(ErrorCode.ErrConnectionClosed, cfg.Server + ": " + e.Message);
				}
				string greeting = ReadLine();
				int code = GetCode(greeting);
				if(code != 200 && code != 201) {
					throw Refused(greeting);
				}
				// Readers switch to reader mode before they log in (RFC 3977, 4643).
				Exchange("MODE READER");
				if(StringUtil.IsNotEmpty(cfg.Login)) {
					Login(cfg);
				}
			}
		}

		private void Login(Config cfg) {
			string reply = Exchange("AUTHINFO USER " + cfg.Login);
			if(GetCode(reply) == 381) {
				reply = Exchange("AUTHINFO PASS " + cfg.Password);
			}
			if(GetCode(reply) != 281) {
				broken = true;
				throw new AppException(ErrorCode.ErrLoginFailed, "Login failed: " + reply);
			}
		}

		/// <summary>A single-line command while connecting.</summary>
		private string Exchange(string cmd) {
			Write(cmd + "\r\n");
			stream.Flush();
			return ReadLine();
		}

		/// <summary>
		/// Sends one command and reads its reply, which must have the expected code.
		/// </summary>
		private List<string> Command(string cmd, int expected) {
			return Command(cmd, expected, false, null);
		}

		private List<string> Command(string cmd, int expected, bool multiLine, ProgressHandler progress) {
			return Receive(Send(cmd), expected, multiLine, progress);
		}

		/// <summary>
		/// Sends the commands in one batch and returns the ticket of the first; the replies are
		/// read in ticket order.
		/// </summary>
		private long Send(params string[] cmds) {
			Connect();
			lock(syncSend) {
				try {
					foreach(string cmd in cmds) {
						Write(cmd + "\r\n");
					}
					stream.Flush();
				}
				catch(Exception e) {
					throw Broken(e);
				}
				long ticket = nextSend;
				nextSend += cmds.Length;
				return ticket;
			}
		}

		/// <summary>
		/// Waits for the turn of the ticket, then reads its reply. With expected -1 any code is
		/// returned; a multi-line reply is read only when its code is a 2xx.
		/// </summary>
		private List<string> Receive(long ticket, int expected, bool multiLine, ProgressHandler progress) {
			lock(syncRead) {
				while(nextRead != ticket && !broken) {
					Monitor.Wait(syncRead, 1000);
				}
			}
			try {
				if(broken) {
					throw new AppException(ErrorCode.ErrConnectionClosed, "Connection closed");
				}
				List<string> lines = new List<string>();
				lines.Add(ReadLine());
				int code = GetCode(lines[0]);
				if(expected != -1 && code != expected) {
					if(multiLine && code >= 200 && code < 300) {
						broken = true;
					}
					throw Refused(lines[0]);
				}
				if(multiLine && code >= 200 && code < 300) {
					ReadData(lines, progress);
				}
				return lines;
			}
			finally {
				lock(syncRead) {
					nextRead++;
					Monitor.PulseAll(syncRead);
				}
			}
		}

		/// <summary>
		/// Reads lines up to the terminating ".", undoing dot-stuffing.
		/// </summary>
		private void ReadData(List<string> lines, ProgressHandler progress) {
			int bytes = 0;
			int nextProgress = ProgressInterval;
			for(;;) {
				string line = ReadLine();
				if(line.Length > 0 && line[0] == '.') {
					if(line.Length == 1) {
						break;
					}
					line = line.Substring(1);
				}
				lines.Add(line);
				bytes += line.Length + 2;
				if(progress != null && bytes >= nextProgress) {
					nextProgress = bytes + ProgressInterval;
					progress(lines, bytes);
				}
			}
			if(progress != null) {
				progress(lines, bytes);
			}
		}

		private void Write(string text) {
			byte[] data = Latin1.GetBytes(text);
			stream.Write(data, 0, data.Length);
		}

		private string ReadLine() {
			try {
				lineLen = 0;
				for(;;) {
					if(bufPos >= bufLen) {
						bufPos = 0;
						bufLen = stream.Read(buf, 0, buf.Length);
						if(bufLen <= 0) {
							bufLen = 0;
							throw new IOException("Connection closed by server");
						}
					}
					int end = Array.IndexOf(buf, (byte)'\n', bufPos, bufLen - bufPos);
					int stop = (end == -1) ? bufLen : end;
					if(lineLen + stop - bufPos > lineBuf.Length) {
						Array.Resize(ref lineBuf, Math.Max(lineBuf.Length * 2, lineLen + stop - bufPos));
					}
					Buffer.BlockCopy(buf, bufPos, lineBuf, lineLen, stop - bufPos);
					lineLen += stop - bufPos;
					bufPos = stop;
					if(end != -1) {
						bufPos = end + 1;
						if(lineLen > 0 && lineBuf[lineLen - 1] == '\r') {
							lineLen--;
						}
						return Latin1.GetString(lineBuf, 0, lineLen);
					}
				}
			}
			catch(AppException) {
				throw;
			}
			catch(Exception e) {
				throw Broken(e);
			}
		}

		private AppException Broken(Exception e) {
			broken = true;
			lock(syncRead) {
				Monitor.PulseAll(syncRead);
			}
			return new AppException(ErrorCode.ErrConnectionClosed, server.Name + ": " + e.Message);
		}

		/// <summary>
		/// Maps a refusal to the error callers handle: 400/503 as a lost connection, 480-482 as a
		/// failed login, anything else as a server error.
		/// </summary>
		private AppException Refused(string reply) {
			int code = GetCode(reply);
			if(code == 400 || code == 503 || code == -1) {
				broken = true;
				return new AppException(ErrorCode.ErrConnectionClosed, server.Name + ": " + reply);
			}
			if(code >= 480 && code <= 482) {
				broken = true;
				return new AppException(ErrorCode.ErrLoginFailed, server.Name + ": " + reply);
			}
			return new AppException(ErrorCode.ErrServer, server.Name + ": " + reply);
		}

		private void CountReceived(List<string> lines, DateTime start) {
			int bytes = 0;
			foreach(string line in lines) {
				bytes += line.Length + 2;
			}
			if(server.Flatrate) {
				Interlocked.Add(ref bytesFlatrate, bytes);
			}
			else if(server.NormalServer) {
				Interlocked.Add(ref bytesNormal, bytes);
			}
			double secs = Math.Max(0.001, (DateTime.Now - start).TotalSeconds);
			NewsServerList.Instance.UpdateSpeed(server.ID, bytes / secs, bytes);
		}
		#endregion

		#region Parsing
		private static int GetCode(string reply) {
			int code;
			if(reply == null || reply.Length < 3 || !int.TryParse(reply.Substring(0, 3), out code)) {
				return -1;
			}
			return code;
		}

		private static string FormatID(string messageID) {
			return messageID.StartsWith("<") ? messageID : "<" + messageID + ">";
		}

		private static long ParseLong(string[] f, int index) {
			long value = 0;
			if(index < f.Length) {
				long.TryParse(f[index].Trim(), out value);
			}
			return value;
		}

		private static string Join(List<string> lines) {
			lines.RemoveAt(0);
			return String.Join("\r\n", lines.ToArray());
		}

		private static string Recode(string text, Encoding encoding) {
			if(encoding == null) {
				return text;
			}
			return encoding.GetString(Latin1.GetBytes(text));
		}

		/// <summary>
		/// RFC 5322 date as XOVER gives it, e.g. "Tue, 2 Jan 2024 10:00:00 +0100 (CET)", in local
		/// time; MinValue if it can't be read.
		/// </summary>
		public static DateTime ParseDate(string date) {
			if(date == null) {
				return DateTime.MinValue;
			}
			int cut = date.IndexOf('(');
			if(cut != -1) {
				date = date.Substring(0, cut);
			}
			cut = date.IndexOf(',');
			string[] f = date.Substring(cut + 1).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if(f.Length < 4) {
				return DateTime.MinValue;
			}
			DateTime result;
			if(!DateTime.TryParseExact(f[0] + " " + f[1] + " " + f[2] + " " + f[3], new string[] { "d MMM yyyy H:m:s", "d MMM yyyy H:m", "d MMM yy H:m:s" },
				CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) {
				return DateTime.MinValue;
			}
			int zone = 0;
			if(f.Length > 4 && f[4].Length == 5 && (f[4][0] == '+' || f[4][0] == '-')) {
				int.TryParse(f[4].Substring(1), out zone);
				zone = (zone / 100 * 60 + zone % 100) * (f[4][0] == '-' ? -1 : 1);
			}
			return DateTime.SpecifyKind(result.AddMinutes(-zone), DateTimeKind.Utc).ToLocalTime();
		}
		#endregion
	}
}
