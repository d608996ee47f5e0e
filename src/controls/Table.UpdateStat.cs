/*
 * Declares the table control that lists UpdateStat rows, adding no behaviour of its own.
 */
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.controls
{
    public class TableUpdateStat : Table<UpdateStat>
    {        
        public TableUpdateStat()
        {            
        }        
    }
}
