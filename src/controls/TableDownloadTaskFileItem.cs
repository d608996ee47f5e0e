/*
 * Generic Table specialised for the nested DownloadTask.FileItem rows; the constructor only calls
 * base.
 */
using System.Windows.Forms;
using NntpApp.nntp.autodl;

namespace NntpApp.controls
{
    public class TableDownloadTaskFileItem : Table<DownloadTask.FileItem>
    {
        public TableDownloadTaskFileItem()
            : base()
        {
        }
    }
}
