/*
 * Generic Table specialised for Newsgroup rows; the constructor only calls base.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    public class TableNewsgroup : Table<NntpApp.nntp.Newsgroup>
    {
        public TableNewsgroup()
            : base()
        {
        }
    }
}
