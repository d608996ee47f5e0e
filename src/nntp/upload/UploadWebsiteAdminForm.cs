/*
 * Lists the upload wishlist entries in a table and lets the user view, open or delete them. Reload
 * fetches the list over RPC when the form loads or when F5 is pressed, and replaces the table
 * items. The toolbar, the context menu and double-click all feed entries into the CmdInfo, CmdOpen
 * and CmdDelete pairs. In each pair the parameterless method reads the selection and the list
 * overload does the work. Selection changes decide which toolbar items are enabled and which menu
 * items show, and RPC results reach the table only through RunInMainThreadWait.
 */
using System;
using System.Collections.Generic;
using NntpApp.controls;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
    /// <summary>
    /// The admin form for the upload websites.
    /// </summary>
    public class UploadWebsiteAdminForm : System.Windows.Forms.Form
    {
        ///////////////////////////////////////////////////////////////////
		// Controls

        private System.ComponentModel.IContainer components;

		/// <summary>
		/// Holds UploadWishlist rows with multi-row selection; its Items list is edited in place
		/// after deletes instead of being reloaded.
		/// </summary>
		private TableUploadWishlist table;
        private XToolbar toolbar;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem miInfo;
        private System.Windows.Forms.ToolStripMenuItem miOpen;
        private System.Windows.Forms.ToolStripMenuItem miDelete;
        private XToolbarItem toolbarInfo;
        private XToolbarItem toolbarOpen;
        private XToolbarItem toolbarDelete;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
            miInfo = new System.Windows.Forms.ToolStripMenuItem();
            miOpen = new System.Windows.Forms.ToolStripMenuItem();
            miDelete = new System.Windows.Forms.ToolStripMenuItem();
            toolbar = new XToolbar();
            table = new TableUploadWishlist();
            contextMenu.SuspendLayout();
            SuspendLayout();
            // 
            // contextMenu
            // 
            contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            miInfo,
            miOpen,
            miDelete});
            contextMenu.Name = "contextMenu";
            contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            contextMenu.Size = new System.Drawing.Size(133, 70);
            contextMenu.Opening += new System.ComponentModel.CancelEventHandler(contextMenu_Opening);
            // 
            // miInfo
            // 
            miInfo.Name = "miInfo";
            miInfo.Size = new System.Drawing.Size(132, 22);
            miInfo.Text = "Info";
            miInfo.Click += new System.EventHandler(miInfo_Click);
            // 
            // miOpen
            // 
            miOpen.Name = "miOpen";
            miOpen.Size = new System.Drawing.Size(132, 22);
            miOpen.Text = "Open Link";
            miOpen.Click += new System.EventHandler(miOpen_Click);
            // 
            // miDelete
            // 
            miDelete.Name = "miDelete";
            miDelete.Size = new System.Drawing.Size(132, 22);
            miDelete.Text = "Delete";
            miDelete.Click += new System.EventHandler(miDelete_Click);
            // 
            // toolbar
            // 
            toolbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            toolbar.BackColor = System.Drawing.SystemColors.Control;
            toolbar.BoundsSpacing = 2;
            toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            toolbar.ItemSpacing = 10;
            toolbar.Location = new System.Drawing.Point(0, 0);
            toolbar.MarginBottom = 5;
            toolbar.MarginLeft = 10;
            toolbar.MarginRight = 10;
            toolbar.MarginTop = 5;
            toolbar.Name = "toolbar";
            toolbar.Size = new System.Drawing.Size(669, 36);
            toolbar.TabIndex = 1;
            // 
            // table
            // 
            table.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            table.BackColor = System.Drawing.SystemColors.Control;
            table.CanChangeSelection = true;
            table.ContextMenuStrip = contextMenu;
            table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            table.HeaderHeight = 18;
            table.ItemHeight = 16;
            table.Location = new System.Drawing.Point(2, 36);
            table.Name = "table";
            table.ScrollBarAlwaysVisible = false;
            table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            table.Size = new System.Drawing.Size(663, 468);
            table.TabIndex = 0;
            table.SelectionChanged += new NntpApp.controls.Table<UploadWishlist>.SelectionChangedHandler(table_SelectionChanged);
            table.KeyDown += new System.Windows.Forms.KeyEventHandler(table_KeyDown);
            table.DoubleClickItem += new NntpApp.controls.Table<UploadWishlist>.ClickItemHandler(table_DoubleClickItem);
            // 
            // UploadWebsiteAdminForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(667, 506);
            Controls.Add(toolbar);
            Controls.Add(table);
            Name = "UploadWebsiteAdminForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Upload Websites";
            FormClosed += new System.Windows.Forms.FormClosedEventHandler(UploadWebsiteAdminForm_FormClosed);
            KeyDown += new System.Windows.Forms.KeyEventHandler(UploadWebsiteAdminForm_KeyDown);
            Load += new System.EventHandler(UploadWebsiteAdminForm_Load);
            contextMenu.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UploadWebsiteAdminForm()
        {
			InitializeComponent();

			WinUtil.InitColors(this);
            Icon = forms.ZalraDor.Instance.Icon;

            InitToolbar();
            InitTable();
            InitContextMenu();
        }

        private void InitContextMenu()
        {
            miDelete.Image = Images.Edit;
            miOpen.Image = Images.HelpEarth;
            miInfo.Image = Images.Info;
        }

        /// <summary>
        /// Init the table columns.
        /// </summary>
        private void InitTable()
        {
            // A fixed icon column, 20 wide, showing the same image for every row; it cannot be
            // sorted, moved or resized.
            var col = table.AddColumn("", "", 20);
            col.AddImage(delegate(UploadWishlist u) { return Images.HelpEarth; }, 20);
            col.CanSort = false;
            col.CanMove = false;
            col.CanResize = false;
 
            // The Link column shows each entry's Link; it can still be resized but not sorted or
            // moved.
            col = table.AddColumn("link", "Link", 200);
            col.AddText(delegate(UploadWishlist w) { return w.Link; });
            col.CanSort = false;
            col.CanMove = false;
        }

        /// <summary>
        /// Init the toolbar.
        /// </summary>
        private void InitToolbar()
        {
            toolbarInfo = toolbar.AddItem("Info", Images.Edit,
                new EventHandler(delegate(object o, EventArgs e) { CmdInfo(); }));

            toolbarOpen = toolbar.AddItem("Open Link", Images.HelpEarth,
                                          new EventHandler(delegate(object o, EventArgs e) { CmdOpen(); }));

            toolbarDelete = toolbar.AddItem("Delete", Images.Delete,
                new EventHandler(delegate(object o, EventArgs e) { CmdDelete(); }));

            GraphicsUtil.InitDefaultToolbar(toolbar);
            // Items start disabled because nothing is selected yet; table_SelectionChanged enables
            // them later.
            SetToolbarDisabled();
        }

        /// <summary>
        /// Enables the correct toolbar items based on count.
        /// </summary>
        /// <param name="count">Number of selected items.</param>
        private void SetToolbarEnabled(int count)
        {
            // Info and Open need exactly one selected entry and Delete needs at least one, e.g.
            // two selected rows enable only Delete, and zero disables all three.
            toolbarInfo.Enabled = count == 1;
            toolbarOpen.Enabled = count == 1;
            toolbarDelete.Enabled = (count >= 1);
            toolbar.Refresh();
        }

        /// <summary>
        /// Set the navigation toolbar buttons to disable mode.
        /// </summary>
        private void SetToolbarDisabled()
        {
            SetToolbarEnabled(0);
        }

        private void CmdDelete()
        {
            CmdDelete(GetSelectedItems());
        }

        /// <summary>
        /// Delete the wishlist items.
        /// </summary>
        /// <param name="list"></param>
        private void CmdDelete(List<UploadWishlist> list)
        {
            // The form stays busy until the RPC finishes; the completion delegate clears the busy
            // state whether or not the call succeeded.
            WinUtil.SetBusy(this, true);
            RpcClientUtil.Call("UploadWishlistDelete", RpcClient.ServerType.DATA, 3, 200,
                               delegate(RpcClient rpc)
                               {
                                   // Only the IDs go to the server; the list objects are kept so
                                   // the same rows can be removed afterwards.
                                   List<long> idList = new List<long>();
                                   foreach (var w in list)
                                   {
                                       idList.Add(w.ID);
                                   }

                                   // Delete the wishlists.
                                   UploadWishlistRpc.DeleteUploadWishlist(rpc, idList);
                               },
                               delegate(bool success)
                               {
                                   WinUtil.SetBusy(this, false);
                                   if (success)
                                   {
                                       // On success the same objects are removed from table.Items
                                       // on the form's thread instead of reloading, and the
                                       // selection is cleared because it pointed at removed rows;
                                       // on failure the table is left unchanged.
                                       ThreadUtilWindows.RunInMainThreadWait(this, delegate
                                       {
                                           // Remove the client-side items, then update the table.
                                           foreach (var l in list)
                                           {
                                               table.Items.Remove(l);
                                           }

                                           table.SetNoSelection();
                                           table.Refresh();
                                       });
                                   }
                               }
                );
        }

        /// <summary>
        /// Open the selected wishlist items as links in the browser.
        /// </summary>
        private void CmdOpen()
        {
            CmdOpen(GetSelectedItems());
        }

        /// <summary>
        /// Open the given wishlist upload links.
        /// </summary>
        /// <param name="list"></param>
        private void CmdOpen(List<UploadWishlist> list)
        {
            // Open the upload wishlist link in the web browser.
            foreach (var w in list)
            {
                // Links that fail IsValidUploadLink, called with false as its second argument, are
                // skipped without notice.
                if (UploadUtil.IsValidUploadLink(w.Link, false))
                {
                    WinUtil.OpenURL(w.Link);
                }
            }
        }

        /// <summary>
        /// Show the info.
        /// </summary>
        private void CmdInfo()
        {
            CmdInfo(GetSelectedItems());
        }

        /// <summary>
        /// Show info for the specified list of wishlists.  Should just be one.
        /// </summary>
        /// <param name="list"></param>
        private void CmdInfo(List<UploadWishlist> list)
        {
            // Any count other than one does nothing, so a multi-selection never opens the dialog.
            if (list.Count == 1)
            {
                var w = list[0];
                using (var form = new UploadWebsiteViewForm(w))
                {
                    form.ShowDialog(this);
                    // The dialog reports its own deletion, so the row is dropped locally without
                    // another RPC.
                    if (form.UploadWishlistDeleted)
                    {
                        // Remove the client-side items, then update the table.
                        table.Items.Remove(w);
                        table.SetNoSelection();
                        table.Refresh();
                    }
                }
            }
        }

        private void UploadWebsiteAdminForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Disposing on close also releases components, which owns the context menu.
            Dispose();
        }

        private void miInfo_Click(object sender, EventArgs e)
        {
            CmdInfo();
        }

        private void miOpen_Click(object sender, EventArgs e)
        {
            CmdOpen();
        }

        private void miDelete_Click(object sender, EventArgs e)
        {
            CmdDelete();
        }

        private List<UploadWishlist> GetSelectedItems()
        {
            return table.GetSelectedItems();
        }

        private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An empty selection cancels the menu entirely; otherwise Delete shows for any
            // selection and Info and Open only for a single one, matching SetToolbarEnabled.
            int count = GetSelectedItems().Count;
            if (count == 0)
            {
                e.Cancel = true;
                return;
            }

            miDelete.Visible = (count >= 1);

            miInfo.Visible = (count == 1);
            miOpen.Visible = (count == 1);
        }

        private void table_SelectionChanged(List<UploadWishlist> list)
        {
            SetToolbarEnabled(list.Count);
        }

        private void table_DoubleClickItem(UploadWishlist item, int index, string column)
        {
            // Double-click shows info for the clicked item alone, whatever else is selected; a
            // null item is ignored.
            if (item != null)
            {
                var list = new List<UploadWishlist>();
                list.Add(item);
                CmdInfo(list);
            }
        }

        private void UploadWebsiteAdminForm_Load(object sender, EventArgs e)
        {
            Reload();
        }

        /// <summary>
        /// Runs the query through RpcClientUtil and touches the table only when the call succeeded
        /// and returned a list, so a failed call or a null list leaves the current rows as they
        /// are. On success the table takes the new list, loses selection and focus, and scrolls to
        /// the top.
        /// </summary>
        private void Reload()
        {
            List<UploadWishlist> list = null;

            WinUtil.SetBusy(this, true);
            RpcClientUtil.Call("LoadUploadWishlist", RpcClient.ServerType.DATA, 3, 250,
               delegate(RpcClient rpc)
               {
                   // list is captured by both delegates, so the value set here is what the
                   // completion delegate reads.
                   list = UploadWishlistRpc.QueryUploadWishlist(rpc);
               },
               delegate(bool success)
               {
                   WinUtil.SetBusy(this, false);
                   if (success)
                   {
                       ThreadUtilWindows.RunInMainThreadWait(this, delegate
                       {
                           if (list != null)
                           {
                               table.Items = list;
                               table.SetNoSelection();
                               table.SetNoFocus();
                               table.ScrollTo(0);
                               table.Refresh();
                           }
                       });
                   }
               }
            );

        }

        #region Keyboard commands

        /// <summary>
        /// F5 reloads from the table's KeyDown as well as from the form's own; Handled marks the
        /// key as consumed.
        /// </summary>
        private void table_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F5)
            {
                Reload();
                e.Handled = true;
            }
        }

        private void UploadWebsiteAdminForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F5)
            {
                Reload();
                e.Handled = true;
            }
        }

        #endregion Keyboard commands
    }
}
