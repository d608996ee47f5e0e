/*
 * Runs the download path end to end against the local news server. Each test posts through
 * SupportUsenet, refreshes headers into the spool, queues TaskDownload jobs and waits on AppEvents
 * for the finished files or failures. A single lazily built Posted instance holds the 3-part yEnc
 * file and the UU file, so every test that reads those files shares one posting. Tests that change
 * shared state (account, proxy, MaxConnections, the pause flag, AppCommands.Instance, event
 * handlers) restore it in finally blocks, and they call SetAccount after each change so the
 * connection pool reconnects with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NntpApp;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.codec;
using NntpApp.nntp.newzbin;
using NntpApp.nntp.proxy;
using NntpApp.task;
using NntpApp.util;
using Xunit;

/// <summary>
/// The Usenet jobs against inn2 on 127.0.0.1:119: header download, download queue, NZB,
/// errors, proxy; then the rules they rest on.
/// </summary>
[Collection("global")]
public class UsenetTests
{
	/// <summary>A 3-part yEnc file and a UU file, posted once for the tests that download them.</summary>
	public class Posted
	{
		/// <summary>
		/// The tag is letters only and unique to each run, so a search of the group summary for it
		/// finds only this run's files.
		/// </summary>
		public string Tag = SupportBackend.Unique("usenet");
		public byte[] YData = SupportUsenet.RandomBytes(250000, 1);
		public byte[] UData = SupportUsenet.RandomBytes(20000, 2);
		public Article YFile, UFile;

		public Posted()
		{
			// Start runs first so that the NntpClient doing the posting has the test account and a
			// fresh pool.
			SupportUsenet.Start();
			// 250000 bytes in 100000-byte parts gives (250000 + 99999) / 100000 = 3 parts of
			// 100000, 100000 and 50000 bytes.
			YFile = SupportUsenet.PostYEnc(Tag, YData, 100000);
			UFile = SupportUsenet.PostUu(Tag, UData);
		}
	}

	/// <summary>
	/// Built on first use by whichever test arrives first, then kept for the rest of the run.
	/// </summary>
	static readonly Lazy<Posted> posted = new Lazy<Posted>(() => new Posted());

	/// <summary>Queues the articles as the article commands do and waits for the files.</summary>
	static Dictionary<string, string> Download(Filegroup fg, List<Article> articles, bool force)
	{
		Dictionary<string, string> files = new Dictionary<string, string>();
		// Files are keyed by name, and the wait ends at one file per queued article. The multipart
		// yEnc article counts as a single file.
		FileDownloadedHandler handler = delegate (string path) { lock (files) files[Path.GetFileName(path)] = path; };
		AppEvents.FileDownloaded += handler;
		try
		{
			new TaskDownload(fg.Newsgroup, fg.MessageID, fg.Title, articles, force).Run();
			SupportUsenet.WaitFor(() => { lock (files) return files.Count == articles.Count; });
		}
		finally
		{
			AppEvents.FileDownloaded -= handler;
		}
		return files;
	}

	[Fact]
	public void HeadersOfPostedFilesAreDownloadedIntoTheDownloadFolder()
	{
		Posted p = posted.Value;
		SupportUsenet.Start();
		Filegroup fg = null;
		List<Article> articles = null;
		// updated until inn2's overview lists both files
		SupportUsenet.WaitFor(() =>
		{
			// Each round starts a header update and waits for it to go idle. The outer wait
			// repeats the round until the overview lists both the yEnc and the UU article in the
			// thread.
			SpoolMaintenance.CheckUpdate(SupportUsenet.Group, true);
			SupportUsenet.WaitFor(() => SpoolMaintenance.GetCurrentUpdateTask(SupportUsenet.Group) == HeaderUpdateCommand.Idle);
			fg = SpoolFile.Instance.LoadGroupSummary(SupportUsenet.Group, false).Threads.SingleOrDefault(t => t.Title.Contains(p.Tag));
			articles = fg == null ? null : SpoolFile.Instance.GetThreadArticles(SupportUsenet.Group, fg);
			return articles != null && articles.Count == 2;
		});
		Assert.Equal(3, articles.Single(a => a.IsMultipart()).CountParts());

		Dictionary<string, string> files = Download(fg, articles, false);

		Assert.Equal(p.YData, File.ReadAllBytes(files[p.Tag + ".bin"]));
		Assert.Equal(p.UData, File.ReadAllBytes(files[p.Tag + ".uu"]));
		Assert.StartsWith(SupportUsenet.DownloadFolder, files[p.Tag + ".bin"]);
		Assert.Subset(new HashSet<string>(DownloadHistory.Instance.GetAllFiles(false)), new HashSet<string>(files.Values));
		Assert.Equal(ViewState.Download, articles[0].GetState());
	}

	[Fact]
	public void NzbWrittenForPostedFilesDownloadsThemAgain()
	{
		Posted p = posted.Value;
		SupportUsenet.Start();
		string nzb = Path.Combine(Program.CfgPath, p.Tag + ".nzb");
		List<NewzbinFile.NFile> list = new List<NewzbinFile.NFile> { NewzbinUtil.Convert(p.YFile, SupportUsenet.Group), NewzbinUtil.Convert(p.UFile, SupportUsenet.Group) };
		new NewzbinFileCreate().Export(list, nzb);

		NewzbinFile read = new NewzbinFile();
		read.Load(nzb);
		AppCommands old = AppCommands.Instance;
		RecordingCommands ui = new RecordingCommands();
		// RecordingCommands stands in for the UI, so the import's ShowFilegroupFiles call leaves
		// the filegroup in Shown. The old instance is put back even if the import throws.
		AppCommands.Instance = ui;
		try
		{
			NewzbinUtil.ImportNewzbinFiles(read.Files, nzb);
		}
		finally
		{
			AppCommands.Instance = old;
		}
		Filegroup shown = ui.Shown;
		Assert.Equal(3, shown.Articles[0].CountParts());

		Dictionary<string, string> files = Download(shown, shown.Articles, true);

		Assert.Equal(p.YData, File.ReadAllBytes(files.Single(f => f.Key.EndsWith(".bin")).Value));
		Assert.Equal(p.UData, File.ReadAllBytes(files.Single(f => f.Key.EndsWith(".uu")).Value));
	}

	[Fact]
	public void BadPasswordAndMissingArticleEndAsErrors()
	{
		SupportUsenet.Start();
		// SetAccount drops the pooled connections, so the next request logs in with the wrong
		// password and fails with ErrLoginFailed.
		SupportUsenet.SetAccount("wrong");
		try
		{
			AppException e = Assert.Throws<AppException>(() => new NntpClient(NntpClient.Priority.High).GetGroupInfo(SupportUsenet.Group));
			Assert.Equal(ErrorCode.ErrLoginFailed, e.Code);
		}
		finally
		{
			SupportUsenet.SetAccount("testpass");
		}

		// This random Message-ID cannot exist on the server, and 430 is the NNTP reply for an
		// unknown article.
		Article missing = new Article { MessageID = "<" + Guid.NewGuid().ToString("N") + "@missing.test>", Subject = "missing", Author = "x", Size = 1000 };
		TaskDownload failed = null;
		FailedDownloadHandler handler = delegate (TaskDownload t) { failed = t; };
		AppEvents.FailedDownload += handler;
		try
		{
			new TaskDownload(SupportUsenet.Group, missing.MessageID, "missing", new List<Article> { missing }, false).Run();
			SupportUsenet.WaitFor(() => failed != null);
		}
		finally
		{
			AppEvents.FailedDownload -= handler;
		}
		Assert.Same(missing, failed.GetArticle());
		Assert.Contains("430", failed.Error);
		Assert.Equal(ViewState.Error, missing.GetState());
	}

	[Fact]
	public void ProxySettingIsUsedByTheConnection()
	{
		SupportUsenet.Start();
		Socks5Listener proxy = new Socks5Listener();
		ProxyConfig cfg = AppConfig.Instance.ProxyConfig;
		try
		{
			cfg.ProxyType = ProxyType.SOCKS5;
			cfg.ProxyServer = "127.0.0.1";
			cfg.ProxyPort = proxy.Port;
			AppConfig.Instance.SaveProxyConfig();
			// Rebuilding the pool after the proxy change routes the next connection through the
			// SOCKS5 listener. Exactly one news connection through it shows that the proxy was
			// used.
			SupportUsenet.SetAccount("testpass");

			NntpProtocol.GroupInfo info = new NntpClient(NntpClient.Priority.High).GetGroupInfo(SupportUsenet.Group);

			Assert.Equal(SupportUsenet.Group, info.Name);
			Assert.Equal(1, proxy.NewsConnections);
		}
		finally
		{
			cfg.ProxyType = ProxyType.NONE;
			AppConfig.Instance.SaveProxyConfig();
			SupportUsenet.SetAccount("testpass");
			proxy.Stop();
		}
	}

	[Fact]
	public void MessageWrittenInTheComposeFormIsPosted()
	{
		SupportUsenet.Start();
		string subject = SupportBackend.Unique("compose");
		// The body contains a line that starts with a dot. It comes back unchanged only if it is
		// dot-stuffed on posting and unstuffed on reading.
		WriteMessageForm form = new WriteMessageForm("alt.test", subject, null);
		form.Show();
		form.Controls["textFrom"].Text = "Tester <tester@usenet.test>";
		form.Controls["textBody"].Text = "Hello\r\n.dot line";
		((System.Windows.Forms.Button)form.Controls["buttonSend"]).PerformClick();
		// DoEvents pumps the form's message loop during the wait, and a disposed form marks the
		// end of sending.
		SupportUsenet.WaitFor(() => { System.Windows.Forms.Application.DoEvents(); return form.IsDisposed; });

		NntpClient client = new NntpClient(NntpClient.Priority.High);
		NntpProtocol.GroupInfo info = client.GetGroupInfo("alt.test");
		// Only the last 21 article numbers are scanned, clamped at First. For example, First 1 and
		// Last 50 give "30-50", while First 45 and Last 50 give "45-50".
		NntpProtocol.MessageInfo posted = client.GetOverviewAsList("alt.test", Math.Max(info.First, info.Last - 20) + "-" + info.Last, null).Single(m => m.Subject == subject);
		Assert.EndsWith("Hello\r\n.dot line", client.GetArticleComplete("alt.test", posted.MessageID, false));
	}

	[Fact]
	public void DecoderIsChosenByTheFormatOfTheLines()
	{
		byte[] data = SupportUsenet.RandomBytes(100, 3);
		Func<IEnumerable<string>, Decoder> find = lines => Decoder.FindDecoder(lines.ToArray(), new DecoderFileInfo());
		Assert.IsType<YEnc>(find(SupportUsenet.YEnc(data, "a.bin", 1, 1, 0, 100, SupportUsenet.Crc32(data, 0, 100))));
		Assert.IsType<Uudecode>(find(SupportUsenet.Uu(data, "a.bin")));
		Assert.IsType<MimeDecoder>(find(new[] { "--b", "Content-Type: image/jpeg; name=\"a.jpg\"", "Content-Transfer-Encoding: base64", "", "QUJD", "--b--" }));
		Assert.IsType<BNews>(find(new[] { "<<BPST File=[a.bin] Size=40 !BPST>>" }));
		// A line starting with "begin" but without the mode and name of a UU header selects no
		// decoder.
		Assert.Null(find(new[] { "begin here", "just a message" }));

		MemoryStream ms = new MemoryStream();
		DecoderFileInfo info = new DecoderFileInfo();
		Decoder uu = Decoder.FindDecoder(SupportUsenet.Uu(data, "a.bin").ToArray(), info);
		uu.Decode(info, ms);
		Assert.Equal(data, ms.ToArray());
		Assert.Equal("a.bin", info.FileName);
	}

	[Fact]
	public void YEncPartWithWrongCrcIsADecoderError()
	{
		byte[] data = SupportUsenet.RandomBytes(1000, 4);
		// Part 2 of 3 covers bytes 500 to 999. XOR 1 flips the lowest CRC bit, so the check fails.
		List<string> lines = SupportUsenet.YEnc(data, "a.bin", 2, 3, 500, 1000, SupportUsenet.Crc32(data, 500, 1000) ^ 1);
		DecoderFileInfo info = new DecoderFileInfo();
		Decoder yenc = Decoder.FindDecoder(lines.ToArray(), info);
		MemoryStream ms = new MemoryStream();

		AppException e = Assert.Throws<AppException>(() => yenc.Decode(info, ms));

		Assert.Equal(ErrorCode.ErrDecoder, e.Code);
		// The error is raised after decoding: PartBegin holds the 1-based begin 501, and the
		// stream already holds all 500 bytes.
		Assert.Equal(501, info.PartBegin);
		Assert.Equal(data.Skip(500).ToArray(), ms.ToArray());
	}

	[Fact]
	public void PipelinedRequestsShareAConnectionAndADroppedOneIsRetried()
	{
		Posted p = posted.Value;
		SupportUsenet.Start();
		int max = Settings.MaxConnections;
		Settings.MaxConnections = 1;
		try
		{
			SupportUsenet.SetAccount("testpass");
			NewsServer server = NewsServerList.Instance.GetList(false, false, false)[0];
			NntpProtocol first = NntpConnectionPool.Instance.GetConnection(server, NntpClient.Priority.Normal, 0, true);
			NntpProtocol second = NntpConnectionPool.Instance.GetConnection(server, NntpClient.Priority.Normal, 0, true);
			// With one connection allowed and pipelining requested, both calls return the same
			// NntpProtocol. Two threads then send requests on it at once, and each must get back
			// its own article.
			Assert.Same(first, second);
			string[] a = null, b = null;
			Thread t = new Thread(() => a = first.GetArticleLinesPipeline(SupportUsenet.Group, p.YFile.GetPart(1).MessageID, null));
			t.Start();
			b = second.GetArticleLinesPipeline(SupportUsenet.Group, p.UFile.MessageID, null);
			t.Join();
			NntpConnectionPool.Instance.ReleaseConnection(first, true);
			NntpConnectionPool.Instance.ReleaseConnection(second, true);
			Assert.Contains("=ybegin part=1 total=3 line=128 size=250000 name=" + p.Tag + ".bin", a);
			Assert.Contains("begin 644 " + p.Tag + ".uu", b);
		}
		finally
		{
			Settings.MaxConnections = max;
		}

		// Drop = 1 makes the listener close the first news connection right after its SOCKS reply.
		// The header still arrives over a second connection, which shows the client retried.
		Socks5Listener proxy = new Socks5Listener { Drop = 1 };
		ProxyConfig cfg = AppConfig.Instance.ProxyConfig;
		try
		{
			cfg.ProxyType = ProxyType.Socks5;
			cfg.ProxyServer = "127.0.0.1";
			cfg.ProxyPort = proxy.Port;
			SupportUsenet.SetAccount("testpass");

			string header = new NntpClient(NntpClient.Priority.High).GetArticleHeader(SupportUsenet.Group, p.UFile.MessageID, false);

			Assert.Contains("Message-ID: " + p.UFile.MessageID, header);
			Assert.Equal(2, proxy.NewsConnections);
		}
		finally
		{
			cfg.ProxyType = ProxyType.None;
			SupportUsenet.SetAccount("testpass");
			proxy.Stop();
		}
	}

	[Fact]
	public void QueueRunsInPriorityOrderAndWaitsWhilePaused()
	{
		SupportUsenet.Start();
		string tag = SupportBackend.Unique("prio");
		List<Article> articles = new List<Article>();
		for (int i = 0; i < 3; i++)
		{
			byte[] data = SupportUsenet.RandomBytes(3000, 10 + i);
			articles.Add(SupportUsenet.PostYEnc(tag + i, data, 3000));
		}
		List<string> order = new List<string>();
		FileDownloadedHandler handler = delegate (string path) { lock (order) order.Add(Path.GetFileName(path)); };
		int max = Settings.MaxConnections;
		Settings.MaxConnections = 1;
		AppEvents.FileDownloaded += handler;
		AppEvents.SetPauseDownloads(true);
		try
		{
			List<Task> queued = null;
			TaskManager.TaskCreatedListHandler created = list => queued = list;
			TaskManager.Instance.TaskCreatedList += created;
			new TaskDownload(SupportUsenet.Group, tag, tag, articles, false).Run();
			TaskManager.Instance.TaskCreatedList -= created;
			// queued[2] is moved to the front and queued[0] is paused on its own, so with one
			// connection the order is tag2, then tag1, then tag0 once it is unpaused. During the
			// 1.5 s under the global pause, nothing may finish.
			TaskDownloadScheduler.Instance.MoveTasks(new List<Task> { queued[2] }, true);
			queued[0].Paused = true;
			Thread.Sleep(1500);
			Assert.Empty(order);

			AppEvents.SetPauseDownloads(false);
			SupportUsenet.WaitFor(() => { lock (order) return order.Count == 2; });
			// With queued[0] still paused after two files, the scheduler does not report that no
			// tasks are running.
			Assert.False(TaskDownloadScheduler.Instance.NoTasksRunning());
			queued[0].Paused = false;
			SupportUsenet.WaitFor(() => { lock (order) return order.Count == 3; });
		}
		finally
		{
			AppEvents.SetPauseDownloads(false);
			AppEvents.FileDownloaded -= handler;
			Settings.MaxConnections = max;
		}
		Assert.Equal(new[] { tag + "2.bin", tag + "1.bin", tag + "0.bin" }, order);
	}
}
