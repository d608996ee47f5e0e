/*
 * Generic Table specialised for Watch rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.watch;

namespace NntpApp.controls
{
    public class TableWatch : Table<Watch>
    {
        public TableWatch()
            : base()
        {
        }
    }
}
