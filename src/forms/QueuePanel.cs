/*
 * Shows the download queue as a sortable table with a toolbar and context menu, and keeps it in
 * step with the task manager and the download scheduler. On load the panel subscribes to
 * task-created, task-finished and failed-download events and fills the table with the tasks
 * already visible. Each event adds or removes rows under a lock on the panel, then asks for a
 * delayed or direct repaint and recomputes the count and size label. Failed downloads stay in the
 * table but are also tracked in a separate set, which drives red text, the error icon and the
 * retry menu entry. Cancel, pause, reorder and sort actions change the table's item list and pass
 * order changes on to the scheduler.
 */
namespace NntpApp.forms {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using NntpApp;
    using NntpApp.nntp;
    using NntpApp.util;

    using NntpApp.nntp.autodl;
    using NntpApp.nntp.config;
    using NntpApp.nntp.verify;
    using NntpApp.controls;
    using NntpApp.task;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class QueuePanel : UserControl, IConfigTargetTab {

        /// <summary>
        /// Built in the constructor with 300 and RefreshTable. Progress, add, finish, cancel-all
        /// and retry paths call Run on it instead of repainting directly.
        /// </summary>
        private DelayedTask DelayedRefresh;
        /// <summary>
        /// Key of the column the table is sorted by, or null while rows are shown in queue order.
        /// SetNotSorted clears it before rows are added or moved.
        /// </summary>
        private string sort;
        private XToolbarItem bCancel;
        private XToolbarItem bCancelAll;
        private XToolbarItem bMoveUp;
        private XToolbarItem bMoveDown;
        private XToolbarItem bPause;
        /// <summary>
        /// Shown tasks whose download failed, guarded by lock(this). Entries arrive only through
        /// OnDownloadFailed, which goes through AddTask with isFailed set, so every member is a
        /// TaskDownload.
        /// </summary>
        private Set<Task> failedDownloads = new Set<Task>();
        private bool sortDown = true;
        private TableTask table;
        private Label labelInfo;
        private XToolbar toolbar;
        private ContextMenuStrip ctxMenu;
        private ToolStripMenuItem miTryAgain;
        private ToolStripMenuItem miCancel;
        private ToolStripMenuItem miCancelAll;
        private ToolStripMenuItem miPausePar;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem miPrioUp;
        private ToolStripMenuItem miPrioDown;
        private ToolStripMenuItem miPause;
        private System.ComponentModel.IContainer components;
        private static XResource resources = new XResource("Transferlist Tab");

        /// <summary>
        /// Order matters here: InitializeComponent creates the controls that InitTable and
        /// InitToolbar use, and CheckButtons needs the toolbar buttons to exist. Any exception
        /// during setup is logged rather than thrown.
        /// </summary>
        public QueuePanel() {
            try {
                InitializeComponent();
                InitTable();
                // Created before any event can reach Run, because task events are only subscribed
                // later in QueuePanel_Load.
                DelayedRefresh = new DelayedTask(300, new ThreadStart(RefreshTable));
                InitToolbar();

                CheckButtons();

                WinUtil.Translate(resources, miTryAgain, "miTryAgain");
                WinUtil.Translate(resources, miCancel, "miCancel");
                WinUtil.Translate(resources, miCancelAll, "miCancelAll");
                WinUtil.Translate(resources, miPausePar, "miPausePar");
                WinUtil.Translate(resources, miPrioUp, "miPrioUp");
                WinUtil.Translate(resources, miPrioDown, "miPrioDown");
                WinUtil.Translate(resources, miPause, "miPause");

                InitContextMenu();
                WinUtil.InitColors(this); // must init every time

            } catch (Exception t) {
                AppLog.Log("QueuePanel", t);
            }
        }
        private void InitContextMenu() {
            miTryAgain.Image = Images.MediaPlay;
            miCancel.Image = Images.DocumentDelete;
            miCancelAll.Image = Images.Delete;
            miPausePar.Image = Images.PAR;
            miPrioUp.Image = Images.ArrowUpGreen;
            miPrioDown.Image = Images.ArrowDownGreen;
            miPause.Image = Images.Pause;
        }
        private void InitToolbar() {
            bCancel = toolbar.AddItem(resources["bCancel"], Images.DocumentDelete, new EventHandler(buttonCancel_Click));
            bCancelAll = toolbar.AddItem(resources["bCancelAll"], Images.Delete, new EventHandler(buttonCancelAll_Click));
            bMoveUp = toolbar.AddItem(resources["bMoveUp"], Images.ArrowUpGreen, new EventHandler(buttonMoveUp_Click));
            bMoveUp.BeginGroup = true;
            bMoveUp.Enabled = false;
            bMoveDown = toolbar.AddItem(resources["bMoveDown"], Images.ArrowDownGreen, new EventHandler(buttonMoveDown_Click));
            bMoveDown.Enabled = false;
            bPause = toolbar.AddItem(resources["bPause"], Images.MediaPause, new EventHandler(buttonPause_Click));
            GraphicsUtil.InitDefaultToolbar(toolbar);
        }
        /// <summary>
        /// Each column is given a delegate that maps a Task to its cell content, so the table pulls
        /// values from the task each time it paints. The keys "size", "date", "newsgroup" and
        /// "queue" are the strings table_Sort matches on.
        /// </summary>
        private void InitTable() {

            // Icon
            Table<Task>.Column iconcol = table.AddColumn("icon", "", 20);
            iconcol.AddImage(new Table<Task>.GetImage(colIcon), 20);
            iconcol.CanSort = false;
            iconcol.CanResize = false;

            // Titel
            Table<Task>.Column titlecol = table.AddColumn("queue", "Filename", 550);
            titlecol.AddTextStyle(new Table<Task>.GetTextStyle(colTitle));

            // Status
            Table<Task>.Column statuscol = table.AddColumn("status", "Status", 100);
            statuscol.AddTextStyle(new Table<Task>.GetTextStyle(colStatus));
            statuscol.CanSort = false;

            // Size
            Table<Task>.Column sizecol = table.AddColumn("size", "Size", 50);
            sizecol.AddTextStyle(new Table<Task>.GetTextStyle(colSize));

            // Date
            Table<Task>.Column datecol = table.AddColumn("date", "Date", 70);
            datecol.AddTextStyle(new Table<Task>.GetTextStyle(colDate));

            // Newsgroup
            Table<Task>.Column newscol = table.AddColumn("newsgroup", "Newsgroup", 100);
            newscol.AddTextStyle(new Table<Task>.GetTextStyle(colNewsgroup));

            // Runs after all columns exist, so localization and the stored configuration apply to
            // the full set of columns.
            table.Localize(resources);
            table.LoadConfig("QueuePanel");
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this.components != null) {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Public

        /// <summary>
        /// Returns false for null. It can be called by code that already holds this lock, because a
        /// C# lock is reentrant on the same thread.
        /// </summary>
        private bool IsFailedDownload(Task task) {
            lock (this) {
                return task != null && failedDownloads.Contains(task);
            }
        }

        /**
         * Retry a failed download
         */
        private void RetryFailedDownload(Task task) {
            // Only a TaskDownload that is in the failed set is retried. Its failed mark and its
            // row are dropped first, then RetryDownload is called on it. An exception is logged,
            // and UpdateInfo runs either way.
            lock(this) {
                try {
                    if (IsFailedDownload(task) && task is TaskDownload) {
                        failedDownloads.Remove(task);
                        table.Items.Remove(task);
                        ((TaskDownload)task).RetryDownload();
                    }
                } catch(Exception e) {
                    AppLog.Log("RetryFailedDownload", e);
                }
            }
            UpdateInfo();
        }

        #endregion

        #region Add download tasks

        /// <summary>
        /// Single new task: it is added with updateGUI set, so a delayed repaint is scheduled.
        /// </summary>
        private void OnTaskCreated(Task task) {
            AddTask(task, true, false);
            UpdateInfo();
        }

        /// <summary>
        /// Batch path: tasks are added without scheduling a delayed repaint for each one, and the
        /// table is refreshed once at the end. QueuePanel_Load uses this for the initial fill.
        /// </summary>
        private void OnTaskCreatedList(List<Task> taskList) {
            foreach (Task task in taskList) {
                AddTask(task, false, false);
            }
            RefreshTable();
            UpdateInfo();
        }

        /// <summary>
        /// A failed download comes back through AddTask with isFailed true, which adds the task to
        /// the table and records it in failedDownloads.
        /// </summary>
        private void OnDownloadFailed(TaskDownload task) {
            if (task != null)
                AddTask(task, true, true);
            UpdateInfo();
        }

        /// <summary>
        /// Tasks with a null QueueText are never shown. Adding clears any active sort, so the new
        /// row goes to the end of the queue order. The ProgressChanged subscription lets progress
        /// updates schedule a delayed repaint. With isFailed false the task is removed from
        /// failedDownloads, so a task added as new is not shown as failed.
        /// </summary>
        private void AddTask(Task task, bool updateGUI, bool isFailed) {
            if (task == null || task.QueueText == null)
                return;
            try {
                SetNotSorted();
                lock (this) {
                    table.Items.Add(task);
                    task.ProgressChanged += new Task.ProgressChangedHandler(task_ProgressChanged);
                    if (isFailed)
                        failedDownloads.Add(task);
                    else
                        failedDownloads.Remove(task);
                }
                if (updateGUI)
                    DelayedRefresh.Run();
                UpdateInfo();
            } catch (Exception t) {
                AppLog.Log("Add download task", t);
            }
        }

        /**
         * Called when task is finished and has be removed from the queue
         */
        public void OnTaskFinished(Task task) {

            // Matches AddTask: a task without QueueText was never added, so there is nothing to
            // remove.
            if (task.QueueText == null)
                return;

            // Remember selection
            List<Task> oldSelection;
            // The selection is read before the row is removed and set again afterwards, so other
            // selected rows stay selected once the table changes.
            lock (this) {
                oldSelection = table.GetSelectedItems();
                table.Items.Remove(task);

                // Init selection
                table.SetNoFocus();
                if (oldSelection.Count > 0)
                    table.SetSelection(oldSelection);
            }

            // Update GUI
            DelayedRefresh.Run();
            UpdateInfo();
        }

        #endregion

        #region Refresh table

        /// <summary>
        /// Returns early when the table is already unsorted, so the table is only told to reset
        /// when a sort is active.
        /// </summary>
        private void SetNotSorted() {
            // already ok
            if (sort == null)
                return;

            this.sort = null;
            this.sortDown = true;
            table.SetSort(null, false);
        }

        /// <summary>
        /// Called by DelayedRefresh and directly, possibly from a thread other than the UI thread,
        /// so it marshals with Invoke when needed. It is skipped once the control is disposed or
        /// the app is closing.
        /// </summary>
        private void RefreshTable() {
            try {
                if (!IsDisposed && !AppEvents.ClosingApp) {
                    if (this.InvokeRequired)
                        this.Invoke(new ThreadStart(_RefreshTable));
                    else
                        _RefreshTable();
                }
            } catch (Exception t) {
                AppLog.Log(t);
            }
        }
        /// <summary>
        /// Also checks the toolbar buttons again, because the item count may have changed.
        /// Exceptions here are dropped without logging, unlike in RefreshTable.
        /// </summary>
        private void _RefreshTable() {
            try {
                table.Refresh();
                CheckButtons();
            } catch (Exception) {
            }
        }

        #endregion

        #region GetText methods
        /// <summary>
        /// The table calls these cell delegates for each row as it paints. Failed downloads get
        /// dark red titles.
        /// </summary>
        private XTextStyle colTitle(Task task) {
            XTextStyle xts = new XTextStyle(task.QueueText);

            if (IsFailedDownload(task)) {
                xts.Color = XColor.DarkRed;
            }

            return xts;
        }

        /// <summary>
        /// A size of zero or less shows "-". For example, 0 gives "-", and a positive size is
        /// passed to FormatSizeStyle.
        /// </summary>
        private XTextStyle colSize(Task task) {
            int size = task.Size;
            if (size <= 0)
                return new XTextStyle("-");
            return NntpUtil.FormatSizeStyle(size);
        }

        /// <summary>
        /// For a failed download this cell shows the download's Error text in dark red instead of
        /// the newsgroup. The cast holds because only TaskDownload instances enter failedDownloads.
        /// </summary>
        private XTextStyle colNewsgroup(Task task) {
            if (IsFailedDownload(task)) {
                return new XTextStyle(((TaskDownload)task).Error) { Color = XColor.DarkRed };
            } else {
                string t = task.Newsgroup;
                if (t == null)
                    return new XTextStyle("");
                return NntpUtil.FormatNewsgroup(t);
            }
        }

        /// <summary>
        /// DateTime.MinValue is treated as "no date" and shows "-".
        /// </summary>
        private XTextStyle colDate(Task task) {
            DateTime t = task.Date;
            if (t == DateTime.MinValue)
                return new XTextStyle("-");
            return new XTextStyle(NntpUtil.FormatDate(t));
        }

        /// <summary>
        /// Checks run in this order: failed, then paused (the task itself or the whole app), then
        /// numeric progress, then not yet started, and otherwise active. For example, Progress 42
        /// on a running task shows "42%" with a bar at 42. Progress -1 with DateStarted at MinValue
        /// shows the wait text with an empty bar.
        /// </summary>
        private XTextStyle colStatus(Task task) {
            XTextStyle textStyle = new XTextStyle();
            if (IsFailedDownload(task)) {
                textStyle.Text = resources["status_error"];
                textStyle.Color = XColor.DarkRed;
            } else if (task.Paused || AppEvents.IsPaused) {
                textStyle.Text = resources["status_paused"];
            } else if (task.Progress >= 0) {
                textStyle.Text = task.Progress + "%";
                textStyle.Progress = task.Progress;
            } else if (task.DateStarted == DateTime.MinValue) {
                textStyle.Progress = 0; // "Waiting for download"
                textStyle.Text = resources["status_wait"];
            } else {
                textStyle.Text = resources["status_active"];
            }
            return textStyle;
        }

        #endregion

        #region Icon
        /// <summary>
        /// Uses the same failed-then-paused order as colStatus, and otherwise falls back to the
        /// task's own icon.
        /// </summary>
        private Image colIcon(Task task) {
            if (IsFailedDownload(task))
                return Images.Incomplete;
            if (task.Paused || AppEvents.IsPaused)
                return Images.PauseSmall;
            return Images.Get(task.GetIcon());
        }
        #endregion

        #region Windows.Forms
        /// <summary>
        /// Designer layout. It also connects the table's selection, sort, key and double-click
        /// events and the context menu handlers that are defined below.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.table = new NntpApp.controls.TableTask();
            this.ctxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTryAgain = new System.Windows.Forms.ToolStripMenuItem();
            this.miCancel = new System.Windows.Forms.ToolStripMenuItem();
            this.miCancelAll = new System.Windows.Forms.ToolStripMenuItem();
            this.miPausePar = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miPrioUp = new System.Windows.Forms.ToolStripMenuItem();
            this.miPrioDown = new System.Windows.Forms.ToolStripMenuItem();
            this.miPause = new System.Windows.Forms.ToolStripMenuItem();
            this.labelInfo = new System.Windows.Forms.Label();
            this.toolbar = new XToolbar();
            this.ctxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // table
            // 
            this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.table.BackColor = System.Drawing.SystemColors.Control;
            this.table.CanChangeSelection = true;
            this.table.ContextMenuStrip = this.ctxMenu;
            this.table.Font = new System.Drawing.Font("Arial", 8.25F);
            this.table.HeaderHeight = 18;
            this.table.ItemHeight = 16;
            this.table.Location = new System.Drawing.Point(8, 36);
            this.table.Name = "table";
            this.table.ScrollBarAlwaysVisible = false;
            this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.table.Size = new System.Drawing.Size(852, 384);
            this.table.TabIndex = 0;
            this.table.SelectionChanged += new NntpApp.controls.Table<NntpApp.task.Task>.SelectionChangedHandler(this.table_SelectionChanged);
            this.table.Sort += new NntpApp.controls.Table<NntpApp.task.Task>.SortEventHandler(this.table_Sort);
            this.table.KeyDown += new System.Windows.Forms.KeyEventHandler(this.table_KeyDown);
            this.table.DoubleClickItem += new NntpApp.controls.Table<NntpApp.task.Task>.ClickItemHandler(this.table_DoubleClickItem);
            // 
            // ctxMenu
            // 
            this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTryAgain,
            this.miCancel,
            this.miCancelAll,
            this.miPausePar,
            this.toolStripMenuItem1,
            this.miPrioUp,
            this.miPrioDown,
            this.miPause});
            this.ctxMenu.Name = "ctxMenu";
            this.ctxMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ctxMenu.Size = new System.Drawing.Size(176, 186);
            this.ctxMenu.Opened += new System.EventHandler(this.ctxMenu_Opened);
            this.ctxMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenu_Opening);
            // 
            // miTryAgain
            // 
            this.miTryAgain.Name = "miTryAgain";
            this.miTryAgain.Size = new System.Drawing.Size(175, 22);
            this.miTryAgain.Text = "Retry Download";
            this.miTryAgain.Click += new System.EventHandler(this.miTryAgain_Click);
            // 
            // miCancel
            // 
            this.miCancel.Name = "miCancel";
            this.miCancel.Size = new System.Drawing.Size(175, 22);
            this.miCancel.Text = "Cancel Download";
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // miCancelAll
            // 
            this.miCancelAll.Name = "miCancelAll";
            this.miCancelAll.Size = new System.Drawing.Size(175, 22);
            this.miCancelAll.Text = "Cancel All Downloads";
            this.miCancelAll.Click += new System.EventHandler(this.miCancelAll_Click);
            // 
            // miPausePar
            // 
            this.miPausePar.Name = "miPausePar";
            this.miPausePar.Size = new System.Drawing.Size(175, 22);
            this.miPausePar.Text = "Pause PAR Files";
            this.miPausePar.Click += new System.EventHandler(this.miPausePar_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(172, 6);
            // 
            // miPrioUp
            // 
            this.miPrioUp.Name = "miPrioUp";
            this.miPrioUp.Size = new System.Drawing.Size(175, 22);
            this.miPrioUp.Text = "Download Now";
            this.miPrioUp.Click += new System.EventHandler(this.miPrioUp_Click);
            // 
            // miPrioDown
            // 
            this.miPrioDown.Name = "miPrioDown";
            this.miPrioDown.Size = new System.Drawing.Size(175, 22);
            this.miPrioDown.Text = "Download Later";
            this.miPrioDown.Click += new System.EventHandler(this.miPrioDown_Click);
            // 
            // miPause
            // 
            this.miPause.Name = "miPause";
            this.miPause.Size = new System.Drawing.Size(175, 22);
            this.miPause.Text = "Pause";
            this.miPause.Click += new System.EventHandler(this.miPause_Click);
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelInfo.Location = new System.Drawing.Point(692, 8);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(160, 24);
            this.labelInfo.TabIndex = 5;
            this.labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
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
            this.toolbar.Size = new System.Drawing.Size(868, 36);
            this.toolbar.TabIndex = 6;
            // 
            // QueuePanel
            // 
            this.Controls.Add(this.toolbar);
            this.Controls.Add(this.labelInfo);
            this.Controls.Add(this.table);
            this.Name = "QueuePanel";
            this.Size = new System.Drawing.Size(868, 432);
            this.Load += new System.EventHandler(this.QueuePanel_Load);
            this.ctxMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void miCancel_Click(object sender, EventArgs e) {
            DoCancelSelected();
        }

        private void miCancelAll_Click(object sender, EventArgs e) {
            DoCancelAll();
        }

        /// <summary>
        /// Tasks that can be canceled are marked Canceled and dropped from the table. The others
        /// stay in the table, and their DownloadTask is canceled through AppCommandsWindows. The
        /// set makes sure a DownloadTask shared by several rows is canceled only the first time Add
        /// accepts it.
        /// </summary>
        private void DoCancelAll() {
            lock (this) {

                // Remove all transfers which cannot be canceled
                List<Task> cannotBeCanceled = new List<Task>();
                Set<DownloadTask> seenDownloadTask = new Set<DownloadTask>();
                foreach (Task task in table.Items) {
                    if (!task.CanBeCanceled) {
                        if (task.DownloadTask != null && seenDownloadTask.Add(task.DownloadTask))
                            AppCommandsWindows.Instance.CancelDownloadTask(task.DownloadTask);
                        cannotBeCanceled.Add(task);
                    } else
                        task.Canceled = true;
                }

                // Cancel all
                table.Items = cannotBeCanceled;
                // The item list was just replaced, so old scroll positions and selection indexes
                // no longer apply and are reset.
                table.ScrollTo(0);
                table.SetNoSelection();
            }

            // Update GUI
            DelayedRefresh.Run();
            UpdateInfo();
        }

        /// <summary>
        /// Works like DoCancelAll but only on the selection. Rows that cannot be canceled stay in
        /// the table. The repaint and ItemsUpdated run right away instead of through
        /// DelayedRefresh; the click and key handlers that call this run on the UI thread.
        /// </summary>
        private void DoCancelSelected() {
            lock (this) {

                // Cancel selected
                List<Task> list = table.GetSelectedItems();
                Set<DownloadTask> seenDownloadTask = new Set<DownloadTask>();
                foreach (Task task in list) {
                    if (!task.CanBeCanceled) {
                        if (task.DownloadTask != null && seenDownloadTask.Add(task.DownloadTask))
                            AppCommandsWindows.Instance.CancelDownloadTask(task.DownloadTask);
                    } else {
                        task.Canceled = true;
                        table.Items.Remove(task);
                    }
                }
            }

            // Update GUI
            table.SetNoSelection();
            table.Refresh();
            table.ItemsUpdated();
            UpdateInfo();
        }

        /// <summary>
        /// Delete cancels the selected rows, and Ctrl+A selects all rows.
        /// </summary>
        private void table_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Delete)
                DoCancelSelected();
            if (e.KeyCode == Keys.A && e.Control)
                DoSelectAll();
        }

        private void DoSelectAll() {
            table.SelectAll();
        }

        /// <summary>
        /// May be raised on a worker thread. It only schedules a repaint through DelayedRefresh and
        /// does not touch the controls.
        /// </summary>
        private void task_ProgressChanged(Task task) {
            DelayedRefresh.Run();
        }

        #endregion

        #region Toolbar buttons

        private void table_SelectionChanged(List<Task> selectedItems) {
            CheckButtons();
        }

        /// <summary>
        /// Cancel, Move and Pause need at least one selected row. Cancel All needs at least one row
        /// in the table.
        /// </summary>
        private void CheckButtons() {
            List<Task> selectedItems;
            lock (this) {
                selectedItems = table.GetSelectedItems();
            }
            bCancel.Enabled = selectedItems.Count > 0;
            bCancelAll.Enabled = table.Items.Count > 0;
            bMoveUp.Enabled = selectedItems.Count > 0;
            bMoveDown.Enabled = selectedItems.Count > 0;
            bPause.Enabled = selectedItems.Count > 0;
            toolbar.Invalidate();
        }

        private void buttonCancel_Click(object sender, EventArgs e) {
            DoCancelSelected();
        }

        private void buttonCancelAll_Click(object sender, EventArgs e) {
            DoCancelAll();
        }

        private void buttonPause_Click(object sender, EventArgs e) {
            DoPause();
        }

        private void buttonMoveUp_Click(object sender, EventArgs e) {
            DoMoveTasks(true);
        }

        private void buttonMoveDown_Click(object sender, EventArgs e) {
            DoMoveTasks(false);
        }

        /// <summary>
        /// Toggle rule: if every pausable selected task is already paused, all of them are resumed;
        /// otherwise all of them are paused. For example, paused A plus running B gives allPaused
        /// false, so both end up paused. A selection with no pausable tasks leaves allPaused true
        /// and changes nothing.
        /// </summary>
        public void DoPause() {
            lock (this) {

                // Invert pause state
                List<Task> selectedItems = table.GetSelectedItems();
                bool allPaused = true;
                foreach (Task task in selectedItems) {
                    if (task.CanBePaused && !task.Paused) {
                        allPaused = false;
                        break;
                    }
                }

                // Update state of all selected tasks
                foreach (Task task in selectedItems) {
                    if (task.CanBePaused)
                        task.Paused = !allPaused;
                }
            }

            // Refresh GUI
            TaskDownloadScheduler.Instance.Notify(); // update priority
            table.Refresh();
        }

        private void miPrioUp_Click(object sender, EventArgs e) {
            DoMoveTasks(true);
        }

        private void miPrioDown_Click(object sender, EventArgs e) {
            DoMoveTasks(false);
        }

        /// <summary>
        /// Clears any sort first, because the move is made in queue order. The selected tasks are
        /// removed, sorted with SortQueueText, and put back as one block at the top or the bottom.
        /// The same list goes to the scheduler, so download order matches the table. For example,
        /// A,B,C,D with D and B selected and up gives B,D,A,C when SortQueueText puts B before D.
        /// The moved rows are selected again afterwards.
        /// </summary>
        private void DoMoveTasks(bool up) {

            SetNotSorted();

            // Get selected items
            List<Task> selectedTasks = table.GetSelectedItems();
            if (selectedTasks.Count == 0)
                return;

            lock (this) {

                //  Remove from queue
                foreach (Task task in selectedTasks)
                    table.Items.Remove(task);

                // Sort according to queue order
                selectedTasks.Sort(new Task.SortQueueText());
                if (up)
                    table.Items.InsertRange(0, selectedTasks);
                else
                    table.Items.AddRange(selectedTasks);

                // Update order of download scheduler
                TaskDownloadScheduler.Instance.MoveTasks(selectedTasks, up);
            }

            // Select again
            table.SetNoSelection();
            table.SetSelection(selectedTasks);
            table.Refresh();
        }

        private void miPause_Click(object sender, EventArgs e) {
            DoPause();
        }

        /// <summary>
        /// Pauses every running, pausable TaskDownload whose article is a PAR or PAR2 file and
        /// larger than 100*1024 = 102400 bytes. For example, a 50 KB par file keeps downloading.
        /// </summary>
        private void miPausePar_Click(object sender, EventArgs e) {

            // Get all par(2) files
            Article article;
            lock (this) {
                foreach (Task task in table.Items) {
                    if (task.CanBePaused && !task.Paused) {

                        if (task is TaskDownload) {
                            if ((article = ((TaskDownload)task).GetArticle()) != null && VerifyUtil.IsParOrPar2Article(article)) {

                                // Only pause bigger downloads
                                if (article.Size > 100 * 1024)
                                    task.Paused = true;
                            }
                        }
                    }
                }
            }
        }


        #endregion

        #region Simple props

        /// <summary>
        /// Tells the settings code which configuration section this tab belongs to.
        /// </summary>
        public ConfigTarget GetConfigTarget() {
            return ConfigTarget.Transfers;
        }

        #endregion

        #region Sorting

        /// <summary>
        /// The table hands over its own item list to be reordered in place. Column keys are mapped
        /// to Task comparers, and an unknown key such as "icon" leaves the list as it is. The
        /// scheduler supplies its tasks in sorted order. Rows the scheduler does not return are
        /// placed first in their current order, followed by the sorted scheduler tasks.
        /// </summary>
        private void table_Sort(List<Task> list, string column, bool down) {

            lock (this) {
                sort = column;
                sortDown = down;
            }
            IComparer<Task> comparer = null;

            if (column == "size") {
                comparer = new Task.SortSize();
            } else if (column == "date") {
                comparer = new Task.SortDate();
            } else if (column == "author") {
                comparer = new Task.SortAuthor();
            } else if (column == "newsgroup") {
                comparer = new Task.SortNewsgroup();
            } else if (column == "queue") {
                comparer = new Task.SortName();
            }

            // do the sort
            if (comparer != null) {
                List<Task> sortedTasks = TaskDownloadScheduler.Instance.Sort(comparer, down);
                lock (this) {

                    // Combine items not in scheduler such as preprocess tasks which go the last position
                    Set<Task> schedulerSet = new Set<Task>(sortedTasks);
                    List<Task> combined = new List<Task>();
                    foreach (Task task in list)
                        if (!schedulerSet.Contains(task))
                            combined.Add(task);
                    combined.AddRange(sortedTasks);
                    list.Clear();
                    list.AddRange(combined);
                }
            }
        }

        #endregion

        #region Doubleclick

        /// <summary>
        /// BeginInvoke posts the move to run after this event handler returns, so the rows are not
        /// reordered while the table is still handling the double-click.
        /// </summary>
        private void table_DoubleClickItem(Task task, int index, string column) {
            this.BeginInvoke(new ThreadStart(DoMoveTasksUp));
        }

        private void DoMoveTasksUp() {
            DoMoveTasks(true);
        }

        #endregion

        #region Selection

        /// <summary>
        /// Retries each selected failed download. RetryFailedDownload takes the same lock again,
        /// which works because the lock is reentrant.
        /// </summary>
        private void miTryAgain_Click(object sender, EventArgs e) {
            lock (this) {
                // Check if all selected are failed downloads
                List<Task> selectedTasks = table.GetSelectedItems();
                foreach (Task task in selectedTasks) {
                    if (IsFailedDownload(task)) {
                        RetryFailedDownload(task);
                    }
                }
            }
            DelayedRefresh.Run();
        }

        /// <summary>
        /// When called off the UI thread, the update is sent through ZalraDor.Instance.Invoke
        /// rather than through this control.
        /// </summary>
        private void UpdateInfo() {
            try {
                if (this.InvokeRequired)
                    ZalraDor.Instance.Invoke(new ThreadStart(this._UpdateInfo));
                else
                    this._UpdateInfo();
            } catch (Exception t) {
                AppLog.Log(t);
            }
        }
        /// <summary>
        /// Counts only tasks with a positive Size. For example, sizes 0, 1000 and 3000 give a count
        /// of 2 and a total of 4000. The total is a long because a sum of int sizes can go past the
        /// int range. The label uses "info_multi" for more than one task, "info" for exactly one,
        /// and is empty for none.
        /// </summary>
        private void _UpdateInfo() {
            try {
                int countDownload = 0;
                long sizeDownload = 0;
                lock(this) {
                    foreach (Task task in table.Items) {
                        if (task.Size > 0) {
                            countDownload++;
                            sizeDownload += task.Size;
                        }
                    }
                }
                if (countDownload == 0)
                    labelInfo.Text = "";
                else
                    labelInfo.Text = string.Format(resources[countDownload > 1 ? "info_multi" : "info"], countDownload.ToString(), NntpUtil.FormatSize(sizeDownload));
            } catch (Exception t) {
                AppLog.Log("UpdateInfo", t);
            }
        }

        /// <summary>
        /// The menu is not opened on an empty table. Entries that need a selection are hidden when
        /// nothing is selected, and Retry appears only if at least one selected task is a failed
        /// download.
        /// </summary>
        private void ctxMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
            lock(this) {
                bool canTryAgain = false;
                bool hasDownloads = false;
                if (table.Items.Count > 0) {
                    hasDownloads = true;
                }

                List<Task> selectedItems = new List<Task>(table.GetSelectedItems());
                foreach (Task selectedTask in selectedItems) {
                    if (IsFailedDownload(selectedTask)) {
                        canTryAgain = true;
                    }
                }
                int selectedCount = selectedItems.Count;
                miCancel.Visible = selectedCount > 0;
                miPause.Visible = selectedCount > 0;
                miPrioDown.Visible = selectedCount > 0;
                miPrioUp.Visible = selectedCount > 0;
                miTryAgain.Visible = canTryAgain;
                miPausePar.Visible = hasDownloads;
                miCancelAll.Visible = hasDownloads;
                if (!hasDownloads)
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs after Opening has set which entries are visible, so the separators are adjusted to
        /// the final set of entries.
        /// </summary>
        private void ctxMenu_Opened(object sender, System.EventArgs e) {
            WinUtil.FixContextMenuSeperators(ctxMenu);
        }

        #endregion

        #region Init

        /// <summary>
        /// Events are subscribed on Load rather than in the constructor. The tasks already visible
        /// are then added as one batch under the lock, through the same path that TaskCreatedList
        /// events use.
        /// </summary>
        private void QueuePanel_Load(object sender, EventArgs e) {
            TaskManager.Instance.TaskCreated += new TaskManager.TaskCreatedHandler(this.OnTaskCreated);
            TaskManager.Instance.TaskCreatedList += new TaskManager.TaskCreatedListHandler(this.OnTaskCreatedList);
            TaskManager.Instance.TaskFinished += new TaskManager.TaskFinishedHandler(this.OnTaskFinished);
            AppEvents.FailedDownload += new FailedDownloadHandler(this.OnDownloadFailed);

            List<Task> visibleDownloads = TaskManager.Instance.GetVisibleTasks();
            lock (this) {
                OnTaskCreatedList(visibleDownloads);
            }
        }

        #endregion
    }
}
