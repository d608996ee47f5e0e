/*
 * Generic Table specialised for NewsServer rows; the constructor only calls base.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    public class TableNewsServer : Table<NntpApp.nntp.NewsServer>
    {
        public TableNewsServer()
            : base()
        {
        }
    }
}
