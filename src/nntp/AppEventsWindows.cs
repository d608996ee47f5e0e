/*
 * Windows startup and shutdown wiring. Both config initializers mark settings as started and load
 * partner and default-language values from a file beside the executable. The main initializer then
 * also initializes the app config, ensures the config folder exists and resolves the UI language.
 * Init hands AppEvents a set of delegates that start background services and subscribe the error
 * handler, and Exit passes a callback that hides the main window.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using NntpApp.util;

namespace NntpApp.nntp 
{
public static class AppEventsWindows
{
	public static void InitSetupConfig(String cmdline)
	{
		try 
		{
			Settings.Started = true;

			LoadSetupConfig();
		}
		catch {}
	}

	public static void InitMainConfig(String cmdline)
	{
		try 
		{
			Settings.Started = true;

			LoadSetupConfig();
			
			try 
			{
				// Each step has its own catch, so a failure here still lets the folder check and
				// language setup run.
				AppConfig.Instance.Init();
			}
			catch {}

			try 
			{
				if (!Directory.Exists(Program.CfgPath)) {
					Directory.CreateDirectory(Program.CfgPath);
				}
			}
			catch {}

			InitLanguage(cmdline);
		}
		catch (Exception e) 
		{
			AppLog.Log("InitConfig", e);
		}
	}

	private static void LoadSetupConfig()
	{
		try 
		{
			// Line one holds the partner ID, line two the partner type (used only if exactly one
			// character), line three the default language.
			String file = Path.Combine(System.Windows.Forms.Application.StartupPath, "setup_config.dat");
		
			if (File.Exists(file)) 
			{
				String[]  val = File.ReadAllLines(file);

				if (val.Length >= 2)
				{
					Settings.PartnerID = val[0].Trim();

					if (val[1].Length == 1) {
						Settings.PartnerType = val[1][0];
					}
				}
				if (val.Length >= 3)
				{
					Settings.Language = val[2].Trim();
				}
			}
		}
		catch (Exception e) 
		{
			AppLog.Log(e);
		}
		try 
		{
			// Runs even when the file is missing or unreadable, so the partner is set up from
			// whatever Settings already holds.
			ZalraDorPartner.InitPartner(Settings.PartnerType, Settings.PartnerID);
		}
		catch (Exception e) 
		{
			AppLog.Log(e);
		}
	}

	/// <summary>
	/// The stored language wins, then the command line, then setup_config.dat's (else "en-US").
	/// The choice is saved, so the others only matter while no language is stored.
	/// </summary>
	public static void InitLanguage(String cmdline)
	{
		String lang = AppConfig.Instance.GetLanguage();
		
		if (StringUtil.IsEmpty(lang)) {
			lang = GetLanguageFromCmdLine(cmdline);
			
			if (StringUtil.IsNotEmpty(lang))
			{
				AppConfig.Instance.SetLanguage(lang);
				AppConfig.Instance.Save();
			}
		}

		if (StringUtil.IsEmpty(lang))
		{
			lang = Settings.Language;
			AppConfig.Instance.SetLanguage(lang);
			AppConfig.Instance.Save();
		}

		Settings.Language = lang;
		Settings.InitLanguage(lang);
	}


	private static String GetLanguageFromCmdLine(String cmdline)
	{
		if (StringUtil.IsEmpty(cmdline)) {
			return null;
		}

		// Example: "x lang:DE y" takes "DE", lowercases it to "de" and returns "de-DE". Only the
		// two characters after the first "lang:" count, and unlisted codes return null.
		int i = cmdline.IndexOf("lang:");
		if (i == -1) {
			return null;
		}

		String lang = cmdline.Substring(i + "lang:".Length);
		if (lang.Length < 2) {
			return null;
		}

		lang = lang.Substring(0, 2).ToLower();

		if (lang == "en")		return "en-US";
		else if (lang == "de")	return "de-DE";
		else if (lang == "fr")	return "fr-FR";
		else if (lang == "es")	return "es-ES";
		else if (lang == "nl")	return "nl-NL";
		else if (lang == "ro")	return "ro-RO";
		else if (lang == "pt")	return "pt-PT";
		else if (lang == "tr")	return "tr-TR";

		return null;
	}

	public static void Init()
	{
		AppEvents.GetRpcServerForType = new GetRpcServerForTypeHandler(ZalraDorSettings.GetRpcServerForType);
		// Each delegate starts one background service. The last one subscribes OnAppError to
		// AppEvents.AppError.
		AppEvents.Init(
			 new ThreadStart(() => {bookmark.BookmarkExistsCheck.Instance.Run();}),
			 new ThreadStart(() => {util.CheckFreeDiskSpace.Instance.Init();}),
			 new ThreadStart(() => {util.DownloadFolderWatcher.Instance.Init(nntp.AppConfig.Instance.GetDownloadFolder());}),
			 new ThreadStart(() => {nntp.autodl.AutoDownloadManager.Instance.Init();}),
			 new ThreadStart(() => {util.DeleteEmptyFoldersThread.Instance.Init();}),
			 new ThreadStart(() => {web.WebServer.Instance.Init();}),
			 new ThreadStart(() => {AppEvents.AppError += new AppError(OnAppError);})
			);
	}

	public static void Exit()
	{
		AppEvents.Exit(new ThreadStart(() => {HideMainWindow();}));
	}

	private static void HideMainWindow()
	{
		// Skipped outside the Windows GUI or before the main form exists.
		if (PlatformSpecific.Instance.IsWindowsGUI && forms.ZalraDor.Instance != null) {
			forms.ZalraDor.Instance.Visible = false;
		}
	}

	private static void OnAppError(Exception e)
	{
		AppLog.Log(e);

		bool show = false;
		
		// Only AppException with a login-failed or server code is shown. All other errors are only
		// logged.
		if (e is AppException) {
			AppException ae = (AppException) e;
			if (ae.Code == ErrorCode.ErrLoginFailed || ae.Code == ErrorCode.ErrServer) {
				show = true;
			}
		}
		if (show) {
			// The message box is handed to ThreadUtilWindows to run on the main thread, owned by
			// the main form.
			ThreadStart showError = () => {MessageBox.Show(forms.ZalraDor.Instance, e.Message, new XResource()["error"], MessageBoxButtons.OK, MessageBoxIcon.Exclamation);};
			ThreadUtilWindows.RunInMainThreadNoWait(showError);
		}
	}
}
}
