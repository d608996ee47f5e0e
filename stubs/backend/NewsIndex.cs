// Part of the backend stand-in (see BackendServer.cs): the file and file group index it builds
// from the overview (XOVER) of the news server it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using NntpApp.nntp;
using NntpApp.nntp.codec;
using NntpApp.util;

namespace NntpApp.Stubs.Backend
{
	class Part
	{
		public int Num;
		public string MessageID;
		public int Size;
	}

	class NFile
	{
		public long ID;
		public NGroup Group;
		public string Subject, Author;
		public DateTime Date;
		public int Total;
		public SortedDictionary<int, Part> Parts = new SortedDictionary<int, Part>();
		public FGroup Filegroup;
		public bool Deleted;

		public long Size
		{
			get { long s = 0; foreach (Part p in Parts.Values) s += p.Size; return s; }
		}
		public bool Complete { get { return Parts.Count >= Total; } }
		public string FileName { get { return NntpUtil.GetFilenameFromSubject(Subject); } }
	}

	class FGroup
	{
		public long ID;
		public NGroup Group;
		public string Title, User;
		public List<NFile> Files = new List<NFile>();
		public QGram QGram;
		public bool Deleted;

		public List<NFile> Live { get { return Files.FindAll(f => !f.Deleted); } }
		public DateTime FirstDate { get { return Live.Count > 0 ? Live[0].Date : DateTime.MinValue; } }
		public DateTime LastDate { get { return Live.Count > 0 ? Live[Live.Count - 1].Date : DateTime.MinValue; } }
	}

	class NGroup
	{
		public string Name;
		public long Last;
		public Dictionary<string, NFile> FileByKey = new Dictionary<string, NFile>();
		public List<NFile> Files = new List<NFile>();
		public List<FGroup> Filegroups = new List<FGroup>();
	}

	/// <summary>
	/// Parts are joined into files and files into file groups as the program does it for the
	/// headers it reads itself (SpoolMaintenance): the part counter "(n/m)" at the end, the
	/// subject without it (CleanupArticleSubject), and file groups of one poster whose subjects
	/// without file names and counters are alike (SpoolMaintenance.GetQGram).
	/// </summary>
	class NewsIndex
	{
		static readonly Regex Counter = new Regex(@"\((\d+)/(\d+)\)\s*$");
		static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

		readonly string host;
		readonly int port;
		long nextID = 1;
		public readonly Dictionary<string, NGroup> Groups = new Dictionary<string, NGroup>();
		public readonly Dictionary<long, NFile> Files = new Dictionary<long, NFile>();
		public readonly Dictionary<long, FGroup> Filegroups = new Dictionary<long, FGroup>();

		public NewsIndex(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

		/// <summary>
		/// Reads the overview lines posted since the last call; null reads every group.
		/// </summary>
		public void Refresh(IEnumerable<string> groups)
		{
			using (Nntp nntp = new Nntp(host, port))
			{
				if (groups == null)
				{
					List<string> all = new List<string>();
					foreach (string line in nntp.Command("LIST ACTIVE", true))
						all.Add(line.Split(' ')[0]);
					groups = all;
				}
				foreach (string name in groups)
					Refresh(nntp, name);
			}
		}

		void Refresh(Nntp nntp, string name)
		{
			NGroup g;
			if (!Groups.TryGetValue(name, out g))
			{
				g = new NGroup();
				g.Name = name;
				Groups[name] = g;
			}
			string[] reply = nntp.Command("GROUP " + name, false)[0].Split(' ');
			if (reply[0] != "211" || reply[1] == "0") return;
			long last = long.Parse(reply[3]);
			if (last <= g.Last) return;
			long from = Math.Max(long.Parse(reply[2]), g.Last + 1);
			// Only what the overview lists counts as read, as the server may list new articles a
			// moment after counting them.
			foreach (string line in nntp.Command("XOVER " + from + "-" + last, true))
			{
				string[] f = line.Split('\t');
				if (f.Length < 7) continue;
				Add(g, f[1], f[2], f[3], f[4], StringUtil.ToInt(f[6], 0));
				g.Last = Math.Max(g.Last, StringUtil.ToLong(f[0], 0));
			}
		}

		void Add(NGroup g, string subject, string author, string date, string messageID, int size)
		{
			Match m = Counter.Match(subject);
			int total = m.Success ? int.Parse(m.Groups[2].Value) : 1;
			int num = m.Success ? int.Parse(m.Groups[1].Value) : 1;
			if (total <= 1 || num < 1 || num > total)
			{
				total = num = 1;
				subject += "\n" + messageID;
			}
			string key = author + "\n" + CleanupArticleSubject.Filter(subject);
			NFile file;
			if (!g.FileByKey.TryGetValue(key, out file))
			{
				file = new NFile();
				file.ID = nextID++;
				file.Group = g;
				file.Subject = CleanupArticleSubject.Filter(subject.Split('\n')[0]);
				file.Author = author;
				file.Date = NntpProtocol.ParseDate(date);
				file.Total = total;
				g.FileByKey[key] = file;
				g.Files.Add(file);
				Files[file.ID] = file;
				AddToFilegroup(g, file);
			}
			Part p = new Part();
			p.Num = num;
			p.MessageID = messageID;
			p.Size = size;
			file.Parts[num] = p;
		}

		void AddToFilegroup(NGroup g, NFile file)
		{
			QGram q = SpoolMaintenance.GetQGram(g.Name, file.Subject, file.Author);
			FGroup fg = g.Filegroups.Find(x => !x.Deleted && x.User == file.Author && x.QGram != null && q.Equals(x.QGram, 1) > 0);
			if (fg == null)
			{
				fg = NewFilegroup(g, file.Subject, file.Author);
				fg.QGram = q;
			}
			fg.Files.Add(file);
			file.Filegroup = fg;
		}

		public FGroup NewFilegroup(NGroup g, string title, string user)
		{
			FGroup fg = new FGroup();
			fg.ID = nextID++;
			fg.Group = g;
			fg.Title = title;
			fg.User = user;
			g.Filegroups.Add(fg);
			Filegroups[fg.ID] = fg;
			return fg;
		}

		/// <summary>
		/// The file's parts fetched from the news server and decoded by the program's decoders;
		/// text without an encoding is taken as it is.
		/// </summary>
		public byte[] Fetch(NFile file)
		{
			MemoryStream result = new MemoryStream();
			using (Nntp nntp = new Nntp(host, port))
			{
				foreach (Part p in file.Parts.Values)
				{
					string[] lines = nntp.Command("BODY " + p.MessageID, true);
					DecoderFileInfo info = new DecoderFileInfo();
					NntpApp.nntp.codec.Decoder decoder = NntpApp.nntp.codec.Decoder.FindDecoder(lines, info);
					if (decoder != null)
					{
						decoder.Decode(info, result);
					}
					else
					{
						byte[] text = Latin1.GetBytes(string.Join("\r\n", lines) + "\r\n");
						result.Write(text, 0, text.Length);
					}
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// A reading NNTP connection: one command at a time, multi-line replies unstuffed.
		/// </summary>
		class Nntp : IDisposable
		{
			TcpClient client;
			StreamReader reader;
			Stream stream;

			public Nntp(string host, int port)
			{
				client = new TcpClient(host, port);
				stream = client.GetStream();
				reader = new StreamReader(stream, Latin1);
				reader.ReadLine();
				Command("MODE READER", false);
			}

			public string[] Command(string command, bool multiline)
			{
				byte[] b = Latin1.GetBytes(command + "\r\n");
				stream.Write(b, 0, b.Length);
				string status = reader.ReadLine();
				if (!multiline) return new string[] { status };
				if (!status.StartsWith("2")) throw new IOException(command + ": " + status);
				List<string> lines = new List<string>();
				for (string line = reader.ReadLine(); line != "."; line = reader.ReadLine())
				{
					if (line == null) throw new EndOfStreamException();
					lines.Add(line.StartsWith("..") ? line.Substring(1) : line);
				}
				return lines.ToArray();
			}

			public void Dispose()
			{
				try
				{
					Command("QUIT", false);
				}
				catch (Exception)
				{
				}
				client.Close();
			}
		}
	}
}
