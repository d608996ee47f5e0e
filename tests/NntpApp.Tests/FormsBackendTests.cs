/*
 * Runs the backend side of the chat, upload, search and admin dialogs against the shared test
 * backend, and shows a form only for the upload wizard. Each test builds a form or helper, runs
 * the action its button would run, and then checks server, chat or Program state. Private members
 * such as an InputTextForm's OK action are reached by reflection, so no message loop is needed.
 * Titles, logins and nicknames come from SupportBackend.Unique so tests in the global collection
 * never match each other's data. Process-wide settings are restored in finally blocks or scoped by
 * WithAccount.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NntpApp;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.nntp.thumbnail;
using NntpApp.nntp.upload;
using NntpApp.util;
using Xunit;

/// <summary>
/// The chat, upload and admin dialogs of 005 against the backend stand-in (SupportBackend).
/// </summary>
[Collection("global")]
public class FormsBackendTests
{
	/// <summary>What the OK button of an InputTextForm dialog runs with the typed text.</summary>
	static bool RunOK(InputTextForm form, string text)
	{
		// The delegate comes from the private field "action". If that field is renamed, GetField
		// returns null and every caller fails here.
		FieldInfo action = typeof(InputTextForm).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance);
		// The form is disposed whether the action returns or throws, so callers can pass a newly
		// built form inline.
		using (form)
			return ((Func<string, bool>)action.GetValue(form))(text);
	}

	[Fact]
	public void EverySmileyOfTheSelectFormIsShownWholeInTheChat()
	{
		// Each code the web picker offers is inserted into sample text and must be found again
		// whole by the chat matcher. A shorter code matched inside a longer one would fail the
		// Substring check.
		foreach (string code in WebSmiley.Instance.GetCodes())
		{
			string text = ChatUtil.AddSmiley("hi", code);
			int start, len;
			Assert.NotNull(Smiley.Instance.FindSmiley(text, out start, out len));
			Assert.Equal(code, text.Substring(start, len));
		}
		int s, l;
		// Plain text must give null, so the matcher reports no false hits.
		Assert.Null(Smiley.Instance.FindSmiley("no smiley here", out s, out l));
	}

	[Fact]
	public void UploadOfTheWizardIsListedInMyUploadsAndNeedsAPaidAccount()
	{
		string login = "avi" + SupportBackend.Unique("up");
		SupportBackend.WithAccount(login, false, delegate {
			Upload upload = new Upload();
			upload.Title = SupportBackend.Unique("Upload");
			upload.Links = new string[] { "http://www.example.org/" + upload.Title };
			// The same Upload is saved twice: first while the account is unpaid, which is refused,
			// then after SetAccountPaid. Only the payment flag differs between the two calls.
			RpcException ex = Assert.Throws<RpcException>(() => NewUploadForm.Save(upload, false));
			Assert.Equal(RpcException.ErrNoPermission, ex.ErrorCode);

			SupportBackend.Server.SetAccountPaid(login, true);
			long id = NewUploadForm.Save(upload, false);
			int total;
			List<Upload> mine;
			// The list is read back over its own RPC connection with the "my_uploads" filter, and
			// the id that Save returned locates the entry.
			using (RpcClient client = new RpcClient(RpcClient.ServerType.PRIMARY_NEWSSERVER))
				mine = UploadRPC.GetUploadList(client, "my_uploads", 0, 0, 100, out total);
			Upload listed = mine.Find(u => u.ID == id);
			Assert.Equal(upload.Title, listed.Title);
			Assert.Equal(upload.Links, listed.Links);
			// A new upload is listed in StateNew, with its title and links unchanged.
			Assert.Equal(Upload.StateNew, listed.State);
		});
	}

	/// <summary>
	/// Next on the upload wizard's first page with the link; the warning box it may show is closed.
	/// </summary>
	static bool PassesFirstUploadPage(string link)
	{
		// The form is shown non-modally, so this thread keeps control and pumps messages itself
		// with DoEvents.
		using (NewUploadForm form = new NewUploadForm(null, "Title", link, false))
		using (System.Windows.Forms.Timer close = new System.Windows.Forms.Timer { Interval = 200 })
		{
			form.Show();
			TableUploadWebsite websites = form.Controls.OfType<NewUploadPanel1>().Single().Controls.OfType<TableUploadWebsite>().Single();
			// The website table fills asynchronously, so Next is pressed only after it holds at
			// least one item.
			SupportBackend.Until(() => { Application.DoEvents(); return websites.Items; }, l => l != null && l.Count > 0);
			// Every 200 ms, any box owned by the wizard is closed. A modal warning runs its own
			// message loop on this thread, which still lets the timer tick, so PerformClick can
			// return.
			close.Tick += (a, b) => { foreach (Form f in Application.OpenForms.OfType<Form>().Where(f => f.Owner == form).ToList()) f.Close(); };
			close.Start();
			form.AcceptButton.PerformClick();
			// Passing means the second page became visible.
			return form.Controls.OfType<NewUploadPanel2>().Single().Visible;
		}
	}

	[Fact]
	public void FirstUploadPagePassesOnlyLinksOfTheListedWebsite()
	{
		ChatUtil.SetNickname(SupportBackend.Unique("n").Substring(0, 8));
		SupportBackend.WithAccount("avi" + SupportBackend.Unique("web"), true, delegate {
			// The account is not a freezone admin, so the website check applies: the first link's
			// host is accepted and the other host is refused.
			Assert.False(Program.IsFreezoneAdmin);
			Assert.True(PassesFirstUploadPage("http://files.example/one"));
			Assert.False(PassesFirstUploadPage("http://other.example/one"));
		});
	}

	/// <summary>
	/// Collects the thumbnails a loader hands over instead of drawing them; the paging calls are
	/// ignored.
	/// </summary>
	class Thumbs : IThumbnailPanel
	{
		public readonly List<Thumbnail> List = new List<Thumbnail>();
		readonly Control control = new Control();
		public void SetupPages(int curPage, int numPages, int totalCount) { }
		public void AddThumbnails(List<Thumbnail> thumbnails) { List.AddRange(thumbnails); }
		public Control GetControl() { return control; }
	}

	[Fact]
	public void SearchFindsThePostedFilegroupThatOpensAndItsImage()
	{
		// Server is read only for its side effect, and the value is discarded.
		_ = SupportBackend.Server;
		string title = SupportBackend.Unique("Search");
		using (Bitmap image = new Bitmap(320, 200))
		using (MemoryStream png = new MemoryStream())
		{
			// A blank 320x200 PNG is posted as a one-part file group, which gives search and
			// thumbnails one image to find.
			image.Save(png, ImageFormat.Png);
			SupportBackend.PostFile("alt.binaries.test", title, 1, 1, title + ".png", png.ToArray(), 100000);
		}
		// Each try starts a new search and waits up to 20 s for its callback. Until repeats the
		// search until the post has been indexed.
		ServerSearchThread search = SupportBackend.Until(() => {
			ServerSearchThread s = new ServerSearchThread { SearchQuery = title, SearchCategory = "ALL" };
			ManualResetEvent done = new ManualResetEvent(false);
			s.Start((r, finished) => done.Set());
			done.WaitOne(20000);
			return s;
		}, s => s.FoundFilesgroups.Count > 0);
		Filegroup fg = search.FoundFilesgroups[0];
		// ZalraDorUtil.OpenFilegroup opens a server's file group by the number in its MessageID.
		Assert.Equal(fg.FilegroupID, StringUtil.ToLong(fg.MessageID, 0));

		Thumbs panel = new Thumbs();
		ManualResetEvent loaded = new ManualResetEvent(false);
		// Finished sets the event whether or not the load was canceled. The test then needs
		// exactly one thumbnail.
		new ThumbnailSearchLoader(panel, 1, title).Finished += (l, canceled) => loaded.Set();
		Assert.True(loaded.WaitOne(30000));
		Thumbnail t = Assert.Single(panel.List);
		// The thumbnail is half size with the aspect ratio kept: 320x200 gives 160x100.
		Assert.Equal(new[] { 320, 200, 160, 100 }, new[] { t.OrigWidth, t.OrigHeight, t.ThumbWidth, t.ThumbHeight });
		using (Image thumb = Image.FromStream(new MemoryStream(t.Content)))
			Assert.Equal(160, thumb.Width);
	}

	[Fact]
	public void AdminRolesComeFromTheModeSettingOnlyWithAnAccount()
	{
		_ = SupportBackend.Server;
		// Login, the GetUser value and the mode are saved because the steps below change
		// configuration that later tests read.
		string oldLogin = AppConfig.Instance.GetLogin(), oldPassword = PlatformSpecific.Instance.GetUser(), oldMode = AppConfig.Instance.GetMode();
		try
		{
			AppConfig.Instance.Set("Account.Mode", "admin");
			// Admin mode without an account must leave every role off.
			SupportBackend.SetAccount("", "");
			Program.SetAdminPermissions(AppConfig.Instance.GetMode());
			Assert.False(Program.IsAdmin || Program.IsChatAdmin || Program.IsFreezoneAdmin);

			SupportBackend.SetAccount("avi" + SupportBackend.Unique("adm"), "testpass");
			// The same mode with a login and password turns on all three roles.
			Program.SetAdminPermissions(AppConfig.Instance.GetMode());
			Assert.True(Program.IsAdmin && Program.IsChatAdmin && Program.IsFreezoneAdmin);

			AppConfig.Instance.Set("Account.Mode", "chat_admin");
			// chat_admin clears the roles the previous call set, so the flags are recomputed on
			// each call rather than added to.
			Program.SetAdminPermissions(AppConfig.Instance.GetMode());
			Assert.True(Program.IsChatAdmin && !Program.IsAdmin && !Program.IsFreezoneAdmin);
		}
		finally
		{
			// The old mode is restored, then the account, and the flags are recomputed from the
			// old mode.
			AppConfig.Instance.Set("Account.Mode", oldMode);
			SupportBackend.SetAccount(oldLogin, oldPassword);
			Program.SetAdminPermissions(oldMode);
		}
	}

	[Fact]
	public void RenameThreadFormRenamesTheFilegroupOnTheServer()
	{
		_ = SupportBackend.Server;
		string title = SupportBackend.Unique("Rename");
		SupportBackend.PostFile("alt.binaries.test", title, 1, 1, title + ".bin", new byte[500], 1000);
		Filegroup fg;
		bool more;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Search))
			fg = SupportBackend.Until(() => rpc.SearchFilegroups(title, "ALL", true, out more, false), l => l.Count > 0)[0];

		string newTitle = SupportBackend.Unique("Renamed");
		ManualResetEvent renamed = new ManualResetEvent(false);
		// The callback signals only for the same Filegroup instance and the new name. The wait
		// allows the rename to finish after the OK action returns.
		Assert.True(RunOK(new RenameThreadForm(fg, (t, name) => { if (t == fg && name == newTitle) renamed.Set(); }), newTitle));
		Assert.True(renamed.WaitOne(20000));

		Filegroup onServer;
		using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Files))
			rpc.GetThreadFiles(fg.FilegroupID, out onServer);
		Assert.Equal(newTitle, onServer.Title);
		// The action log must hold a non-error entry whose text is the new title.
		Assert.Contains(ActionLog.GetList(), e => e.Text == newTitle && !e.IsError);
	}

	[Fact]
	public void KickVoteRequestReachesTheRoomThroughTheChatConnection()
	{
		_ = SupportBackend.Server;
		// Two unique 8-character nicknames. The connection joins as target, and requester is set
		// afterwards for the request.
		string target = SupportBackend.Unique("t").Substring(0, 8);
		string requester = SupportBackend.Unique("r").Substring(0, 8);
		ChatMessage vote = null;
		ManualResetEvent inRoom = new ManualResetEvent(false), voted = new ManualResetEvent(false);
		// Any message at all shows the connection is in the room. Only a BAN_VOTE_START naming the
		// target is kept.
		RpcClient.ChatMessageReceivedDlg listener = m => {
			inRoom.Set();
			if (m.MessageType == ChatMessage.MessageTypeEnum.BAN_VOTE_START && m.Message == target)
			{
				vote = m;
				voted.Set();
			}
			return true;
		};
		ChatUtil.SetNickname(target);
		ChatServerConnection.Instance.AddListener(listener);
		try
		{
			// The nickname changes only after the first message, so the listening connection has
			// already joined as target.
			Assert.True(inRoom.WaitOne(20000));
			ChatUtil.SetNickname(requester);
			// The vote must name the requester as its User, even though the listening connection
			// joined as the target.
			Assert.True(RunOK(new ChatBanRequestForm(target), "spam"));
			Assert.True(voted.WaitOne(20000));
			Assert.Equal(requester, vote.User);
		}
		finally
		{
			// Removing the listener stops it from seeing later tests' messages.
			ChatServerConnection.Instance.RemoveListener(listener);
		}
	}

	[Fact]
	public void QueryTitleReadsTheTitleOfTheLinkedPage()
	{
		HttpListener http = new HttpListener();
		// The port is random between 20000 and 29999. If it is taken, Start throws.
		int port = new Random().Next(20000, 30000);
		http.Prefixes.Add("http://127.0.0.1:" + port + "/");
		http.Start();
		try
		{
			// Serves one request. The page's title tag has an attribute, a newline, doubled spaces
			// and &amp;, so the expected title shows attributes skipped, white space collapsed and
			// trimmed, and the entity decoded.
			http.BeginGetContext(r => {
				HttpListenerContext c = http.EndGetContext(r);
				byte[] page = Encoding.UTF8.GetBytes("<html><head><title lang=\"en\">\n  Big  Movie &amp; More </title></head></html>");
				c.Response.OutputStream.Write(page, 0, page.Length);
				c.Response.Close();
			}, null);
			string title = null;
			ManualResetEvent done = new ManualResetEvent(false);
			// The title reaches the callback after Start returns, so the test waits up to 20 s.
			new UploadQueryTitle("http://127.0.0.1:" + port + "/page", t => { title = t; done.Set(); }).Start();
			Assert.True(done.WaitOne(20000));
			Assert.Equal("Big Movie & More", title);
		}
		finally
		{
			http.Stop();
		}
	}
}
