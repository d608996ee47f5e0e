namespace NntpApp.nntp.server
{
	//*************************************************************
	//** ServerStatistics
	//*************************************************************
	//--- ProviderID - Long
	//--- BytesDownloaded - Long
	//--- Speed - Long
	public class ServerStatistics
	{
		/// <summary>
		/// Plain data holder with public fields and no validation; BytesDownloaded and Speed
		/// default to 0 until set.
		/// </summary>
		public long ProviderID;
		public long BytesDownloaded;
		public long Speed;
	}
}
