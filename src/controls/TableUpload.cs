/*
 * Generic Table specialised for Upload rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.upload;

namespace NntpApp.controls
{
    public class TableUpload : Table<Upload>
    {
        public TableUpload()
            : base()
        {
        }
    }
}
