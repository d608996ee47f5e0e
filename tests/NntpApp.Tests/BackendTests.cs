using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using NntpApp;
using NntpApp.nntp;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.util;
using Xunit;

/// <summary>
/// xUnit runs test classes of one collection one after another, which matters here because
/// AppEvents, the chat nickname and the account status updater are static.
/// </summary>
[Collection("global")]
public class BackendTests
{
	/// <summary>
	/// Every post goes into this one group; tests tell their posts apart by title, never by group.
	/// </summary>
	const string Group = "alt.binaries.test";

	[Fact]
	public void UnpaidAccountIsNotValidAndGetsNoServers()
	{
		// The account here is made with false, and every check below expects the NonPremium status
		// that goes with it.
		SupportBackend.WithAccount("avi" + SupportBackend.Unique("u"), false, delegate {
			long bytesLeft;
			bool rename;
			using (RpcClient rpc = new RpcClient())
				Assert.Equal(AccountStatusEnum.NonPremium, rpc.GetAccountStatus(out bytesLeft, out rename));
			// An account that is not premium reports no volume left.
			Assert.Equal(0, bytesLeft);

			RpcException ex = Assert.Throws<RpcException>(delegate {
				int speed;
				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.DNS))
					rpc.GetServerList(out speed);
			});
			// The refusal comes back as an RpcException carrying an error code, not as an empty
			// list.
			Assert.Equal(RpcException.ErrNoPermission, ex.ErrorCode);

			// The status poller takes it as not OK, with no volume left.
			ManualResetEvent polled = new ManualResetEvent(false);
			// Only a NonPremium report sets the event; any other status the updater fires
			// meanwhile is ignored.
			AccountStatusChangedHandler handler = (status, left, canRename) => { if (status == AccountStatusEnum.NonPremium) polled.Set(); };
			AppEvents.AccountStatusChanged += handler;
			try
			{
				// The handler is attached before the poll is started, so a report that comes back
				// at once is not missed.
				AccountStatusUpdater.Instance.UpdateStatusNow();
				Assert.True(polled.WaitOne(30000));
			}
			finally
			{
				// AppEvents is static, so a handler left attached would keep firing in later
				// tests.
				AppEvents.AccountStatusChanged -= handler;
			}
			Assert.False(AccountStatusUpdater.Instance.IsAccountOK);
			Assert.Equal(0, AccountStatusUpdater.Instance.GetAccountBytesLeft());

			// The error diagnosis stops at the account status and never reaches the news server.
			List<ErrorDiagnosisMessage> messages = new List<ErrorDiagnosisMessage>();
			ManualResetEvent finished = new ManualResetEvent(false);
			ErrorDiagnosis diagnosis = new ErrorDiagnosis();
			// The lock guards the list in case messages arrive on a thread other than the test's.
			diagnosis.OnMessage += m => { lock (messages) messages.Add(m); };
			diagnosis.Finished += () => finished.Set();
			diagnosis.Start();
			Assert.True(finished.WaitOne(30000));
			// Only the last message is checked: it must be the error that ended the diagnosis.
			Assert.Equal(ErrorType.Error, messages[messages.Count - 1].ErrorType);
			Assert.Contains("accountstatus_NonPremium", messages[messages.Count - 1].Text);
		});
	}

	[Fact]
	public void PaidAccountGetsTheServerListAndDownloadsASearchedFile()
	{
		SupportBackend.WithAccount("avitestuser", true, delegate {
			string title = SupportBackend.Unique("Download");
			// 5000 bytes posted with the last argument 2000 come out as three parts (2000, 2000
			// and 1000), which the CountParts check below expects.
			byte[] data = new byte[5000];
			new Random().NextBytes(data);
			SupportBackend.PostFile(Group, title, 1, 1, title + ".bin", data, 2000);

			NewsServerList.Instance.Init();
			NewsServerList.Instance.ForceReload();
			List<NewsServer> list = null;
			// The list is fetched on its own thread so that Join's 30-second limit turns a hang
			// into a failure.
			Thread load = new Thread(() => list = NewsServerList.Instance.GetList(false, false, false));
			load.Start();
			Assert.True(load.Join(30000));
			NewsServer.Address address = list[0].Addresses[0];
			Assert.Equal(SupportBackend.NntpHost + ":" + SupportBackend.NntpPort, address.Host + ":" + address.Port);

			List<Article> found;
			Filegroup filegroup;
			using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Search))
			{
				found = SupportBackend.Until(() => rpc.SearchFiles(title, "ALL", true, true), l => l.Count > 0);
				Assert.Single(found);
				// The search returns Article objects; the cast to ServerArticle gives the thread
				// ID needed for the file list.
				rpc.GetThreadFiles(((ServerArticle)found[0]).ThreadID, out filegroup);
			}
			Assert.Equal(3, found[0].CountParts());

			// the decoder and the image preloader ask for the same part at once: each gets it
			Article[] firstParts = new Article[4];
			// The barrier releases all four threads together, so their GetPart(1) calls overlap.
			Barrier together = new Barrier(firstParts.Length);
			Thread[] askers = new Thread[firstParts.Length];
			for (int i = 0; i < askers.Length; i++)
			{
				// Each thread gets its own copy of the loop index; the lambda would otherwise see
				// i as it is when it runs.
				int n = i;
				askers[n] = new Thread(() => { together.SignalAndWait(); firstParts[n] = found[0].GetPart(1); });
				askers[n].Start();
			}
			foreach (Thread asker in askers)
				Assert.True(asker.Join(30000));
			Assert.NotNull(firstParts[0]);
			// Same checks identity: all four callers must get the one Article object, not four
			// copies.
			Assert.All(firstParts, part => Assert.Same(firstParts[0], part));

			// A download folder is set only when none is configured, under the test's config
			// folder.
			if (AppConfig.Instance.GetString("DownloadFolder") == null)
				AppConfig.Instance.SetDownloadFolder(Path.Combine(Program.CfgPath, "download"));
			string path = NntpUtil.DownloadFile(found[0], filegroup, NntpClient.Priority.Normal);
			Assert.NotNull(path);
			Assert.Equal(data, File.ReadAllBytes(path));
		});
	}

	[Fact]
	public void ChatMessageReachesTheOtherClient()
	{
		_ = SupportBackend.Server;
		// Bob's nickname is set before the receiving client is made and Alice's only after inRoom
		// is signalled, so the two connections carry different names.
		string bob = SupportBackend.Unique("b").Substring(0, 8);
		string alice = SupportBackend.Unique("a").Substring(0, 8);
		string text = "hello " + SupportBackend.Unique("");
		ChatMessage received = null;
		ManualResetEvent inRoom = new ManualResetEvent(false);

		ChatUtil.SetNickname(bob);
		RpcClient receiver = new RpcClient(RpcClient.ServerType.Chat);
		// ChatReceive keeps calling back while the callback returns true; returning false after
		// the match ends it, so the thread finishes and Join succeeds.
		Thread thread = new Thread(() => receiver.ChatReceive(m => {
			// Any first message shows that the receiver is in the room, so the sender may start.
			inRoom.Set();
			if (m.MessageType == ChatMessage.MessageTypeEnum.Message && m.Message == text)
				received = m;
			return received == null;
		}));
		thread.Start();
		Assert.True(inRoom.WaitOne(10000));

		ChatUtil.SetNickname(alice);
		using (RpcClient sender = RpcClient.Chat())
			Assert.Null(sender.ChatSendMessage(text));
		Assert.True(thread.Join(20000));
		Assert.Equal(alice, received.User);
	}

	/// <summary>
	/// Accepts into ReceivePath; the base constructor starts the receive, so the path is static.
	/// </summary>
	class Receiver : ChatFileReceiver
	{
		public static string ReceivePath;
		public readonly ManualResetEvent Finished = new ManualResetEvent(false);
		/// <summary>
		/// Accepting is answered as soon as the file information arrives, with the static path set
		/// before the Receiver is made.
		/// </summary>
		protected override void SetFileInfo(FileInfo fileInfo) { SetAccept(ReceivePath); }
		protected override void SetStatus(Status status) { if (status.Finished) Finished.Set(); }
	}

	[Fact]
	public void ChatFileGoesToTheOtherUser()
	{
		_ = SupportBackend.Server;
		string bob = SupportBackend.Unique("b").Substring(0, 8);
		string source = Path.Combine(Program.CfgPath, SupportBackend.Unique("send"));
		byte[] data = new byte[200000];
		new Random().NextBytes(data);
		File.WriteAllBytes(source, data);
		// The received copy goes beside the source, so the byte comparison at the end reads both
		// from one folder.
		Receiver.ReceivePath = source + ".received";
		Receiver receiver = null;
		ManualResetEvent inRoom = new ManualResetEvent(false);

		ChatUtil.SetNickname(bob);
		RpcClient room = RpcClient.Chat();
		Thread thread = new Thread(() => room.ChatReceive(m => {
			inRoom.Set();
			// Anything but a private file is skipped and listening goes on.
			if (m.MessageType != ChatMessage.MessageTypeEnum.PrivateFile) return true;
			// The sender is connected under its own name by now; bob takes the file, as ChatTab does.
			ChatUtil.SetNickname(bob);
			receiver = new Receiver();
			// Returning false ends the receive loop once the Receiver exists, which the Join below
			// waits for.
			return false;
		}));
		thread.Start();
		Assert.True(inRoom.WaitOne(10000));

		ChatUtil.SetNickname(SupportBackend.Unique("a").Substring(0, 8));
		new ChatFileSender(source, bob).Run();
		Assert.True(thread.Join(10000));
		// The transfer runs on after the room thread ends, so the test waits on the Receiver's own
		// Finished event.
		Assert.True(receiver.Finished.WaitOne(20000));
		Assert.Equal(data, File.ReadAllBytes(Receiver.ReceivePath));
	}

	[Fact]
	public void FilegroupLinkInTheChatIsACommentTheRoomSeesAndCommentUtilDeletes()
	{
		_ = SupportBackend.Server;
		string title = SupportBackend.Unique("Comment");
		// 300 bytes with a part size of 1000 give a single-part post.
		SupportBackend.PostFile(Group, title, 1, 1, title + ".bin", new byte[300], 1000);
		Filegroup fg;
		bool more;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Search))
			fg = SupportBackend.Until(() => rpc.SearchFilegroups(title, "ALL", true, out more, false), l => l.Count > 0)[0];
		// The link is built from the filegroup's ID, the same ID the room's message must carry as
		// CommentThreadID.
		string link = ZalraDorLink.NewThreadLink(fg.FilegroupID, false).ToString();
		ChatMessage comment = null;
		ManualResetEvent inRoom = new ManualResetEvent(false);

		ChatUtil.SetNickname(SupportBackend.Unique("b").Substring(0, 8));
		RpcClient receiver = RpcClient.Chat();
		Thread thread = new Thread(() => receiver.ChatReceive(m => {
			inRoom.Set();
			// The type ChatTab shows as a comment.
			if (m.MessageType == ChatMessage.MessageTypeEnum.Thread && m.CommentThreadID == fg.FilegroupID)
				comment = m;
			return comment == null;
		}));
		thread.Start();
		Assert.True(inRoom.WaitOne(10000));

		string alice = SupportBackend.Unique("a").Substring(0, 8);
		ChatUtil.SetNickname(alice);
		using (RpcClient sender = RpcClient.Chat())
			Assert.Null(sender.ChatSendMessage("nice " + link));
		Assert.True(thread.Join(20000));
		// The comment is credited to the sender's nickname.
		Assert.Equal(alice, comment.CommentUser);
		Assert.Contains(link, comment.CommentText);

		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Comment))
		{
			Assert.Contains(rpc.GetComments(fg.FilegroupID), c => c.CommentID == comment.CommentID);
			CommentUtil.DeleteComment(comment.CommentID);
			// Deleting may take effect a little later, so the comments are polled until the list
			// is empty.
			Assert.Empty(SupportBackend.Until(() => rpc.GetComments(fg.FilegroupID), l => l.Count == 0));
		}
	}

	[Fact]
	public void GroupThreadsListThePostedFileGroups()
	{
		_ = SupportBackend.Server;
		string[] titles = { SupportBackend.Unique("Alpha"), SupportBackend.Unique("Beta") };
		foreach (string title in titles)
		{
			// Each title gets two files, part 1 and 2 of 2, so its group must show CountFiles 2.
			SupportBackend.PostFile(Group, title, 1, 2, title + ".par2", new byte[300], 1000);
			SupportBackend.PostFile(Group, title, 2, 2, title + ".rar", new byte[3000], 1000);
		}
		RpcClient.GroupThreadsResult result;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Client))
			result = SupportBackend.Until(() => rpc.GetGroupThreads(Group, "last", 0, 1000, true),
				r => Array.TrueForAll(titles, title => r.Threads.Exists(t => t.Title.Contains(title) && t.CountFiles == 2)));

		foreach (string title in titles)
		{
			Filegroup fg = result.Threads.Find(t => t.Title.Contains(title));
			Assert.NotNull(fg);
			Assert.Equal(2, fg.CountFiles);
		}
		// NumThreads counts the group's threads, which can be more than this call returned.
		Assert.True(result.NumThreads >= result.Threads.Count);
	}

	[Fact]
	public void OnlyAFileGroupOfAnImageThatScalesHasThumbnails()
	{
		_ = SupportBackend.Server;
		string image = SupportBackend.Unique("Image"), broken = SupportBackend.Unique("Broken");
		// A real 40×30 PNG, posted with a part size of 100000, so it fits in one part.
		using (Bitmap bitmap = new Bitmap(40, 30))
		using (MemoryStream png = new MemoryStream())
		{
			bitmap.Save(png, ImageFormat.Png);
			SupportBackend.PostFile(Group, image, 1, 1, image + ".png", png.ToArray(), 100000);
		}
		// 300 zero bytes named .jpg are not a readable image, so this group must get no
		// thumbnails.
		SupportBackend.PostFile(Group, broken, 1, 1, broken + ".jpg", new byte[300], 1000);
		RpcClient.GroupThreadsResult result;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Client))
			result = SupportBackend.Until(() => rpc.GetGroupThreads(Group, "last", 0, 1000, true),
				r => r.Threads.Exists(t => t.Title.Contains(image)) && r.Threads.Exists(t => t.Title.Contains(broken)));

		// FilegroupTab shows its thumbnails tab by this flag.
		Assert.True(result.Threads.Find(t => t.Title.Contains(image)).FlagContainsThumbnails);
		Assert.False(result.Threads.Find(t => t.Title.Contains(broken)).FlagContainsThumbnails);
	}

	[Fact]
	public void EveryBackendCallGoesToTheSetting()
	{
		int port = SupportBackend.Server.Port;
		foreach (RpcClient.ServerType type in Enum.GetValues(typeof(RpcClient.ServerType)))
		{
			string host;
			int p;
			ZalraDorSettings.GetRpcServerForType(type, out host, out p);
			Assert.Equal("127.0.0.1:" + port, host + ":" + p);
		}
		// Any host name, here one that is not set up anywhere, maps to the loopback address.
		Assert.Equal("127.0.0.1", ZalraDorSettings.GetHost("search.example"));
	}

	[Fact]
	public void ServerErrorIsThrownAndTheConnectionGoesOn()
	{
		_ = SupportBackend.Server;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Files))
		{
			Filegroup fg;
			// No thread has ID -1, so the server answers with ErrThreadNotFound.
			RpcException ex = Assert.Throws<RpcException>(() => rpc.GetThreadFiles(-1, out fg));
			Assert.Equal(RpcException.ErrThreadNotFound, ex.ErrorCode);
			// The same connection must still answer after an error reply.
			Assert.NotEmpty(rpc.GetServerVersion());
		}
	}

	[Fact]
	public void UnreachableBackendFailsTheConnect()
	{
		_ = SupportBackend.Server;
		// The resolver is saved and put back in finally, since AppEvents is static and later tests
		// need the real one.
		GetRpcServerForTypeHandler saved = AppEvents.GetRpcServerForType;
		string failed = null;
		RpcServerConnectFailedHandler handler = (server, port) => failed = server + ":" + port;
		AppEvents.RpcServerConnectFailed += handler;
		try
		{
			// Every server type is sent to port 1 on the loopback address, where the test expects
			// nothing to listen.
			AppEvents.GetRpcServerForType = delegate(RpcClient.ServerType type, out string server, out int port) {
				server = "127.0.0.1";
				port = 1;
			};
			// The constructor itself connects, so it throws, and the failure event names the
			// address tried.
			Assert.Throws<RpcConnectException>(() => new RpcClient(RpcClient.ServerType.Search));
			Assert.Equal("127.0.0.1:1", failed);
		}
		finally
		{
			AppEvents.GetRpcServerForType = saved;
			AppEvents.RpcServerConnectFailed -= handler;
		}
	}
}
