namespace NntpApp.nntp
{
	/// <summary>
	/// Account status as the backend reports it (sent as int). PAUSED, ENDED and LIMIT_REACHED are
	/// other names of Disabled, TrialExpired and DownloadLimit.
	/// </summary>
	public enum AccountStatusEnum
	{
		OK = 0,
		Disabled = 1,
		TrialExpired = 2,
		DownloadLimit = 3,
		InvalidName = 4,
		PasswordIncorrect = 5,
		NotExists = 6,
		NoConnection = 7,
		OtherError = 8,
		Invalid = 9,
		Unknown = 10,
		NonPremium = 11,
		NoAccount = 12,

		PAUSED = Disabled,
		ENDED = TrialExpired,
		LIMIT_REACHED = DownloadLimit
	}
}
