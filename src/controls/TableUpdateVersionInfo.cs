/*
 * Generic Table specialised for UpdateVersionInfo rows. The constructor adds nothing beyond
 * calling base.
 */
using System.Windows.Forms;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.nntp.update;

namespace NntpApp.controls
{
    public class TableUpdateVersionInfo : Table<UpdateVersionInfo>
    {
        public TableUpdateVersionInfo()
            : base()
        {
        }
    }
}
