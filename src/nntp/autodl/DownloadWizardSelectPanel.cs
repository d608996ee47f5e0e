/*
 * Lists the download items that a background loader builds from one filegroup, lets the user tick
 * which ones to fetch, pick an output folder and rename items, then starts download tasks and
 * shows their progress. Open stores the filegroup and starts the loader. The loader's ItemsChanged
 * and Finished events are passed to the UI thread with Invoke, where the items are sorted and
 * shown and the Download button is enabled. Whether an item is ticked is kept in a side map keyed
 * by item, and items count as ticked by default. Once StartDownload runs, ticking and renaming are
 * locked and a timer polls the started tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.par;
using NntpApp.nntp.verify;
using NntpApp.util;

namespace NntpApp.nntp.autodl {
public class DownloadWizardSelectPanel : UserControl {
	private static XResource resources=new XResource("Download Wizard Select");

	/// <summary>
	/// Set by Open; StartLoader does nothing while this is null.
	/// </summary>
	private Filegroup filegroup;

	public DownloadWizardSelectPanel() {
		InitializeComponent();

		WinUtil.Translate(resources, buttonDownload);

		miRename.Text=resources["miRename"];
		miRename.Image=Images.Rename;

		labelSize.Text="";

		// Passing null selects index 0, the default-folder entry. The SelectedIndexChanged handler
		// ignores index 0, so no dialog opens here.
		InitFolderTargets(null);
		pictureBoxFolder.Image=Images.Folder;

		InitTableTasks();
		InitTableFiles();

		WinUtil.InitColors(this);
		// Stops the background loader when the panel goes away; the Invoke wrappers also skip work
		// once IsDisposed is true.
		this.Disposed+=delegate{CancelLoader();};
	}

	public void Open(Filegroup filegroup) {
		this.filegroup=filegroup;
		StartLoader();
	}

	/// <summary>
	/// The combo layout is fixed: index 0 is the default placeholder, index 1 is the edit entry
	/// that opens the folder dialog, and later entries are FolderTarget objects. StartDownload
	/// reads any non-FolderTarget selection as no output folder.
	/// </summary>
	private void InitFolderTargets(FolderTarget selected) {
		comboBoxFolder.Items.Clear();
		comboBoxFolder.Items.Add("["+resources["folder_default"]+"]");
		comboBoxFolder.Items.Add("["+resources["folder_edit"]+"]");
		foreach(FolderTarget target in AppConfig.Instance.GetFolderTargets()) {
			comboBoxFolder.Items.Add(target);
		}
		if(selected!=null) {
			comboBoxFolder.SelectedItem=selected;
		}
		else {
			comboBoxFolder.SelectedIndex=0;
		}
	}


	private void InitTableTasks() {
		Table<DownloadWizardSelectLoader.DownloadItem>.Column col;

		// The "select" key is what tableTasks_ClickItem and tableTasks_DoubleClickItem compare
		// against to treat a click as a tick toggle.
		col=tableTasks.AddColumn("select", "", 20);
		col.AddImage(colTaskSelected, 20);
		col.ShowSortArrow=false;
		col.CanSort=false;
		col.MaxWidth=30;

		col=tableTasks.AddColumn("name", "Name", 380);
		col.CanSort=false;
		col.AddImage(delegate(DownloadWizardSelectLoader.DownloadItem item) {
			// Unticked items get a grayscale folder icon, matching the dimmed name text in
			// colTaskName.
			return !GetItemInfo(item).Selected?GraphicsUtil.CreateGrayscaleImageCached(Images.Folder):Images.Folder;
		}, 20);
		col.AddTextStyle(colTaskName);
		
		col=tableTasks.AddColumn("size", "size", 60);
		col.CanSort=false;
		col.AddTextStyle(colTaskSize);
		
		col=tableTasks.AddColumn("files", "files", 60);
		col.CanSort=false;
		col.AddTextStyle(colTaskFiles);

		col=tableTasks.AddColumn("fill", "", 10);
		col.CanMove=false;
		col.CanSort=false;

		tableTasks.CaptureFocus=false;

		tableTasks.Localize(resources, "coltasks_");
	}

	private void InitTableFiles() {
		Table<VerifyFileInfo>.Column col;

		col=tableFiles.AddColumn("status", "", 20);
		col.AddImage(colFilesStatus, 20);
		col.CanSort=false;

		col=tableFiles.AddColumn("filename", "Filename", 430);
		col.AddText(colFilesFilename);
		col.CanSort=false;

		col=tableFiles.AddColumn("size", "Size", 60);
		col.AddTextStyle(colFilesSize);
		col.CanSort=false;

		// Allows multi-row selection in the file list, replacing the single selection set in
		// InitializeComponent.
		tableFiles.SelectionMode=SelectionMode.MultiExtended;
		tableFiles.CaptureFocus=false;

		tableFiles.Localize(resources, "colfiles_");
	}

	private Image colTaskSelected(DownloadWizardSelectLoader.DownloadItem item) {
		return GetItemInfo(item).Selected?Images.CheckboxOn:Images.CheckboxOff;
	}

	private XTextStyle colTaskName(DownloadWizardSelectLoader.DownloadItem item) {
		XTextStyle style=new XTextStyle(item.Name);
		if(!GetItemInfo(item).Selected) {
			style.Color=XColor.DimGray;
		}
		return style;
	}

	private XTextStyle colTaskSize(DownloadWizardSelectLoader.DownloadItem item) {
		return NntpUtil.FormatSizeStyle(item.Size);
	}

	private XTextStyle colTaskFiles(DownloadWizardSelectLoader.DownloadItem item) {
		XTextStyle style=new XTextStyle(item.NumFiles.ToString());
		style.Align=XTextStyle.Alignment.Center;
		return style;
	}

	private Image colFilesStatus(VerifyFileInfo inf) {
		return Images.Get(NntpUtil.GetFileIcon(inf.Filename));
	}

	private string colFilesFilename(VerifyFileInfo inf) {
		return inf.Filename;
	}

	private XTextStyle colFilesSize(VerifyFileInfo inf) {
		return NntpUtil.FormatSizeStyle(inf.Size);
	}


	/// <summary>
	/// Holds the tick state outside the item objects. GetItemInfo reads a missing key as null and
	/// creates an entry on demand, so every item starts ticked.
	/// </summary>
	private Map<DownloadWizardSelectLoader.DownloadItem, ItemInfo> itemInfos=new Map<DownloadWizardSelectLoader.DownloadItem, ItemInfo>();

	private ItemInfo GetItemInfo(DownloadWizardSelectLoader.DownloadItem item) {
		ItemInfo info=itemInfos[item];
		if(info==null) {
			itemInfos[item]=info=new ItemInfo();
		}
		return info;
	}

	private class ItemInfo {
		public bool Selected=true;
	}


	/// <summary>
	/// The task row whose files are shown in tableFiles. It is kept across loader updates so the
	/// same row stays selected.
	/// </summary>
	private DownloadWizardSelectLoader.DownloadItem selectedItem;

	/// <summary>
	/// The sorted copy of the loader's items that the table shows. Size, enabling, download and
	/// rename logic all iterate this list.
	/// </summary>
	private List<DownloadWizardSelectLoader.DownloadItem> items = new List<DownloadWizardSelectLoader.DownloadItem>();

	private void DownloadWizardSelectPanel_Load(object sender, EventArgs e) {
		using(Graphics gr=this.CreateGraphics()) {
			WinUtil.FixButtons(gr, buttonDownload);
			WinUtil.FixLayout(gr, pictureBoxFolder, 4, comboBoxFolder, 20, buttonDownload);

			// Placed after FixLayout because that call may resize and move the button.
			labelSize.Left=buttonDownload.Right+20;
		}
	}


	private void pictureBoxFolder_Click(object sender, EventArgs e) {
		comboBoxFolder.DroppedDown=true;
	}

	private void comboBoxFolder_SelectedIndexChanged(object sender, EventArgs e) {
		int index=comboBoxFolder.SelectedIndex;
		// Choosing the edit entry opens the folder editor and then rebuilds the list. Example:
		// targets [A,B] become [A,B,C], so C is selected. If [A,B] becomes [A,B,C,D], there is no
		// single new folder, so the default entry is selected. Either way the selection leaves
		// index 1.
		if(index==1) {
			List<FolderTarget> oldList=AppConfig.Instance.GetFolderTargets();
			using(ConfigFoldersForm dlg=new ConfigFoldersForm()) {
				dlg.ShowDialog(this);
			}
			List<FolderTarget> newList=AppConfig.Instance.GetFolderTargets();

			FolderTarget folder=FindSingleAddedFolder(oldList, newList);
			InitFolderTargets(folder);
		}
	}

	/// <summary>
	/// Returns the one target present in newList but not oldList. It returns null when none or two
	/// or more were added. Membership uses List.Contains and therefore FolderTarget equality.
	/// </summary>
	private FolderTarget FindSingleAddedFolder(List<FolderTarget> oldList, List<FolderTarget> newList) {
		FolderTarget found=null;
		foreach(FolderTarget target in newList) {
			if(!oldList.Contains(target)) {
				if(found==null) {
					found=target;
				}
				else {
					return null;
				}
			}
		}
		return found;
	}

	private void ShowRenameTaskDialog() {
		if(IsRenameAllowed()) {
			using(ChangeDownloadNameForm dlg=new ChangeDownloadNameForm(selectedItem.FilegroupName)) {
				if(dlg.ShowDialog(this)==DialogResult.OK) {
					string name=dlg.Name;

					// check if there is a group of multiple selected rars for the same download
					string originalName=selectedItem.FilegroupName;
					bool started=false;
					if(items.Count>1 && selectedItem==items[0]) {
						foreach(DownloadWizardSelectLoader.DownloadItem item in items) {
							if(item.FilegroupName==originalName) {
								if(item==selectedItem) {
									started=true;
								}
								else if(!started) {
									break;
								}

								item.FilegroupName=name;
							}
						}
					}

					selectedItem.FilegroupName=name;
					// A renamed item is ticked again, so renaming an unticked row includes it in
					// the download.
					GetItemInfo(selectedItem).Selected=true;

					loader.UpdateTaskNames();
					tableTasks.Refresh();
				}
			}
		}
	}

	/// <summary>
	/// Runs the update on the control's thread. Exceptions, such as the panel being disposed
	/// between the check and Invoke, are dropped.
	/// </summary>
	private void loader_ItemsChanged(List<DownloadWizardSelectLoader.DownloadItem> items) {
		try {
			if(!IsDisposed) {
				Invoke(new DownloadWizardSelectLoader.ItemsChangedDlg(_loader_ItemsChanged), items);
			}
		}
		catch(Exception) {}
	}

	private void _loader_ItemsChanged(List<DownloadWizardSelectLoader.DownloadItem> items) {
		try {
			// Sorts a copy so that the loader's own list is not reordered.
			items=new List<DownloadWizardSelectLoader.DownloadItem>(items);
			items.Sort(new DownloadWizardSelectLoader.SortName());

			this.items=items;

			tableTasks.Items=items;
			// An existing selection is kept. The file list is filled only when the first row is
			// picked automatically; otherwise tableTasks_SelectionChanged fills it.
			if(selectedItem!=null) {
				tableTasks.SetSelectedItem(selectedItem);
			}
			else if(selectedItem==null && items.Count>=1) {
				selectedItem=items[0];
				tableTasks.SetSelectedItem(selectedItem);
				tableFiles.Items=new List<VerifyFileInfo>(selectedItem.Files);
				tableFiles.Refresh();
			}

			tableTasks.Refresh();
			UpdateSize();
		}
		catch {}
	}

	private void loader_Finished() {
		try {
			if(!IsDisposed) {
				Invoke(new DownloadWizardSelectLoader.FinishedDlg(_loader_Finished));
			}
		}
		catch(Exception x) {
			AppLog.Log(x);
		}
	}

	private void _loader_Finished() {
		try {
			SetBusy(false);
			pictureBoxProgress.Visible=false;

			// Must be set before CheckDownloadEnabled, which keeps the button disabled until the
			// loader has finished.
			loaderFinished=true;
			CheckDownloadEnabled();
			if(items.Count==0) {
				MessageBox.Show(this, resources["msg_nopar"], resources["title"], MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		catch(Exception x) {
			AppLog.Log(x);
		}
	}

	/// <summary>
	/// Applies the cursor and spinner on the main thread and waits for that to finish, so the call
	/// is valid from any thread.
	/// </summary>
	private void SetBusy(bool isBusy) {
		Cursor cursor=isBusy?Cursors.AppStarting:Cursors.Default;
		ThreadUtilWindows.RunInMainThreadWait(this, delegate{
			Cursor=cursor;
			tableFiles.Cursor=cursor;
			tableTasks.Cursor=cursor;
			pictureBoxProgress.Image=Images.Progress;
			pictureBoxProgress.Visible=isBusy;
		});
	}

	/// <summary>
	/// The button is enabled only after loading, before any download, and when at least one item is
	/// ticked.
	/// </summary>
	private void CheckDownloadEnabled() {
		bool enabled=false;
		if(loaderFinished && !downloadStarted) {
			foreach(DownloadWizardSelectLoader.DownloadItem item in items) {
				if(GetItemInfo(item).Selected) {
					enabled=true;
				}
			}
		}
		buttonDownload.Enabled=enabled;
	}

	/// <summary>
	/// Adds up the sizes of ticked items. Example: ticked 100 and 250 bytes gives 350, formatted by
	/// NntpUtil. A total of 0, including when nothing is ticked, clears the label.
	/// </summary>
	private void UpdateSize() {
		long size=0;
		foreach(DownloadWizardSelectLoader.DownloadItem item in items) {
			if(GetItemInfo(item).Selected) {
				size+=item.Size;
			}
		}
		if(size==0) {
			labelSize.Text="";
		}
		else {
			labelSize.Text=resources["total_size", NntpUtil.FormatSize(size)];
		}
	}


	private void buttonDownload_Click(object sender, EventArgs e) {
		StartDownload();
	}

	private void StartDownload() {
		string outFolder=null;
		FolderTarget target=comboBoxFolder.SelectedItem as FolderTarget;
		if(target!=null) {
			outFolder=target.Path;
		}

		foreach(DownloadWizardSelectLoader.DownloadItem item in items) {
			if(GetItemInfo(item).Selected) {
				// Each task is created from the item's first par file, so PathParFiles must not be
				// empty for a ticked item.
				string path=item.PathParFiles[0];

				DownloadTask task;
				AutoDownloadManager.Instance.AddTask(path, item.Filegroup.FilegroupID, item.Name, outFolder, item.Freezone, out task);

				if(task!=null) {
					// AddTask can return no task. The Contains check keeps downloadTasks free of
					// duplicates if the same task comes back for two items.
					if(!downloadTasks.Contains(task)) {
						downloadTasks.Add(task);
					}
					item.Task=task;
				}
			}
		}

		// From here, ToggleSelected, rename and the folder combo are locked, and the timer starts
		// tracking the tasks.
		downloadStarted=true;
		buttonDownload.Enabled=false;
		comboBoxFolder.Enabled=false;

		timer.Start();
	}

	private void ToggleSelected(DownloadWizardSelectLoader.DownloadItem item) {
		if(!downloadStarted) {
			ItemInfo info=GetItemInfo(item);
			info.Selected=!info.Selected;
			tableTasks.Refresh();
			CheckDownloadEnabled();
			UpdateSize();
		}
	}

	/// <summary>
	/// A finished task with an output folder opens that folder. Otherwise an existing par file
	/// opens in the repair manager. Failures are only logged.
	/// </summary>
	private void OpenDownload(DownloadTask task) {
		if(task!=null) {
			try {
				if(task.State==DownloadState.Done && task.OutFolder!=null) {
					WinUtil.OpenFile(task.OutFolder);
				}
				else if(task.ParFile!=null && FileUtil.ExistsFile(task.ParFile)) {
					Par2RepairManager.Instance.Open(task.ParFile, null);
				}
			}
			catch (Exception x) {
				AppLog.Log(x);
			}
		}
	}


	private void tableTasks_SelectionChanged(List<DownloadWizardSelectLoader.DownloadItem> selectedItems) {
		// Ignores empty or multi-row selections, and reloads the file list only when the row
		// actually changes.
		if(selectedItems.Count==1) {
			DownloadWizardSelectLoader.DownloadItem item=selectedItems[0];
			if(item!=selectedItem) {
				selectedItem=item;

				tableFiles.Items=new List<VerifyFileInfo>(selectedItem.Files);
				tableFiles.SetNoSelection();
				tableFiles.ScrollTo(0);
				tableFiles.Refresh();
			}
		}
	}

	/// <summary>
	/// Used to detect a slow second click for renaming. A second click on the same row between 0.25
	/// and 1 second later opens the rename dialog. Example: clicks 0.5 seconds apart rename, and
	/// clicks 0.1 seconds apart just restart the timing.
	/// </summary>
	private DownloadWizardSelectLoader.DownloadItem clickItem;
	private DateTime clickTime=DateTime.Now;

	private void tableTasks_ClickItem(DownloadWizardSelectLoader.DownloadItem item, int index, string column) {
		if(column=="select") {
			ToggleSelected(item);
		}
		else {
			if(clickItem!=null && clickItem==item) {
				double diff=(DateTime.Now-clickTime).TotalSeconds;
				if(diff>0.25 && diff<1) {
					ShowRenameTaskDialog();
					clickItem=null;
					return;
				}
			}
			clickItem=item;
			clickTime=DateTime.Now;
		}
	}

	private void tableTasks_DoubleClickItem(DownloadWizardSelectLoader.DownloadItem item, int index, string column) {
		// Clears the slow-click state so that a double click never also triggers a rename. The
		// select column is skipped because each single click there already toggled the tick.
		clickItem=null;
		if(column!="select") {
			if(downloadStarted) {
				OpenDownload(item.Task);
			}
			else {
				ToggleSelected(item);
			}
		}
	}


	private DownloadWizardSelectLoader loader;
	private bool loaderFinished;
	private bool downloadStarted;

	private List<DownloadTask> downloadTasks=new List<DownloadTask>();

	/// <summary>
	/// Nulling the loader also makes IsRenameAllowed return false from then on.
	/// </summary>
	private void CancelLoader() {
		if(loader!=null) {
			loader.Cancel();
			loader=null;
		}
	}

	/// <summary>
	/// Starts only once per panel, wrapping the single filegroup in a list for the loader.
	/// </summary>
	private void StartLoader() {
		if(loader==null && filegroup!=null) {
			SetBusy(true);

			List<Filegroup> groups=new List<Filegroup>();
			groups.Add(filegroup);

			loader=new DownloadWizardSelectLoader(groups);
			loader.ItemsChanged+=loader_ItemsChanged;
			loader.Finished+=loader_Finished;
			loader.Start();
		}
	}

	/// <summary>
	/// Runs every 500 ms once the download starts. Progress is clamped, so 130 shows as 100 and -5
	/// as 0. The bar and percent are shown only while the task is running.
	/// </summary>
	private void timer_Tick(object sender, EventArgs e) {
		DownloadTask task=GetCurrentTask();
		if(task!=null) {
			string text;
			XColor color;
			DownloadWizardUtil.GetDownloadTaskStatus(task, out text, out color);

			labelSize.Text=text;
			progressBar.Value=Math.Max(0, Math.Min(100, task.Progress));
			labelProgress.Text=progressBar.Value+"%";
		}
		bool visible=task!=null && task.IsRunning;
		progressBar.Visible=visible;
		labelProgress.Visible=visible;

		if(task==null) {
			labelSize.Text="";
		}
	}

	/// <summary>
	/// Returns the first running task that the manager still lists. Otherwise it returns the first
	/// listed task that is not running. Tasks the manager no longer lists are ignored, and null
	/// means none remain.
	/// </summary>
	private DownloadTask GetCurrentTask() {
		DownloadTask result=null;
		foreach(DownloadTask task in downloadTasks) {
			if(AutoDownloadManager.Instance.GetTasks().Contains(task)) {
				if(task.IsRunning) {
					return task;
				}
				else if(result==null) {
					result=task;
				}
			}
		}
		return result;
	}

	private bool IsRenameAllowed() {
		return selectedItem!=null && loader!=null && !downloadStarted;
	}

	/// <summary>
	/// Rename is the menu's only entry, so the whole menu is suppressed when renaming is not
	/// allowed.
	/// </summary>
	private void ctxMenu_Opening(object sender, CancelEventArgs e) {
		if(!IsRenameAllowed()) {
			e.Cancel=true;
		}
	}

	private void miRename_Click(object sender, EventArgs e) {
		ShowRenameTaskDialog();
	}


	private IContainer components;
	private PictureBox pictureBoxProgress;
	private PictureBox pictureBoxFolder;
	private ComboBox comboBoxFolder;
	private Button buttonDownload;
	private Label labelSize;
	private TableVerifyFileInfo tableFiles;
	private TableDownloadWizardSelectLoaderDownloadItem tableTasks;
	private Timer timer;
	private XProgressControl progressBar;
	private Label labelProgress;
	private ContextMenuStrip ctxMenu;
	private ToolStripMenuItem miRename;

	protected override void Dispose(bool disposing) {
		// components owns the timer and context menu, so disposing it stops the timer.
		if(disposing && components!=null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. buttonDownload starts disabled, and the progress bar and percent label
	/// start hidden until timer_Tick shows them.
	/// </summary>
	private void InitializeComponent() {
		components=new Container();
		pictureBoxProgress=new PictureBox();
		pictureBoxFolder=new PictureBox();
		comboBoxFolder=new ComboBox();
		buttonDownload=new Button();
		labelSize=new Label();
		timer=new Timer(components);
		progressBar=new XProgressControl();
		tableFiles=new TableVerifyFileInfo();
		tableTasks=new TableDownloadWizardSelectLoaderDownloadItem();
		ctxMenu=new ContextMenuStrip(components);
		miRename=new ToolStripMenuItem();
		labelProgress=new Label();
		((ISupportInitialize)pictureBoxProgress).BeginInit();
		((ISupportInitialize)pictureBoxFolder).BeginInit();
		ctxMenu.SuspendLayout();
		SuspendLayout();

		// pictureBoxProgress
		pictureBoxProgress.Anchor=AnchorStyles.Top|AnchorStyles.Right;
		pictureBoxProgress.Location=new Point(727, 24);
		pictureBoxProgress.Name="pictureBoxProgress";
		pictureBoxProgress.Size=new Size(16, 16);
		pictureBoxProgress.TabIndex=15;
		pictureBoxProgress.TabStop=false;

		// pictureBoxFolder
		pictureBoxFolder.Location=new Point(14, 24);
		pictureBoxFolder.Name="pictureBoxFolder";
		pictureBoxFolder.Size=new Size(16, 16);
		pictureBoxFolder.TabIndex=14;
		pictureBoxFolder.TabStop=false;
		pictureBoxFolder.Click+=pictureBoxFolder_Click;

		// comboBoxFolder
		comboBoxFolder.DropDownStyle=ComboBoxStyle.DropDownList;
		comboBoxFolder.Location=new Point(34, 21);
		comboBoxFolder.Name="comboBoxFolder";
		comboBoxFolder.Size=new Size(128, 21);
		comboBoxFolder.TabIndex=13;
		comboBoxFolder.SelectedIndexChanged+=comboBoxFolder_SelectedIndexChanged;

		// buttonDownload
		buttonDownload.Enabled=false;
		buttonDownload.FlatStyle=FlatStyle.System;
		buttonDownload.Location=new Point(180, 20);
		buttonDownload.Name="buttonDownload";
		buttonDownload.Size=new Size(68, 23);
		buttonDownload.TabIndex=10;
		buttonDownload.Text="Download";
		buttonDownload.Click+=buttonDownload_Click;

		// labelSize
		labelSize.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
		labelSize.Location=new Point(279, 20);
		labelSize.Name="labelSize";
		labelSize.Size=new Size(344, 23);
		labelSize.TabIndex=12;
		labelSize.Text="Size:";
		labelSize.TextAlign=ContentAlignment.MiddleLeft;

		// timer
		timer.Interval=500;
		timer.Tick+=timer_Tick;

		// progressBar
		progressBar.Anchor=AnchorStyles.Top|AnchorStyles.Right;
		progressBar.Location=new Point(654, 24);
		progressBar.Name="progressBar";
		progressBar.Size=new Size(89, 16);
		progressBar.TabIndex=16;
		progressBar.Value=0;
		progressBar.Visible=false;

		// tableFiles
		tableFiles.Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
		tableFiles.BackColor=SystemColors.Control;
		tableFiles.CanChangeSelection=true;
		tableFiles.Cursor=Cursors.Default;
		tableFiles.Font=new Font("Microsoft Sans Serif", 8.25f);
		tableFiles.HeaderHeight=18;
		tableFiles.ItemHeight=16;
		tableFiles.Location=new Point(13, 243);
		tableFiles.Name="tableFiles";
		tableFiles.ScrollBarAlwaysVisible=false;
		tableFiles.SelectionMode=SelectionMode.One;
		tableFiles.Size=new Size(730, 240);
		tableFiles.TabIndex=9;

		// tableTasks
		tableTasks.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
		tableTasks.BackColor=SystemColors.Control;
		tableTasks.CanChangeSelection=true;
		tableTasks.ContextMenuStrip=ctxMenu;
		tableTasks.Cursor=Cursors.Default;
		tableTasks.Font=new Font("Microsoft Sans Serif", 8.25f);
		tableTasks.HeaderHeight=18;
		tableTasks.ItemHeight=16;
		tableTasks.Location=new Point(13, 58);
		tableTasks.Name="tableTasks";
		tableTasks.ScrollBarAlwaysVisible=false;
		tableTasks.SelectionMode=SelectionMode.One;
		tableTasks.Size=new Size(730, 166);
		tableTasks.TabIndex=8;
		tableTasks.SelectionChanged+=tableTasks_SelectionChanged;
		tableTasks.ClickItem+=tableTasks_ClickItem;
		tableTasks.DoubleClickItem+=tableTasks_DoubleClickItem;

		// ctxMenu
		ctxMenu.Items.AddRange(new ToolStripItem[] {miRename});
		ctxMenu.Name="ctxMenu";
		ctxMenu.RenderMode=ToolStripRenderMode.System;
		ctxMenu.Size=new Size(125, 26);
		ctxMenu.Opening+=ctxMenu_Opening;

		// miRename
		miRename.Name="miRename";
		miRename.Size=new Size(124, 22);
		miRename.Text="Rename";
		miRename.Click+=miRename_Click;

		// labelProgress
		labelProgress.Anchor=AnchorStyles.Top|AnchorStyles.Right;
		labelProgress.Location=new Point(616, 25);
		labelProgress.Name="labelProgress";
		labelProgress.Size=new Size(35, 16);
		labelProgress.TabIndex=17;
		labelProgress.Text="0%";
		labelProgress.TextAlign=ContentAlignment.TopRight;
		labelProgress.Visible=false;

		// DownloadWizardSelectPanel
		AutoScaleDimensions=new SizeF(6f, 13f);
		AutoScaleMode=AutoScaleMode.Font;
		Controls.Add(progressBar);
		Controls.Add(labelProgress);
		Controls.Add(pictureBoxProgress);
		Controls.Add(pictureBoxFolder);
		Controls.Add(comboBoxFolder);
		Controls.Add(buttonDownload);
		Controls.Add(tableFiles);
		Controls.Add(tableTasks);
		Controls.Add(labelSize);
		Name="DownloadWizardSelectPanel";
		Size=new Size(751, 490);
		Load+=DownloadWizardSelectPanel_Load;
		((ISupportInitialize)pictureBoxProgress).EndInit();
		((ISupportInitialize)pictureBoxFolder).EndInit();
		ctxMenu.ResumeLayout(false);
		ResumeLayout(false);
	}
}
}
