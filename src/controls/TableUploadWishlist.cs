/*
 * Generic Table specialised for UploadWishlist rows; the constructor only calls base.
 */
using System.Windows.Forms;
using NntpApp.nntp.upload;

namespace NntpApp.controls
{
    public class TableUploadWishlist : Table<UploadWishlist>
    {
        public TableUploadWishlist()
            : base()
        {
        }
    }
}
