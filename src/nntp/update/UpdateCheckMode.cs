namespace NntpApp.nntp.update
{
	/// <summary>
	/// Who asked for an update check (sent to the server as int). The other names are the
	/// spellings callers use for the same mode.
	/// </summary>
	public enum UpdateCheckMode
	{
		AutoCheck = 0,
		ManuallyByUser = 1,
		DebugAutoCheck = 2,

		Automatic = AutoCheck,
		AFTER_LOGIN = AutoCheck,
		Menu = ManuallyByUser,
		UserRequest = ManuallyByUser
	}
}
