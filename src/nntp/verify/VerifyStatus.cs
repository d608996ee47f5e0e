namespace NntpApp.nntp.verify
{
	/// <summary>
	/// Result of checking a file against its entry in a verify file: Size when the length differs,
	/// Error when a checksum differs, IncompleteDir when the file is there but the entry holds
	/// neither size nor checksum to check it with.
	/// </summary>
	public enum VerifyStatus
	{
		OK,
		NotFound,
		Size,
		Error,
		IncompleteDir
	}
}
