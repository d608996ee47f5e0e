/*
 * Generic Table specialised for task.Task rows; the constructor only calls base.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    public class TableTask : Table<NntpApp.task.Task>
    {
        public TableTask()
            : base()
        {
        }
    }
}
