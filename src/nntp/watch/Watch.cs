using System;

namespace NntpApp.nntp.watch
{
	/// <summary>
	/// One saved search filter. ToString returns Name, so lists show it by name.
	/// </summary>
	public class Watch
	{
		public long WatchID;
		public string Category;
		public string QueryStr;
		public bool Enabled;
		public string Name;
		public int MaxResults;
		/// <summary>
		/// Wenn ValidUntil gesetzt ist, muss der Suchfilter am angegebenen Zeitpunkt ungültig werden!
		/// </summary>
		public DateTime ValidUntil;
		public override string ToString()
		{
			return Name;
		}
	}
}
