using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// The page links (newsgroup pages, thumbnail dates and pages, search pages) opened in this
	/// session, so the link lists can show them as visited.
	/// </summary>
	public class VisitedLinks
	{
		public static readonly VisitedLinks Instance = new VisitedLinks();

		private Set<string> links = new Set<string>();

		public void SetVisited(string link)
		{
			lock (links)
			{
				links.Add(link);
			}
		}

		public bool Contains(string link)
		{
			lock (links)
			{
				return links.Contains(link);
			}
		}
	}
}
