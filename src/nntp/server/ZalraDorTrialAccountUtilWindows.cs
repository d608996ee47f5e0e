using NntpApp.nntp.config;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// After a trial account was created its login comes by e-mail, so the account page of the
	/// settings is opened for the user to enter it.
	/// </summary>
	public static class ZalraDorTrialAccountUtilWindows
	{
		public static void SetCreatedAccount()
		{
			ConfigForm.DoShow(ConfigTarget.Account);
		}
	}
}
