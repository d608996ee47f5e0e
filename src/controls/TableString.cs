/*
 * Generic Table specialised for plain string rows; the constructor only calls base.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    public class TableString : Table<string>
    {
        public TableString()
            : base()
        {
        }
    }
}
