/*
 * Shows the download manager's tasks in a multi-select table, with a lower pane that lists the
 * files and log lines of the single selected task. A 500 ms timer polls `AutoDownloadManager`
 * through `DoUpdate`, which runs `_DoUpdate` on the UI thread. `_DoUpdate` reloads the task list
 * and appends new log lines to the list box. Toolbar buttons and context-menu items act on the
 * current table selection by calling the manager, then re-read the selection to refresh button
 * states and the lower pane. `selectedTask` and `previewEnabled` carry state from one update pass
 * to the next. The constructor builds the controls first, then the columns and the toolbar, and
 * the timer only starts once the control is loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Text;

using NntpApp.controls;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.config;
using NntpApp.nntp.audio;
using NntpApp.nntp.server;
using NntpApp.par;

namespace NntpApp.nntp.autodl {
	// ============================================================
	public class AutoDownloadTab : UserControl, XTabControl.TabSelectedListener, IConfigTargetTab {
		
		// ============================================================
		public AutoDownloadTab() {
			// Must run first, because the table, file table, toolbar and menu items it creates are
			// used by every init call that follows.
			InitializeComponent();
			InitTableTasks();
			InitTableFiles();
			// `InitToolbar` ends by running `table_SelectionChanged`, so the buttons get their
			// initial enabled states and a first `DoUpdate` happens here, before the texts are
			// translated.
			InitToolbar();
			
			// Menu texts are replaced with entries from the "Download Wizard" resource section,
			// overriding the designer texts such as "Pause" or the log menu labels.
			WinUtil.Translate(resources, this.miPause, "miPause");
			WinUtil.Translate(resources, this.miCancel, "miCancel");
			WinUtil.Translate(resources, this.miDelete, "miDelete");
			WinUtil.Translate(resources, this.miRestart, "miRestart");
			WinUtil.Translate(resources, this.miFolder, "miFolder");
			WinUtil.Translate(resources, this.miSelectFolder, "miSelectFolder");
			WinUtil.Translate(resources, this.miComments, "miComments");
			WinUtil.Translate(resources, this.miLogDelete, "miLogDelete");
			WinUtil.Translate(resources, this.miLogCopy, "miLogCopy");
			this.tabPageFiles.Text = resources["tab_files"];
			this.tabPageLog.Text = resources["tab_log"];
			
			// Menu images are set after the designer code, which assigns none.
			InitContextMenuTasks();
			WinUtil.InitColors(this);
		}

		// ============================================================
		protected override void Dispose(bool disposing) {
			// Managed cleanup runs only on an explicit `Dispose` call, not from the finalizer
			// path.
			if (disposing) {
				// The timer is stopped before the components are disposed, so no tick reaches a
				// disposed control.
				timer.Enabled = false;
				timer.Stop();
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		// ============================================================
		#region · Component Designer generated code ·
		
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds every task from the manager and allows extended multi-selection. Its selection
		/// drives all the commands below.
		/// </summary>
		private NntpApp.controls.TableDownloadTask table;
		private ContextMenuStrip ctxMenu;
		private System.Windows.Forms.ToolStripMenuItem miPause;
		private System.Windows.Forms.ToolStripMenuItem miCancel;
		private System.Windows.Forms.ToolStripMenuItem miDelete;
		private System.Windows.Forms.ToolStripMenuItem miRestart;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem miFolder;
		private System.Windows.Forms.ToolStripMenuItem miSelectFolder;
		private ToolStripMenuItem miComments;
		/// <summary>
		/// Runs every 500 ms once `AutoDownloadTab_Load` enables it, and is stopped in `Dispose`.
		/// </summary>
		private System.Windows.Forms.Timer timer;
		private ListBox listBoxLog;
		private FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.ContextMenu ctxMenuLog;
		private System.Windows.Forms.MenuItem miLogDelete;
		private System.Windows.Forms.MenuItem miLogCopy;
		private SmallTabControl tabControl;
		private TabPage tabPageLog;
		private TabPage tabPageFiles;
		/// <summary>
		/// Shows the file items of the single selected task only. It is emptied whenever that
		/// selection changes.
		/// </summary>
		private TableDownloadTaskFileItem tableFiles;
		private XToolbar toolbar;
		
		/// <summary>
		/// Builds the layout and wires the table, menu, timer and `Load` events to the handlers
		/// further down.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.table = new NntpApp.controls.TableDownloadTask();
			this.ctxMenu = new ContextMenuStrip(this.components);
			this.miPause = new System.Windows.Forms.ToolStripMenuItem();
			this.miCancel = new System.Windows.Forms.ToolStripMenuItem();
			this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.miRestart = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.miFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.miSelectFolder = new System.Windows.Forms.ToolStripMenuItem();
			this.miComments = new System.Windows.Forms.ToolStripMenuItem();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.listBoxLog = new System.Windows.Forms.ListBox();
			this.ctxMenuLog = new System.Windows.Forms.ContextMenu();
			this.miLogDelete = new System.Windows.Forms.MenuItem();
			this.miLogCopy = new System.Windows.Forms.MenuItem();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.tabControl = new NntpApp.controls.SmallTabControl();
			this.tabPageFiles = new System.Windows.Forms.TabPage();
			this.tableFiles = new NntpApp.controls.TableDownloadTaskFileItem();
			this.tabPageLog = new System.Windows.Forms.TabPage();
			this.toolbar = new NntpApp.controls.XToolbar();
			this.ctxMenu.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabPageFiles.SuspendLayout();
			this.tabPageLog.SuspendLayout();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right));
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.CanChangeSelection = true;
			this.table.ContextMenuStrip = this.ctxMenu;
			this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(8, 36);
			this.table.Name = "table";
			this.table.ScrollBarAlwaysVisible = false;
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.table.Size = new System.Drawing.Size(888, 280);
			this.table.TabIndex = 2;
			this.table.SelectionChanged += new Table<DownloadTask>.SelectionChangedHandler(this.table_SelectionChanged);
			this.table.DragDropItems += new Table<DownloadTask>.DragDropItemsHandler(this.table_DragDropItems);
			this.table.DoubleClickItem += new Table<DownloadTask>.ClickItemHandler(this.table_DoubleClickItem);
			// 
			// ctxMenu
			// 
			this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPause,
            this.miCancel,
            this.miDelete,
            this.miRestart,
            this.toolStripMenuItem1,
            this.miFolder,
            this.miSelectFolder,
            this.miComments});
			this.ctxMenu.Name = "ctxMenu";
			this.ctxMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.ctxMenu.Size = new System.Drawing.Size(153, 186);
			this.ctxMenu.Opened += new System.EventHandler(this.ctxMenu_Opened);
			this.ctxMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenu_Opening);
			// 
			// miPause
			// 
			this.miPause.Name = "miPause";
			this.miPause.Size = new System.Drawing.Size(152, 22);
			this.miPause.Text = "Pause";
			this.miPause.Click += new System.EventHandler(this.miPause_Click);
			// 
			// miCancel
			// 
			this.miCancel.Name = "miCancel";
			this.miCancel.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			this.miCancel.ShowShortcutKeys = false;
			this.miCancel.Size = new System.Drawing.Size(152, 22);
			this.miCancel.Text = "Cancel/Remove";
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
			// 
			// miDelete
			// 
			this.miDelete.Name = "miDelete";
			this.miDelete.Size = new System.Drawing.Size(152, 22);
			this.miDelete.Text = "Delete Files";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// miRestart
			// 
			this.miRestart.Name = "miRestart";
			this.miRestart.Size = new System.Drawing.Size(152, 22);
			this.miRestart.Text = "Retry";
			this.miRestart.Click += new System.EventHandler(this.miRestart_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(149, 6);
			// 
			// miFolder
			// 
			this.miFolder.Name = "miFolder";
			this.miFolder.Size = new System.Drawing.Size(152, 22);
			this.miFolder.Text = "Open Folder";
			this.miFolder.Click += new System.EventHandler(this.miFolder_Click);
			// 
			// miSelectFolder
			// 
			this.miSelectFolder.Name = "miSelectFolder";
			this.miSelectFolder.Size = new System.Drawing.Size(152, 22);
			this.miSelectFolder.Text = "Select Folder";
			this.miSelectFolder.Click += new System.EventHandler(this.miSelectFolder_Click);
			// 
			// miComments
			// 
			this.miComments.Name = "miComments";
			this.miComments.Size = new System.Drawing.Size(152, 22);
			this.miComments.Text = "Comments";
			this.miComments.Click += new System.EventHandler(this.miComments_Click);
			// 
			// timer
			// 
			this.timer.Interval = 500;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// listBoxLog
			// 
			this.listBoxLog.ContextMenu = this.ctxMenuLog;
			this.listBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBoxLog.Enabled = false;
			this.listBoxLog.Location = new System.Drawing.Point(0, 0);
			this.listBoxLog.Name = "listBoxLog";
			this.listBoxLog.ScrollAlwaysVisible = true;
			this.listBoxLog.Size = new System.Drawing.Size(880, 108);
			this.listBoxLog.TabIndex = 3;
			// 
			// ctxMenuLog
			// 
			this.ctxMenuLog.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLogDelete,
            this.miLogCopy});
			// 
			// miLogDelete
			// 
			this.miLogDelete.Index = 0;
			this.miLogDelete.Text = "Löschen";
			this.miLogDelete.Click += new System.EventHandler(this.miLogDelete_Click);
			// 
			// miLogCopy
			// 
			this.miLogCopy.Index = 1;
			this.miLogCopy.Text = "Kopieren";
			this.miLogCopy.Click += new System.EventHandler(this.miLogCopy_Click);
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.tabPageFiles);
			this.tabControl.Controls.Add(this.tabPageLog);
			this.tabControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tabControl.ItemSize = new System.Drawing.Size(42, 18);
			this.tabControl.Location = new System.Drawing.Point(8, 328);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(888, 144);
			this.tabControl.TabIndex = 4;
			// 
			// tabPageFiles
			// 
			this.tabPageFiles.Controls.Add(this.tableFiles);
			this.tabPageFiles.Location = new System.Drawing.Point(4, 22);
			this.tabPageFiles.Name = "tabPageFiles";
			this.tabPageFiles.Size = new System.Drawing.Size(880, 118);
			this.tabPageFiles.TabIndex = 1;
			this.tabPageFiles.Text = "Files";
			// 
			// tableFiles
			// 
			this.tableFiles.BackColor = System.Drawing.SystemColors.Control;
			this.tableFiles.CanChangeSelection = true;
			this.tableFiles.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableFiles.HeaderHeight = 18;
			this.tableFiles.ItemHeight = 16;
			this.tableFiles.Location = new System.Drawing.Point(0, 0);
			this.tableFiles.Name = "tableFiles";
			this.tableFiles.ScrollBarAlwaysVisible = false;
			this.tableFiles.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.tableFiles.Size = new System.Drawing.Size(880, 118);
			this.tableFiles.TabIndex = 0;
			this.tableFiles.DoubleClickItem += new Table<DownloadTask.FileItem>.ClickItemHandler(this.tableFiles_DoubleClickItem);
			// 
			// tabPageLog
			// 
			this.tabPageLog.Controls.Add(this.listBoxLog);
			this.tabPageLog.Location = new System.Drawing.Point(4, 22);
			this.tabPageLog.Name = "tabPageLog";
			this.tabPageLog.Size = new System.Drawing.Size(880, 118);
			this.tabPageLog.TabIndex = 0;
			this.tabPageLog.Text = "Log";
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
			this.toolbar.Size = new System.Drawing.Size(904, 36);
			this.toolbar.TabIndex = 5;
			// 
			// AutoDownloadTab
			// 
			this.Controls.Add(this.toolbar);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.table);
			this.Name = "AutoDownloadTab";
			this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.Size = new System.Drawing.Size(904, 480);
			this.Load += new System.EventHandler(this.AutoDownloadTab_Load);
			this.ctxMenu.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.tabPageFiles.ResumeLayout(false);
			this.tabPageLog.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		
		#endregion
		
		// ============================================================
		private void timer_Tick(Object sender, EventArgs ea) {
			// Exceptions are logged here rather than thrown, so one failing pass does not stop
			// later ticks.
			try {
				// Ticks are ignored while the tab is hidden or disposed, so polling costs nothing
				// when the tab is not shown.
				if (!Visible || IsDisposed)
					return;
				DoUpdate(true);
			} catch (Exception e) {
				AppLog.Log("Download Wizard", e);
			}
		}

		// ============================================================
		private void DoUpdate(bool refresh) {
			// Runs _DoUpdate on the UI thread and waits for it, because the timer, toolbar and
			// selection handlers all end up here and _DoUpdate touches controls directly.
			ThreadUtilWindows.RunInMainThreadWait(this,
				delegate() { _DoUpdate(refresh); }
			);
		}
		
		/// <summary>
		/// `refresh` controls only the repaints. `MoveTask` passes false so that a batch of moves
		/// repaints once at the end.
		/// </summary>
		private void _DoUpdate(bool refresh) {
			try {
				// The selection is read before table.Items is replaced, so the comparison with
				// selectedTask below refers to the task the user had selected.
				DownloadTask task = GetSelectedTaskSingle();
				
				// The full task list is fetched from the manager on each pass, so added or removed
				// tasks appear within one tick.
				table.Items = AutoDownloadManager.Instance.GetTasks();
				// When the selected task changes (including to or from none), the log and file
				// views are emptied. The append loop below fills the list box only from its
				// current count, so it must start from zero for a new task.
				if (task != selectedTask) {
					listBoxLog.Items.Clear();
					tableFiles.Items = new List<DownloadTask.FileItem>();
					tableFiles.ScrollTo(0);
					tableFiles.SetNoSelection();
					tableFiles.Refresh();
				}
				selectedTask = task;
				// With zero or several tasks selected, the log box stays disabled and keeps no
				// lines.
				listBoxLog.Enabled = task != null;
				
				if (task != null) {
					List<string> logMessages;
					// The log is copied under the same lock that miLogDelete_Click and
					// GetLogMessagesAsString take, so the loop below works on a stable snapshot.
					lock (task.LogMessages) {
						logMessages = new List<string>(task.LogMessages);
					}
					// Only entries past the list box's current count are added. For example, with
					// 5 shown and 8 in the task, entries 5 to 7 are appended and the last one is
					// selected, which scrolls it into view.
					if (listBoxLog.Items.Count < logMessages.Count) {
						listBoxLog.BeginUpdate();
						try {
							for (int i=listBoxLog.Items.Count; i<logMessages.Count; ++i)
								listBoxLog.Items.Add(logMessages[i]);
							int n = listBoxLog.Items.Count;
							if (n > 0)
								listBoxLog.SelectedIndex = n - 1;
						} finally {
							listBoxLog.EndUpdate();
						}
					}
					
					// The file list is reassigned on every pass, but it is only repainted when
					// `refresh` is true.
					tableFiles.Items = task.FileItems;
					if (refresh)
						tableFiles.Refresh();
					
					bool newPreview = task.PreviewFile != null;
					// previewEnabled caches the last state so UpdateButtonEnabled runs only on a
					// change. UpdateButtonEnabled calls back into DoUpdate through
					// table_SelectionChanged. Because the flag is already updated, that nested
					// pass finds no change and does not recurse again.
					if (newPreview != this.previewEnabled) {
						previewEnabled = newPreview;
						UpdateButtonEnabled();
					}
				}
				
				// Repaints the task table last, after the lower pane has been brought up to date.
				if (refresh)
					table.Refresh();
				
			} catch (Exception e) {
				// Errors while updating are logged under the same section name the timer handler
				// uses.
				AppLog.Log("Download Wizard", e);
			}
		}

		// ============================================================
		public void TabSelected() {
			// Updates right away when the tab is shown, since timer ticks are skipped while the
			// control is hidden.
			DoUpdate(true);
		}

		// ============================================================
		private DownloadTask selectedTask;
		/// <summary>
		/// Whether that task had a preview file on the last pass. It starts as false.
		/// </summary>
		private bool previewEnabled;
		
		// ============================================================
		private List<DownloadTask> GetSelectedTasks() {
			// Every task command reads the selection fresh through this call, not from any cached
			// list.
			return table.GetSelectedItems();
		}

		// ============================================================
		private DownloadTask GetSelectedTaskSingle() {
			List<DownloadTask> tasks = GetSelectedTasks();
			// Returns null unless exactly one task is selected. Every single-task command relies
			// on this for its null check.
			if (tasks.Count != 1)
				return null;
			return tasks[0];
		}

		// ============================================================
		private void OpenFolder(DownloadTask task) {
			// Does nothing for a null task, so callers can pass the result of
			// `GetSelectedTaskSingle` directly.
			if (task == null)
				return;
			// A finished task opens its output folder. Any other task opens its par file in the
			// repair manager, but only if that file exists.
			if (task.State == DownloadState.FINISHED && task.OutFolder != null)
				WinUtil.OpenFile(task.OutFolder);
			else if (FileUtil.ExistsFile(task.ParFile))
				Par2RepairManager.Instance.Open(task.ParFile, null);
		}
		
		// ============================================================
		private void ChangeFolder(DownloadTask task) {
			try {
				// Finished or aborted tasks keep their folder. The same states hide bChangeFolder
				// and miSelectFolder.
				if (task == null || task.State == DownloadState.FINISHED || task.State == DownloadState.ABORTED)
					return;
				// The dialog opens at the task's current output folder when one is set.
				if (StringUtil.IsNotEmpty(task.OutFolder))
					folderBrowserDialog.SelectedPath = task.OutFolder;
				// Cancelling the dialog leaves `OutFolder` unchanged.
				if (folderBrowserDialog.ShowDialog(this) != DialogResult.OK)
					return;
				String newFolder = folderBrowserDialog.SelectedPath;
				// OutFolder is always stored with a trailing backslash. table_DragDropItems strips
				// it again for the file-drop path.
				if (!newFolder.EndsWith("\\"))
					newFolder += "\\";
				task.OutFolder = newFolder;
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}

		// ============================================================
		private void NfoFile(DownloadTask task) {
			// Opens the task's NFO file only when the path is set, the file exists and `ServerNfo`
			// recognises it. Any error is logged.
			if (task == null)
				return;
			String file = task.NfoFile;
			if (file == null || !FileUtil.ExistsFile(file))
				return;
			try {
				if (ServerNfo.IsNfoFile(file)) {
					ServerNfoWindows.OpenNfoFile(file);
				}
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}

		// ============================================================
		private void Preview(DownloadTask task) {
			// Plays the task's preview file if it exists. Audio files go to the built-in audio
			// player and all other files to the video command.
			if (task == null)
				return;
			try {
				String fname = task.PreviewFile;
				if (fname == null || !FileUtil.ExistsFile(fname))
					return;
				if (AudioPlayerUtil.IsAudioFile(fname))
					AudioPlayer.Instance.Play(AudioPlayerObject.FromFile(fname, null));
				else
					AppCommandsWindows.Instance.PlayVideo(fname);
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}
		
		// ============================================================
		private void table_DoubleClickItem(DownloadTask task, int index, String column) {
			// A double-click on a task behaves like Open Folder.
			if (task == null)
				return;
			OpenFolder(task);
		}

		// ============================================================
		private void Pause(DownloadTask task) {
			// Null tasks and finished tasks are ignored, since pausing a finished task has no
			// effect.
			if (task == null)
				return;
			// The inverse of the current flag is passed, so each selected task toggles on its own.
			// A mixed selection swaps its paused and running tasks.
			if (task.State != DownloadState.FINISHED)
				AutoDownloadManager.Instance.PauseTask(task, !task.Pause);
		}
		
		// ============================================================
		public void CmdCancel(DownloadTask task) {
			// This is the per-task worker. The overload taking `(Object, EventArgs)` is the
			// toolbar handler that loops over the selection.
			if (task == null)
				return;
			// false keeps the files on disk, whereas CmdDelete passes true.
			AutoDownloadManager.Instance.RemoveTask(task, false);
		}

		// ============================================================
		public void CmdDelete(DownloadTask task) {
			if (task == null)
				return;
			// A confirmation is asked for each selected task separately. Only Yes removes the task
			// with its files.
			DialogResult res = MessageBox.Show(this, resources["msg_delete", task.Name], resources["msg_delete_title"],
				MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if (res == DialogResult.Yes)
				AutoDownloadManager.Instance.RemoveTask(task, true);
		}
		
		// ============================================================
		private void table_SelectionChanged(List<DownloadTask> selectedItems) {
			// The table is queried again instead of trusting `selectedItems`, which lets
			// `InitToolbar` and `UpdateButtonEnabled` pass any list.
			List<DownloadTask> tasks = GetSelectedTasks();
			
			// enableAll means one or more tasks are selected. enableSingle means exactly one is
			// selected, and only then is single non-null for the checks below.
			bool enableAll = tasks.Count >= 1;
			bool enableSingle = tasks.Count == 1;
			DownloadTask single = (enableSingle) ? (tasks[0]) : (null);
			
			// Pause, Cancel, Now and Later work on any number of tasks, while the folder, preview
			// and comment buttons need exactly one.
			this.bPause.Enabled = enableAll;
			this.bCancel.Enabled = enableAll;
			this.bFolder.Enabled = enableSingle;
			this.bChangeFolder.Enabled = enableSingle && single.State != DownloadState.FINISHED
				&& single.State != DownloadState.ABORTED;
			this.bNow.Enabled = enableAll;
			this.bLater.Enabled = enableAll;
			// Preview is offered only once the task has a preview file. `_DoUpdate` re-runs this
			// method when that changes.
			this.bPreview.Enabled = enableSingle && single.PreviewFile != null;
			// A KnownThreadID of 0 means there is no thread to show comments for. ShowComments
			// returns on 0 as well.
			this.bComments.Enabled = enableSingle && single.KnownThreadID != 0;

			// The toolbar is invalidated so that the new enabled states are drawn.
			this.toolbar.Invalidate();
			// Reloads the lower pane for the new selection and repaints both tables.
			DoUpdate(true);
		}

		// ============================================================
		private void UpdateButtonEnabled() {
			// Recomputes the button states from the live selection. It reaches `DoUpdate` again
			// through `table_SelectionChanged`.
			table_SelectionChanged(GetSelectedTasks());
		}

		// ============================================================
		#region · Commands ·
		
		XToolbarItem bPause;
		XToolbarItem bCancel;
		XToolbarItem bNow;
		XToolbarItem bLater;
		XToolbarItem bFolder;
		XToolbarItem bChangeFolder;
		XToolbarItem bComments;
		XToolbarItem bPreview;
		
		// ============================================================
		private void InitToolbar() {
			// Each toolbar item is bound to one `Cmd` handler below. The Now and Later items have
			// no text, only arrow images.
			this.bPause = toolbar.AddItem(resources["bPause"], Images.Pause, CmdPause);
			this.bCancel = toolbar.AddItem(resources["bCancel"], Images.Delete, CmdCancel);
			this.bNow = toolbar.AddItem(null, Images.ArrowUpGreen, CmdNow);
			this.bLater = toolbar.AddItem(null, Images.ArrowDownGreen, CmdLater);
			this.bFolder = toolbar.AddItem(resources["bFolder"], Images.Folder, CmdFolder);
			this.bFolder.BeginGroup = true;
			this.bChangeFolder = toolbar.AddItem(resources["bChangeFolder"], Images.FolderInto, CmdChangeFolder);
			this.bComments = toolbar.AddItem(resources["bComments"], Images.Comments, CmdComments);
			// The Play label is taken from the "Files Tab" resource section, not from this tab's
			// own section.
			this.bPreview = toolbar.AddItem(XResource.Section("Files Tab")["bPlay"], Images.Preview, CmdPreview);
			this.bPreview.BeginGroup = true;
			
			GraphicsUtil.InitDefaultToolbar(toolbar);
			// Called with an empty list so that all buttons start out matching the selection
			// state.
			this.table_SelectionChanged(new List<DownloadTask>());
		}

		// ============================================================
		private void CmdPause(Object src, EventArgs ev) {
			// Each selected task is toggled separately by `Pause`.
			foreach (DownloadTask task in GetSelectedTasks()) {
				Pause(task);
			}
		}

		// ============================================================
		private void CmdCancel(Object src, EventArgs ev) {
			// Removes each selected task through the manager, keeping its files on disk.
			foreach (DownloadTask task in GetSelectedTasks()) {
				CmdCancel(task);
			}
			// The selection is cleared because the cancelled tasks may no longer be listed.
			SetNoSelection();
		}

		// ============================================================
		private void CmdFolder(Object src, EventArgs ev) {
			OpenFolder(GetSelectedTaskSingle());
		}

		// ============================================================
		private void CmdChangeFolder(Object src, EventArgs ev) {
			ChangeFolder(GetSelectedTaskSingle());
		}

		// ============================================================
		private void CmdPreview(Object src, EventArgs ev) {
			Preview(GetSelectedTaskSingle());
		}

		// ============================================================
		private void CmdNow(Object str, EventArgs ev) {
			// Moves each selected task up through the manager, in the order the table returns
			// them. `MoveTask` updates the view without a repaint after each move.
			List<DownloadTask> tasks = GetSelectedTasks();
			foreach (DownloadTask task in tasks) {
				MoveTask(task, true);
			}
			// The moved tasks are selected again after reordering.
			table.SetSelection(tasks);
			// One repaint after all the moves and the restored selection.
			table.Refresh();
		}

		// ============================================================
		private void CmdLater(Object str, EventArgs ev) {
			List<DownloadTask> tasks = GetSelectedTasks();
			// The selection is copied before reversing, so the list returned by the table is not
			// reordered in place. Reversing makes the lowest selected task move first.
			tasks = new List<DownloadTask>(tasks);
			tasks.Reverse();
			foreach (DownloadTask task in tasks) {
				MoveTask(task, false);
			}
			table.SetSelection(tasks);
			table.Refresh();
		}

		// ============================================================
		private void CmdComments(Object str, EventArgs ev) {
			ShowComments();
		}

		// ============================================================
		private void ShowComments() {
			// Needs exactly one selected task with a known thread ID. Otherwise nothing opens.
			DownloadTask task = GetSelectedTaskSingle();
			if (task == null)
				return;
			long tid = task.KnownThreadID;
			if (tid == 0)
				return;
			// Only the ID, title and message ID are filled in. That is enough to open the comments
			// view, and all other `Filegroup` fields keep their defaults.
			Filegroup partialThread = new Filegroup();
			partialThread.FilegroupID = tid;
			partialThread.Title = task.Name;
			// The message ID is the thread ID as text. For example, 4711 becomes "4711".
			partialThread.MessageID = "" + tid;
			// Opens the thread directly in its comments view.
			ZalraDorUtil.OpenFilegroup(this, partialThread, FilegroupView.COMMENTS);
		}
		
		// ============================================================
		#endregion
		
		#region "Context Menu"

		// ============================================================
		private void miPause_Click(object sender, EventArgs e) {
			// Same behaviour as the toolbar Pause button.
			foreach (DownloadTask task in GetSelectedTasks())
				Pause(task);
		}

		// ============================================================
		private void miCancel_Click(object sender, EventArgs e) {
			// Same behaviour as the toolbar Cancel button, including clearing the selection
			// afterwards.
			foreach (DownloadTask task in GetSelectedTasks())
				CmdCancel(task);
			SetNoSelection();
		}
		
		// ============================================================
		private void SetNoSelection() {
			// Clearing the selection lets the next selection change disable the buttons and empty
			// the lower pane.
			table.SetNoSelection();
		}
		
		// ============================================================
		private void miFolder_Click(object sender, EventArgs e) {
			// Same behaviour as the toolbar folder button.
			OpenFolder(GetSelectedTaskSingle());
		}

		// ============================================================
		private void menuItem1_Click(object sender, EventArgs e) {
			// Lets the user pick a new output folder for the single selected task.
			ChangeFolder(GetSelectedTaskSingle());
		}

		// ============================================================
		private void table_DragDropItems(List<DownloadTask> items) {
			// An empty drag list starts no drag.
			if (items.Count == 0)
				return;
			try {
				DownloadTask task = items[0];
				// Only the first dragged task is used, and only once it is finished and has an
				// output folder.
				if (task.State != DownloadState.FINISHED || task.OutFolder == null)
					return;
				String folder = task.OutFolder;
				// The trailing backslash is removed so the dropped path names the folder itself.
				if (folder.EndsWith("\\"))
					folder = folder.Substring(0, folder.Length - 1);
				// The folder is offered as a file-drop list of one path, so a shell window or
				// another program can receive it.
				DataObject data = new DataObject();
				data.SetData(DataFormats.FileDrop, new string[] { folder });
				// Copy is not among the allowed effects, so the drop target can only move or link
				// the folder.
				DoDragDrop(data, DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
			} catch (Exception e) {
				AppLog.Log(e);
			}
		}

		// ============================================================
		private void miRestart_Click(object sender, EventArgs e) {
			// Every selected task is handed to the manager's restart, whatever its current state.
			foreach (DownloadTask task in GetSelectedTasks())
				AutoDownloadManager.Instance.RestartTask(task);
		}

		// ============================================================
		private void miLogDelete_Click(object sender, EventArgs e) {
			// Clearing the log applies only to the single selected task.
			DownloadTask task = GetSelectedTaskSingle();
			if (task == null)
				return;
			
			lock (task.LogMessages) {
				task.LogMessages.Clear();
			}
			// The cleared log is saved at once, so it stays empty after a restart.
			AutoDownloadManager.Instance.Save();
			
			// The list box is emptied directly. The next `_DoUpdate` finds zero shown lines and
			// zero task lines, so nothing is added back.
			listBoxLog.BeginUpdate();
			listBoxLog.Items.Clear();
			listBoxLog.EndUpdate();
		}

		// ============================================================
		private void miLogCopy_Click(object sender, EventArgs e) {
			DownloadTask task = GetSelectedTaskSingle();
			if (task == null)
				return;
			// The whole log is placed on the clipboard, not just the selected line.
			WinUtil.SetClipboard(GetLogMessagesAsString(task));
		}
		
		// ============================================================
		private String GetLogMessagesAsString(DownloadTask task) {
			// Each line ends with CRLF, the last one included. For example, the lines "a" and "b"
			// give "a\r\nb\r\n", and an empty log gives an empty string.
			StringBuilder sb = new StringBuilder();
			lock (task.LogMessages) {
				foreach (String s in task.LogMessages) {
					sb.Append(s);
					sb.Append("\r\n");
				}
			}
			return sb.ToString();
		}
		
		// ============================================================
		private void MoveTask(DownloadTask task, bool moveUp) {
			if (task == null)
				return;
			// The manager does the reordering, and the table picks up the new order on the next
			// update.
			AutoDownloadManager.Instance.MoveTask(task, moveUp);
			// The repaint is skipped here. CmdNow and CmdLater refresh the table once after all
			// moves.
			DoUpdate(false);
		}

		// ============================================================
		public ConfigTarget GetConfigTarget() {
			// Links this tab to the working-downloads configuration target.
			return ConfigTarget.WORKING_DOWNLOADS;
		}

		// ============================================================
		private void miComments_Click(object sender, EventArgs e) {
			// Same behaviour as the toolbar Comments button.
			ShowComments();
		}

		// ============================================================
		private void miDelete_Click(object sender, EventArgs e) {
			// Each task is confirmed one by one, and the selection is cleared afterwards even if
			// every answer was No.
			foreach (DownloadTask task in GetSelectedTasks())
				CmdDelete(task);
			SetNoSelection();
		}
		
		// ============================================================
		#endregion
		
		// ============================================================
		private void AutoDownloadTab_Load(object sender, EventArgs e) {
			// The timer starts only once the control has loaded, so no tick arrives before the
			// controls exist.
			timer.Enabled = true;
			timer.Start();
		}
		
		// ============================================================
		private void tableFiles_DoubleClickItem(DownloadTask.FileItem dlItem, int index, string column) {
			// Nothing happens unless the double-clicked file exists on disk.
			if (dlItem == null || !FileUtil.ExistsFile(dlItem.Path))
				return;
			List<String> filesInfolder = new List<String>();
			// Only files that exist on disk are passed along as the folder's file list.
			foreach (DownloadTask.FileItem item in tableFiles.Items) {
				if (FileUtil.ExistsFile(item.Path))
					filesInfolder.Add(item.Path);
			}
			// The clicked path is opened together with the existing files of the same task, passed
			// as the folder list.
			AppCommandsWindows.Instance.OpenFile(dlItem.Path, false, filesInfolder);
		}

		// ============================================================
		private void miSelectFolder_Click(object sender, EventArgs e) {
			// Shares the folder-change path with the toolbar button, including its state check.
			CmdChangeFolder(sender, e);
		}

		// ============================================================
		private void ctxMenu_Opening(object sender, CancelEventArgs e) {
			// Item visibility is recomputed from the live selection each time the menu opens.
			List<DownloadTask> tasks = GetSelectedTasks();
			int count = tasks.Count;
			// AreAllFinished returns true for an empty list, but an empty selection is cancelled
			// below anyway.
			bool allfinished = AreAllFinished(tasks);
			DownloadTask single = (count == 1) ? (tasks[0]) : (null);
			
			// Pause, Cancel and Retry are hidden when every selected task is finished. Delete
			// Files stays visible for any selection.
			miPause.Visible = count >= 1 && !allfinished;
			miCancel.Visible = count >= 1 && !allfinished;
			miDelete.Visible = count >= 1;
			miRestart.Visible = count >= 1 && !allfinished;
			miFolder.Visible = count == 1;
			// `single` is non-null only when exactly one task is selected, and the `count == 1`
			// test guards each dereference.
			miComments.Visible = count == 1 && single.KnownThreadID != 0;
			miSelectFolder.Visible = count == 1 && single.State != DownloadState.FINISHED
				&& single.State != DownloadState.ABORTED;
			
			// With nothing selected, the menu is not shown at all.
			if (count == 0)
				e.Cancel = true;
		}

		// ============================================================
		private void ctxMenu_Opened(object sender, EventArgs e) {
			// Runs once the menu is open, after `Opening` has set which items are visible.
			WinUtil.FixContextMenuSeperators(ctxMenu);
		}
		
		// ============================================================
		private bool AreAllFinished(List<DownloadTask> tasks) {
			// Returns false at the first task that is not finished.
			foreach (DownloadTask task in tasks) {
				if (task.State != DownloadState.FINISHED)
					return false;
			}
			return true;
		}
		
		// ============================================================
		private void InitContextMenuTasks() {
			// The menu items reuse the toolbar images for matching commands.
			miPause.Image = Images.Pause;
			miCancel.Image = Images.Delete;
			miDelete.Image = Images.DocumentDelete;
			miRestart.Image = Images.MediaPlay;
			miFolder.Image = Images.Folder;
			miSelectFolder.Image = Images.FolderInto;
			miComments.Image = Images.Comments;
		}
		
		// ============================================================
		#region · Table Tasks ·
		
		private void InitTableTasks() {
			// The icon column is fixed: it cannot be moved, resized or sorted. No task column can
			// be sorted.
			Table<DownloadTask>.Column col;
			col = table.AddColumn("icon", "", 20);
			col.AddImage(colIcon, 20);
			col.CanMove = false;
			col.CanResize = false;
			col.CanSort = false;
			
			col = table.AddColumn("name", "Name", 400);
			col.AddTextStyle(colName);
			col.CanSort = false;
			
			col = table.AddColumn("size", "Size", 50);
			col.AddTextStyle(colSize);
			col.CanSort = false;
			
			col = table.AddColumn("found", "Found", 90);
			col.AddTextStyle(colFound);
			col.CanSort = false;
			
			col = table.AddColumn("status", "Status", 220);
			col.AddTextStyle(colStatus);
			col.CanSort = false;

			col = table.AddColumn("progress", "", 80);
			col.AddTextStyle(colProgress);
			col.CanSort = false;
			
			// The filler column has no cell content and cannot be moved.
			col = table.AddColumn("filler", "", 10);
			col.CanSort = false;
			col.CanMove = false;
			
			// Column headers are replaced with localized texts before the saved layout is applied.
			table.Localize(Resources.Instance);
			// The saved column layout is loaded after all columns exist, so it can refer to them
			// by name.
			table.LoadConfig("DownloadWizardTab");
		}
		
		// ============================================================
		private Image colIcon(DownloadTask task) {
			// Maps the task state to an icon. The branches are tested in order, so the first match
			// wins.
			DownloadState state = task.State;
			// The paused state takes precedence over the other states, whether the task itself is
			// paused or the application is paused while the task is running.
			if (task.Pause || (AppEvents.IsPaused && task.State == DownloadState.RUNNING)) {
				return GraphicsUtil.CombineImages(Images.Folder, Images.PauseSmall);
			} else if (state == DownloadState.READY) {
				return Images.GetIncomplete(Images.Folder);
			} else if (state == DownloadState.RUNNING && !task.IsRunning) {
				return Images.GetWorking(Images.Folder);
			} else if (state == DownloadState.RUNNING || state == DownloadState.PENDING || state == DownloadState.ABORTED) {
				return Images.GetRequested(Images.Folder);
			} else if (state == DownloadState.FINISHED) {
				return Images.Folder;
			} else if (state == DownloadState.KNOWN || state == DownloadState.NEW || state == DownloadState.RESTART) {
				return Images.SearchSmall;
			} else {
				// Any other state gets no icon.
				return null;
			}
		}
		
		// ============================================================
		private XTextStyle colProgress(DownloadTask task) {
			// The value is capped at 100. A negative value draws an empty bar with no text.
			int p = Math.Min(100, task.Progress);
			// For example, a progress of 140 is shown as "100%" with a full bar.
			XTextStyle style = new XTextStyle("");
			if (p >= 0) {
				style.Progress = p;
				style.Text = "" + p + "%";
			} else {
				style.Progress = 0;
			}
			return style;
		}
		
		// ============================================================
		private XTextStyle colName(DownloadTask task) {
			XTextStyle style = new XTextStyle();
			style.Text = task.Name;
			// Only a task that is both in `RUNNING` state and actively running is drawn in dark
			// blue.
			if (task.IsRunning && task.State == DownloadState.RUNNING) {
				style.Color = XColor.DarkBlue;
			}
			return style;
		}

		// ============================================================
		private XTextStyle colFound(DownloadTask task) {
			int found = task.AvailablePercent;
			XTextStyle style = new Table<DownloadTask>.TextStyle();
			if (found < 100)
				style.Color = XColor.DarkRed;
			// Values above 100 show the surplus separately. For example, 130 shows "100% / 30%".
			// Anything below 100 is drawn in dark red.
			if (found <= 100)
				style.Text = "" + found + "%";
			else
				style.Text = "100% / "+(found-100)+"%";
			return style;
		}
		
		// ============================================================
		private XTextStyle colComplete(DownloadTask task) {
			// Shows the completion percentage as text. For example, 75 gives "75%".
			return new XTextStyle("" + task.CompletePercent + "%");
		}
		
		// ============================================================
		private XTextStyle colSize(DownloadTask task) {
			// Non-zero sizes are formatted by `NntpUtil`.
			long size = task.Size;
			// A size of 0 shows an empty cell instead of a formatted zero.
			if (size == 0)
				return new XTextStyle("");
			else
				return NntpUtil.FormatSizeStyle(size);
		}

		// ============================================================
		private XTextStyle colStatus(DownloadTask task) {
			String text;
			XColor color;
			// Text and colour both come from `DownloadWizardUtil`, so the status wording is
			// defined outside this tab.
			DownloadWizardUtil.GetDownloadTaskStatus(task, out text, out color);
			return new XTextStyle(text, color);
		}

		// ============================================================
		#endregion
		
		// ============================================================
		#region · Table of Files ·
		
		private void InitTableFiles() {
			// The file table has icon, size and name columns, none of them sortable.
			Table<DownloadTask.FileItem>.Column col;
			
			col = tableFiles.AddColumn("icon", "", 20);
			col.AddImage(colFileIcon, 20);
			col.CanResize = false;
			col.CanSort = false;

			col = tableFiles.AddColumn("size", "", 60);
			col.AddTextStyle(colFileSize);
			col.CanSort = false;

			col = tableFiles.AddColumn("name", "", 400);
			col.AddTextStyle(colFileName);
			col.CanSort = false;

			// Headers are looked up with a "files_" prefix, keeping them apart from the task
			// table's keys.
			tableFiles.Localize(Resources.Instance, "files_");
			// The file table stores its layout under its own key, separate from the task table's.
			tableFiles.LoadConfig("DownloadWizardTab2.Files");
		}

		// ============================================================
		private Image colFileIcon(DownloadTask.FileItem item) {
			// The icon is chosen from the file name.
			return Images.Get(NntpUtil.GetFileIcon(item.Name));
		}

		// ============================================================
		private XTextStyle colFileName(DownloadTask.FileItem item) {
			return new XTextStyle(item.Name);
		}

		// ============================================================
		private XTextStyle colFileSize(DownloadTask.FileItem item) {
			// File sizes are always formatted, with no special case for zero as in `colSize`.
			return NntpUtil.FormatSizeStyle(item.Size);
		}
		
		// ============================================================
		#endregion
		
		private static XResource resources = new XResource("Download Wizard");
	}
}
