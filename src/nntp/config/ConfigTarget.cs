namespace NntpApp.nntp.config
{
	/// <summary>
	/// The page and field the settings dialog opens on. Options and Nick are other names of
	/// OPTIONS and Nickname.
	/// </summary>
	public enum ConfigTarget
	{
		OPTIONS,
		General,
		Account,
		AccountAndProxy,
		Create,
		PROVIDER_ACCOUNT,
		Chat,
		Nickname,
		TabCommentHistory,
		Download,
		DownloadPath,
		Limitation,
		Queue,
		Transfers,
		WORKING_DOWNLOADS,
		FilesTab,
		Trigger,
		Watch,
		Web,

		Options = OPTIONS,
		Nick = Nickname
	}
}
