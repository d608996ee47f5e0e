/*
 * Generic Table specialised for NewsgroupFilter rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp;

namespace NntpApp.controls
{
    public class TableNewsgroupFilter : Table<NntpApp.nntp.NewsgroupFilter>
    {
        public TableNewsgroupFilter()
            : base()
        {
        }
    }
}
