/*
 * Shows a paged table of uploads for one category, listing either new or best uploads depending on
 * SetMode. LoadUploads works out the page offset and starts a LoadUploadsThread, which fetches one
 * page over RpcClient off the UI thread. OnUploadsLoaded then moves to the UI thread, sorts the
 * page by the current column, resets selection and rebuilds the page links. Starting a new load
 * cancels the callback of the previous one, so stale results are dropped. For admins the shared
 * context menu gains edit, delete, auto-upload and log items, shown or hidden by how many items
 * are selected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.nntp.upload;

namespace NntpApp.nntp.upload {
  public class BrowseUploadsListPanel : UserControl {
    private static readonly XResource resources = new XResource("Browse Uploads");
    /// <summary>
    /// Page size used for the server offset: page 3 gives (3 - 1) * 200 = 400.
    /// </summary>
    private const int UploadsPerPage = 200;

    /// <summary>
    /// Pages are numbered from 1.
    /// </summary>
    private int currentPage = 1;
    /// <summary>
    /// Set by SetupPages after each load; while it is still 0, SwitchPage rejects every page.
    /// </summary>
    private int numPages;
    /// <summary>
    /// Current sort key and direction; SetMode, the table's sort event and the local Sort all share
    /// these two fields.
    /// </summary>
    private string sort = "date_upload";
    private bool sortDown = true;
    /// <summary>
    /// The load in progress, or null; replaced on every LoadUploads call.
    /// </summary>
    private LoadUploadsThread loadThread;
    PresetGroupCategory currentCategory;
    bool bestUploads = false;

    private System.ComponentModel.IContainer components = null;
    private NntpApp.forms.ThreadButtonBar filegroupToolbar;
    private NntpApp.controls.NavigationButton navigationButtons;
    private System.Windows.Forms.Label labelPage;
    private NntpApp.controls.LinkListControl linkListPages;
    private NntpApp.controls.TableUpload tableUploads;
    private System.Windows.Forms.ContextMenuStrip contextMenu;
    private System.Windows.Forms.ToolStripMenuItem miAutoUpload;
    private System.Windows.Forms.ToolStripMenuItem miLog;
    private NntpApp.forms.ThreadContextControl threadContextControl;
    private System.Windows.Forms.ToolStripSeparator miSeperator;
    private System.Windows.Forms.ToolStripMenuItem miEditUpload;
    private System.Windows.Forms.ToolStripMenuItem miDeleteUpload;

    /// <summary>
    /// Each instance performs one fetch. The constructor turns on the busy indicator and starts the
    /// thread at once, and Run reports back through parent.OnUploadsLoaded unless DoCancel was
    /// called first.
    /// </summary>
    private class LoadUploadsThread {
      private BrowseUploadsListPanel parent;
      private PresetGroupCategory category;
      private int offset;
      private int count;
      /// <summary>
      /// Written by the UI thread through DoCancel and read by the worker thread, hence volatile.
      /// </summary>
      private volatile bool cancel;

      public LoadUploadsThread(BrowseUploadsListPanel parent, PresetGroupCategory category, int offset, int count) {
        this.parent = parent;
        this.category = category;
        this.offset = offset;
        this.count = count;
        SetBusy(true);
        ThreadUtil.StartThread("LoadUploads", new ThreadStart(Run));
      }

      public void DoCancel() {
        cancel = true;
      }

      private void SetBusy(bool busy) {
        WinUtil.SetBusy(busy);
      }

      private void Run() {
        try {
          List<Upload> uploads;
          int totalNumResults = 0;
          using (RpcClient client = new RpcClient(RpcClient.ServerType.Misc)) {
            // bestUploads is read when the thread runs, not when it was created, so a SetMode call
            // in between changes which list is fetched.
            string procedure = parent.bestUploads ? "best_uploads_by_category" : "new_uploads_by_category";
            // A null category is sent as ID 0.
            uploads = UploadRPC.GetUploadList(client, procedure, category == null ? 0 : category.ID, offset, count, out totalNumResults);
          }

          // A cancelled load discards its results, but the finally block still clears the busy
          // state.
          if (!cancel) {
            parent.OnUploadsLoaded(uploads, totalNumResults);
          }
        } catch (Exception x) {
          // On failure an uncancelled load reports null with 0 results, which empties the table
          // and leaves 0 pages.
          if (!cancel) {
            parent.OnUploadsLoaded(null, 0);
          }
          AppLog.Log(x);
        } finally {
          SetBusy(false);
        }
      }
    }


    public BrowseUploadsListPanel() {
      InitializeComponent();
      InitTableUploads();
      WinUtil.InitColors(this);

      InitContextMenu();
      InitNavigation();
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.labelPage = new System.Windows.Forms.Label();
      this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.miEditUpload = new System.Windows.Forms.ToolStripMenuItem();
      this.miAutoUpload = new System.Windows.Forms.ToolStripMenuItem();
      this.miLog = new System.Windows.Forms.ToolStripMenuItem();
      this.miSeperator = new System.Windows.Forms.ToolStripSeparator();
      this.filegroupToolbar = new NntpApp.forms.ThreadButtonBar();
      this.navigationButtons = new NntpApp.controls.NavigationButton();
      this.tableUploads = new NntpApp.controls.TableUpload();
      this.linkListPages = new NntpApp.controls.LinkListControl();
      this.threadContextControl = new NntpApp.forms.ThreadContextControl();
      this.miDeleteUpload = new System.Windows.Forms.ToolStripMenuItem();
      this.contextMenu.SuspendLayout();
      this.SuspendLayout();
      // labelPage
      this.labelPage.BackColor = System.Drawing.SystemColors.Control;
      this.labelPage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.labelPage.Location = new System.Drawing.Point(164, 39);
      this.labelPage.Name = "labelPage";
      this.labelPage.Size = new System.Drawing.Size(40, 20);
      this.labelPage.TabIndex = 30;
      this.labelPage.Text = "Page:";
      this.labelPage.Visible = false;
      // contextMenu
      this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.miEditUpload,
        this.miDeleteUpload,
        this.miAutoUpload,
        this.miLog,
        this.miSeperator});
      this.contextMenu.Name = "contextMenu";
      this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
      this.contextMenu.ShowImageMargin = false;
      this.contextMenu.Size = new System.Drawing.Size(128, 120);
      // miEditUpload
      this.miEditUpload.Name = "miEditUpload";
      this.miEditUpload.Size = new System.Drawing.Size(127, 22);
      this.miEditUpload.Text = "Edit Upload";
      this.miEditUpload.Click += new System.EventHandler(this.miEditUpload_Click);
      // miAutoUpload
      this.miAutoUpload.Name = "miAutoUpload";
      this.miAutoUpload.Size = new System.Drawing.Size(127, 22);
      this.miAutoUpload.Text = "Auto Upload";
      this.miAutoUpload.Visible = false;
      this.miAutoUpload.Click += new System.EventHandler(this.miAutoUpload_Click);
      // miLog
      this.miLog.Name = "miLog";
      this.miLog.Size = new System.Drawing.Size(127, 22);
      this.miLog.Text = "Log";
      this.miLog.Click += new System.EventHandler(this.miLog_Click);
      // miSeperator
      this.miSeperator.Name = "miSeperator";
      this.miSeperator.Size = new System.Drawing.Size(124, 6);
      // filegroupToolbar
      this.filegroupToolbar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.filegroupToolbar.BackColor = System.Drawing.Color.Transparent;
      this.filegroupToolbar.Location = new System.Drawing.Point(0, 1);
      this.filegroupToolbar.Name = "filegroupToolbar";
      this.filegroupToolbar.Size = new System.Drawing.Size(685, 36);
      this.filegroupToolbar.TabIndex = 32;
      // navigationButtons
      this.navigationButtons.Location = new System.Drawing.Point(8, 35);
      this.navigationButtons.Name = "navigationButtons";
      this.navigationButtons.Size = new System.Drawing.Size(152, 24);
      this.navigationButtons.TabIndex = 31;
      // tableUploads
      this.tableUploads.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.tableUploads.BackColor = System.Drawing.SystemColors.Control;
      this.tableUploads.CanChangeSelection = true;
      this.tableUploads.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.tableUploads.HeaderHeight = 18;
      this.tableUploads.ItemHeight = 16;
      this.tableUploads.Location = new System.Drawing.Point(0, 65);
      this.tableUploads.Margin = new System.Windows.Forms.Padding(0);
      this.tableUploads.Name = "tableUploads";
      this.tableUploads.ScrollBarAlwaysVisible = false;
      this.tableUploads.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
      this.tableUploads.Size = new System.Drawing.Size(688, 520);
      this.tableUploads.TabIndex = 28;
      this.tableUploads.SelectionChanged += new Table<Upload>.SelectionChangedHandler(this.tableUploads_SelectionChanged);
      this.tableUploads.Sort += new Table<Upload>.SortEventHandler(this.tableUploads_Sort);
      this.tableUploads.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tableUploads_KeyDown);
      this.tableUploads.DoubleClickItem += new Table<Upload>.ClickItemHandler(this.tableUploads_DoubleClickItem);
      // linkListPages
      this.linkListPages.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.linkListPages.BackColor = System.Drawing.SystemColors.Control;
      this.linkListPages.ColorMouseOver = System.Drawing.Color.Red;
      this.linkListPages.ColorNormal = System.Drawing.Color.MediumBlue;
      this.linkListPages.ColorText = System.Drawing.Color.Black;
      this.linkListPages.ColorVisited = System.Drawing.Color.FromArgb(50, 25, 139);
      this.linkListPages.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Underline);
      this.linkListPages.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8F);
      this.linkListPages.HSpace = 5;
      this.linkListPages.Location = new System.Drawing.Point(204, 39);
      this.linkListPages.Name = "linkListPages";
      this.linkListPages.Size = new System.Drawing.Size(456, 20);
      this.linkListPages.TabIndex = 29;
      this.linkListPages.Visible = false;
      // threadContextControl
      this.threadContextControl.Location = new System.Drawing.Point(480, 530);
      this.threadContextControl.Name = "threadContextControl";
      this.threadContextControl.Size = new System.Drawing.Size(159, 32);
      this.threadContextControl.TabIndex = 33;
      this.threadContextControl.Visible = false;
      // miDeleteUpload
      this.miDeleteUpload.Name = "miDeleteUpload";
      this.miDeleteUpload.Size = new System.Drawing.Size(127, 22);
      this.miDeleteUpload.Text = "Delete Upload";
      this.miDeleteUpload.Click += new System.EventHandler(this.miDeleteUpload_Click);
      // BrowseUploadsListPanel
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Controls.Add(this.filegroupToolbar);
      this.Controls.Add(this.navigationButtons);
      this.Controls.Add(this.threadContextControl);
      this.Controls.Add(this.labelPage);
      this.Controls.Add(this.tableUploads);
      this.Controls.Add(this.linkListPages);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "BrowseUploadsListPanel";
      this.Size = new System.Drawing.Size(688, 587);
      this.Load += new System.EventHandler(this.BrowseUploadsListPanel_Load);
      this.contextMenu.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Only switches the fetch procedure and default sort key (rating for best, upload date for
    /// new); nothing is reloaded until LoadUploads is called.
    /// </summary>
    public void SetMode(bool bestUploads) {
      this.bestUploads = bestUploads;

      if (bestUploads) {
        this.sort = "rating";
      } else {
        this.sort = "date_upload";
      }
      tableUploads.SetSort(sort, sortDown);
    }

    private void InitNavigation() {
      navigationButtons.SetPreviousEnabled(false);
      navigationButtons.SetNextEnabled(false);
      // Both buttons go through SwitchPage, which ignores pages outside 1..numPages.
      navigationButtons.PreviousClicked += new EventHandler(
        delegate(object a, EventArgs b) {
          SwitchPage(currentPage - 1);
        });
      navigationButtons.NextClicked += new EventHandler(
        delegate(object a, EventArgs b) {
          SwitchPage(currentPage + 1);
        });
      labelPage.Text = resources["page:"];
    }

    /// <summary>
    /// The table uses the thread context control's menu, and that control asks this panel for its
    /// selection as filegroups converted from the selected uploads.
    /// </summary>
    private void InitContextMenu() {
      threadContextControl.Visible = false;

      threadContextControl.Visible = false;
      tableUploads.ContextMenuStrip = threadContextControl.ctxMenu;
      threadContextControl.SetSelectionSource(() => {
        return GetSelectedFilegroups();
      });

      // The admin items are inserted at positions 0 to 4, ahead of the menu's existing entries.
      if (NntpApp.Program.IsFreezoneAdmin) {
        miAutoUpload.Image = Images.ArrowRightGreen;
        miLog.Image = Images.Text;

        miEditUpload.Image = Images.Edit;
        miEditUpload.Text = NewUploadForm.TitleEdit;
        miDeleteUpload.Text = MyUploadsPanel.resources["delete"];
        miDeleteUpload.Image = Images.Delete;

        threadContextControl.ctxMenu.Items.Insert(0, miEditUpload);
        threadContextControl.ctxMenu.Items.Insert(1, miDeleteUpload);
        threadContextControl.ctxMenu.Items.Insert(2, miAutoUpload);
        threadContextControl.ctxMenu.Items.Insert(3, miLog);
        threadContextControl.ctxMenu.Items.Insert(4, miSeperator);

        // With nothing selected, all admin items are hidden. With one item selected, all are
        // shown. With several selected, Edit and Log stay hidden because they act on a single
        // upload.
        threadContextControl.ctxMenu.Opening += new System.ComponentModel.CancelEventHandler(delegate(object a, System.ComponentModel.CancelEventArgs b) {
          int numSelected = GetSelectedFilegroups().Count;
          miSeperator.Visible = numSelected >= 1;
          miAutoUpload.Visible = numSelected >= 1;

          miEditUpload.Visible = numSelected == 1;
          miDeleteUpload.Visible = numSelected >= 1;
          
          miLog.Visible = numSelected == 1;
        });
      }
    }

    private void InitTableUploads() {
      UploadTableUtil.AddColumnIcon(tableUploads);

      Table<Upload>.Column col;

      // Date
      col = tableUploads.AddColumn("date_upload", resources["date"], 70);
      col.AddText(delegate(Upload upload) {
        return NntpUtil.FormatDate(upload.Uploaded);
      });

      // Newsgroup
      col = tableUploads.AddColumn("newsgroup", resources["newsgroup"], 90);
      col.AddTextStyle(delegate(Upload upload) {
        return NntpUtil.FormatNewsgroup(upload.Newsgroup);
      });

      col = tableUploads.AddColumn("size", resources["size"], 55);
      col.AddTextStyle(delegate(Upload upload) {
        return NntpUtil.FormatSizeStyle(upload.FileSize);
      });

      UploadTableUtil.AddColumnInfo(tableUploads);
      UploadTableUtil.AddColumnRating(ZalraDor.Instance, tableUploads);

      // Title
      UploadTableUtil.AddColumnTitle(tableUploads, 300);

      tableUploads.SetSort(sort, sortDown);
    }

    /// <summary>
    /// Any running load is cancelled first. Switching to a different category restarts at page 1,
    /// while the same category reloads the current page: page 2 gives offset 200.
    /// </summary>
    public void LoadUploads(PresetGroupCategory category) {
      if (loadThread != null) {
        loadThread.DoCancel();
        loadThread = null;
      }
      if (category != currentCategory) {
        currentPage = 1;
      }
      this.currentCategory = category;

      int offset = (currentPage - 1) * UploadsPerPage;
      this.loadThread = new LoadUploadsThread(this, category, offset, UploadsPerPage);
    }

    public void Clear() {
      this.tableUploads.Clear();
    }

    /// <summary>
    /// Called on the worker thread; RunInMainThreadWait blocks it until the table has been updated
    /// on the UI thread.
    /// </summary>
    private void OnUploadsLoaded(List<Upload> uploads, int totalNumResults) {
      loadThread = null;

      ThreadUtilWindows.RunInMainThreadWait(this, delegate() {
        if (uploads == null) {
          uploads = new List<Upload>();
        }
        // The server page is re-sorted locally with the current key, so sorting applies within the
        // 200 rows shown.
        Sort(uploads);
        this.tableUploads.Items = uploads;
        this.tableUploads.SetNoSelection();
        this.tableUploads.SetNoFocus();
        this.tableUploads.ScrollTo(0);
        this.tableUploads.Refresh();
        // Selection was just reset, so the toolbar is cleared to match.
        filegroupToolbar.SetThread(null);
        SetupPages(totalNumResults);
      });
    }

    private void SetupPages(int totalNumResults) {
      // Rounds up: 401 results give (401 + 199) / 200 = 3 pages, and 0 results give 0 pages with
      // Next disabled.
      numPages = (totalNumResults + UploadsPerPage - 1) / UploadsPerPage;
      // The link callback receives the page number as an object and casts it back to int.
      linkListPages.SetupPages(currentPage, numPages, 8, delegate(object page) {
        SwitchPage((int)page);
      }, null);

      labelPage.Visible = true;
      linkListPages.Visible = true;
      navigationButtons.SetPreviousEnabled(currentPage > 1);
      navigationButtons.SetNextEnabled(currentPage < numPages);
    }

    /// <summary>
    /// Out-of-range requests are ignored, so the buttons cannot move past the first or last page.
    /// </summary>
    private void SwitchPage(int newPage) {
      if (newPage >= 1 && newPage <= numPages) {
        this.currentPage = newPage;
        LoadUploads(currentCategory);
      }
    }

    /// <summary>
    /// Realigns the navigation row for the actual font, then stretches the page links to the
    /// panel's right edge.
    /// </summary>
    private void BrowseUploadsListPanel_Load(object sender, EventArgs e) {
      using (Graphics g = this.CreateGraphics()) {
        WinUtil.FixLayout(g, navigationButtons, labelPage, linkListPages);
        linkListPages.Width = this.Width - linkListPages.Left;
      }
    }

    private void Sort(List<Upload> uploads) {
      Upload.Sort(uploads, sort, sortDown);
    }

    /// <summary>
    /// Raised by the table when a column header is chosen; storing the key means later loads keep
    /// the user's sort.
    /// </summary>
    private void tableUploads_Sort(List<Upload> uploads, string sort, bool sortDown) {
      this.sort = sort;
      this.sortDown = sortDown;
      Sort(uploads);
    }

    private List<Upload> GetSelectedUploads() {
      return tableUploads.GetSelectedItems();
    }

    /// <summary>
    /// Uploads whose ToFilegroup returns null are skipped, so the result can be shorter than the
    /// selection.
    /// </summary>
    private List<Filegroup> GetSelectedFilegroups() {
      List<Filegroup> selectedFilegroups = new List<Filegroup>();
      foreach (Upload upload in GetSelectedUploads()) {
        Filegroup fgroup = upload.ToFilegroup();
        if (fgroup != null) {
          selectedFilegroups.Add(fgroup);
        }
      }
      return selectedFilegroups;
    }

    /// <summary>
    /// Double-clicks in the nfo and rating columns do not open the upload.
    /// </summary>
    private void tableUploads_DoubleClickItem(Upload upload, int index, string column) {
      if (column != "nfo" && column != "rating") {
        UploadUtilWindows.OpenUploadFilegroup(upload);
      }
    }

    private void miDelete_Click(object sender, EventArgs e) {
      UploadUtil.DeleteUploads(GetSelectedUploads(), delegate(Upload upload, bool success) {
        if (success) {
          ThreadUtilWindows.RunInMainThreadWait(this, delegate() {
            tableUploads.Items.Remove(upload);
            tableUploads.SetNoSelection();
            tableUploads.Refresh();
            filegroupToolbar.SetThread(null);
          });
        }
      });
    }

    /// <summary>
    /// Acts only when exactly one upload is selected, matching the menu visibility rule.
    /// </summary>
    private void miLog_Click(object sender, EventArgs e) {
      List<Upload> uploads = GetSelectedUploads();
      if (uploads.Count == 1) {
        UploadUtilWindows.ShowLog(uploads[0]);
      }
    }

    private void miAutoUpload_Click(object sender, EventArgs e) {
      // The callback may run off the UI thread, so each refresh is posted to it without waiting.
      UploadUtil.ToggleAutoUpload(GetSelectedUploads(), delegate(Upload upload, bool success) {
        ThreadUtilWindows.RunInMainThreadNoWait(this, delegate() {
          tableUploads.Refresh();
        });
      });
    }

    /// <summary>
    /// Keeps the toolbar in step with the table selection.
    /// </summary>
    private void tableUploads_SelectionChanged(List<Upload> uploads) {
      filegroupToolbar.SetThreads(Upload.ToFilegroupList(uploads));
    }

    /// <summary>
    /// F5 reloads the current page of the current category.
    /// </summary>
    private void tableUploads_KeyDown(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.F5) {
        e.Handled = true;
        LoadUploads(currentCategory);
      }
    }

    private void miEditUpload_Click(object sender, EventArgs e) {
      List<Upload> uploads = GetSelectedUploads();
      if (uploads.Count == 1) {
        AppCommandsWindows.Instance.OpenEditUpload(uploads[0]);
      }
    }

    /// <summary>
    /// The callback runs once per upload. Each successful delete removes that upload from the rows
    /// and from the selection, so the other selected uploads stay selected; the IsDisposed test
    /// skips updates after the panel is gone.
    /// </summary>
    private void miDeleteUpload_Click(object sender, EventArgs e) {
      List<Upload> uploads = GetSelectedUploads();
      if (uploads.Count >= 1) {
        UploadUtil.DeleteUploads(uploads, delegate(Upload upload, bool success) {
          if (success && !this.IsDisposed) {
            // delete from thread list
            ThreadUtilWindows.RunInMainThreadWait(this, delegate() {
              List<Upload> selected = tableUploads.GetSelectedItems();
              selected.Remove(upload);
              tableUploads.Items.Remove(upload);
              tableUploads.SetSelection(selected);
              tableUploads.Refresh();
            });
          }
        });
      }
    }
  }
}
