/*
 * Fetches the thumbnails of one thread, by its ID, from the thumbnail server for the page's offset
 * range.
 */
using NntpApp.nntp.server;

namespace NntpApp.nntp.thumbnail
{
	/// <summary>
	/// The thumbnails of the images in one thread.
	/// </summary>
	public class ThumbnailsForThreadLoader : ThumbnailLoader
	{
		private long threadID;

		public ThumbnailsForThreadLoader(IThumbnailPanel panel, long threadID, int page)
			: base(panel, page)
		{
			this.threadID = threadID;
			// Start follows the assignment so that the loader thread sees threadID.
			Start();
		}

		protected override void Load(int offStart, int offEnd, ref int total, ReceiveThumbnailDlg dlg)
		{
			using (RpcClient client = new RpcClient(RpcClient.ServerType.THUMBNAILS))
			{
				client.GetThumbnailsForThread(threadID, offStart, offEnd, ref total, dlg, null);
			}
		}
	}
}
