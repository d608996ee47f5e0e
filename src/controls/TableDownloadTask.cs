/*
 * Generic Table specialised for DownloadTask rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.autodl;

namespace NntpApp.controls
{
    public class TableDownloadTask : Table<DownloadTask>
    {
        public TableDownloadTask()
            : base()
        {
        }
    }
}
