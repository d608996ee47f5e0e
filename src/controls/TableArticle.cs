/*
 * Generic Table specialised for Article rows; the constructor only calls base.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    public class TableArticle : Table<NntpApp.nntp.Article>
    {
        public TableArticle()
            : base()
        {
        }
    }
}
