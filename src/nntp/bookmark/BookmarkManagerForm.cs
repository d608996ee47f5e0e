/*
 * Lists the bookmarks from BookmarkList.Instance in an icon-and-name table and lets the user open,
 * delete, rename or copy their links from toolbar buttons, a context menu, double-click and
 * Escape. The constructor subscribes to BookmarksChanged and reloads the table on each change;
 * Dispose unsubscribes. All toolbar buttons start disabled and the selection handler enables them.
 * Context menu items and toolbar buttons call the same Cmd methods. Closing the form disposes it,
 * which also clears the static Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.nntp.bookmark
{
	/// <summary>
	/// Form for managing the bookmarks.
	/// </summary>
	public class BookmarkManagerForm : Form {
		public static BookmarkManagerForm Instance = null;
		private static XResource resources = new XResource("Bookmark Manager");
		private XToolbarItem bOpen;
		private XToolbarItem bDelete;
		private XToolbarItem bRename;
		private XToolbarItem bCopy;
		private TableBookmark tableLinks;
		private ContextMenu contextMenu;
		private MenuItem miOpen;
		private MenuItem miDelete;
		private MenuItem miRename;
		private MenuItem miCopy;
		private System.ComponentModel.IContainer components;
		private XToolbar toolbar;
		/// <summary>
		/// Caches the parsed link per bookmark, filled on demand by GetLink.
		/// </summary>
		private Map<Bookmark,ZalraDorLink> bookmarkToLink = new Map<Bookmark,ZalraDorLink>();
		/// <summary>
		/// The same delegate object added in the constructor is removed in Dispose.
		/// </summary>
		private BookmarkList.BookmarksChangedHandler myBookmarksChangedHandler;// avoid GC

		public BookmarkManagerForm() {
			Instance = this;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Icon = ZalraDor.Instance.Icon;
			
			myBookmarksChangedHandler = new BookmarkList.BookmarksChangedHandler(Instance_BookmarksChanged);
			BookmarkList.Instance.BookmarksChanged += myBookmarksChangedHandler;
			tableLinks.Items = BookmarkList.Instance.GetList();
			// These texts replace the designer's fixed menu labels with the localized resources.
			this.Text = resources["title"];
			miOpen.Text = resources["bOpen"];
			miRename.Text = resources["bRename"];
			miDelete.Text = resources["bDelete"];
			miCopy.Text = resources["bCopy"];

			InitTable();

			// The selection handler uses the buttons created here, so they must exist before any
			// selection change reaches it.
			InitToolbar();
			
			WinUtil.InitColors(this);
		}
		
		private void InitTable() {
			var colIcon = tableLinks.AddColumn("icon", "", 20);
			colIcon.AddImage(new Table<Bookmark>.GetImage(this.colIcon), 20);
			colIcon.CanSort = false; // cols cannot be sorted by images (obvious)
			colIcon.CanResize = false;
			colIcon.CanMove = false;
										
			var colName = tableLinks.AddColumn("name", "Name", 300);
			colName.AddText(new Table<Bookmark>.GetText(this.colName));
			colName.CanSort = false;

			tableLinks.Localize(resources);
			// Runs after the columns are added and localized, so the stored settings under this
			// key see the complete column set.
			tableLinks.LoadConfig("BookmarkManagerForm");
		}
		private void InitToolbar() {
			bOpen = toolbar.AddItem(resources["bOpen"], Images.Bookmark, new EventHandler(CmdOpen));
			bOpen.Enabled = false;
			bDelete = toolbar.AddItem(resources["bDelete"], Images.Delete, new EventHandler(CmdDelete));
			bDelete.Enabled = false;
			bRename = toolbar.AddItem(resources["bRename"], Images.Rename, new EventHandler(CmdRename));
			bRename.Enabled = false;
			bCopy= toolbar.AddItem(resources["bCopy"], Images.Copy, new EventHandler(CmdCopy));
			bCopy.Enabled = false;
			GraphicsUtil.InitDefaultToolbar(toolbar);
		}

		Image colIcon(Bookmark bookmark) {
			return Images.Get(BookmarkUtil.GetIcon(bookmark));
		}
		string colName(Bookmark bookmark) {
			return bookmark.Name;
		}
		/// <summary>
		/// Lookup, parse and store happen under one lock on the form. A cache miss is detected by a
		/// null from the map indexer. A parse result of null is stored too, but it fails the check
		/// next time, so that bookmark is parsed again on every call.
		/// </summary>
		private ZalraDorLink GetLink(Bookmark bookmark) {
			lock(this) {
				ZalraDorLink l = bookmarkToLink[bookmark];
				if(l != null) {
					return l;
				}

				l = ZalraDorLink.ParseLink(bookmark.Link);
				bookmarkToLink[bookmark] = l;
				return l;
			}
		}
		
		protected override void Dispose(bool disposing) {
			if(disposing) {
				BookmarkList.Instance.BookmarksChanged -= myBookmarksChangedHandler;
				Instance = null;
				
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.tableLinks = new NntpApp.controls.TableBookmark();
      this.contextMenu = new System.Windows.Forms.ContextMenu();
      this.miOpen = new System.Windows.Forms.MenuItem();
      this.miDelete = new System.Windows.Forms.MenuItem();
      this.miRename = new System.Windows.Forms.MenuItem();
      this.miCopy = new System.Windows.Forms.MenuItem();
      this.toolbar = new NntpApp.controls.XToolbar();
      this.SuspendLayout();
      // 
      // tableLinks
      // 
      this.tableLinks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.tableLinks.BackColor = System.Drawing.SystemColors.Control;
      this.tableLinks.CanChangeSelection = true;
      this.tableLinks.ContextMenu = this.contextMenu;
      this.tableLinks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.tableLinks.HeaderHeight = 18;
      this.tableLinks.ItemHeight = 16;
      this.tableLinks.Location = new System.Drawing.Point(0, 36);
      this.tableLinks.Name = "tableLinks";
      this.tableLinks.ScrollBarAlwaysVisible = false;
      this.tableLinks.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.tableLinks.Size = new System.Drawing.Size(626, 435);
      this.tableLinks.TabIndex = 0;
      this.tableLinks.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.bookmark.Bookmark>.SelectionChangedHandler(this.tableLinks_SelectionChanged);
      this.tableLinks.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tableLinks_KeyDown);
      this.tableLinks.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.bookmark.Bookmark>.ClickItemHandler(this.tableLinks_DoubleClickItem);
      // 
      // contextMenu
      // 
      this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miOpen,
            this.miDelete,
            this.miRename,
            this.miCopy});
      // 
      // miOpen
      // 
      this.miOpen.Index = 0;
      this.miOpen.Text = "Öffnen";
      this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
      // 
      // miDelete
      // 
      this.miDelete.Index = 1;
      this.miDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
      this.miDelete.Text = "Löschen";
      this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
      // 
      // miRename
      // 
      this.miRename.Index = 2;
      this.miRename.Text = "Umbenennen";
      this.miRename.Click += new System.EventHandler(this.miRename_Click);
      // 
      // miCopy
      // 
      this.miCopy.Index = 3;
      this.miCopy.Text = "Link kopieren";
      this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
      // 
      // toolbar
      // 
      this.toolbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.toolbar.BackColor = System.Drawing.SystemColors.Control;
      this.toolbar.BoundsSpacing = 2;
      this.toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.toolbar.ItemSpacing = 10;
      this.toolbar.Location = new System.Drawing.Point(0, 0);
      this.toolbar.MarginBottom = 5;
      this.toolbar.MarginLeft = 10;
      this.toolbar.MarginRight = 10;
      this.toolbar.MarginTop = 5;
      this.toolbar.Name = "toolbar";
      this.toolbar.Size = new System.Drawing.Size(626, 36);
      this.toolbar.TabIndex = 1;
      // 
      // BookmarkManagerForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(626, 473);
      this.Controls.Add(this.toolbar);
      this.Controls.Add(this.tableLinks);
      this.Name = "BookmarkManagerForm";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Favoriten verwalten";
      this.Closed += new System.EventHandler(this.BookmarkManagerForm_Closed);
      this.ResumeLayout(false);

    }
		
		#endregion

		private void tableLinks_KeyDown(object sender, KeyEventArgs e) {
			if(e.KeyCode == System.Windows.Forms.Keys.Escape) {
				Close();
			}
		}
		
		void BookmarkManagerForm_Closed(object sender, System.EventArgs e) {
  		Dispose();
		}
		/// <summary>
		/// Open and Rename act on one bookmark, Copy and Delete on any number. For example, three
		/// selected rows enable Copy and Delete and disable Open and Rename. Invalidate redraws the
		/// toolbar so the new enabled states show.
		/// </summary>
		private void tableLinks_SelectionChanged(List<Bookmark> selectedItems) {
			int cnt = selectedItems.Count;
			bOpen.Enabled = cnt == 1 ? true : false;
			bRename.Enabled = cnt == 1 ? true : false;
			bCopy.Enabled = cnt >= 1 ? true : false;
			bDelete.Enabled = cnt >= 1 ? true : false;
			toolbar.Invalidate();
		}
		Bookmark GetSelected() {
			return tableLinks.GetSelectedItem();
		}
		List<Bookmark> GetAllSelected() {
			return tableLinks.GetSelectedItems();
		}
		
		void CmdRename(object sender, System.EventArgs ev) {
			Bookmark item = GetSelected();
			if(item != null) {
				AppCommandsWindows.Instance.RenameBookmark(this, item);
			}
		}
		void CmdCopy(object sender, System.EventArgs ev) {
			try {
				List<Bookmark> selection = GetAllSelected();
				if(selection.Count == 0) {
					WinUtil.SetClipboard("");
				}
				else if(selection.Count == 1) {
					WinUtil.SetClipboard(selection[0].Link);
				}
				else if(selection.Count > 1) {
					StringBuilder sb = new StringBuilder();
					foreach(Bookmark bookmark in selection) {
						sb.Append(bookmark.Name + ":\r\n" + bookmark.Link + "\r\n\r\n");
					}
					WinUtil.SetClipboard(sb.ToString());
				}
			}
			catch(Exception ex) {
				// Clipboard errors are logged rather than shown.
				AppLog.Log(ex);
			}
		}
		void CmdOpen(object sender, System.EventArgs ev) {
			CmdOpen(GetSelected());
		}

		/// <summary>
		/// A null bookmark, such as when nothing is selected, does nothing. Otherwise the main
		/// window is brought forward before the link opens with the bookmark's file group.
		/// </summary>
		private void CmdOpen(Bookmark bookmark) {
			if(bookmark != null) {
				ZalraDor.Instance.BringToFront();
				ZalradorLinkUtil.OpenLink(this, bookmark.Link, false, bookmark.Filegroup);
			}
		}
		
		void CmdDelete(object sender, System.EventArgs ev) {
			List<Bookmark> selection = GetAllSelected();
			if(selection.Count == 0) {
				return;
			}
			
			// Nothing is removed unless the user answers Yes.
			if(!ConfirmDeleteBookmarks(selection)) {
				return;
			}
			
			foreach(Bookmark bookmark in selection) {
				BookmarkList.Instance.RemoveBookmark(bookmark);
			}
			// The selection is cleared because the removed bookmarks no longer belong in it.
			tableLinks.SetNoSelection();
			tableLinks.Refresh();
		}
		
		/// <summary>
		/// One bookmark is named in the message and several are counted. Yes is the default button.
		/// </summary>
		bool ConfirmDeleteBookmarks(List<Bookmark> bookmarks) {
			if(bookmarks.Count == 0) {
				return false;
			}
			if(bookmarks.Count == 1) {
				return MessageBox.Show(this, string.Format(resources["msgbox_delete"], bookmarks[0].Name), resources["msgbox_delete_title"], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
			}
			return MessageBox.Show(this, string.Format(resources["msgbox_delete_multi"], bookmarks.Count), resources["msgbox_delete_multi_title"], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
		}

		#region BookmarksChanged
		
		/// <summary>
		/// The event may come from code outside this form, so the reload goes through
		/// RunInMainThreadWait. It replaces Items with a fresh GetList result and then redraws the
		/// table.
		/// </summary>
		private void Instance_BookmarksChanged() {
			ThreadUtilWindows.RunInMainThreadWait(this, new ThreadStart(
			delegate() {
				tableLinks.Items = BookmarkList.Instance.GetList();
				tableLinks.Refresh();
			}
			));
		}
		#endregion BookmarksChanged

		#region Context Menu
		private void miOpen_Click(object sender, System.EventArgs e) {
			CmdOpen(sender, e);
		}

		private void miDelete_Click(object sender, System.EventArgs e) {
			CmdDelete(sender, e);
		}

		private void miRename_Click(object sender, System.EventArgs e) {
			CmdRename(sender, e);
		}

		private void miCopy_Click(object sender, System.EventArgs e) {
			CmdCopy(sender, e);
		}
		#endregion
		/// <summary>
		/// This opens the clicked bookmark itself, not the current selection.
		/// </summary>
		private void tableLinks_DoubleClickItem(Bookmark bookmark, int index, string column) {
			CmdOpen(bookmark);
		}
	}
}
