/*
 * Fetches one day's thumbnails from the thumbnail server. A CategoryNewsgroup is queried across
 * all of its category's groups; any other newsgroup is queried by name.
 */
using NntpApp.nntp.server;

namespace NntpApp.nntp.thumbnail
{
	/// <summary>
	/// The thumbnails a newsgroup (or all groups of a category) got on one day.
	/// </summary>
	public class ThumbnailNewsgroupLoader : ThumbnailLoader
	{
		private int date;
		private Newsgroup newsgroup;

		public ThumbnailNewsgroupLoader(IThumbnailPanel panel, int page, int date, Newsgroup newsgroup)
			: base(panel, page)
		{
			this.date = date;
			this.newsgroup = newsgroup;
			// Start must come last, because Load runs on the started thread and reads date and
			// newsgroup.
			Start();
		}

		protected override void Load(int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg)
		{
			using (RpcClient client = new RpcClient(RpcClient.ServerType.THUMBNAILS))
			{
				if (newsgroup is CategoryNewsgroup)
					client.GetThumbnailsForGroupVirtual(((CategoryNewsgroup)newsgroup).Category.Newsgroups, date, offStart, offEnd, ref total, dlg, null);
				else
					client.GetThumbnailsForGroup(newsgroup.Name, date, offStart, offEnd, ref total, dlg, null);
			}
		}
	}
}
