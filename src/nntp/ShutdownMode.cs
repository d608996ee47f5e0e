namespace NntpApp.nntp
{
	/// <summary>
	/// What "shutdown when finished" does; Shutdown powers the computer off.
	/// </summary>
	public enum ShutdownMode
	{
		Shutdown,
		ExitApp,
		Standby,
		Hibernate,
		ForceShutdown
	}
}
