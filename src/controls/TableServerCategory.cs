/*
 * Generic Table specialised for ServerCategory rows; the constructor adds nothing beyond base.
 */
using System.Windows.Forms;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;

namespace NntpApp.controls
{
    public class TableServerCategory : Table<ServerCategory>
    {
        public TableServerCategory()
            : base()
        {
        }
    }
}
