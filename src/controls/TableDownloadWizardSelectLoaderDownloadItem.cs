/*
 * Generic Table specialised for DownloadWizardSelectLoader.DownloadItem rows; the constructor adds
 * nothing beyond calling base.
 */
using System.Windows.Forms;
using NntpApp.nntp.autodl;

namespace NntpApp.controls
{
    public class TableDownloadWizardSelectLoaderDownloadItem : Table<DownloadWizardSelectLoader.DownloadItem>
    {
        public TableDownloadWizardSelectLoaderDownloadItem()
            : base()
        {
        }
    }
}
