/*
 * Generic Table specialised for FileDescription rows; the constructor adds nothing beyond base.
 */
using System.Windows.Forms;
using NntpApp.nntp.bookmark;
using NntpApp.par;

namespace NntpApp.controls
{
    public class TableFileDescription : Table<FileDescription>
    {
        public TableFileDescription()
            : base()
        {
        }
    }
}
