/*
 * Generic Table specialised for VerifyFileInfo rows; the constructor adds nothing beyond base.
 */
using System.Windows.Forms;
using NntpApp.nntp.autodl;
using NntpApp.nntp.verify;

namespace NntpApp.controls
{
    public class TableVerifyFileInfo : Table<VerifyFileInfo>
    {
        public TableVerifyFileInfo()
            : base()
        {
        }
    }
}
