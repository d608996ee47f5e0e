/*
 * Generic Table specialised for the nested VideoPlaylist.Item rows. The constructor adds nothing
 * beyond the base constructor call.
 */
using System.Windows.Forms;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.nntp.scheduler;
using NntpApp.nntp.video;

namespace NntpApp.controls
{
    public class TableVideoPlaylistItem : Table<VideoPlaylist.Item>
    {
        public TableVideoPlaylistItem()
            : base()
        {
        }
    }
}
