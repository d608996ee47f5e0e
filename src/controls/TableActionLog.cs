/*
 * Specialises the generic Table control for ActionLog rows; the constructor adds nothing beyond
 * base.
 */
using System.Windows.Forms;
using NntpApp.nntp.chat;
using NntpApp.nntp.server;
using NntpApp.nntp.scheduler;

namespace NntpApp.controls
{
    public class TableActionLog : Table<NntpApp.nntp.server.ActionLog>
    {
        public TableActionLog()
            : base()
        {
        }
    }
}
