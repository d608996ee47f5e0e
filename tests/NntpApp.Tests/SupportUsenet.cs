using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NntpApp;
using NntpApp.nntp;
using NntpApp.task;
using NntpApp.util;
using NntpApp.nntp.config;
using NntpApp.nntp.scheduler;

/// <summary>
/// What the Usenet tests share: the backend stand-in and account of SupportBackend (paid, so
/// that downloads pass the account gate), the services the program starts, a download folder,
/// posting through NntpClient, and small yEnc/UU encoders.
/// </summary>
static class SupportUsenet
{
	public const string Group = "alt.binaries.test";
	public static string DownloadFolder;

	/// <summary>Called by each test, since other tests change the account and settings.</summary>
	public static void Start()
	{
		lock (typeof(SupportUsenet))
		{
			SupportBackend.Server.SetAccountPaid("testuser", true);
			SetAccount("testpass");
			DownloadFolder = Path.Combine(Program.CfgPath, "download");
			Directory.CreateDirectory(DownloadFolder); // as a folder the settings page picks
			AppConfig.Instance.SetDownloadFolder(DownloadFolder);
			NewsServerList.Instance.Init();
			NewsServerList.Instance.GetList(false, false, false);
			TaskDownloadScheduler.Instance.Init();
			DownloadHistory.Instance.Init();
		}
	}

	/// <summary>The account as the settings page saves it; open connections are dropped.</summary>
	public static void SetAccount(string password)
	{
		SupportBackend.SetAccount("testuser", password);
		NntpConnectionPool.Instance.Exit();
		NntpConnectionPool.Instance.Init();
	}

	/// <summary>Posts an article with a unique Message-ID and returns that ID.</summary>
	public static string Post(string subject, IEnumerable<string> body)
	{
		string id = "<" + Guid.NewGuid().ToString("N") + "@usenet.test>";
		List<string> lines = new List<string> { "From: Tester <tester@usenet.test>", "Newsgroups: " + Group,
			"Subject: " + subject, "Message-ID: " + id, "" };
		lines.AddRange(body);
		new NntpClient(NntpClient.Priority.High).PostMessage(Group, lines.ToArray());
		return id;
	}

	/// <summary>A file posted in yEnc parts of partSize bytes, as the spool builds it.</summary>
	public static Article PostYEnc(string tag, byte[] data, int partSize)
	{
		ArticleMultipart file = new ArticleMultipart();
		int total = (data.Length + partSize - 1) / partSize;
		file.TotalParts = total;
		file.Subject = tag + " \"" + tag + ".bin\" yEnc";
		file.Author = "Tester <tester@usenet.test>";
		file.Newsgroup = Group;
		for (int i = 0; i < total; i++)
		{
			int begin = i * partSize, end = Math.Min(data.Length, begin + partSize);
			string subject = file.Subject + " (" + (i + 1) + "/" + total + ")";
			Article part = new Article { Subject = subject, Author = file.Author, Newsgroup = Group, Size = end - begin };
			part.MessageID = Post(subject, YEnc(data, tag + ".bin", i + 1, total, begin, end, Crc32(data, begin, end)));
			file.Add(part, i + 1);
		}
		return file;
	}

	public static Article PostUu(string tag, byte[] data)
	{
		string subject = tag + " \"" + tag + ".uu\" (1/1)";
		Article a = new Article { Subject = subject, Author = "Tester <tester@usenet.test>", Newsgroup = Group, Size = data.Length };
		a.MessageID = Post(subject, Uu(data, tag + ".uu"));
		return a;
	}

	public static List<string> YEnc(byte[] data, string name, int part, int total, int begin, int end, uint crc)
	{
		List<string> lines = new List<string> { "=ybegin part=" + part + " total=" + total + " line=128 size=" + data.Length + " name=" + name,
			"=ypart begin=" + (begin + 1) + " end=" + end };
		StringBuilder sb = new StringBuilder();
		for (int i = begin; i < end; i++)
		{
			int c = (data[i] + 42) & 255;
			if (c == 0 || c == 10 || c == 13 || c == '=')
			{
				sb.Append('=');
				c = (c + 64) & 255;
			}
			sb.Append((char)c);
			if (sb.Length >= 128 || i == end - 1)
			{
				lines.Add(sb.ToString());
				sb.Length = 0;
			}
		}
		lines.Add("=yend size=" + (end - begin) + " part=" + part + " pcrc32=" + crc.ToString("x8"));
		return lines;
	}

	public static List<string> Uu(byte[] data, string name)
	{
		List<string> lines = new List<string> { "begin 644 " + name };
		for (int i = 0; i < data.Length; i += 45)
		{
			int n = Math.Min(45, data.Length - i);
			StringBuilder sb = new StringBuilder().Append((char)(32 + n));
			for (int j = i; j < i + n; j += 3)
			{
				int b = (data[j] << 16) | ((j + 1 < data.Length ? data[j + 1] : 0) << 8) | (j + 2 < data.Length ? data[j + 2] : 0);
				for (int k = 18; k >= 0; k -= 6)
					sb.Append((b >> k & 63) == 0 ? '`' : (char)(32 + (b >> k & 63)));
			}
			lines.Add(sb.ToString());
		}
		lines.Add("`");
		lines.Add("end");
		return lines;
	}

	public static uint Crc32(byte[] data, int begin, int end)
	{
		uint crc = 0xFFFFFFFF;
		for (int i = begin; i < end; i++)
		{
			crc ^= data[i];
			for (int k = 0; k < 8; k++)
				crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
		}
		return crc ^ 0xFFFFFFFF;
	}

	public static byte[] RandomBytes(int size, int seed)
	{
		byte[] data = new byte[size];
		new Random(seed).NextBytes(data);
		return data;
	}

	/// <summary>Runs the action and waits until the condition holds (at most a minute).</summary>
	public static void WaitFor(Func<bool> condition)
	{
		DateTime end = DateTime.Now.AddMinutes(1);
		while (!condition())
		{
			if (DateTime.Now > end)
				throw new TimeoutException();
			Thread.Sleep(100);
		}
	}
}

/// <summary>
/// A SOCKS5 proxy on a loopback port that answers CONNECT with a domain-name address and relays;
/// it can drop the first connections to the news server after the reply.
/// </summary>
class Socks5Listener
{
	TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	public List<string> Targets = new List<string>();
	public int Drop;

	public Socks5Listener()
	{
		listener.Start();
		new Thread(delegate ()
		{
			try
			{
				for (;;)
				{
					TcpClient c = listener.AcceptTcpClient();
					new Thread(delegate () { Serve(c); }) { IsBackground = true }.Start();
				}
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
	}

	public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

	public int NewsConnections { get { lock (Targets) return Targets.FindAll(t => t == "127.0.0.1:119").Count; } }

	public void Stop() { listener.Stop(); }

	void Serve(TcpClient client)
	{
		using (client)
		{
			NetworkStream s = client.GetStream();
			byte[] b = new byte[300];
			StreamUtil.ReadFully(s, b, 0, 2);
			StreamUtil.ReadFully(s, b, 0, b[1]);
			s.Write(new byte[] { 5, 0 }, 0, 2);
			StreamUtil.ReadFully(s, b, 0, 5);
			StreamUtil.ReadFully(s, b, 5, b[4] + 2);
			string host = Encoding.ASCII.GetString(b, 5, b[4]);
			int port = b[5 + b[4]] << 8 | b[6 + b[4]];
			lock (Targets) Targets.Add(host + ":" + port);
			byte[] reply = new byte[] { 5, 0, 0, 3, 9, (byte)'l', (byte)'o', (byte)'c', (byte)'a', (byte)'l', (byte)'h', (byte)'o', (byte)'s', (byte)'t', 0, 119 };
			s.Write(reply, 0, reply.Length);
			if (port == 119 && NewsConnections <= Drop)
				return;
			using (TcpClient server = new TcpClient(host, port))
			{
				NetworkStream t = server.GetStream();
				Thread up = new Thread(delegate () { try { s.CopyTo(t); } catch (Exception) { } server.Client.Shutdown(SocketShutdown.Send); }) { IsBackground = true };
				up.Start();
				try { t.CopyTo(s); } catch (Exception) { }
			}
		}
	}
}

/// <summary>The user interface as far as the Usenet jobs reach it: records what it is asked to show.</summary>
class RecordingCommands : AppCommands
{
	public Filegroup Shown;
	public string Opened;
	public override void ShowFilegroupFiles(string groupName, Filegroup thread, string title, FilegroupView view) { Shown = thread; }
	public override bool OpenFile(string path, bool inExternalApp, List<string> allFiles, List<Article> articles) { Opened = path; return true; }
	public override void ShowProviderInfo() { }
	public override void ShowFlatrateInfo() { }
	public override void ShowFlatrateNotAvailable() { }
	public override void ShowDownloadLimitInfo() { }
	public override void ShowAccountInvalidInfo() { }
	public override void RunUpdateCheck() { }
	public override void InstallSetup(string setupPath) { }
	public override string AskRarArchivePassword(out bool allowSubmitPassword) { allowSubmitPassword = false; return null; }
	public override void OpenNewsgroup(string groupname) { }
	public override void RunSchedulerAction(SchedulerAction action) { }
	public override void UpdateGUI() { }
	public override void ShowConfigForm(ConfigTarget target) { }
}
