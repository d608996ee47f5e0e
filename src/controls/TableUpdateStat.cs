/*
 * Generic Table specialised for server.UpdateStat rows. The constructor adds nothing beyond the
 * base constructor call.
 */
using System.Windows.Forms;
using Nntp;
using NntpClientLib;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.nntp.scheduler;

namespace NntpApp.controls
{
    public class TableUpdateStat : Table<NntpApp.nntp.server.UpdateStat>
    {
        public TableUpdateStat()
            : base()
        {
        }
    }
}
