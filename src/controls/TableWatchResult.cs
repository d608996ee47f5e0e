/*
 * Generic Table specialised for WatchResult rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.bookmark;
using NntpApp.nntp.watch;

namespace NntpApp.controls {
	    public class TableWatchResult : Table<WatchResult>  {
    		
	        public TableWatchResult() : base()  {
        	}
        }
}
