/*
 * Declares the user-interface operations the core calls through the static Instance, which stays
 * null until the interface assigns its implementation, and adds a flatrate switch built on them.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp.config;
using NntpApp.nntp.scheduler;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// Commands the core asks of the user interface; the GUI sets Instance to its implementation.
	/// </summary>
	public abstract class AppCommands
	{
		public static AppCommands Instance;

		protected static XResource resources = new XResource("AppCommands");

		public abstract void ShowProviderInfo();
		public abstract void ShowFlatrateInfo();
		public abstract void ShowFlatrateNotAvailable();
		public abstract void ShowDownloadLimitInfo();
		public abstract void ShowFilegroupFiles(string groupName, Filegroup thread, string title, FilegroupView view);
		public abstract void ShowAccountInvalidInfo();
		public abstract void RunUpdateCheck();
		public abstract bool OpenFile(string path, bool inExternalApp, List<string> allFiles, List<Article> articles);
		public abstract void InstallSetup(string setupPath);
		public abstract string AskRarArchivePassword(out bool allowSubmitPassword);
		public abstract void OpenNewsgroup(string groupname);
		public abstract void RunSchedulerAction(SchedulerAction action);
		public abstract void UpdateGUI();
		public abstract void ShowConfigForm(ConfigTarget target);

		/// <summary>
		/// Overload without an article list.
		/// </summary>
		public bool OpenFile(string path, bool inExternalApp, List<string> allFiles)
		{
			return OpenFile(path, inExternalApp, allFiles, null);
		}

		/// <summary>
		/// Switches between the flatrate ("free") and the volume ("highspeed") servers. The flatrate
		/// needs an account that has it (ServerPermission.FlatrateAvailable).
		/// </summary>
		public void SetFlatrateActivated(bool on, bool showInfo)
		{
			// Turning the flatrate on needs ServerPermission.FlatrateAvailable; turning it off is
			// always allowed.
			if (on && !ServerPermission.FlatrateAvailable)
			{
				if (showInfo)
					ShowFlatrateNotAvailable();
				return;
			}
			// Saves and fires FlatrateChanged only on a real change, so repeated calls stay quiet.
			if (AppConfig.Instance.GetFlatrateActivated() != on)
			{
				AppConfig.Instance.SetFlatrateActivated(on);
				AppConfig.Instance.Save();
				AppEvents.FireFlatrateChanged();
			}
			// The info appears whenever on and showInfo hold, even if the flatrate was already
			// active.
			if (on && showInfo)
				ShowFlatrateInfo();
		}

		public void ToggleFlatrate(bool showInfo)
		{
			// Goes through SetFlatrateActivated, so toggling on without permission leaves the
			// setting off.
			SetFlatrateActivated(!AppConfig.Instance.GetFlatrateActivated(), showInfo);
		}
	}
}
