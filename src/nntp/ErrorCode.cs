namespace NntpApp.nntp
{
	/// <summary>
	/// Error codes of an AppException.
	/// </summary>
	public enum ErrorCode
	{
		ErrLoginFailed,
		ErrServer,
		ErrConnectionClosed,
		ErrDownloadLimit,
		ErrDecoder
	}
}
