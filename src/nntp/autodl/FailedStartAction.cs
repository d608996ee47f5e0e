namespace NntpApp.nntp.autodl
{
	/// <summary>
	/// What AutoDownloadLoader does when a thread yields no PAR set to start a task with.
	/// </summary>
	public enum FailedStartAction
	{
		CANCEL,
		AutoDownload_Dialog,
		ForceDownload_Dialog,
		ForceDownload_NoDialog,
		SetStateError,
	}
}
