/*
 * Starts the real program once per test process on a background STA thread, then drives its main
 * window from the test thread through BeginInvoke. StartProgram is guarded by a lock and a null
 * check, so every test calls it first and only the first call starts the program, closes the
 * first-run wizard and turns off the exit confirmation. Wait polls a condition every 100 ms, and
 * UI waits up to 30 s for the window thread. Tests open settings pages, tabs, menus and chat
 * windows through the program's own commands, check what became visible, and restore PATH and
 * account state in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NntpApp;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.chat;
using NntpApp.nntp.config;
using NntpApp.nntp.server;
using Xunit;

/// <summary>
/// The program started as a run starts it, through ProgramWindows.Main, on its own thread with
/// its config folder in a temporary folder and the backend stand-in; the tests then work its
/// window on the window's thread.
/// </summary>
[Collection("global")]
public class FormsTests
{
	/// <summary>
	/// Set once the program has started. When it is non-null, StartProgram returns at once.
	/// </summary>
	static Thread mainThread;

	static void StartProgram()
	{
		lock (typeof(FormsTests))
		{
			if (mainThread != null)
				return;
			var unused = SupportBackend.Server;
			// A new config folder gives this process a first-run state. It must be set before Main
			// reads it, as the CfgPath check in the first test shows.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "zalrador-forms-" + Guid.NewGuid().ToString("N")));
			mainThread = new Thread(() => ProgramWindows.Main(new string[0]));
			// Windows Forms needs an STA thread to run its message loop. IsBackground keeps the
			// thread from holding the process open at exit.
			mainThread.SetApartmentState(ApartmentState.STA);
			mainThread.IsBackground = true;
			mainThread.Start();
			// Waits up to 60 s until the window exists, has a handle for BeginInvoke and is
			// visible.
			Wait(() => ZalraDor.Instance != null && ZalraDor.Instance.IsHandleCreated && ZalraDor.Instance.Visible);

			// A first start opens the newsgroup wizard, modal, after 3 s; it is closed before the tests.
			Form wizard = null;
			// The 15 s wait returns false rather than failing, because the wizard is optional.
			// Close is invoked on the wizard's own thread.
			if (Wait(() => (wizard = Application.OpenForms.OfType<NewsgroupWizardForm>().FirstOrDefault()) != null, 15))
				wizard.Invoke((Action)wizard.Close);

			// The run's end aborts Application.Run, and Main's Application.Exit then closes the window
			// as the program's own Exit does, without the confirm box that would keep the process.
			ZalraDor.Instance.CloseConfirmation = false;
		}
	}

	/// <summary>
	/// Polls every 100 ms. At 60 s or more a timeout fails the test; with a shorter limit, such as
	/// Wait(cond, 15), it returns false so the caller can treat the condition as optional.
	/// </summary>
	static bool Wait(Func<bool> condition, int seconds = 60)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.Now > end)
			{
				Assert.True(seconds < 60, "timed out");
				return false;
			}
			Thread.Sleep(100);
		}
		return true;
	}

	/// <summary>Runs on the window's thread; a modal box left open fails here instead of hanging.</summary>
	static T UI<T>(Func<T> f)
	{
		// EndInvoke returns the value f produced on the window thread.
		IAsyncResult r = ZalraDor.Instance.BeginInvoke(f);
		Assert.True(r.AsyncWaitHandle.WaitOne(30000), "UI thread blocked");
		return (T)ZalraDor.Instance.EndInvoke(r);
	}

	static ConfigForm OpenSettings(ConfigTarget target)
	{
		// The form DoShow opened is found by its Name among the open forms.
		return UI(() => { ConfigForm.DoShow(target); return (ConfigForm)Application.OpenForms["ConfigForm"]; });
	}

	static Type VisiblePage(ConfigForm form)
	{
		// Exactly one ConfigTab must be visible, and its type tells which page is shown.
		return UI(() => form.Controls.OfType<ConfigTab>().Single(t => t.Visible).GetType());
	}

	/// <summary>A second start of the program, as its own process with this config folder.</summary>
	static void SecondStart(string commandLine)
	{
		// The child process inherits this process's environment, including XDG_CONFIG_HOME, so it
		// finds the first instance's config folder.
		var info = new ProcessStartInfo("mono", "\"" + typeof(ProgramWindows).Assembly.Location + "\" " + commandLine);
		info.UseShellExecute = false;
		using (Process p = Process.Start(info))
			Assert.True(p.WaitForExit(60000));
	}

	[Fact]
	public void MainStartsWindowServicesAndHandsSecondStartToFirst()
	{
		StartProgram();
		Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), Program.CfgPath);
		Assert.True(File.Exists(Path.Combine(Program.CfgPath, "port.dat")));
		// The window holds exactly the four main parts.
		Assert.Equal(4, UI(() => ZalraDor.Instance.Controls.OfType<Control>().Count(c =>
			c is ZalraDorMainMenu || c is ZalradorToolbar || c is XTabControl || c is NntpApp.forms.StatusBarPanel)));
		Assert.True(UI(() => ZalraDor.Instance.IsTabOfType(typeof(GroupListPanel))));

		// AppEvents.Init: the log in the config folder, the account status shown in the status bar.
		Assert.True(File.Exists(Path.Combine(Program.CfgPath, "log.txt")));
		// The account status arrives asynchronously, so the test waits for it.
		Wait(() => NntpApp.nntp.server.ServerStatus.Instance.GetStatistics().AccountStatus != null);

		// A second start hands its command line to the first and ends.
		SecondStart("pause");
		// A change of IsPaused in this process shows the second start's command line reached the
		// first instance.
		Wait(() => AppEvents.IsPaused);
		SecondStart("start");
		Wait(() => !AppEvents.IsPaused);
	}

	[Fact]
	public void SettingsOpensEachPageAndKeepsWhatIsSaved()
	{
		StartProgram();
		ConfigForm form = OpenSettings(ConfigTarget.Account);
		// The toolbar has one item per page, in this order. Clicking item i must show pages[i] and
		// check that item.
		Type[] pages = { typeof(ConfigTabServer), typeof(ConfigTabDownload), typeof(ConfigTabChat), typeof(ConfigTabApplication),
			typeof(ConfigTabWatch), typeof(ConfigTabProxy), typeof(ConfigTabWeb) };
		var items = UI(() => form.Controls.OfType<XToolbar>().Single().Items.ToList());
		Assert.Equal(pages.Length, items.Count);
		for (int i = 0; i < pages.Length; i++)
		{
			// The lambda captures i, but UI runs it before the loop moves on, so it sees the
			// current index.
			UI(() => { items[i].OnClick(form, EventArgs.Empty); return 0; });
			Assert.Equal(pages[i], VisiblePage(form));
			Assert.True(items[i].Checked);
		}

		// The value is flipped from whatever earlier tests left, so the check proves the save
		// changed it.
		bool confirm = !AppConfig.Instance.GetConfirmExit();
		Assert.True(UI(() => {
			((CheckBox)form.Controls.Find("checkBoxConfirmClose", true).Single()).Checked = confirm;
			form.Controls.Find("textBoxName", true).Single().Text = "Tester";
			// Save must return true. The window is then closed, and the values are read back
			// through AppConfig and ChatUtil.
			return form.Save();
		}));
		UI(() => { form.Close(); return 0; });
		Assert.Equal(confirm, AppConfig.Instance.GetConfirmExit());
		Assert.Equal("Tester", NntpApp.nntp.chat.ChatUtil.GetNickname());

		// OPTIONS opens the application page, and the reopened form must show the saved check box.
		form = OpenSettings(ConfigTarget.OPTIONS);
		Assert.Equal(typeof(ConfigTabApplication), VisiblePage(form));
		Assert.Equal(confirm, UI(() => ((CheckBox)form.Controls.Find("checkBoxConfirmClose", true).Single()).Checked));
		UI(() => { form.Close(); return 0; });
	}

	[Fact]
	public void SettingsTargetsOfTabsAndMenuOpenTheirPage()
	{
		StartProgram();
		// Each target opens its page in a new settings window, which is closed before the next
		// target.
		var targets = new[] {
			Tuple.Create(ConfigTarget.Queue, typeof(ConfigTabDownload)),
			Tuple.Create(ConfigTarget.FilesTab, typeof(ConfigTabDownload)),
			Tuple.Create(ConfigTarget.Watch, typeof(ConfigTabWatch)),
			Tuple.Create(ConfigTarget.TabCommentHistory, typeof(ConfigTabChat)),
		};
		foreach (var t in targets)
		{
			ConfigForm form = OpenSettings(t.Item1);
			Assert.Equal(t.Item2, VisiblePage(form));
			UI(() => { form.Close(); return 0; });
		}

		// Server > Configure opens the account page.
		UI(() => {
			// The menu is addressed by position: the second top entry and its first drop-down
			// item.
			var server = (ToolStripMenuItem)ZalraDor.Instance.Controls.OfType<ZalraDorMainMenu>().Single().Items[1];
			server.DropDownItems[0].PerformClick();
			return 0;
		});
		ConfigForm f = UI(() => (ConfigForm)Application.OpenForms["ConfigForm"]);
		Assert.Equal(typeof(ConfigTabServer), VisiblePage(f));
		UI(() => { f.Close(); return 0; });
	}

	[Fact]
	public void ToolbarButtonsOpenTheirTabs()
	{
		StartProgram();
		var items = UI(() => ZalraDor.Instance.Controls.OfType<ZalradorToolbar>().Single()
			.Controls.OfType<XToolbar>().Single().Items.ToList());
		// Maps toolbar positions to the tab each one opens. Index 5 is left out because it toggles
		// pause.
		var expected = new[] {
			Tuple.Create(0, typeof(GroupListPanel)),
			Tuple.Create(1, typeof(NntpApp.nntp.upload.UploadTab)),
			Tuple.Create(2, typeof(SearchForm)),
			Tuple.Create(3, typeof(TransferListPanel)),
			Tuple.Create(4, typeof(NntpApp.nntp.autodl.AutoDownloadTab)),
			Tuple.Create(6, typeof(DownloadHistoryPanel)),
			Tuple.Create(7, typeof(NntpApp.nntp.chat.ChatTab)),
		};
		foreach (var e in expected)
		{
			// The click and the read of the current tab's content happen in one call on the window
			// thread.
			Type content = UI(() => { items[e.Item1].OnClick(null, EventArgs.Empty); return ZalraDor.Instance.GetCurrentTab().Content.GetType(); });
			Assert.Equal(e.Item2, content);
		}

		// Pause is toggled twice, so the test ends in the state it found. The first wait also
		// checks that the button's Checked follows IsPaused.
		bool paused = AppEvents.IsPaused;
		UI(() => { items[5].OnClick(null, EventArgs.Empty); return 0; });
		Wait(() => AppEvents.IsPaused != paused && items[5].Checked == AppEvents.IsPaused);
		UI(() => { items[5].OnClick(null, EventArgs.Empty); return 0; });
		Wait(() => AppEvents.IsPaused == paused);
	}

	[Fact]
	public void EnterInTheSearchBoxOfEitherPageSearches()
	{
		StartProgram();
		SearchForm form = UI(() => AppCommandsWindows.Instance.OpenSearchTab());
		foreach (string page in new[] { "textSearch", "imageSearch" })
		{
			string text = SupportBackend.Unique("Enter");
			string title = UI(() => {
				// Both pages hold a box named textBoxSearch. OnKeyDown is protected, so Enter is
				// fed to it by reflection.
				Control box = form.Controls.Find(page, true).Single().Controls["textBoxSearch"];
				box.Text = text;
				typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
				// The tab title must end with a space and the text, which shows that Enter started
				// a search for it.
				return ZalraDor.Instance.GetCurrentTab().Text;
			});
			Assert.EndsWith(" " + text, title);
		}
	}

	/// <summary>
	/// Depth-first search: each child is tested before its descendants, and the first T found is
	/// returned, or null if there is none.
	/// </summary>
	static T Find<T>(Control parent) where T : Control
	{
		foreach (Control c in parent.Controls)
		{
			T found = c as T ?? Find<T>(c);
			if (found != null)
				return found;
		}
		return null;
	}

	static void OpenGroupTabs(string group, int tabs)
	{
		UI(() => { AppCommandsWindows.Instance.OpenNewsgroup(group); return 0; });
		// The group is open once its small tab control has the expected number of tabs. The count
		// is read on the window thread at each poll.
		Wait(() => UI(() => Find<SmallTabControl>(ZalraDor.Instance.GetCurrentTab().Content).TabPages.Count) == tabs);
	}

	[Fact]
	public void NewsgroupShowsItsViewsAndItsArticlesViewPostsToIt()
	{
		StartProgram();
		string oldLogin = AppConfig.Instance.GetLogin(), oldPassword = NntpApp.util.PlatformSpecific.Instance.GetUser();
		// The fixed test account is made paid and logged in, so the group offers its articles
		// view.
		SupportBackend.Server.SetAccountPaid("avitestuser", true);
		SupportBackend.SetAccount("avitestuser", "testpass");
		try
		{
			// Latest and top file groups, files, images and, with an account, articles.
			OpenGroupTabs("alt.binaries.test", 5);

			// alt.test has no files view: the articles view stands in for the stored one and is opened for the group.
			AppConfig.Instance.Set("alt.test:view", "dfiles");
			OpenGroupTabs("alt.test", 1);
			// The fourth item of the articles toolbar opens the compose window, whose title must
			// end with the group name.
			UI(() => { Find<ThreadListPanel>(ZalraDor.Instance.GetCurrentTab().Content).Controls.OfType<XToolbar>().Single().Items[3].OnClick(null, EventArgs.Empty); return 0; });
			WriteMessageForm form = null;
			Wait(() => (form = UI(() => Application.OpenForms.OfType<WriteMessageForm>().FirstOrDefault())) != null);
			Assert.EndsWith(" - alt.test", UI(() => form.Text));
			UI(() => { form.Close(); return 0; });
		}
		finally
		{
			// The articles views started header updates: they end here, not among a later test's connections.
			Wait(() => SpoolMaintenance.GetCurrentUpdateTask("alt.binaries.test") == HeaderUpdateCommand.Idle
				&& SpoolMaintenance.GetCurrentUpdateTask("alt.test") == HeaderUpdateCommand.Idle);
			// Puts back the account read before the test account was set.
			SupportBackend.SetAccount(oldLogin, oldPassword);
		}
	}

	[Fact]
	public void HelpSupportHandsItsAddressToTheDesktop()
	{
		StartProgram();
		string dir = Path.Combine(Path.GetTempPath(), "zalrador-open-" + Guid.NewGuid().ToString("N")), opened = Path.Combine(dir, "opened");
		Directory.CreateDirectory(dir);
		// A shell script named xdg-open writes its first argument to the file "opened". Placed
		// first on PATH, it is the one the menu command reaches.
		File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
		Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
		string path = Environment.GetEnvironmentVariable("PATH");
		// PATH is changed for this process and the processes it starts, and it is restored in
		// finally.
		Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
		try
		{
			UI(() => {
				// The help menu is the fifth top entry, and its sixth drop-down item must pass
				// Settings.UrlSupport.
				var help = (ToolStripMenuItem)ZalraDor.Instance.Controls.OfType<ZalraDorMainMenu>().Single().Items[4];
				help.DropDownItems[5].PerformClick();
				return 0;
			});
			// The script can run after the click returns, so the test polls for the file.
			Wait(() => File.Exists(opened) && File.ReadAllText(opened).Trim() == Settings.UrlSupport);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", path);
		}
	}

	[Fact]
	public void FilesTabCtrlAEnablesTheButtonsOfTheSelection()
	{
		StartProgram();
		string dir = Path.Combine(Program.CfgPath, "files-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		string[] files = { Path.Combine(dir, "a.wav"), Path.Combine(dir, "b.wav") };
		foreach (string f in files)
		{
			File.WriteAllBytes(f, new byte[10]);
			// Each file is announced as downloaded, so the history tab lists it.
			AppEvents.FireFileDownloaded(f);
		}
		var panel = (DownloadHistoryPanel)UI(() => { AppCommandsWindows.Instance.OpenDownloadHistoryTab(); return ZalraDor.Instance.GetCurrentTab().Content; });
		var table = UI(() => Find<Table<string>>(panel));
		// The table fills asynchronously, and its items are checked on the window thread at each
		// poll.
		Wait(() => UI(() => files.All(table.Items.Contains)));
		UI(() => typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.Invoke(table, new object[] { new KeyEventArgs(Keys.Control | Keys.A) }));
		// Ctrl+A went through the protected OnKeyDown. The private bPlay button, read by
		// reflection, must be enabled for that selection.
		var play = (XToolbarItem)typeof(DownloadHistoryPanel).GetField("bPlay", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(panel);
		Assert.True(UI(() => play.Enabled));
	}

	[Fact]
	public void FirstPrivateMessageOpensTheReceiversWindowShowingIt()
	{
		StartProgram();
		// Unique 8-character nicknames and a unique text, so only this test's message is counted.
		string bob = SupportBackend.Unique("b").Substring(0, 8);
		string alice = SupportBackend.Unique("a").Substring(0, 8);
		string text = "hello " + SupportBackend.Unique("");
		// A chat tab of another test keeps the connection under its name; closed, the connection ends.
		UI(() => { if (ZalraDor.Instance.SelectTab(typeof(ChatTab))) ZalraDor.Instance.CloseCurrentTab(); return 0; });
		// The chat tab opens only after the old connection has ended, so the new one joins as bob.
		Wait(() => !ChatServerConnection.Instance.IsConnected);
		ChatUtil.SetNickname(bob);
		UI(() => { AppCommandsWindows.Instance.OpenChatTab(); return 0; });
		Wait(() => ChatServerConnection.Instance.GetUserList().Any(u => u.Nickname == bob));

		// alice's client takes its name when it connects; bob has no private window open.
		ChatUtil.SetNickname(alice);
		using (RpcClient sender = RpcClient.Chat())
		{
			// Switching back to bob before sending keeps the program's own nickname bob while the
			// sender stays alice.
			ChatUtil.SetNickname(bob);
			Assert.True(sender.ChatSendPrivateMessage(text, bob));
		}
		ChatPrivateMessageForm form = null;
		// The receiver's window is found by its User being the sender, opened by the incoming
		// message alone.
		Wait(() => (form = UI(() => Application.OpenForms.OfType<ChatPrivateMessageForm>().FirstOrDefault(f => f.User == alice))) != null);
		// listMessages is private and read by reflection. The text must be shown exactly once.
		var shown = (System.Collections.Generic.List<ChatMessage>)typeof(ChatMessageControl).GetField("listMessages", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.GetValue(UI(() => Find<ChatMessageControl>(form)));
		Wait(() => UI(() => shown.Count(m => m.Message == text)) == 1);
		// The window refuses to close within 1.5 s of a message.
		Wait(() => UI(() => { form.Close(); return form.IsDisposed; }));
	}
}
