using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using NntpApp;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.Stubs.Backend;

/// <summary>
/// For the backend tests: one backend stand-in on a loopback port for the whole run, the program
/// pointed at it by ZALRADOR_BACKEND as a run would be, a temporary config folder, and articles
/// posted to the local news server (inn2).
/// </summary>
static class SupportBackend
{
	public const string NntpHost = "127.0.0.1";
	public const int NntpPort = 119;
	static BackendServer server;

	public static BackendServer Server
	{
		get
		{
			lock (typeof(SupportBackend))
			{
				if (server == null)
				{
					if (Program.CfgPath == null)
					{
						Program.CfgPath = Path.Combine(Path.GetTempPath(), "zalrador-tests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
						Directory.CreateDirectory(Program.CfgPath);
					}
					if (PlatformSpecific.Instance == null) PlatformSpecific.Instance = new PlatformSpecificLinux();
					if (Partner.Instance == null) ZalraDorPartner.InitPartner(Settings.PartnerType, Settings.PartnerID);
					server = new BackendServer(NntpHost, NntpPort);
					server.Start();
					Environment.SetEnvironmentVariable(ZalraDorSettings.BackendVariable, "127.0.0.1:" + server.Port);
					AppEvents.GetRpcServerForType = ZalraDorSettings.GetRpcServerForType;
				}
				return server;
			}
		}
	}

	/// <summary>
	/// Stores an account the way the account settings page does (ConfigTabServer.CfgSave).
	/// </summary>
	public static void SetAccount(string login, string password)
	{
		AppConfig.Instance.SetLogin(login);
		PlatformSpecific.Instance.SetUser(password);
		AppConfig.Instance.Save();
	}

	/// <summary>
	/// Runs with the given account configured and puts the one before back, since the other
	/// tests share the configuration.
	/// </summary>
	public static void WithAccount(string login, bool paid, Action run)
	{
		Server.SetAccountPaid(login, paid);
		string oldLogin = AppConfig.Instance.GetLogin();
		string oldPassword = PlatformSpecific.Instance.GetUser();
		SetAccount(login, "testpass");
		try
		{
			run();
		}
		finally
		{
			SetAccount(oldLogin, oldPassword);
		}
	}

	/// <summary>
	/// Asks again for up to 10 s until the answer is as wanted, because the news server lists
	/// new articles in its overview a moment after taking them.
	/// </summary>
	public static T Until<T>(Func<T> get, Predicate<T> wanted)
	{
		T result = get();
		for (int i = 0; i < 50 && !wanted(result); i++)
		{
			System.Threading.Thread.Sleep(200);
			result = get();
		}
		return result;
	}

	/// <summary>
	/// Letters only, because file groups are told apart by the letters of their subjects.
	/// </summary>
	public static string Unique(string prefix)
	{
		StringBuilder sb = new StringBuilder(prefix);
		foreach (char c in Guid.NewGuid().ToString("N").Substring(0, 12))
			sb.Append(char.IsDigit(c) ? (char)('g' + c - '0') : c);
		return sb.ToString();
	}

	/// <summary>
	/// Posts data as a yEnc file in parts of partSize bytes, one article per part, with the
	/// usual subject: title [n/m] - "name" yEnc (i/k), by a poster named after the title (file
	/// groups are per poster). Returns the Message-IDs.
	/// </summary>
	public static List<string> PostFile(string group, string title, int fileNum, int fileCount, string name, byte[] data, int partSize)
	{
		List<string> ids = new List<string>();
		int parts = Math.Max(1, (data.Length + partSize - 1) / partSize);
		for (int p = 1; p <= parts; p++)
		{
			int begin = (p - 1) * partSize;
			int len = Math.Min(partSize, data.Length - begin);
			List<string> body = new List<string>();
			body.Add("=ybegin part=" + p + " total=" + parts + " line=128 size=" + data.Length + " name=" + name);
			body.Add("=ypart begin=" + (begin + 1) + " end=" + (begin + len));
			StringBuilder line = new StringBuilder();
			for (int i = begin; i < begin + len; i++)
			{
				int c = (data[i] + 42) & 0xff;
				if (c == 0 || c == 10 || c == 13 || c == '=' || (c == '.' && line.Length == 0))
				{
					line.Append('=');
					c = (c + 64) & 0xff;
				}
				line.Append((char)c);
				if (line.Length >= 128)
				{
					body.Add(line.ToString());
					line.Length = 0;
				}
			}
			if (line.Length > 0) body.Add(line.ToString());
			body.Add("=yend size=" + len + " part=" + p + " pcrc32=" + Crc32(data, begin, len).ToString("x8"));
			string subject = title + " [" + fileNum + "/" + fileCount + "] - \"" + name + "\" yEnc (" + p + "/" + parts + ")";
			ids.Add(Post(group, title + " <tests@backend-tests.invalid>", subject, body));
		}
		return ids;
	}

	public static string Post(string group, string from, string subject, List<string> body)
	{
		string id = "<" + Guid.NewGuid().ToString("N") + "@backend-tests.invalid>";
		Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
		using (TcpClient client = new TcpClient(NntpHost, NntpPort))
		{
			Stream stream = client.GetStream();
			StreamReader reader = new StreamReader(stream, latin1);
			Action<string, string> command = (text, expect) => {
				byte[] b = latin1.GetBytes(text + "\r\n");
				stream.Write(b, 0, b.Length);
				string reply = reader.ReadLine();
				if (!reply.StartsWith(expect)) throw new IOException(reply);
			};
			reader.ReadLine();
			command("MODE READER", "2");
			command("POST", "340");
			StringBuilder article = new StringBuilder();
			article.Append("From: " + from + "\r\nNewsgroups: " + group + "\r\nSubject: " + subject
				+ "\r\nMessage-ID: " + id + "\r\n\r\n");
			foreach (string line in body)
				article.Append(line.StartsWith(".") ? "." + line : line).Append("\r\n");
			article.Append(".");
			command(article.ToString(), "240");
		}
		return id;
	}

	static uint Crc32(byte[] data, int off, int len)
	{
		uint crc = 0xffffffff;
		for (int i = off; i < off + len; i++)
		{
			crc ^= data[i];
			for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xedb88320 & (uint)-(int)(crc & 1));
		}
		return ~crc;
	}
}
