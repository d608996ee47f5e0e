using System;
using System.Globalization;

namespace NntpApp.util
{
	public class Rfc822Date
	{
		private Rfc822Date()
		{
		}

		/// <summary>
		/// E.g. "Tue, 05 Mar 2024 14:03:00 GMT", as HTTP headers and RSS want it.
		/// </summary>
		public static string Format(DateTime date)
		{
			return date.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture);
		}
	}
}
