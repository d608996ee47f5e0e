/*
 * Generic Table specialised for the nested NewsgroupList.Category rows; the constructor adds
 * nothing beyond base.
 */
using System.Windows.Forms;
using NntpApp.nntp.bookmark;
using NntpApp.nntp;

namespace NntpApp.controls
{
    public class TableNewsgroupCategory : Table<NntpApp.nntp.NewsgroupList.Category>
    {
        public TableNewsgroupCategory()
            : base()
        {
        }
    }
}
