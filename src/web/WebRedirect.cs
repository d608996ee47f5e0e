using System;

namespace NntpApp.web
{
	/// <summary>
	/// Thrown while a page is built; ZalraDorServlet answers it with a redirect to Url and drops
	/// what was printed.
	/// </summary>
	public class WebRedirect : Exception
	{
		public string Url;

		public WebRedirect(string url) : base(url)
		{
			Url = url;
		}
	}
}
