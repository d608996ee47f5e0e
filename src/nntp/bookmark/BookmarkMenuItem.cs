/*
 * A menu entry for one bookmark: it shows the bookmark's name and icon, when one is found, and
 * clicking it or calling OpenLink opens the bookmark's link and filegroup on the main window.
 */
using System;
using System.Windows.Forms;
using NntpApp.forms;

namespace NntpApp.nntp.bookmark {
    public class BookmarkMenuItem : ToolStripMenuItem {

        public Bookmark Bookmark;

        public BookmarkMenuItem(Bookmark bookmark) {
            this.Bookmark = bookmark;
            this.Text = bookmark.Name;
            System.Drawing.Image image = Images.Get(BookmarkUtil.GetIcon(bookmark));
            if (image != null) {
                this.Image = image;
            }
            this.Click += new EventHandler(delegate(object a, EventArgs b) { OpenLink(); });
        }

        public void OpenLink() {
            ZalradorLinkUtil.OpenLink(ZalraDor.Instance, this.Bookmark.Link, false, this.Bookmark.Filegroup);
        }

    }
}
