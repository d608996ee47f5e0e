namespace NntpApp.nntp.watch
{
	/**
	 * Configuration of watching feature
	 */
	public class WatchConfig
	{
		/// <summary>
		/// Settings for the watch mail notice; plain fields with no checks.
		/// </summary>
		public bool NotifyMail;
		public string MailAddress;
		public bool MailDaily;
		public int MailTime;
		public string Language;

		public WatchConfig()
		{
		}
	} // class
} // ns
