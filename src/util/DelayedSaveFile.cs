namespace NntpApp.util
{
	/// <summary>
	/// Files saved with a delay; PlatformSpecific.GetDelayedSaveWait gives the wait of each.
	/// </summary>
	public enum DelayedSaveFile
	{
		AutoDownloadList,
		NewsgroupList,
		ConfigFile,
		ArticleStatus
	}
}
