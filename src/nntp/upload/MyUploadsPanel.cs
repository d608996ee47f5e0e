/*
 * Shows the user's own uploads in a sortable table and refreshes them from the server. Reload
 * starts a background load of up to MaxUploadsPerPage entries and is skipped while isLoading is
 * set. ShowUploads then clears the flag and hands the list to the UI thread. There it is sorted by
 * the last chosen column and direction and shown with the previous selection kept. A second thread
 * reloads every minute while the panel is visible. The context menu deletes, edits or toggles auto
 * upload for the selection, or shows its log; all but delete are shown only to admins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	// Has to overide Dispose to clean up the component list.
	public class MyUploadsPanel : UserControl
	{
		private const int MaxUploadsPerPage = 100;

		private IContainer components;
		private controls.TableUpload tableUploads;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem miDelete;
		private ToolStripMenuItem miLog;
		private ToolStripMenuItem miAutoUpload;
		private ToolStripMenuItem miEditUpload;
		/// <summary>
		/// Set by Reload and cleared by ShowUploads; volatile because it is written on the loading
		/// thread and read on the UI thread.
		/// </summary>
		volatile bool isLoading = false;

		public static XResource resources = new XResource("My Uploads");
		/// <summary>
		/// Column key and direction of the last sort, reused on every reload so new data keeps the
		/// user's order.
		/// </summary>
		string sort = "date";
		bool sortDown = true;

		public MyUploadsPanel()
		{
			InitializeComponent();
			InitTable();

			miDelete.Text = resources["delete"];
			miLog.Visible = Program.IsFreezoneAdmin;
			miAutoUpload.Visible = Program.IsFreezoneAdmin;
			miEditUpload.Visible = Program.IsFreezoneAdmin;
			miEditUpload.Text = NewUploadForm.TitleEdit;
			
			WinUtil.InitColors(this);
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.miAutoUpload = new System.Windows.Forms.ToolStripMenuItem();
			this.miEditUpload = new System.Windows.Forms.ToolStripMenuItem();
			this.miLog = new System.Windows.Forms.ToolStripMenuItem();
			this.tableUploads = new NntpApp.controls.TableUpload();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miEditUpload,
            this.miDelete,
            this.miAutoUpload,
            this.miLog});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.contextMenu.ShowImageMargin = false;
			this.contextMenu.Size = new System.Drawing.Size(128, 114);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
			// 
			// miDelete
			// 
			this.miDelete.Name = "miDelete";
			this.miDelete.Size = new System.Drawing.Size(127, 22);
			this.miDelete.Text = "Delete";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// miAutoUpload
			// 
			this.miAutoUpload.Name = "miAutoUpload";
			this.miAutoUpload.Size = new System.Drawing.Size(127, 22);
			this.miAutoUpload.Text = "Auto Upload";
			this.miAutoUpload.Visible = false;
			this.miAutoUpload.Click += new System.EventHandler(this.miAutoUpload_Click);
			// 
			// miEditUpload
			// 
			this.miEditUpload.Name = "miEditUpload";
			this.miEditUpload.Size = new System.Drawing.Size(127, 22);
			this.miEditUpload.Text = "Edit Upload";
			this.miEditUpload.Click += new System.EventHandler(this.miEditUpload_Click);
			// 
			// miLog
			// 
			this.miLog.Name = "miLog";
			this.miLog.Size = new System.Drawing.Size(127, 22);
			this.miLog.Text = "Log";
			this.miLog.Visible = false;
			this.miLog.Click += new System.EventHandler(this.miLog_Click);
			// 
			// tableUploads
			// 
			this.tableUploads.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tableUploads.BackColor = System.Drawing.SystemColors.Control;
			this.tableUploads.CanChangeSelection = true;
			this.tableUploads.ContextMenuStrip = this.contextMenu;
			this.tableUploads.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableUploads.HeaderHeight = 18;
			this.tableUploads.ItemHeight = 16;
			this.tableUploads.Location = new System.Drawing.Point(8, 0);
			this.tableUploads.Name = "tableUploads";
			this.tableUploads.ScrollBarAlwaysVisible = false;
            this.tableUploads.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.tableUploads.Size = new System.Drawing.Size(601, 344);
			this.tableUploads.TabIndex = 0;
			this.tableUploads.Sort += new NntpApp.controls.Table<Upload>.SortEventHandler(this.tableUploads_Sort);
			this.tableUploads.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tableUploads_KeyDown);
			this.tableUploads.DoubleClickItem += new NntpApp.controls.Table<Upload>.ClickItemHandler(this.tableUploads_DoubleClickItem);
			// 
			// MyUploadsPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableUploads);
			this.Name = "MyUploadsPanel";
			this.Size = new System.Drawing.Size(612, 357);
			this.Load += new System.EventHandler(this.MyUploadsPanel_Load);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		void InitTable()
		{
			UploadTableUtil.AddColumnIcon(tableUploads);

			controls.Table<Upload>.Column column;
			column = tableUploads.AddColumn("date", resources["date"], 80);
			column.AddText(
				delegate(Upload upload) { return NntpUtil.FormatDate(upload.Created); 
			});

			column = tableUploads.AddColumn("newsgroup", resources["newsgroup"], 
				MaxUploadsPerPage);
			column.AddTextStyle(
				delegate(Upload upload) { return NntpUtil.FormatNewsgroup(upload.Newsgroup); 
			});
			
			column = tableUploads.AddColumn("category", resources["category"], 
				MaxUploadsPerPage);
			column.AddText(
				delegate(Upload upload) { return upload.Category; 
			});
			UploadTableUtil.AddColumnInfo(tableUploads);
            UploadTableUtil.AddColumnRating(ZalraDor.Instance, tableUploads);
			UploadTableUtil.AddColumnTitle(tableUploads, 400);

			column = tableUploads.AddColumn("state", resources["status"], 200);
			column.AddText(
				delegate(Upload upload) { return upload.StateLocalized; 
			});
			tableUploads.SetSort(sort, sortDown);
		}

		// -------------------------------------------------------------------------------
		// RPC and Load

		public void Reload(bool showMouseBusy)
		{
			// A reload requested while one is in flight is dropped rather than queued.
			if (isLoading)
				return;
			isLoading = true;

			if (showMouseBusy)
				WinUtil.SetBusy(this, true);

			// Load upload list
			ThreadUtil.StartThread("MyUploads", delegate { LoadFromServer(showMouseBusy); });
		}

		void LoadFromServer(bool showMouseBusy)
		{
			try
			{
				List<Upload> uploads;

				if (AppConfig.Instance.IsAccountConfigured())
				{
					int uploadCount;
					RpcClient client = new RpcClient(RpcClient.ServerType.PRIMARY_NEWSSERVER);
					using (client)
					{
						uploads = UploadRPC.GetUploadList(client, "my_uploads", 0, 0, MaxUploadsPerPage, out uploadCount);
					}
				}
				else
					uploads = new List<Upload>(); // Don't load info for demo version
				ShowUploads(uploads, showMouseBusy);
			}
			catch (Exception exception)
			{
				// On failure null is passed, so the busy cursor and isLoading are still reset
				// while the table keeps its current rows.
				ShowUploads(null, showMouseBusy);
                AppLog.Log(exception);
			}
		}

		void ShowUploads(List<Upload> uploads, bool showMouseBusy)
		{
			// If the panel was disposed during the load, the control is not touched.
			if (IsDisposed)
				return;

			if (showMouseBusy)
				WinUtil.SetBusy(this, false);

			isLoading = false;
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
			{
				if (uploads != null)
				{
					Sort(uploads);

					// The selection is read before Items is replaced and reapplied after, so
					// selected uploads still in the new list stay selected.
					List<Upload> selection = tableUploads.GetSelectedItems();
					tableUploads.Items = uploads;
					tableUploads.SetSelection(selection);
					Refresh();
				}
			});
		}

		private void MyUploadsPanel_Load(object sender, EventArgs e)
		{
			if (!DesignMode)
			{
				Reload(true);
				StartAutoReload();
			}
		}

		void Sort(List<Upload> uploads)
		{
			Upload.Sort(uploads, sort, sortDown);
		}

		/// <summary>
		/// Called by the table when the user clicks a header; storing sort and sortDown makes later
		/// reloads keep that order.
		/// </summary>
		private void tableUploads_Sort(List<Upload> uploads, string sort, bool sortDown)
		{
			this.sort = sort;
			this.sortDown = sortDown;
			Sort(uploads);
		}

		private void contextMenu_Opening(object sender, CancelEventArgs e)
		{
			int selectedCount = this.GetSelectedUploads().Count;
			if (selectedCount == 0)
			{
				// Cancelling keeps the menu closed when nothing is selected.
				e.Cancel = true;
				return;
			}

			miEditUpload.Visible = Program.IsFreezoneAdmin && selectedCount == 1;
		}

		private void miDelete_Click(object sender, EventArgs e)
		{
			List<Upload> uploads = GetSelectedUploads();
			if (uploads.Count == 0)
				return;
			if (MessageBox.Show(this, resources["confirm_delete"], resources["delete"],
				MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk,
				MessageBoxDefaultButton.Button1) != DialogResult.Yes)
				return;

			// The callback runs once per upload. Each successful deletion is removed from the
			// table and the selection on the UI thread, while failed ones stay listed.
			UploadUtil.DeleteUploads(uploads, 
				delegate(Upload upload, bool success)
			{
				if (success && !IsDisposed)
				{
					ThreadUtilWindows.RunInMainThreadWait(this, delegate
					{
						List<Upload> selection = tableUploads.GetSelectedItems();
						selection.Remove(upload);
						tableUploads.Items.Remove(upload);
						tableUploads.SetSelection(selection);
						tableUploads.Refresh();
					});
				}
			});
		}

		private List<Upload> GetSelectedUploads()
		{
			return tableUploads.GetSelectedItems();
		}

		private void tableUploads_DoubleClickItem(Upload upload,
			int index, string column)
		{
			// Double clicks on the nfo and rating columns do nothing here. Elsewhere the filegroup
			// is opened, and if that fails, its link.
			if (column != "nfo" && column != "rating")
			{
				bool success = UploadUtilWindows.OpenUploadFilegroup(upload);

				if (!success)
					UploadUtilWindows.OpenUploadLink(upload);
			}
		}

		private void miLog_Click(object sender, EventArgs e)
		{
			List<Upload> uploads = GetSelectedUploads();
			if (uploads.Count == 1)
				UploadUtilWindows.ShowLog(uploads[0]);
		}

		private void tableUploads_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F5)
				Reload(true);
		}

		private void miAutoUpload_Click(object sender, EventArgs e)
		{
			UploadUtil.ToggleAutoUpload(
				GetSelectedUploads(),
				delegate
				{
					ThreadUtilWindows.RunInMainThreadNoWait(this, delegate { tableUploads.Refresh(); });
				});
		}

		/// <summary>
		/// Every 60 seconds the thread checks for disposal, then reloads on the UI thread without a
		/// busy cursor, but only while the panel is visible.
		/// </summary>
		void StartAutoReload()
		{
			ThreadUtil.StartThread("MyUploadsReload", 
				delegate
			{
				while(true)
				{
					Thread.Sleep(60000);
					if (IsDisposed)
						return;

					ThreadUtilWindows.RunInMainThreadWait(
						this,
						delegate
					{
						if (Visible)
							Reload(false);
					});
				}
			});
		}

		private void miEditUpload_Click(object sender, EventArgs e)
		{
			List<Upload> selectedUploads = GetSelectedUploads();
			if (selectedUploads.Count != 1)
				return;

			AppCommandsWindows.Instance.OpenEditUpload(selectedUploads[0]);
		}
	}
}
