namespace NntpApp.nntp.update
{
	public enum ReleaseType
	{
		Release,
		Beta
	}

	public delegate void UpdateProgressDlg(UpdateVersionInfo info, int percent);
	public delegate void UpdateFinishedDlg(UpdateVersionInfo info);
	public delegate void UpdateErrorDlg(UpdateVersionInfo info, System.Exception error);
	public delegate void UpdateNotFoundDlg();

	/**
	 * A version offered by the update server
	 */
	public class UpdateVersionInfo
	{
		public string Version;
		public ReleaseType ReleaseType;
		/// <summary>
		/// Set by the client, which compares Version with its own version.
		/// </summary>
		public bool IsNewerThanCurrentVersion;
	}
}
