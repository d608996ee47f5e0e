/*
 * Generic Table specialised for Bookmark rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.bookmark;

namespace NntpApp.controls
{
    public class TableBookmark : Table<Bookmark>
    {
        public TableBookmark()
            : base()
        {
        }
    }
}
