/*
 * Generic Table specialised for FolderTarget rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.autodl;

namespace NntpApp.controls
{
    public class TableFolderTarget : Table<FolderTarget>
    {
        public TableFolderTarget()
            : base()
        {
        }
    }
}
