/*
 * Generic Table specialised for Filegroup rows; the constructor only calls base.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    public class TableFilegroup : Table<NntpApp.nntp.Filegroup>
    {
        public TableFilegroup()
            : base()
        {
        }
    }
}
