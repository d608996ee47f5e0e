/*
 * One scheduled entry: a time, an on/off flag, an action key from Actions, and a Sort index.
 * CompareTo orders entries by Time and breaks ties by Sort. Run carries out the key. Pause,
 * resume, flatrate and speed-limit keys are handled here. Every other key, including exit, off,
 * standby and hibernate, goes to AppCommands.RunSchedulerAction.
 */
using NntpApp.util;

namespace NntpApp.nntp.scheduler
{
	/**
	 * One action that is performed at a specified time
	 */
	public class SchedulerAction : System.IComparable
	{
		static XResource resources = new XResource("Scheduler");

		public const string ActionPause = "pause";
		public const string ActionResume = "resume";
		public const string ActionUnlimited = "unlimited";
		public const string ActionNormal = "normal";
		public const string ActionLimit = "limit";
		public const string ActionNoLimit = "no_limit";
		public const string ActionExit = "exit";
		public const string ActionOff = "off";
		public const string ActionStandby = "standby";
		public const string ActionHibernate = "hibernate";

		static public readonly string[] Actions = new string[]
		{
			ActionPause, ActionResume, ActionUnlimited, ActionNormal, ActionLimit, ActionNoLimit,
			ActionExit, ActionOff, ActionStandby, ActionHibernate
		};

		/** loaded and saved by SchedulerManager */
		public int Sort;

		public bool Enabled;
		public string Action;
		public int Time;

		/// <summary>
		/// Looks up the resource "action_" + key, for example "action_pause", then applies
		/// TranslateAppName to it.
		/// </summary>
		static public string LocalizeAction(string action)
		{
			return SchedulerAction.resources.TranslateAppName(SchedulerAction.resources["action_" + action], false);
		}

		public SchedulerAction()
		{
		}

		#region IComparable Members

		/// <summary>
		/// Two actions at the same Time keep the order given by Sort. Passing an object that is not
		/// a SchedulerAction throws InvalidCastException.
		/// </summary>
		public int CompareTo(object obj)
		{
			SchedulerAction other = (SchedulerAction)obj;
			int diff = this.Time.CompareTo(other.Time);
			if (diff != 0)
			{
				return diff;
			}

			return this.Sort.CompareTo(other.Sort);
		}

		#endregion

		//
		// exec
		//

		public void Run()
		{
			// C# string == compares contents, so keys loaded from configuration match these
			// constants.
			if (this.Action == ActionPause)
			{
				AppEvents.SetPauseDownloads(true);
			}
			else if (this.Action == ActionResume)
			{
				AppEvents.SetPauseDownloads(false);
			}
			else if (this.Action == ActionUnlimited)
			{
				// The toggle is called only when the flatrate is not already activated, so running
				// "unlimited" twice does not switch it back.
				if (!AppConfig.Instance.GetFlatrateActivated())
				{
					AppCommands.Instance.ToggleFlatrate(false);
				}
			}
			else if (this.Action == ActionNormal)
			{
				// This is the mirror case: the toggle is called only while the flatrate is active.
				if (AppConfig.Instance.GetFlatrateActivated())
				{
					AppCommands.Instance.ToggleFlatrate(false);
				}
			}
			else if (this.Action == ActionLimit)
			{
				// change config
				AppConfig.Instance.SetBool("SpeedLimit.Enabled", true);
				// Runs after the flag is written, so the download speed is set up with the new
				// setting.
				AppConfig.Instance.InitDownloadSpeed();
			}
			else if (this.Action == ActionNoLimit)
			{
				// change config
				AppConfig.Instance.SetBool("SpeedLimit.Enabled", false);
				AppConfig.Instance.InitDownloadSpeed();
			}
			else
			{
				AppCommands.Instance.RunSchedulerAction(this);
			}
		}
	} // class
} // ns
