using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NntpApp;
using NntpApp.nntp;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.util;
using Xunit;

[Collection("global")]
public class BackendTests
{
	const string Group = "alt.binaries.test";

	static string PaidAccount()
	{
		string login = "avitestuser";
		SupportBackend.Server.SetAccountPaid(login, true);
		SupportBackend.SetAccount(login, "testpass");
		return login;
	}

	[Fact]
	public void UnpaidAccountIsNotValidAndGetsNoServers()
	{
		string login = "avi" + SupportBackend.Unique("u");
		SupportBackend.Server.SetAccountPaid(login, false);
		SupportBackend.SetAccount(login, "testpass");
		long bytesLeft;
		bool rename;
		using (RpcClient rpc = new RpcClient())
			Assert.Equal(AccountStatusEnum.NonPremium, rpc.GetAccountStatus(out bytesLeft, out rename));
		Assert.Equal(0, bytesLeft);

		RpcException ex = Assert.Throws<RpcException>(delegate {
			int speed;
			using (RpcClient rpc = new RpcClient(RpcClient.ServerType.DNS))
				rpc.GetServerList(out speed);
		});
		Assert.Equal(RpcException.ErrNoPermission, ex.ErrorCode);

		// The error diagnosis stops at the account status and never reaches the news server.
		List<ErrorDiagnosisMessage> messages = new List<ErrorDiagnosisMessage>();
		ManualResetEvent finished = new ManualResetEvent(false);
		ErrorDiagnosis diagnosis = new ErrorDiagnosis();
		diagnosis.OnMessage += m => { lock (messages) messages.Add(m); };
		diagnosis.Finished += () => finished.Set();
		diagnosis.Start();
		Assert.True(finished.WaitOne(30000));
		Assert.Equal(ErrorType.Error, messages[messages.Count - 1].ErrorType);
		Assert.Contains("accountstatus_NonPremium", messages[messages.Count - 1].Text);
	}

	[Fact]
	public void PaidAccountGetsTheServerListAndDownloadsASearchedFile()
	{
		PaidAccount();
		string title = SupportBackend.Unique("Download");
		byte[] data = new byte[5000];
		new Random().NextBytes(data);
		SupportBackend.PostFile(Group, title, 1, 1, title + ".bin", data, 2000);

		NewsServerList.Instance.Init();
		NewsServerList.Instance.ForceReload();
		Task<List<NewsServer>> list = Task.Run(() => NewsServerList.Instance.GetList(false, false, false));
		Assert.True(list.Wait(30000));
		NewsServer.Address address = list.Result[0].Addresses[0];
		Assert.Equal(SupportBackend.NntpHost + ":" + SupportBackend.NntpPort, address.Host + ":" + address.Port);

		List<Article> found;
		Filegroup filegroup;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Search))
		{
			found = rpc.SearchFiles(title, "ALL", true, true);
			Assert.Single(found);
			rpc.GetThreadFiles(((ServerArticle)found[0]).ThreadID, out filegroup);
		}
		Assert.Equal(3, found[0].CountParts());

		string folder = Path.Combine(Program.CfgPath, SupportBackend.Unique("dl"));
		AppConfig.Instance.SetDownloadFolder(folder);
		string path = NntpUtil.DownloadFile(found[0], filegroup, NntpClient.Priority.Normal);
		Assert.NotNull(path);
		Assert.Equal(data, File.ReadAllBytes(path));
	}

	[Fact]
	public void ChatMessageReachesTheOtherClient()
	{
		PaidAccount();
		string bob = SupportBackend.Unique("b").Substring(0, 8);
		string alice = SupportBackend.Unique("a").Substring(0, 8);
		string text = "hello " + SupportBackend.Unique("");
		ChatMessage received = null;
		ManualResetEvent inRoom = new ManualResetEvent(false);

		ChatUtil.SetNickname(bob);
		RpcClient receiver = new RpcClient(RpcClient.ServerType.Chat);
		Thread thread = new Thread(() => receiver.ChatReceive(m => {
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

	[Fact]
	public void GroupThreadsListThePostedFileGroups()
	{
		_ = SupportBackend.Server;
		string[] titles = { SupportBackend.Unique("Alpha"), SupportBackend.Unique("Beta") };
		foreach (string title in titles)
		{
			SupportBackend.PostFile(Group, title, 1, 2, title + ".par2", new byte[300], 1000);
			SupportBackend.PostFile(Group, title, 2, 2, title + ".rar", new byte[3000], 1000);
		}
		RpcClient.GroupThreadsResult result;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Client))
			result = rpc.GetGroupThreads(Group, "last", 0, 1000, true);

		foreach (string title in titles)
		{
			Filegroup fg = result.Threads.Find(t => t.Title.Contains(title));
			Assert.NotNull(fg);
			Assert.Equal(2, fg.CountFiles);
		}
		Assert.True(result.NumThreads >= result.Threads.Count);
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
		Assert.Equal("127.0.0.1", ZalraDorSettings.GetHost("search.example"));
	}

	[Fact]
	public void ServerErrorIsThrownAndTheConnectionGoesOn()
	{
		_ = SupportBackend.Server;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Files))
		{
			Filegroup fg;
			RpcException ex = Assert.Throws<RpcException>(() => rpc.GetThreadFiles(-1, out fg));
			Assert.Equal(RpcException.ErrThreadNotFound, ex.ErrorCode);
			Assert.NotEmpty(rpc.GetServerVersion());
		}
	}

	[Fact]
	public void UnreachableBackendFailsTheConnect()
	{
		_ = SupportBackend.Server;
		GetRpcServerForTypeHandler saved = AppEvents.GetRpcServerForType;
		string failed = null;
		RpcServerConnectFailedHandler handler = (server, port) => failed = server + ":" + port;
		AppEvents.RpcServerConnectFailed += handler;
		try
		{
			AppEvents.GetRpcServerForType = delegate(RpcClient.ServerType type, out string server, out int port) {
				server = "127.0.0.1";
				port = 1;
			};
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
