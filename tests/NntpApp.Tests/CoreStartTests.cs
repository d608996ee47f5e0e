using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NntpApp;
using NntpApp.nntp;
using NntpApp.util;
using Xunit;

/// <summary>
/// The start as ProgramWindows.Main does it, settings kept over an exit and a new start, the
/// language choice and the delayed save. Each start runs in its own AppDomain, so its static state
/// (config folder, language, services) stays there.
/// </summary>
public class CoreStartTests
{
	/// <summary>
	/// Starts, changes settings, exits and starts again: the settings and the language are kept.
	/// </summary>
	[Fact]
	public void SettingsSurviveExitAndNewStart()
	{
		string cfg = NewConfigFolder();
		string downloads = Path.Combine(cfg, "dl");
		Directory.CreateDirectory(downloads);
		WithSetupConfig("fr-FR", delegate
		{
			Assert.Equal("de-DE|4", SupportCore.InDomain(StartChangeExit, cfg + "|lang:de|" + downloads));
			Assert.Equal("de-DE|7|True|50|True|" + downloads + "|u1|pw1", SupportCore.InDomain(StartRead, cfg + "|lang:es|"));
		});
	}

	/// <summary>
	/// With no stored language and none on the command line, setup_config.dat's counts; a save
	/// is written after DelayedSaveFile.ConfigFile's wait, not at once.
	/// </summary>
	[Fact]
	public void LanguageFromSetupConfigAndDelayedSave()
	{
		string cfg = NewConfigFolder();
		WithSetupConfig("fr-FR", delegate
		{
			Assert.Equal("fr-FR|False|True|3", SupportCore.InDomain(SaveDelayed, cfg + "||"));
		});
	}

	/// <summary>
	/// A standby entry saved for the minute of the start brings up the countdown once the main
	/// window's constructor has made the program's commands (AppCommandsWindows.Init).
	/// </summary>
	[Fact]
	public void SchedulerEntryOfTheStartMinuteRunsOnceTheCommandsAreThere()
	{
		string cfg = NewConfigFolder();
		if (DateTime.Now.Second > 45)
			Thread.Sleep((61 - DateTime.Now.Second) * 1000);
		Assert.Equal(true, SupportCore.InDomain(StartWithSchedulerEntry, cfg + "||"));
	}

	static void StartWithSchedulerEntry()
	{
		Program.CfgPath = ((string)AppDomain.CurrentDomain.GetData("arg")).Split('|')[0];
		NntpApp.nntp.scheduler.SchedulerManager.Instance.SetActions(new System.Collections.Generic.List<NntpApp.nntp.scheduler.SchedulerAction> {
			new NntpApp.nntp.scheduler.SchedulerAction { Enabled = true, Action = "standby", Time = DateTime.Now.Hour * 60 + DateTime.Now.Minute } });
		Start(false);
		// the window comes a moment after the services
		Thread.Sleep(2000);
		AppCommandsWindows.Init();
		Form countdown = null;
		for (int i = 0; i < 200 && countdown == null; i++)
		{
			Thread.Sleep(100);
			countdown = Application.OpenForms.OfType<NntpApp.forms.ShutdownCountDownForm>().FirstOrDefault();
		}
		if (countdown != null)
			countdown.Invoke((MethodInvoker)countdown.Close);
		SupportCore.Result(countdown != null);
	}

	static void StartChangeExit()
	{
		Start(false);
		string connections = Settings.MaxConnections.ToString();
		AppConfig.Instance.SetNntpConnections(7);
		AppConfig.Instance.SetBool("SpeedLimit.Enabled", true);
		AppConfig.Instance.Set("SpeedLimit.Value", 50);
		AppConfig.Instance.SetPrivateMsgMinimized(true);
		AppConfig.Instance.SetLogin("u1");
		PlatformSpecific.Instance.SetUser("pw1");
		AppConfig.Instance.Save();
		Exit();
		SupportCore.Result(Settings.Language + "|" + connections);
	}

	static void StartRead()
	{
		Start(false);
		AppConfig c = AppConfig.Instance;
		SupportCore.Result(Settings.Language + "|" + Settings.MaxConnections + "|" + c.GetSpeedLimitEnabled() + "|" + c.GetSpeedLimitValue()
			+ "|" + c.GetPrivateMsgMimimized() + "|" + c.GetDownloadFolder() + "|" + c.GetLogin() + "|" + PlatformSpecific.Instance.GetUser());
		Exit();
	}

	static void SaveDelayed()
	{
		Start(true);
		string file = Path.Combine(Program.CfgPath, "config.cfg");
		AppConfig.Instance.SetNntpConnections(3);
		AppConfig.Instance.Save();
		bool atOnce = File.Exists(file);
		Thread.Sleep(PlatformSpecific.Instance.GetDelayedSaveWait(DelayedSaveFile.ConfigFile) + 2000);
		bool later = File.Exists(file);
		AppConfig.Instance.Init();
		SupportCore.Result(Settings.Language + "|" + atOnce + "|" + later + "|" + AppConfig.Instance.GetNntpConnections());
	}

	/// <summary>
	/// ProgramWindows.Main's steps up to AppEventsWindows.Init, with the config folder, command
	/// line and download folder the test gives ("cfg|cmdline|downloads").
	/// </summary>
	static void Start(bool configOnly)
	{
		string[] args = ((string)AppDomain.CurrentDomain.GetData("arg")).Split('|');
		string cmdline = Program.GetCommandLineParam(new[] { args[1] });
		AppEventsWindows.InitSetupConfig(cmdline);
		Program.AppPath = Application.StartupPath;
		Program.CfgPath = args[0];
		PlatformSpecific.Instance = new PlatformSpecificWindows();
		AppEventsWindows.InitMainConfig(cmdline);
		Program.SetLanguage();
		if (args[2].Length > 0)
			AppConfig.Instance.SetDownloadFolder(args[2]);
		if (!configOnly)
			AppEventsWindows.Init();
	}

	static void Exit()
	{
		AppEventsWindows.Exit();
	}

	static string NewConfigFolder()
	{
		SupportBackend.Server.ToString();
		string cfg = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(cfg);
		return cfg;
	}

	static readonly object setupLock = new object();

	/// <summary>setup_config.dat beside the program: partner ID, type, language.</summary>
	static void WithSetupConfig(string language, Action run)
	{
		lock (setupLock)
		{
			string file = Path.Combine(Application.StartupPath, "setup_config.dat");
			File.WriteAllLines(file, new[] { "", "u", language });
			try { run(); }
			finally { File.Delete(file); }
		}
	}

}
