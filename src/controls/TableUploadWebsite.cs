/*
 * Generic Table specialised for UploadWebsite rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.upload;

namespace NntpApp.controls
{
    public class TableUploadWebsite : Table<UploadWebsite>
    {
        public TableUploadWebsite()
            : base()
        {
        }
    }
}
