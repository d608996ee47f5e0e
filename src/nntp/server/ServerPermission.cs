namespace NntpApp.nntp.server
{
	/// <summary>
	/// What the account may do, from the account settings and the last status the server sent
	/// (AccountStatusUpdater).
	/// </summary>
	public class ServerPermission
	{
		private ServerPermission()
		{
		}

		public static bool TrialExpired
		{
			get { return AppConfig.Instance.IsTrialExpired(); }
		}

		/// <summary>
		/// Writing needs a configured account that the server has not disabled.
		/// </summary>
		public static bool ChatWriteAllowed
		{
			get { return AppConfig.Instance.IsAccountConfigured() && !AccountStatusUpdater.Instance.IsAccountDisabled; }
		}

		public static bool ChatKickvotingAllowed
		{
			get { return ChatWriteAllowed && !AppConfig.Instance.IsTrialAccount(); }
		}

		public static bool CreateNzbAllowed
		{
			get { return AppConfig.Instance.IsAccountConfigured() && !AppConfig.Instance.IsTrialAccount(); }
		}

		public static bool FilegroupRenameAllowed
		{
			get { return Program.RenameAllowed; }
		}

		public static bool FlatrateAvailable
		{
			get { return AppConfig.Instance.GetFlatrateEnabled() && !AppConfig.Instance.IsTrialAccount(); }
		}
	}
}
