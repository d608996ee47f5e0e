using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using NntpApp;
using NntpApp.nntp;
using NntpApp.nntp.autodl;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.util;
using Xunit;

/// <summary>
/// The web GUI, served by the program's core started as ProgramWindows.Main starts it without a
/// window (PlatformSpecificLinux, AppEventsWindows.Init) in its own AppDomain, fetched over HTTP;
/// searches and downloads go through the backend stand-in and inn2.
/// </summary>
[Collection("global")]
public class WebTests
{
	static int port;

	[Fact]
	public void WebGuiSearchesBrowsesQueuesAndPauses()
	{
		SupportUsenet.Start();
		string tag = SupportBackend.Unique("Web");
		SupportBackend.PostFile(SupportUsenet.Group, tag, 1, 2, tag + ".bin", new byte[3000], 2000);
		SupportBackend.PostFile(SupportUsenet.Group, tag, 2, 2, tag + ".nfo", Encoding.ASCII.GetBytes("nfo of " + tag), 2000);
		string cfg = Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N"));
		string downloads = Path.Combine(cfg, "dl");
		Directory.CreateDirectory(downloads);
		port = FreePort();

		AppDomain domain = AppDomain.CreateDomain("web-" + Guid.NewGuid().ToString("N"), null, AppDomain.CurrentDomain.SetupInformation);
		try
		{
			domain.SetData("arg", cfg + "|" + port + "|" + downloads);
			domain.DoCallBack(Start);

			Assert.Contains("name=\"do_search\"", Get("/", 200));
			Assert.Contains("Location: /search?q=a%26b&category=&type=filegroup", Get("/?q=a%26b", 302));
			string found = SupportBackend.Until(() => Get("/search?q=" + tag + "&search", 200), page => page.Contains(tag));
			string fg = Regex.Match(found, "/filegroup/(\\d+)").Groups[1].Value;
			string files = SupportBackend.Until(() => Get("/filegroup/" + fg, 200), page => page.Contains(tag + ".nfo"));
			string id = Regex.Match(files, "name=\"ID\" id=\"(\\d+)\"[^&]*&quot;" + tag + ".bin").Groups[1].Value;
			Assert.Contains("id=\"" + id + "\"", Get("/search?type=file&q=" + tag + "&search", 200));
			Assert.Contains("nfo of " + tag, Get("/filegroup/" + fg + "?view=info", 200));
			// a comment as the window's chat makes it: text with the file group's link
			ChatUtil.SetNickname(SupportBackend.Unique("w").Substring(0, 8));
			using (RpcClient chat = RpcClient.Chat())
				chat.ChatSendMessage("comment of " + tag + " " + ZalraDorLink.NewThreadLink(long.Parse(fg), false));
			Assert.Contains("comment of " + tag, Get("/filegroup/" + fg + "?view=comments", 200));
			Get("/settings?theme=2&save", 302);
			Assert.Contains("/res/2/style.css", Get("/chat", 200));
			Assert.Contains(tag, Get("/newsgroup/" + SupportUsenet.Group + "?view=new_filegroups", 200));

			Assert.Contains("Location: /transferlist", Get("/cmd/pause_on?r=%2Ftransferlist", 302));
			Get("/cmd/article.download?ID=" + id + "&r=%2Ftransferlist", 302);
			string queue = Get("/transferlist", 200);
			Assert.Contains(tag, queue);
			Assert.Contains("/cmd/pause_off", queue);
			Get("/cmd/pause_off?r=%2F", 302);
			SupportBackend.Until(() => Directory.GetFiles(downloads, tag + ".bin", SearchOption.AllDirectories), f => f.Length == 1);
			domain.SetData("file", Directory.GetFiles(downloads, tag + ".bin", SearchOption.AllDirectories)[0]);
			domain.DoCallBack(AddToAutoDownload);
			Assert.Contains(tag, Get("/wizard", 200));

			// the Web settings page's save: a new port, then AppEvents.FireWebserverSettingsChanged
			domain.SetData("port", port = FreePort());
			domain.DoCallBack(ChangePort);
			Get("/res/1/unknown.css", 404);
		}
		finally
		{
			// neither unloaded nor its threads aborted: Mono 6.8 crashes aborting threads of another domain
			domain.DoCallBack(Exit);
		}
	}

	static int FreePort()
	{
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int p = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		return p;
	}

	static string Get(string path, int status)
	{
		using (TcpClient client = new TcpClient("127.0.0.1", port))
		{
			Stream stream = client.GetStream();
			byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.0\r\nHost: localhost\r\n\r\n");
			stream.Write(request, 0, request.Length);
			string response = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
			Assert.True(response.StartsWith("HTTP/1.1 " + status + " "), response);
			return response;
		}
	}

	/// <summary>
	/// ProgramWindows.Main's steps where DetectLinux() finds the marker, with the test's config
	/// folder, web port (the Web settings page's value), download folder and account.
	/// </summary>
	static void Start()
	{
		string[] args = ((string)AppDomain.CurrentDomain.GetData("arg")).Split('|');
		AppEventsWindows.InitSetupConfig("");
		Program.AppPath = Application.StartupPath;
		Program.CfgPath = args[0];
		PlatformSpecific.Instance = new PlatformSpecificLinux();
		AppEventsWindows.InitMainConfig("");
		AppConfig.Instance.SetWebserverPort(int.Parse(args[1]));
		AppConfig.Instance.SetDownloadFolder(args[2]);
		SupportBackend.SetAccount("testuser", "testpass");
		AppEventsWindows.Init();
	}

	/// <summary>
	/// The downloaded file handed to the auto-download engine, as its loaders do.
	/// </summary>
	static void AddToAutoDownload()
	{
		string file = (string)AppDomain.CurrentDomain.GetData("file");
		AutoDownloadManager.Instance.AddTask(file, 0, Path.GetFileNameWithoutExtension(file), false);
	}

	static void ChangePort()
	{
		AppConfig.Instance.SetWebserverPort((int)AppDomain.CurrentDomain.GetData("port"));
		AppEvents.FireWebserverSettingsChanged();
	}

	static void Exit()
	{
		AppEventsWindows.Exit();
	}
}
