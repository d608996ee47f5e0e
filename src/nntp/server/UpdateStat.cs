using System;

namespace NntpApp.nntp.server
{
	//** UpdateStat
	//--- Version - String
	//--- Count - Integer
	//--- Percent - Integer
	public class UpdateStat
	{
		/// <summary>
		/// Plain data holder; Count and Percent default to 0 and Version to null until assigned.
		/// </summary>
		public String Version;
		public int Count;
		public int Percent;
	}
}
