/*
 * Generic Table specialised for SchedulerAction rows; the constructor adds nothing beyond base.
 */
using System.Windows.Forms;
using NntpApp.nntp.chat;
using NntpApp.nntp.scheduler;

namespace NntpApp.controls
{
    public class TableSchedulerAction : Table<SchedulerAction>
    {
        public TableSchedulerAction()
            : base()
        {
        }
    }
}
