/*
 * Sends the query with the page's offset range and receive delegate to the search-thumbnails
 * server.
 */
using NntpApp.nntp.server;

namespace NntpApp.nntp.thumbnail
{
	/// <summary>
	/// The thumbnails of an image search.
	/// </summary>
	public class ThumbnailSearchLoader : ThumbnailLoader
	{
		private string query;

		public ThumbnailSearchLoader(IThumbnailPanel panel, int page, string query)
			: base(panel, page)
		{
			this.query = query;
			// Start follows the assignment because Load reads query on the loader thread.
			Start();
		}

		protected override void Load(int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg)
		{
			using (RpcClient client = new RpcClient(RpcClient.ServerType.SearchThumbnails))
			{
				client.SearchThumbnails(query, offStart, offEnd, ref total, dlg, null);
			}
		}
	}
}
