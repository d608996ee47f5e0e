namespace NntpApp.nntp.server
{
	/// <summary>
	/// Severity of an error diagnosis message; Ok is the form's name for Success.
	/// </summary>
	public enum ErrorType
	{
		Success,
		Ok = Success,
		Info,
		Warning,
		Error
	}
}
