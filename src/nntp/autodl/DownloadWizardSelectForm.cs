/*
 * Shows the download candidates that a DownloadWizardSelectLoader builds from one or more
 * filegroups, lets the user tick entries, choose a target folder and rename an entry, then queues
 * the ticked entries with AutoDownloadManager. The loader starts on Load and reports through
 * ItemsChanged and Finished, and both handlers marshal onto the UI thread with Invoke before
 * touching items or the tables. Tick state for each item lives in itemInfos and starts as ticked.
 * The table renderers, the size label and the Download button check all read it. Download stays
 * disabled until the loader has finished and at least one item is ticked.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using NntpApp;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.verify;
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	public class DownloadWizardSelectForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Localized strings for this dialog; keys such as "miRename", "msg_nopar" and "total_size"
		/// are looked up here.
		/// </summary>
		private static XResource resources = new XResource("Download Wizard Select");

		private List<Filegroup> filegroups;
		private DownloadWizardSelectLoader loader;
		/// <summary>
		/// Sorted copy of the loader's latest list, replaced as a whole on each ItemsChanged and
		/// iterated by the size label, the enable check and the download loop.
		/// </summary>
		private List<DownloadWizardSelectLoader.DownloadItem> items = new List<DownloadWizardSelectLoader.DownloadItem>();
		/// <summary>
		/// Row whose files fill the lower table; rename acts on this item.
		/// </summary>
		private DownloadWizardSelectLoader.DownloadItem selectedItem = null;
		/// <summary>
		/// Set only by _loader_Finished; until then Download cannot be enabled.
		/// </summary>
		private bool loaderFinished = false;
		/// <summary>
		/// Tick state per item, filled lazily by GetItemInfo, so an item seen for the first time
		/// counts as ticked.
		/// </summary>
		private Map<DownloadWizardSelectLoader.DownloadItem, ItemInfo> itemInfos = new Map<DownloadWizardSelectLoader.DownloadItem, ItemInfo>();
		/// <summary>
		/// Row and time of the last plain click, used to spot a slow second click that starts a
		/// rename.
		/// </summary>
		private DownloadWizardSelectLoader.DownloadItem clickItem = null;
		private DateTime clickTime = DateTime.Now;

		private Button buttonDownload;
		private Button buttonCancel;
		private TableDownloadWizardSelectLoaderDownloadItem tableTasks;
		private TableVerifyFileInfo tableFiles;
		private Label labelSize;
		private ComboBox comboBoxFolder;
		private PictureBox pictureBoxFolder;
		private ContextMenu ctxMenu;
		private MenuItem miRename;
		private PictureBox pictureBoxProgress;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Wraps the single filegroup in a one-element list so both constructors share Init.
		/// </summary>
		public DownloadWizardSelectForm(Filegroup filegroup)
		{
			List<Filegroup> filegroups = new List<Filegroup>();
			filegroups.Add(filegroup);
			Init(filegroups);
		}

		public DownloadWizardSelectForm(List<Filegroup> filegroups)
		{
			this.Init(filegroups);
		}

		/// <summary>
		/// InitializeComponent must run first because every later step writes to controls it
		/// creates.
		/// </summary>
		private void Init(List<Filegroup> filegroups)
		{
			InitializeComponent();

			this.filegroups = filegroups;

			this.Icon = ZalraDor.AppIcon;

			this.buttonCancel.Text = resources.Cancel;

			WinUtil.Translate(resources, new Control[] { buttonDownload });

			this.miRename.Text = resources["miRename"];

			this.Text = resources.Title;

			this.labelSize.Text = "";

			// Passing null selects index 0, the default-folder entry.
			this.InitFolderTargets(null);

			this.pictureBoxFolder.Image = Images.Folder;

			InitTableTasks();
			InitTableFiles();

			WinUtil.InitColors(this);
		}

		/// <summary>
		/// The two bracketed placeholder strings must stay at indexes 0 and 1:
		/// comboBoxFolder_SelectedIndexChanged treats index 1 as "edit folders", and
		/// buttonDownload_Click gets a null path for any entry that is not a FolderTarget. Real
		/// folder targets start at index 2.
		/// </summary>
		private void InitFolderTargets(FolderTarget selected)
		{
			comboBoxFolder.Items.Clear();
			comboBoxFolder.Items.Add("[" + resources["folder_default"] + "]");
			comboBoxFolder.Items.Add("[" + resources["folder_edit"] + "]");

			foreach(FolderTarget folderTarget in AppConfig.Instance.GetFolderTargets())
			{
				comboBoxFolder.Items.Add(folderTarget);
			}
			
			if(selected != null)
				comboBoxFolder.SelectedItem = selected;
			else
				comboBoxFolder.SelectedIndex = 0;
		}

		private void InitTableTasks()
		{
			Table<DownloadWizardSelectLoader.DownloadItem>.Column col;
			// The "select" column key is compared in both click handlers, so it must not change.
			col = tableTasks.AddColumn("select", "", 20);
			col.AddImage(new Table<DownloadWizardSelectLoader.DownloadItem>.GetImage(colTaskSelected), 20);
			col.ShowSortArrow = false;
			col.CanSort = false;
			col.MaxWidth = 30;
			col = tableTasks.AddColumn("name", "Name", 380);
			col.CanSort = false;
			// The folder icon is drawn in grayscale while the item is unticked.
			col.AddImage(new Table<DownloadWizardSelectLoader.DownloadItem>.GetImage( delegate(DownloadWizardSelectLoader.DownloadItem item) {
				return GetItemInfo(item).Selected ? Images.Folder : GraphicsUtil.CreateGrayscaleImageCached(Images.Folder); }
			), 20);
			col.AddTextStyle(new Table<DownloadWizardSelectLoader.DownloadItem>.GetTextStyle(colTaskName));
			col = tableTasks.AddColumn("size", "size", 60);
			col.CanSort = false;
			col.AddTextStyle(new Table<DownloadWizardSelectLoader.DownloadItem>.GetTextStyle(colTaskSize));
			col = tableTasks.AddColumn("files", "files", 60);
			col.CanSort = false;
			col.AddTextStyle(new Table<DownloadWizardSelectLoader.DownloadItem>.GetTextStyle(colTaskFiles));
			
			tableTasks.CaptureFocus = false;

			tableTasks.Localize(resources, "coltasks_");
		}

		private void InitTableFiles()
		{
			Table<VerifyFileInfo>.Column col;
			col = tableFiles.AddColumn("status", "", 20);
			col.AddImage(new Table<VerifyFileInfo>.GetImage(colFilesStatus), 20);
			col.CanSort = false;
			col = tableFiles.AddColumn("filename", "Filename", 430);
			col.AddText(new Table<VerifyFileInfo>.GetText(colFilesFilename));
			col.CanSort = false;
			col = tableFiles.AddColumn("size", "Size", 60);
			col.AddTextStyle(new Table<VerifyFileInfo>.GetTextStyle(colFilesSize));
			col.CanSort = false;
			
			// Replaces the designer's single-row mode so several file rows can be highlighted.
			tableFiles.SelectionMode = SelectionMode.MultiExtended;

			tableFiles.CaptureFocus = false;

			tableFiles.Localize(resources, "colfiles_");
		}

		private Image colTaskSelected(DownloadWizardSelectLoader.DownloadItem item)
		{
			return GetItemInfo(item).Selected ? Images.CheckboxOn : Images.CheckboxOff;
		}
		
		private XTextStyle colTaskName(DownloadWizardSelectLoader.DownloadItem item)
		{
			XTextStyle txt = new XTextStyle(item.Name);
			if(!GetItemInfo(item).Selected)
				txt.Color = XColor.DimGray;
			return txt;
		}
		
		private XTextStyle colTaskSize(DownloadWizardSelectLoader.DownloadItem item)
		{
			return NntpUtil.FormatSizeStyle(item.Size);
		}

		private XTextStyle colTaskFiles(DownloadWizardSelectLoader.DownloadItem item)
		{
			return new XTextStyle(item.NumFiles.ToString()) { Align = XTextStyle.Alignment.Center };
		}

		private Image colFilesStatus(VerifyFileInfo inf)
		{
			return Images.Get(NntpUtil.GetFileIcon(inf.Filename));
		}

		private string colFilesFilename(VerifyFileInfo inf)
		{
			return inf.Filename;
		}

		private XTextStyle colFilesSize(VerifyFileInfo inf)
		{
			return NntpUtil.FormatSizeStyle(inf.Size);
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Cancelling the loader here stops it from raising events into a disposed form; the
			// Closed handler calls Dispose, so closing the dialog always reaches this.
			if(disposing)
			{
                if (loader != null)
                {
                    loader.Cancel();
                    loader = null;
                }

				if(components != null)
				{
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
			this.ctxMenu = new System.Windows.Forms.ContextMenu();
			this.miRename = new System.Windows.Forms.MenuItem();
			this.buttonDownload = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelSize = new System.Windows.Forms.Label();
			this.comboBoxFolder = new System.Windows.Forms.ComboBox();
			this.pictureBoxFolder = new System.Windows.Forms.PictureBox();
			this.pictureBoxProgress = new System.Windows.Forms.PictureBox();
			this.tableFiles = new NntpApp.controls.TableVerifyFileInfo();
			this.tableTasks = new NntpApp.controls.TableDownloadWizardSelectLoaderDownloadItem();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFolder)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxProgress)).BeginInit();
			this.SuspendLayout();
			// 
			// ctxMenu
			// 
			this.ctxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miRename});
			// 
			// miRename
			// 
			this.miRename.Index = 0;
			this.miRename.Shortcut = System.Windows.Forms.Shortcut.F2;
			this.miRename.Text = "Rename";
			this.miRename.Click += new System.EventHandler(this.miRename_Click);
			// 
			// buttonDownload
			// 
			this.buttonDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDownload.Enabled = false;
			this.buttonDownload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDownload.Location = new System.Drawing.Point(377, 356);
			this.buttonDownload.Name = "buttonDownload";
			this.buttonDownload.Size = new System.Drawing.Size(76, 23);
			this.buttonDownload.TabIndex = 2;
			this.buttonDownload.Text = "Download";
			this.buttonDownload.Click += new System.EventHandler(this.buttonDownload_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(459, 356);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(79, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelSize
			// 
			this.labelSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.labelSize.Location = new System.Drawing.Point(173, 356);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(124, 23);
			this.labelSize.TabIndex = 4;
			this.labelSize.Text = "Size:";
			this.labelSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// comboBoxFolder
			// 
			this.comboBoxFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.comboBoxFolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFolder.Location = new System.Drawing.Point(29, 356);
			this.comboBoxFolder.Name = "comboBoxFolder";
			this.comboBoxFolder.Size = new System.Drawing.Size(128, 21);
			this.comboBoxFolder.TabIndex = 5;
			this.comboBoxFolder.SelectedIndexChanged += new System.EventHandler(this.comboBoxFolder_SelectedIndexChanged);
			// 
			// pictureBoxFolder
			// 
			this.pictureBoxFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pictureBoxFolder.Location = new System.Drawing.Point(9, 359);
			this.pictureBoxFolder.Name = "pictureBoxFolder";
			this.pictureBoxFolder.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxFolder.TabIndex = 6;
			this.pictureBoxFolder.TabStop = false;
			this.pictureBoxFolder.Click += new System.EventHandler(this.pictureBoxFolder_Click);
			// 
			// pictureBoxProgress
			// 
			this.pictureBoxProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxProgress.Location = new System.Drawing.Point(350, 359);
			this.pictureBoxProgress.Name = "pictureBoxProgress";
			this.pictureBoxProgress.Size = new System.Drawing.Size(16, 16);
			this.pictureBoxProgress.TabIndex = 7;
			this.pictureBoxProgress.TabStop = false;
			// 
			// tableFiles
			// 
			this.tableFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tableFiles.BackColor = System.Drawing.SystemColors.Control;
			this.tableFiles.CanChangeSelection = true;
			this.tableFiles.Cursor = System.Windows.Forms.Cursors.Default;
			this.tableFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableFiles.HeaderHeight = 18;
			this.tableFiles.ItemHeight = 16;
			this.tableFiles.Location = new System.Drawing.Point(4, 132);
			this.tableFiles.Name = "tableFiles";
			this.tableFiles.ScrollBarAlwaysVisible = false;
			this.tableFiles.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.tableFiles.Size = new System.Drawing.Size(536, 218);
			this.tableFiles.TabIndex = 1;
			// 
			// tableTasks
			// 
			this.tableTasks.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tableTasks.BackColor = System.Drawing.SystemColors.Control;
			this.tableTasks.CanChangeSelection = true;
			this.tableTasks.ContextMenu = this.ctxMenu;
			this.tableTasks.Cursor = System.Windows.Forms.Cursors.Default;
			this.tableTasks.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableTasks.HeaderHeight = 18;
			this.tableTasks.ItemHeight = 16;
			this.tableTasks.Location = new System.Drawing.Point(4, 4);
			this.tableTasks.Name = "tableTasks";
			this.tableTasks.ScrollBarAlwaysVisible = false;
			this.tableTasks.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.tableTasks.Size = new System.Drawing.Size(536, 124);
			this.tableTasks.TabIndex = 0;
			this.tableTasks.SelectionChanged += new NntpApp.controls.Table<DownloadWizardSelectLoader.DownloadItem>.SelectionChangedHandler(this.tableTasks_SelectionChanged);
			this.tableTasks.ClickItem += new NntpApp.controls.Table<DownloadWizardSelectLoader.DownloadItem>.ClickItemHandler(this.tableTasks_ClickItem);
			this.tableTasks.DoubleClickItem += new NntpApp.controls.Table<DownloadWizardSelectLoader.DownloadItem>.ClickItemHandler(this.tableTasks_DoubleClickItem);
			// 
			// DownloadWizardSelectForm
			// 
			this.AcceptButton = this.buttonDownload;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(542, 388);
			this.Controls.Add(this.pictureBoxProgress);
			this.Controls.Add(this.pictureBoxFolder);
			this.Controls.Add(this.comboBoxFolder);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonDownload);
			this.Controls.Add(this.tableFiles);
			this.Controls.Add(this.tableTasks);
			this.Controls.Add(this.labelSize);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownloadWizardSelectForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "DownloadWizardStartForm";
			this.Load += new System.EventHandler(this.DownloadWizardSelectForm_Load);
			this.Closed += new System.EventHandler(this.DownloadWizardSelectForm_Closed);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFolder)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxProgress)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void DownloadWizardSelectForm_Load(object sender, System.EventArgs e)
		{
			using(Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonDownload, buttonCancel);
				WinUtil.FixButtons(g, new Button[] { buttonDownload, buttonCancel });

				pictureBoxProgress.Image = Images.Progress;
				// The spinner goes 8 pixels left of the Download button after FixOKCancel and
				// FixButtons have placed it; with the designer position of 377 that gives 377 - 16
				// - 8 = 353.
				pictureBoxProgress.Left = buttonDownload.Left - 16 - 8;
				pictureBoxProgress.Width = 16;
				pictureBoxProgress.Height = 16;
			}

			SetBusy(true);

			this.loader = new DownloadWizardSelectLoader(this.filegroups);
			// Handlers are attached before Start so no early event is missed.
			this.loader.ItemsChanged += new DownloadWizardSelectLoader.ItemsChangedDlg(this.loader_ItemsChanged);
			this.loader.Finished += new DownloadWizardSelectLoader.FinishedDlg(this.loader_Finished);
			this.loader.Start();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void DownloadWizardSelectForm_Closed(object sender, System.EventArgs e)
		{
			Dispose();
		}

		private void loader_ItemsChanged(List<DownloadWizardSelectLoader.DownloadItem> items)
		{
			try
			{
				// Invoke throws once the window handle is gone; the exception is ignored on
				// purpose.
				if(!IsDisposed)
					this.Invoke(new DownloadWizardSelectLoader.ItemsChangedDlg(_loader_ItemsChanged), new object[] { items });
			}
			catch(Exception)
			{
				// form has been closed
			}
		}

		/// <summary>
		/// Sorts a copy so the loader's own list keeps its order. An existing selection is kept;
		/// otherwise the first row is selected and its files are shown.
		/// </summary>
		private void _loader_ItemsChanged(List<DownloadWizardSelectLoader.DownloadItem> items)
		{
			try
			{
				items = new List<DownloadWizardSelectLoader.DownloadItem>(items);
				items.Sort(new DownloadWizardSelectLoader.SortName());
				this.items = items;

				tableTasks.Items = items;

				if (selectedItem != null)
				{
					tableTasks.SetSelectedItem(selectedItem);
				}
				else if (selectedItem == null && items.Count >= 1)
				{
					selectedItem = items[0];
					tableTasks.SetSelectedItem(selectedItem);
					tableFiles.Items = new List<VerifyFileInfo>(selectedItem.Files);
					tableFiles.Refresh();
				}
				tableTasks.Refresh();
				UpdateSize();
			}
			catch
			{
			}
		}

		private void loader_Finished()
		{
			try
			{
				if(!IsDisposed)
					this.Invoke(new DownloadWizardSelectLoader.FinishedDlg(_loader_Finished));
			}
			catch(Exception ee)
			{
				// Unlike ItemsChanged, a failure here is logged rather than ignored.
				AppLog.Log(ee);
			}
		}

		private void _loader_Finished()
		{
			try
			{
				SetBusy(false);

				pictureBoxProgress.Visible = false;

				this.loaderFinished = true;
				CheckDownloadEnabled();

				// With no items at all there is nothing to choose, so the dialog tells the user
				// and closes itself.
				if(items.Count == 0)
				{
					MessageBox.Show(this, resources["msg_nopar"], resources["title"], MessageBoxButtons.OK, MessageBoxIcon.Information);
					this.Close();
				}
			}
			catch (Exception ee)
			{
				AppLog.Log(ee);
			}
		}

		/// <summary>
		/// Goes through RunInMainThreadWait so it can be called from any thread; the AppStarting
		/// cursor marks loading in progress.
		/// </summary>
		private void SetBusy(bool isBusy)
		{
			Cursor cursor = isBusy ? Cursors.AppStarting : Cursors.Default;

			ThreadUtilWindows.RunInMainThreadWait(this, new ThreadStart(
				delegate
				{
					this.Cursor = cursor;
					tableFiles.Cursor = cursor;
					tableTasks.Cursor = cursor;
				}));
		}

		private void tableTasks_SelectionChanged(List<DownloadWizardSelectLoader.DownloadItem> selectedItems)
		{
			// Reacts only when exactly one row is selected. The file table is reloaded, cleared of
			// selection and scrolled to the top only when that row actually changes.
			if (selectedItems.Count == 1)
			{
				DownloadWizardSelectLoader.DownloadItem item = selectedItems[0];
				if (item != selectedItem)
				{
					this.selectedItem = item;

					tableFiles.Items = new List<VerifyFileInfo>(selectedItem.Files);
					tableFiles.SetNoSelection();
					tableFiles.ScrollTo(0);
					tableFiles.Refresh();
				}
			}
		}

		private void tableTasks_ClickItem(DownloadWizardSelectLoader.DownloadItem item, int index, string column)
		{
			if (column == "select")
			{
				ToggleSelected(item);
			}
			else
			{
				// A second click on the same row between 0.25 and 1.0 seconds after the first
				// opens rename. Clicks at 0 and 0.5 s rename; clicks at 0 and 0.1 s only restart
				// the timer; clicking a different row restarts it too.
				if (clickItem != null && clickItem == item)
				{
					TimeSpan diff = DateTime.Now - clickTime;
					if (diff.TotalSeconds > 0.25 && diff.TotalSeconds < 1.0)
					{
						ShowRenameTaskDialog();
						// Cleared so a third click does not open rename again.
						clickItem = null;
						return;
					}
				}
				clickItem = item;
				clickTime = DateTime.Now;
			}
		}

		private void tableTasks_DoubleClickItem(DownloadWizardSelectLoader.DownloadItem item, int index, string column)
		{
			// Clearing clickItem keeps the clicks of a double-click from counting toward rename;
			// on the "select" column toggling is left to ClickItem.
			clickItem = null;
			if (column != "select")
				ToggleSelected(item);
		}

		private void ToggleSelected(DownloadWizardSelectLoader.DownloadItem item)
		{
			ItemInfo info = GetItemInfo(item);
			info.Selected = !info.Selected;

			this.tableTasks.Refresh();

			CheckDownloadEnabled();

			UpdateSize();
		}

		/// <summary>
		/// The code treats a null from the Map indexer as "no entry yet" and stores a new ItemInfo,
		/// which is ticked by default.
		/// </summary>
		private ItemInfo GetItemInfo(DownloadWizardSelectLoader.DownloadItem item)
		{
			ItemInfo info = itemInfos[item];
			if(info == null)
				info = itemInfos[item] = new ItemInfo();
			return info;
		}

		private void CheckDownloadEnabled()
		{
			bool enabled = false;

			if(loaderFinished)
			{
				foreach(DownloadWizardSelectLoader.DownloadItem item in items)
				{
					if(GetItemInfo(item).Selected)
					{
						enabled = true;
						break;
					}
				}
			}

			buttonDownload.Enabled = enabled;
		}

		/// <summary>
		/// Sums the sizes of ticked items; a total of 0, including nothing ticked, leaves the label
		/// empty.
		/// </summary>
		private void UpdateSize()
		{
			long size = 0;

			foreach(DownloadWizardSelectLoader.DownloadItem item in items)
			{
				if(GetItemInfo(item).Selected)
					size += item.Size;
			}

			if(size == 0)
				labelSize.Text = "";
			else
				labelSize.Text = resources["total_size", NntpUtil.FormatSize(size)];
		}

		private void buttonDownload_Click(object sender, System.EventArgs e)
		{
			string folderPath = null;
			// The placeholder entries are plain strings, so the cast gives null and folderPath
			// stays null for the default folder.
			FolderTarget folderTarget = comboBoxFolder.SelectedItem as FolderTarget;
			if(folderTarget != null)
				folderPath = folderTarget.Path;
			
			foreach(DownloadWizardSelectLoader.DownloadItem item in items)
			{
				if(GetItemInfo(item).Selected)
				{
					// Only the first path in PathParFiles is queued, so each ticked item needs at
					// least one.
					string path = item.PathParFiles[0];
					AutoDownloadManager.Instance.AddTask(path, item.Filegroup.FilegroupID, item.Name, folderPath, item.Freezone);
				}
			}

			Close();
		}

		private void comboBoxFolder_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int index = comboBoxFolder.SelectedIndex;
			// Compares the folder list before and after the editor. If exactly one folder was
			// added it becomes the selection; otherwise the combo returns to the default entry.
			// Rebuilding re-fires this handler with index 0, which does nothing.
			if(index == 1)
			{
				List<FolderTarget> oldList = AppConfig.Instance.GetFolderTargets();

				using(ConfigFoldersForm dlg = new ConfigFoldersForm())
					dlg.ShowDialog(this);

				List<FolderTarget> newList = AppConfig.Instance.GetFolderTargets();

				FolderTarget single = FindSingleAddedFolder(oldList, newList);

				InitFolderTargets(single);
			}
		}

		/// <summary>
		/// Returns the only entry of newList missing from oldList, or null if there is none or more
		/// than one. With old {A,B}, new {A,B,C} gives C, while new {A,C,D} gives null. Matching
		/// relies on FolderTarget equality through Contains.
		/// </summary>
		private FolderTarget FindSingleAddedFolder(List<FolderTarget> oldList, List<FolderTarget> newList)
		{
			FolderTarget single = null;
			foreach(FolderTarget newFolder in newList)
			{
				if(!oldList.Contains(newFolder))
				{
					if(single == null)
						single = newFolder;
					else
						return null;
				}
			}
			return single;
		}

		private void miRename_Click(object sender, System.EventArgs e)
		{
			ShowRenameTaskDialog();
		}

		/// <summary>
		/// Renames selectedItem's FilegroupName. When the renamed item is first in the sorted list
		/// and the list has more than one item, every item sharing its old FilegroupName is renamed
		/// too. The renamed item is then ticked, and the loader's UpdateTaskNames runs before the
		/// table is redrawn.
		/// </summary>
		private void ShowRenameTaskDialog()
		{
			if (selectedItem == null)
				return;

			using (ChangeDownloadNameForm dlg = new ChangeDownloadNameForm(selectedItem.FilegroupName))
			{
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;

				string name = dlg.Name;
				string origName = selectedItem.FilegroupName;

				bool group = false;
				if (items.Count > 1 && selectedItem == items[0])
				{
					foreach (DownloadWizardSelectLoader.DownloadItem item in items)
					{
						if (item.FilegroupName == origName)
						{
							if (item == selectedItem)
								group = true;
							else if (!group)
								break;
							item.FilegroupName = name;
						}
					}
				}

				selectedItem.FilegroupName = name;
				this.GetItemInfo(selectedItem).Selected = true;
				this.loader.UpdateTaskNames();
				this.tableTasks.Refresh();
			}
		}

		private class ItemInfo
		{
			/// <summary>
			/// Starts true, so every item is ticked when it first appears.
			/// </summary>
			public bool Selected = true;
		}

		private void pictureBoxFolder_Click(object sender, System.EventArgs e)
		{
			// Clicking the folder icon opens the combo's drop-down list.
			comboBoxFolder.DroppedDown = true;
		}
	}
}
