/*
 * Shows downloaded files from DownloadHistory in a sortable, searchable table and offers actions
 * on them: open, play, build playlists, delete, move, rename, extract, drag out and search for
 * related files. RefreshTable rebuilds the rows from either the new-files or the all-files
 * history. It filters them by file name against the search box and sorts them by the chosen
 * column. Name, folder, size and date come from a per-path cache that the column painters and the
 * comparers share. Download events, folder changes and search typing schedule refreshes through a
 * DelayedTask, and none runs before the Load handler sets loaded. Dispose detaches the app event
 * handlers that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.audio;
using NntpApp.nntp.config;
using NntpApp.nntp.rar;
using NntpApp.nntp.verify;
using NntpApp.nntp.video;
using NntpApp.par;
using NntpApp.util;
using NntpApp.nntp.autodl;

namespace NntpApp.forms
{
    // files tab
    public class DownloadHistoryPanel : System.Windows.Forms.UserControl, XTabControl.TabSelectedListener, IConfigTargetTab
    {
        /// <summary>
        /// Localized strings for the toolbar, the menu, the column headers and the dialog texts,
        /// looked up by key.
        /// </summary>
        private static XResource resources = new XResource("Files Tab");

        /// <summary>
        /// Rows are full file paths; every column value is derived from the path through
        /// GetFileInfo.
        /// </summary>
        private TableString table;
        private FolderBrowserDialog folderBrowserDialog;
        private SaveFileDialog saveFileDialog;
        /// <summary>
        /// Runs RefreshTableInvoke after a delay, so several triggers in a row go through one
        /// scheduling call instead of calling RefreshTable each time.
        /// </summary>
        private DelayedTask delayedRefresh;
        /// <summary>
        /// Written by the Load handler on the UI thread and read in RefreshTableInvoke, which may
        /// run on the delayed task's thread; volatile keeps that read current.
        /// </summary>
        private volatile bool loaded;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The delegates are kept in fields so that Dispose can remove the very same instances from
        /// the static AppEvents events.
        /// </summary>
        private FileDownloadedHandler myDownloadedHandler;
        private FileDeletedHandler myDeletedHandler;
        private DownloadFolderChangedHandler myDownloadFolderChangedHandler;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textSearch;
        private System.Windows.Forms.CheckBox checkOnlyNew;
        private CloseButton closeButton;
        private XToolbar toolbar;

        /// <summary>
        /// bExtractFile is only created when RAR support is on, so every use of it sits behind the
        /// same IsRarSupport check.
        /// </summary>
        private XToolbarItem bFindMore;
        private XToolbarItem bDownloadFolder;
        private XToolbarItem bDeleteFile;
        private XToolbarItem bExtractFile;
        private XToolbarItem bPlay;
        private System.Windows.Forms.ContextMenuStrip ctxMenu;
        private System.Windows.Forms.ToolStripMenuItem miAutoDownload;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miDownloadFolder;
        private System.Windows.Forms.ToolStripMenuItem miShowSeries;
        private System.Windows.Forms.ToolStripMenuItem miSearchMore;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem miDeleteFile;
        private System.Windows.Forms.ToolStripMenuItem miMoveFile;
        private System.Windows.Forms.ToolStripMenuItem miRenameFile;
        private System.Windows.Forms.ToolStripMenuItem miExtractFile;
        private System.Windows.Forms.ToolStripMenuItem miPlay;
        private System.Windows.Forms.ToolStripMenuItem miOpenExternal;
        private System.Windows.Forms.ToolStripMenuItem miPlaylist;
        private System.Windows.Forms.ToolStripMenuItem miPlaylistOpen;
        private System.Windows.Forms.ToolStripMenuItem miPlaylistSave;

        // constructors & startup

        public DownloadHistoryPanel()
        {
            // The designer controls must exist first, because InitTable configures the table and
            // binds the search box.
            InitializeComponent();
            try
            {
                // InitTable reads the sort and sortDown fields, which are already set because
                // field initializers run before the constructor body.
                this.InitTable();

                this.delayedRefresh = new DelayedTask(300, new ThreadStart(this.RefreshTableInvoke));
                this.myDownloadedHandler = new FileDownloadedHandler(this.FileDownloaded);
                AppEvents.FileDownloaded += myDownloadedHandler;
                this.myDeletedHandler = new FileDeletedHandler(this.FileDeleted);
                AppEvents.FileDeleted += myDeletedHandler;
                this.myDownloadFolderChangedHandler = new DownloadFolderChangedHandler(this.DownloadFolderChanged);
                AppEvents.DownloadFolderChanged += myDownloadFolderChangedHandler;

                // An unsorted, unfiltered first fill; the Load handler replaces it with a full
                // RefreshTable.
                this.table.Items = DownloadHistory.Instance.GetNewFiles();

                this.InitToolbar();
                WinUtil.Translate(DownloadHistoryPanel.resources, label1, this.checkOnlyNew);

                this.InitContextMenu();
            }
            catch (System.Exception ex)
            {
                // A setup failure is logged and not rethrown, so the panel still appears, possibly
                // without toolbar or menu texts, and InitColors below still runs.
                AppLog.Log("Files tab", ex);
            }
            WinUtil.InitColors(this);
        }

        /// <summary>
        /// Sets localized texts and icons for the context menu items; ctxMenu_Opening later decides
        /// which of them are visible.
        /// </summary>
        private void InitContextMenu()
        {
            WinUtil.Translate(resources, miAutoDownload, "miAutoDownload");
            WinUtil.Translate(resources, miDownloadFolder, "miDownloadFolder");
            WinUtil.Translate(resources, miShowSeries, "miShowSeries");
            WinUtil.Translate(resources, miSearchMore, "miSearchMore");
            WinUtil.Translate(resources, miDeleteFile, "miDeleteFile");
            WinUtil.Translate(resources, miMoveFile, "miMoveFile");
            WinUtil.Translate(resources, miRenameFile, "miRenameFile");
            WinUtil.Translate(resources, miExtractFile, "miExtractFile");
            WinUtil.Translate(resources, miPlay, "miPlay");
            WinUtil.Translate(resources, miOpenExternal, "miOpenExternal");
            WinUtil.Translate(resources, miPlaylist, "miPlaylist");
            WinUtil.Translate(resources, miPlaylistOpen, "miPlaylistOpen");
            WinUtil.Translate(resources, miPlaylistSave, "miPlaylistSave");

            // load images
            miAutoDownload.Image = Images.DownloadWizard;
            miDownloadFolder.Image = Images.Folder;
            miShowSeries.Image = Images.Preferences;
            miSearchMore.Image = Images.Search;
            miDeleteFile.Image = Images.Delete;
            miMoveFile.Image = Images.FolderInto;
            miRenameFile.Image = Images.Notebook;
            miExtractFile.Image = Images.Compressed;
            miPlay.Image = Images.Preview;
            miOpenExternal.Image = Images.TypeUnknown;
            miPlaylist.Image = Images.Audio;
            miPlaylistOpen.Image = Images.Audio;
            miPlaylistSave.Image = Images.Audio;
        }

        /// <summary>
        /// Buttons that need a selection start disabled; table_SelectionChanged turns them on.
        /// </summary>
        private void InitToolbar()
        {
            // toolbar

            bFindMore = this.toolbar.AddItem(resources["bFindMore"], Images.Search, new EventHandler(miSearchMore_Click));
            bFindMore.Enabled = false;

            bDownloadFolder = this.toolbar.AddItem(resources["bDownloadFolder"], Images.Folder, new EventHandler(miDownloadFolder_Click));
            bDeleteFile = this.toolbar.AddItem(resources["bDeleteFile"], Images.Delete, new EventHandler(miDeleteFile_Click));
            bDeleteFile.Enabled = false;
            bDeleteFile.BeginGroup = true;

            // Without RAR support bExtractFile stays null, which is why table_SelectionChanged and
            // miExtractFile_Click check IsRarSupport again.
            if (PlatformSpecific.Instance.IsRarSupport)
            {
                bExtractFile = this.toolbar.AddItem(resources["bExtractFile"], Images.DiskBlue, new EventHandler(miExtractFile_Click));
                bExtractFile.Enabled = false;
            }

            bPlay = this.toolbar.AddItem(resources["bPlay"], Images.MediaPlay, new EventHandler(miPlay_Click));
            bPlay.Enabled = false;
            bPlay.BeginGroup = true;

            GraphicsUtil.InitDefaultToolbar(this.toolbar);
        }

        /// <summary>
        /// Builds the columns, applies the current sort and then loads the saved "FilesTab" table
        /// settings. Column keys must match the names that Sort compares against ("file", "size",
        /// "date", "folder").
        /// </summary>
        private void InitTable()
        {
            // Keystrokes typed into the table are sent to the search box, so typing while the list
            // has focus filters it.
            this.table.RedirectInputToTextbox = TextControlAdapter.New(this.textSearch);

            Table<string>.Column col;

            // col type
            col = this.table.AddColumn("type", "", 20);
            // The type column only shows an icon, and it is fixed at 20 pixels and cannot be
            // sorted.
            col.AddImage(new Table<string>.GetImage(this.colType), 20);
            col.MaxWidth = 20;
            col.CanSort = false;

            // col play
            AudioPlayerUtilWindows.AddColumnFile(this.table);

            // col file
            col = this.table.AddColumn("file", "Filename", 425);
            col.AddTextStyle(new Table<string>.GetTextStyle(this.colName));

            // col size
            col = this.table.AddColumn("size", "Size", 60);
            col.AddTextStyle(new Table<string>.GetTextStyle(this.colSize));

            col = this.table.AddColumn("date", "Date", 80);
            col.AddText(new Table<string>.GetText(this.colDate));

            col = this.table.AddColumn("folder", "Folder", 150);
            col.AddText(new Table<string>.GetText(this.colFolder));

            this.table.Localize(resources);
            // The default is sort "date" with sortDown true, which Sort turns into newest first.
            this.table.SetSort(this.sort, this.sortDown);
            this.table.LoadConfig("FilesTab");
            this.table.CaptureFocus = true;
        }

        // columns

        private Image colType(string path)
        {
            // The icon is chosen from the file name alone, without reading the file.
            return Images.Get(NntpUtil.GetFileIcon(FileNameUtil.GetFilenameWithoutFolder(path)));
        }

        /// <summary>
        /// A name matching the pattern taken from the first selected file is drawn dark blue, and
        /// verify files are drawn dim gray. When both apply, the pattern match wins.
        /// </summary>
        private XTextStyle colName(string path)
        {
            string name = this.GetFileInfo(path).Name;
            XTextStyle s = new XTextStyle(name);
            if (selectedPattern != null && StringLetterPattern.MatchesPattern(name, selectedPattern))
            {
                s.Color = XColor.DarkBlue;
            }
            else if (VerifyUtil.IsVerifyFile(name))
            {
                s.Color = XColor.DimGray;
            }
            return s;
        }

        private string colFolder(string path)
        {
            // This is the folder relative to the download folder, or empty for files outside it or
            // directly in it.
            return this.GetFileInfo(path).FolderName;
        }

        private string colDate(string path)
        {
            // This is the file's creation time as cached by GetFileInfo, or the time of the first
            // lookup if the file could not be read.
            return NntpUtil.FormatDate(this.GetFileInfo(path).Date);
        }

        private XTextStyle colSize(string path)
        {
            return NntpUtil.FormatSizeStyle(this.GetFileInfo(path).Size);
        }

        // helpers

        private Map<string, XFileInfo> fileInfos = new Map<string, XFileInfo>();

        private class XFileInfo
        {
            public string Name;
            public string Folder;
            public long Size;
            public System.DateTime Date;
            public string FolderName;
        }

        /// <summary>
        /// Entries are cached per path. Only the first call for a path reads the file system, and
        /// later calls return the same object, so size and date stay as first read while the panel
        /// lives.
        /// </summary>
        private XFileInfo GetFileInfo(string path)
        {
            XFileInfo info = this.fileInfos[path];
            // A null result from the cache means this path has not been looked up yet.
            if (info == null)
            {
                info = new XFileInfo();

                info.Name = FileNameUtil.GetFilenameWithoutFolder(path);
                info.Folder = FileNameUtil.GetFolder(path);
                info.FolderName = GetFolderName(info.Folder);

                // A missing or unreadable file still gets an entry with size 0 and the current
                // time, so painting and sorting never fail on it.
                try
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(path);
                    info.Size = fi.Length;
                    info.Date = fi.CreationTime;
                }
                catch (System.Exception)
                {
                    info.Size = 0;
                    info.Date = DateTime.Now;
                }

                fileInfos[path] = info;
            }
            return info;
        }

        /// <summary>
        /// Strips the download folder from the front of path, compared without case, and drops a
        /// trailing backslash. Example: download folder "C:\DL" and path "C:\DL\Show\" give l = 5 +
        /// 1 = 6 and len = 11 - 6 - 1 = 4, so the result is "Show". A path equal to the download
        /// folder gives len -1 and returns "".
        /// </summary>
        private static string GetFolderName(string path)
        {
            if (StringUtil.IsNotEmpty(path))
            {
                string dlFolder = AppConfig.Instance.GetDownloadFolder();
                if (path.ToLower().StartsWith(dlFolder.ToLower()))
                {
                    int l = dlFolder.Length;
                    // Skips the separator after the download folder when the configured folder has
                    // no trailing backslash.
                    if (!dlFolder.EndsWith("\\"))
                    {
                        l++;
                    }
                    int len = path.Length - l;
                    if (path.EndsWith("\\"))
                    {
                        len--;
                    }
                    if (len <= 0)
                    {
                        return "";
                    }
                    return path.Substring(l, len);
                }
            }
            return "";
        }

        // events

        private void FileDownloaded(string path)
        {
            // Refreshes the whole list later instead of inserting the path, so the new file gets
            // filtered and sorted like the rest.
            this.delayedRefresh.Run();
        }

        public void DownloadFolderChanged()
        {
            this.delayedRefresh.Run();
        }

        private void FileDeleted(string path)
        {
            // Removes only this row, and DownloadHistory along with it, without reloading the
            // list.
            this.RemoveFromList(path);
        }

        // refresh

        private void RefreshTableInvoke()
        {
            // Runs from the delayed task, so the table is only touched on the UI thread:
            // BeginInvoke to ZalraDor.Instance when invoke is required, directly otherwise.
            // Nothing happens before Load or after disposal. Errors are logged instead of escaping
            // into the task.
            try
            {
                if (loaded && !IsDisposed)
                {
                    if (ZalraDor.Instance.InvokeRequired)
                    {
                        ZalraDor.Instance.BeginInvoke(new ThreadStart(this.RefreshTable));
                    }
                    else
                    {
                        this.RefreshTable();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AppLog.Log("Files tab", ex);
            }
        }

        /// <summary>
        /// Reloads the rows while keeping the user's selection and focused item across the reload.
        /// </summary>
        private void RefreshTable()
        {
            List<string> selected = this.table.GetSelectedItems();
            string focusItem = this.table.GetFocusItem();

            // The check box picks the source: only new files, or the full history.
            List<string> files = this.checkOnlyNew.Checked ? DownloadHistory.Instance.GetNewFiles() : DownloadHistory.Instance.GetAllFiles(false);
            this.table.Items = Sort(this.ApplyFilter(files));
            if (focusItem != null)
            {
                // IndexOf yields -1 if the focused file is no longer in the filtered list.
                this.table.SetFocusIndex(this.table.Items.IndexOf(focusItem));
            }
            else
            {
                this.table.SetNoFocus();
            }
            this.table.SetSelection(selected);
            this.table.Refresh();
        }

        // sorting

        private string sort = "date";
        /// <summary>
        /// This is the direction the table reports. Sort inverts it for the size and date columns.
        /// </summary>
        private bool sortDown = true;

        /// <summary>
        /// Sorts the list in place and returns that same list. Size and date sort ascending and are
        /// reversed when sortDown is true, so date with sortDown gives newest first. Name and
        /// folder are reversed when sortDown is false, so "file" with sortDown gives A to Z. An
        /// unknown column leaves the order as it came.
        /// </summary>
        private List<string> Sort(List<string> list)
        {
            if (this.sort == "file")
            {
                list.Sort(new SortName(this));
            }
            if (this.sort == "size")
            {
                list.Sort(new SortSize(this));
            }
            if (this.sort == "date")
            {
                list.Sort(new SortDate(this));
            }
            if (this.sort == "folder")
            {
                list.Sort(new SortFolder(this));
            }

            bool sortDown = this.sortDown;
            if (this.sort == "size" || this.sort == "date")
            {
                sortDown = !sortDown;
            }

            if (!sortDown)
            {
                list.Reverse();
            }
            return list;
        }

        /// <summary>
        /// Compares by the bare file name from the cache.
        /// </summary>
        private class SortName : DelegateComparer<string>
        {
            private DownloadHistoryPanel panel;
            public SortName(DownloadHistoryPanel panel)
            {
                this.panel = panel;
            }
            public override IComparable Get(string obj)
            {
                return this.panel.GetFileInfo(obj).Name;
            }
        }

        /// <summary>
        /// Compares the full path rather than the cached folder name, so rows group by folder and
        /// then by file name.
        /// </summary>
        private class SortFolder : DelegateComparer<string>
        {
            private DownloadHistoryPanel panel;
            public SortFolder(DownloadHistoryPanel panel)
            {
                this.panel = panel;
            }
            public override IComparable Get(string obj)
            {
                return obj;
            }
        }

        /// <summary>
        /// Compares by cached size. Only this comparer overrides Get2, where it returns the file
        /// name.
        /// </summary>
        private class SortSize : DelegateComparer<string>
        {
            private DownloadHistoryPanel panel;
            public SortSize(DownloadHistoryPanel panel)
            {
                this.panel = panel;
            }
            public override IComparable Get(string obj)
            {
                return this.panel.GetFileInfo(obj).Size;
            }
            public override IComparable Get2(string obj)
            {
                return this.panel.GetFileInfo(obj).Name;
            }
        }

        /// <summary>
        /// Compares by the cached creation time.
        /// </summary>
        private class SortDate : DelegateComparer<string>
        {
            private DownloadHistoryPanel panel;
            public SortDate(DownloadHistoryPanel panel)
            {
                this.panel = panel;
            }
            public override IComparable Get(string obj)
            {
                return this.panel.GetFileInfo(obj).Date;
            }
        }

        // filter

        private List<string> ApplyFilter(List<string> files)
        {
            files = this.ApplySearchFilter(files);
            return files;
        }

        /// <summary>
        /// An empty box, or a query that StringSearch cannot parse (null), returns the list
        /// unfiltered. The query is lowercased and matched against the file name only, not the
        /// folder. A file that throws during matching is left out rather than stopping the filter.
        /// </summary>
        private List<string> ApplySearchFilter(List<string> files)
        {
            string searchQuery = this.textSearch.Text;
            if (StringUtil.IsEmpty(searchQuery))
            {
                return files;
            }
            StringSearch search = StringSearch.Parse(searchQuery.ToLower());
            if (search == null)
            {
                return files;
            }
            List<string> result = new List<string>();
            foreach (string file in files)
            {
                try
                {
                    if (search.Search(Path.GetFileName(file)))
                    {
                        result.Add(file);
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        // -- events, stuff

        protected override void Dispose(bool disposing)
        {
            // Detaching from the static AppEvents matters, because those events would otherwise
            // keep this panel reachable and keep calling into it after disposal.
            if (disposing)
            {
                AppEvents.FileDownloaded -= myDownloadedHandler;
                AppEvents.FileDeleted -= myDeletedHandler;
                AppEvents.DownloadFolderChanged -= myDownloadFolderChangedHandler;
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.table = new NntpApp.controls.TableString();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.ctxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miAutoDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miDownloadFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.miSearchMore = new System.Windows.Forms.ToolStripMenuItem();
            this.miShowSeries = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miDeleteFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miMoveFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miRenameFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miExtractFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miPlay = new System.Windows.Forms.ToolStripMenuItem();
            this.miPlaylist = new System.Windows.Forms.ToolStripMenuItem();
            this.miPlaylistOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miPlaylistSave = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpenExternal = new System.Windows.Forms.ToolStripMenuItem();
            this.textSearch = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkOnlyNew = new System.Windows.Forms.CheckBox();
            this.closeButton = new NntpApp.controls.CloseButton();
            this.toolbar = new NntpApp.controls.XToolbar();
            this.ctxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // table
            // 
            this.table.AllowDrop = true;
            this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.table.BackColor = System.Drawing.SystemColors.Control;
            this.table.CanChangeSelection = true;
            this.table.ContextMenuStrip = this.ctxMenu;
            this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.table.HeaderHeight = 18;
            this.table.ImeMode = System.Windows.Forms.ImeMode.On;
            this.table.ItemHeight = 16;
            this.table.Location = new System.Drawing.Point(8, 64);
            this.table.Name = "table";
            this.table.ScrollBarAlwaysVisible = false;
            this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.table.Size = new System.Drawing.Size(848, 384);
            this.table.TabIndex = 0;
            this.table.SelectionChanged += new NntpApp.controls.Table<string>.SelectionChangedHandler(this.table_SelectionChanged);
            this.table.Sort += new NntpApp.controls.Table<string>.SortEventHandler(this.table_Sort);
            this.table.DragDropItems += new NntpApp.controls.Table<string>.DragDropItemsHandler(this.table_DragDropItems);
            this.table.KeyDown += new System.Windows.Forms.KeyEventHandler(this.table_KeyDown);
            this.table.DoubleClickItem += new NntpApp.controls.Table<string>.ClickItemHandler(this.table_DoubleClickItem);
            // 
            // ctxMenu
            // 
            this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAutoDownload,
            this.toolStripSeparator1,
            this.miDownloadFolder,
            this.miSearchMore,
            this.miShowSeries,
            this.toolStripMenuItem1,
            this.miDeleteFile,
            this.miMoveFile,
            this.miRenameFile,
            this.miExtractFile,
            this.miPlay,
            this.miPlaylist,
            this.miOpenExternal});
            this.ctxMenu.Name = "ctxMenu";
            this.ctxMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ctxMenu.Size = new System.Drawing.Size(195, 280);
            this.ctxMenu.Opened += new System.EventHandler(this.ctxMenu_Opened);
            this.ctxMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenu_Opening);
            // 
            // miAutoDownload
            // 
            this.miAutoDownload.Name = "miAutoDownload";
            this.miAutoDownload.Size = new System.Drawing.Size(194, 22);
            this.miAutoDownload.Text = "Download Wizard";
            this.miAutoDownload.Click += new System.EventHandler(this.miAutoDownload_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(191, 6);
            // 
            // miDownloadFolder
            // 
            this.miDownloadFolder.Name = "miDownloadFolder";
            this.miDownloadFolder.Size = new System.Drawing.Size(194, 22);
            this.miDownloadFolder.Text = "Open Download Folder";
            this.miDownloadFolder.Click += new System.EventHandler(this.miDownloadFolder_Click);
            // 
            // miSearchMore
            // 
            this.miSearchMore.Name = "miSearchMore";
            this.miSearchMore.Size = new System.Drawing.Size(194, 22);
            this.miSearchMore.Text = "Find Additional Files";
            this.miSearchMore.Click += new System.EventHandler(this.miSearchMore_Click);
            // 
            // miShowSeries
            // 
            this.miShowSeries.Name = "miShowSeries";
            this.miShowSeries.Size = new System.Drawing.Size(194, 22);
            this.miShowSeries.Text = "Show Series";
            this.miShowSeries.Click += new System.EventHandler(this.miShowSeries_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(191, 6);
            // 
            // miDeleteFile
            // 
            this.miDeleteFile.Name = "miDeleteFile";
            this.miDeleteFile.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miDeleteFile.ShowShortcutKeys = false;
            this.miDeleteFile.Size = new System.Drawing.Size(194, 22);
            this.miDeleteFile.Text = "Delete File";
            this.miDeleteFile.Click += new System.EventHandler(this.miDeleteFile_Click);
            // 
            // miMoveFile
            // 
            this.miMoveFile.Name = "miMoveFile";
            this.miMoveFile.Size = new System.Drawing.Size(194, 22);
            this.miMoveFile.Text = "Move File";
            this.miMoveFile.Click += new System.EventHandler(this.miMoveFile_Click);
            // 
            // miRenameFile
            // 
            this.miRenameFile.Name = "miRenameFile";
            this.miRenameFile.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miRenameFile.ShowShortcutKeys = false;
            this.miRenameFile.Size = new System.Drawing.Size(194, 22);
            this.miRenameFile.Text = "Rename File";
            this.miRenameFile.Click += new System.EventHandler(this.miRenameFile_Click);
            // 
            // miExtractFile
            // 
            this.miExtractFile.Name = "miExtractFile";
            this.miExtractFile.Size = new System.Drawing.Size(194, 22);
            this.miExtractFile.Text = "Extract File";
            this.miExtractFile.Click += new System.EventHandler(this.miExtractFile_Click);
            // 
            // miPlay
            // 
            this.miPlay.Name = "miPlay";
            this.miPlay.Size = new System.Drawing.Size(194, 22);
            this.miPlay.Text = "Play File";
            this.miPlay.Click += new System.EventHandler(this.miPlay_Click);
            // 
            // miPlaylist
            // 
            this.miPlaylist.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPlaylistOpen,
            this.miPlaylistSave});
            this.miPlaylist.Name = "miPlaylist";
            this.miPlaylist.Size = new System.Drawing.Size(194, 22);
            this.miPlaylist.Text = "Playlist";
            // 
            // miPlaylistOpen
            // 
            this.miPlaylistOpen.Name = "miPlaylistOpen";
            this.miPlaylistOpen.Size = new System.Drawing.Size(131, 22);
            this.miPlaylistOpen.Text = "Open";
            this.miPlaylistOpen.Click += new System.EventHandler(this.miPlaylistOpen_Click);
            // 
            // miPlaylistSave
            // 
            this.miPlaylistSave.Name = "miPlaylistSave";
            this.miPlaylistSave.Size = new System.Drawing.Size(131, 22);
            this.miPlaylistSave.Text = "Save as..";
            this.miPlaylistSave.Click += new System.EventHandler(this.miPlaylistSave_Click);
            // 
            // miOpenExternal
            // 
            this.miOpenExternal.Name = "miOpenExternal";
            this.miOpenExternal.Size = new System.Drawing.Size(194, 22);
            this.miOpenExternal.Text = "Open Outside";
            this.miOpenExternal.Click += new System.EventHandler(this.miOpenExternal_Click);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.RestoreDirectory = true;
            // 
            // textSearch
            // 
            this.textSearch.Location = new System.Drawing.Point(52, 38);
            this.textSearch.Name = "textSearch";
            this.textSearch.Size = new System.Drawing.Size(188, 20);
            this.textSearch.TabIndex = 1;
            this.textSearch.TextChanged += new System.EventHandler(this.textSearch_TextChanged);
            // 
            // label1
            // 
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(9, 40);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Search:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkOnlyNew
            // 
            this.checkOnlyNew.Checked = true;
            this.checkOnlyNew.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkOnlyNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.checkOnlyNew.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkOnlyNew.Location = new System.Drawing.Point(284, 36);
            this.checkOnlyNew.Name = "checkOnlyNew";
            this.checkOnlyNew.Size = new System.Drawing.Size(188, 24);
            this.checkOnlyNew.TabIndex = 9;
            this.checkOnlyNew.Text = "Nur neue Dateien anzeigen";
            this.checkOnlyNew.CheckedChanged += new System.EventHandler(this.checkOnlyNew_CheckedChanged);
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(244, 40);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(16, 16);
            this.closeButton.TabIndex = 10;
            this.closeButton.Visible = false;
            this.closeButton.ButtonClicked += new System.EventHandler(this.closeButton_ButtonClicked);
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
            this.toolbar.Size = new System.Drawing.Size(864, 36);
            this.toolbar.TabIndex = 11;
            // 
            // DownloadHistoryPanel
            // 
            this.Controls.Add(this.toolbar);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.textSearch);
            this.Controls.Add(this.checkOnlyNew);
            this.Controls.Add(this.table);
            this.Controls.Add(this.label1);
            this.Name = "DownloadHistoryPanel";
            this.Size = new System.Drawing.Size(864, 456);
            this.Load += new System.EventHandler(this.DownloadHistoryPanel_Load);
            this.ctxMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// A double click opens the file inside the app; miOpenExternal passes true instead.
        /// </summary>
        private void table_DoubleClickItem(string path, int index, string column)
        {
            OpenFile(path, false);
        }

        /// <summary>
        /// A null path does nothing. A file that is gone from disk is removed from the table and
        /// the history instead of being opened. The current rows are passed along with the path.
        /// </summary>
        private void OpenFile(string path, bool inExternalApp)
        {
            if (path == null)
            {
                return;
            }
            try
            {
                if (!File.Exists(path))
                {
                    this.RemoveFromList(path);
                    return;
                }
                AppCommandsWindows.Instance.OpenFile(path, inExternalApp, GetAllFiles());
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }
        }

        /// <summary>
        /// Returns null both for no selection and for a selected file that no longer exists, so
        /// callers only need one null check.
        /// </summary>
        private string GetSelectedFile()
        {
            string path = this.table.GetSelectedItem();
            if (path != null && !File.Exists(path))
            {
                path = null;
            }
            return path;
        }

        private List<string> GetSelectedFiles()
        {
            return this.table.GetSelectedItems();
        }

        private List<string> GetAllFiles()
        {
            return this.table.Items;
        }

        /// <summary>
        /// With nothing selected this opens the download folder. Otherwise it starts Explorer with
        /// "/select," to highlight the first selected file.
        /// </summary>
        private void miDownloadFolder_Click(object sender, EventArgs e)
        {
            List<string> selectedFiles = this.GetSelectedFiles();
            if (selectedFiles.Count == 0)
            {
                WinUtil.OpenFile(AppConfig.Instance.GetDownloadFolder());
                return;
            }
            string path = selectedFiles[0];
            WinUtil.OpenURL(WinUtil.GetWindowHandle(), "explorer", "", "/select,\"" + path + "\"");
        }

        private void miPlay_Click(object sender, EventArgs e)
        {
            PlayVideo(GetSelectedFiles());
        }

        /// <summary>
        /// A single file goes to the internal audio player, with all rows as context, or to the
        /// video player. Several files are played as a playlist. An empty list does nothing.
        /// </summary>
        private void PlayVideo(List<string> files)
        {
            if (files.Count == 1)
            {
                string file = files[0];
                if (AudioPlayerUtil.IsAudioFile(file))
                {
                    AudioPlayer.Instance.Play(AudioPlayerObject.FromFile(file, this.GetAllFiles()));
                }
                else
                {
                    AppCommandsWindows.Instance.PlayVideo(file);
                }
            }
            else if (files.Count > 1)
            {
                OpenPlayList(files);
            }
        }

        /// <summary>
        /// At most the first 2000 files go into the playlist, which is written to a temporary file
        /// and then opened.
        /// </summary>
        private void OpenPlayList(List<string> files)
        {
            if (files.Count == 0)
            {
                return;
            }
            files = ListUtil.First(2000, files);

            string pathPlaylist = null;
            if (!this.CreatePlaylist(files, ref pathPlaylist))
            {
                return;
            }
            AppCommandsWindows.Instance.OpenPlaylist(pathPlaylist);
        }

        /// <summary>
        /// With pathPlaylist null, the playlist goes to a temporary file and its path is returned
        /// through the ref argument; otherwise it is saved at that path. The result is false for no
        /// files or on any error, which is logged.
        /// </summary>
        private bool CreatePlaylist(List<string> files, ref string pathPlaylist)
        {
            try
            {
                if (files.Count == 0)
                {
                    return false;
                }
                // copy array
                files = new List<string>(files);
                files.Sort();

                PLSPlaylistCreator plsCreator = new PLSPlaylistCreator();
                foreach (string file in files)
                {
                    // Each entry is titled with the file name without folder and extension.
                    plsCreator.AddEntry(file, FileNameUtil.GetFilenameWithoutExtension(file));
                }
                if (pathPlaylist != null)
                {
                    plsCreator.SaveToFile(pathPlaylist);
                }
                else
                {
                    pathPlaylist = plsCreator.GetAsTempFile();
                }
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
                return false;
            }
        }

        private void miAutoDownload_Click(object sender, EventArgs e)
        {
            string path = this.GetSelectedFile();
            // Only PAR files can start a download task from here.
            if (path == null || !Par2Util.IsParFile(path))
            {
                return;
            }
            AutoDownloadManager.Instance.AddTask(path, 0, null, false);
            AppCommandsWindows.Instance.OpenAutoDownloadTab();
        }

        /// <summary>
        /// The index is taken before removal so the selection moves to the row that slides into the
        /// gap. Example: removing row 3 of 10 selects the former row 4. Removing the last row
        /// clears the selection. Toolbar state and the highlight pattern are then recomputed for
        /// the new selection.
        /// </summary>
        private void RemoveFromList(string file)
        {
            int index = this.table.Items.IndexOf(file);
            this.table.Items.Remove(file);
            DownloadHistory.Instance.Remove(file);
            this.table.Refresh();

            if (index != -1 && index < this.table.Items.Count)
            {
                this.table.SetSelectedIndex(index);
                this.table.SetFocusIndex(index);
            }
            else
            {
                this.table.SetNoSelection();
            }
            this.table_SelectionChanged(this.table.GetSelectedItems());
        }

        private void RemoveFromList(List<string> files)
        {
            // All given files leave the table and the history in one step, and the selection is
            // cleared.
            this.table.Items = ListUtil.RemoveAll(this.table.Items, files);
            DownloadHistory.Instance.Remove(files);
            this.table.Refresh();
            this.table.SetNoSelection();
            this.table_SelectionChanged(this.table.GetSelectedItems());
        }

        private void miDeleteFile_Click(object sender, System.EventArgs ev)
        {
            DeleteFiles();
        }

        /// <summary>
        /// Asks before deleting: one file shows its name, several show up to 10 names plus a count
        /// of the rest. Playback of every selected file is stopped first, before the confirmation
        /// dialog appears.
        /// </summary>
        private void DeleteFiles()
        {
            List<string> files = GetSelectedFiles();

            foreach (string file in files)
            {
                AudioPlayer.Instance.Stop(AudioPlayerObject.FromFile(file));
            }

            if (files.Count == 1)
            {
                string file = files[0];

                DialogResult dr = MessageBox.Show(this, resources["delete_file1"] + "\r\n" + resources["delete_file2"] + " " + FileNameUtil.GetFilenameWithoutFolder(file), resources["delete_file_title"], MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    // The index is taken before deletion to select the row that takes the deleted
                    // one's place, as in RemoveFromList.
                    int index = this.table.Items.IndexOf(file);
                    if (this.DeleteFile(file))
                    {
                        if (index != -1 && index < this.table.Items.Count)
                        {
                            this.table.SetSelectedIndex(index);
                            this.table.SetFocusIndex(index);
                        }
                        else
                        {
                            this.table.SetNoSelection();
                        }
                        this.table.Refresh();
                    }
                }
            }
            else if (files.Count > 1)
            {
                // show multiple files
                string show = "";
                int MAX = 10;
                foreach (string file in ListUtil.First(MAX, files))
                {
                    show += FileNameUtil.GetFilenameWithoutFolder(file) + "\n";
                }
                // Example: 13 files list 10 names and then "(3 ...)".
                if (files.Count > MAX)
                {
                    show += "(" + (files.Count - MAX) + " " + resources.GetString("delete_multiple_more") + ")\n";
                }

                DialogResult dr = MessageBox.Show(this, resources["delete_multiple1"] + " " + files.Count + " " + resources["delete_multiple2"] + "\r\n" + resources["delete_multiple3"] + "\n" + show, resources["delete_multiple_title"], MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    this.DeleteFiles(files);
                }
                // The selection is cleared even when the user answers No.
                this.table.SetNoSelection();
                this.table.Refresh();
            }

        }

        /// <summary>
        /// Moves the file to the recycle bin and then calls CheckEmptyFolder on its path. On any
        /// error a message is shown and the row stays.
        /// </summary>
        private bool DeleteFile(string file)
        {
            try
            {
                FileUtil.DeleteRecycleBin(file);
                FileUtil.CheckEmptyFolder(file);
                this.RemoveFromList(file);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, resources.GetString("error"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }

        /// <summary>
        /// Keeps going after failures and only remembers the last exception. Every file is removed
        /// from the list, even those that failed, and the result is false if any deletion failed.
        /// </summary>
        private bool DeleteFiles(List<string> files)
        {
            Exception exception = null;
            foreach (string file in files)
            {
                try
                {
                    FileUtil.DeleteRecycleBin(file);
                    FileUtil.CheckEmptyFolder(file);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }
            this.RemoveFromList(files);
            return exception == null;
        }

        /// <summary>
        /// One file gets a save dialog prefilled with its name. Several files go into a folder
        /// chosen once, keeping their names. Files already at their target path are skipped, and
        /// the loop stops at the first failed move.
        /// </summary>
        private void miMoveFile_Click(object sender, System.EventArgs ev)
        {
            List<string> selectedFiles = this.GetSelectedFiles();
            if (selectedFiles.Count == 0)
            {
                return;
            }

            if (selectedFiles.Count == 1)
            {
                string fileSrc = selectedFiles[0];
                saveFileDialog.FileName = FileNameUtil.GetFilenameWithoutFolder(fileSrc);
                DialogResult dr = this.saveFileDialog.ShowDialog(this);
                if (dr == DialogResult.OK)
                {
                    string fileDst = this.saveFileDialog.FileName;
                    this.MoveFile(fileSrc, fileDst);
                }
            }
            else if (selectedFiles.Count > 1)
            {
                this.folderBrowserDialog.Description = resources["move_files"];
                DialogResult r = this.folderBrowserDialog.ShowDialog(this);
                if (r == DialogResult.OK)
                {
                    string folder = this.folderBrowserDialog.SelectedPath;
                    foreach (string file in selectedFiles)
                    {
                        string fileDst = System.IO.Path.Combine(folder, FileNameUtil.GetFilenameWithoutFolder(file));
                        if (file != fileDst)
                        {
                            bool ok = this.MoveFile(file, fileDst);
                            if (!ok)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An existing destination is sent to the recycle bin first, because File.Move throws when
        /// the target exists. Only the source row is removed; the file at its new place is not
        /// added to the list. Errors are logged and shown, and the result is false.
        /// </summary>
        private bool MoveFile(string srcFile, string dstFile)
        {
            if (srcFile == dstFile)
            {
                return true;
            }
            try
            {
                FileUtil.DeleteRecycleBin(dstFile);
                File.Move(srcFile, dstFile);
                FileUtil.CheckEmptyFolder(srcFile);

                this.RemoveFromList(srcFile);
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
                MessageBox.Show(this, FileNameUtil.GetFilenameWithoutFolder(srcFile) + ": " + ex.Message, resources["error"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
        }

        /// <summary>
        /// Only an extension of 1 to 9 characters is looked up as a registered file type. Anything
        /// else, and any error, counts as not openable.
        /// </summary>
        private bool CanOpenExternalApp(string file)
        {
            try
            {
                string ext = FileNameUtil.GetExtension(file);
                if (ext.Length > 0 && ext.Length < 10)
                {
                    return WinUtil.IsFileTypeRegistered(ext);
                }
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }
            return false;
        }

        /// <summary>
        /// Enables toolbar buttons from the selection: delete for any selection; extract for one
        /// archive file; find-more for exactly one file; play as CanPlayFiles decides. It also
        /// derives the highlight pattern from the first selected name for colName.
        /// </summary>
        private void table_SelectionChanged(List<string> selectedItems)
        {
            this.bDeleteFile.Enabled = selectedItems.Count >= 1;
            if (PlatformSpecific.Instance.IsRarSupport)
            {
                this.bExtractFile.Enabled = selectedItems.Count == 1 && FileNameUtil.IsArchiveFile(selectedItems[0]);
            }
            this.bPlay.Enabled = CanPlayFiles(selectedItems);
            this.bFindMore.Enabled = selectedItems.Count == 1;
            this.toolbar.Invalidate();

            if (selectedItems.Count >= 1)
            {
                string name = this.GetFileInfo(selectedItems[0]).Name;
                this.selectedPattern = StringLetterPattern.GetPattern(name);
            }
            else
            {
                this.selectedPattern = null;
            }
        }

        /// <summary>
        /// Several files can always be played, since PlayVideo turns them into a playlist.
        /// </summary>
        private bool CanPlayFiles(List<string> files)
        {
            if (files.Count == 1)
            {
                return CanPlayFile(files[0]);
            }
            else if (files.Count > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A RAR file with playable content is always playable. Any other file must be playable by
        /// the video player or be an audio file.
        /// </summary>
        private bool CanPlayFile(string file)
        {
            return
                !UnRarUtil.IsRarFile(file) || !RarExtracter.ContainsPlayableFiles(file)
                ? Player.CanPlayFile(file) || AudioPlayerUtil.IsAudioFile(file)
                : true;
        }

        private string selectedPattern;

        /// <summary>
        /// Clears the selection, scrolls to the top and schedules a refresh. The close button
        /// appears only while there is search text.
        /// </summary>
        private void textSearch_TextChanged(object sender, System.EventArgs e)
        {
            this.ChangedFilter();
            closeButton.Visible = StringUtil.IsNotEmpty(this.textSearch.Text);
            this.delayedRefresh.Run();
        }

        private void ChangedFilter()
        {
            this.table.SetNoSelection();
            this.table.ScrollTo(0);
            this.textSearch.Focus();
        }

        public void TabSelected()
        {
            this.textSearch.SelectAll();
            this.textSearch.Focus();
        }

        private void miExtractFile_Click(object sender, System.EventArgs e)
        {
            if (PlatformSpecific.Instance.IsRarSupport)
            {
                string file = GetSelectedFile();
                if (file != null)
                {
                    AppCommandsWindows.Instance.OpenArchive(file);
                }
            }
        }

        /// <summary>
        /// Refreshes right away instead of through the delayed task. ChangedFilter runs afterwards,
        /// so the selection RefreshTable restores is cleared again.
        /// </summary>
        private void checkOnlyNew_CheckedChanged(object sender, EventArgs e)
        {
            this.textSearch.Focus();
            this.RefreshTable();
            this.ChangedFilter();
        }

        /// <summary>
        /// Puts a query derived from the selected file into the search box. The TextChanged handler
        /// then filters the list. A null query, for example with no selection, leaves the box
        /// unchanged.
        /// </summary>
        private void miShowSeries_Click(object sender, EventArgs e)
        {
            string query = FileToSearchQuery.GetSearchQueryForFile(this.GetSelectedFile());
            if (query == null)
            {
                return;
            }
            this.textSearch.Text = query;
            this.textSearch.SelectAll();
        }

        /// <summary>
        /// Ctrl+A also updates the toolbar explicitly, Delete asks before deleting, and Return
        /// opens the selected file if it still exists.
        /// </summary>
        private void table_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.A)
            {
                e.Handled = true;
                this.table.SelectAll();
                this.table_SelectionChanged(this.table.GetSelectedItems());
            }
            if (e.KeyCode == Keys.Delete)
            {
                e.Handled = true;
                DeleteFiles();
            }
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                OpenFile(GetSelectedFile(), false);
            }
        }

        /// <summary>
        /// Opens a search link built from a query derived from the selected file; nothing happens
        /// when no query can be made.
        /// </summary>
        private void miSearchMore_Click(object sender, EventArgs e)
        {
            string query = FileToSearchQuery.GetSearchQueryForFile(this.GetSelectedFile());
            if (query == null)
            {
                return;
            }

            string href = ZalraDorLink.NewSearchFileLink(query, "ALL") + "";
            ZalradorLinkUtil.OpenLink(this, href, false);
        }

        /// <summary>
        /// Records the column and direction for later refreshes and sorts the given list in place.
        /// </summary>
        private void table_Sort(List<string> list, string column, bool down)
        {
            this.sort = column;
            this.sortDown = down;
            Sort(list);
        }

        /// <summary>
        /// Drags files out of the table as a file drop. Missing files are dropped first. Nothing
        /// starts for no files or more than 2500. The names are sorted in a copy, and all drop
        /// effects are offered so the target may copy or move.
        /// </summary>
        private void table_DragDropItems(List<string> items)
        {
            items = FileUtil.RemoveNonExistingFiles(items);
            if (items.Count == 0)
            {
                return;
            }
            if (items.Count > 2500)
            {
                return;
            }

            items = new List<string>(items);
            items.Sort();

            string[] list = items.ToArray();
            DataObject data = new DataObject(DataFormats.FileDrop, list);
            this.DoDragDrop(data, DragDropEffects.All);
        }

        private void miOpenExternal_Click(object sender, EventArgs e)
        {
            OpenFile(this.GetSelectedFile(), true);
        }

        /// <summary>
        /// Unlike PlayVideo, this does not cap the number of selected files.
        /// </summary>
        private void miPlaylistOpen_Click(object sender, EventArgs e)
        {
            string pathPlaylist = null;
            if (!CreatePlaylist(GetSelectedFiles(), ref pathPlaylist))
            {
                return;
            }
            AppCommandsWindows.Instance.OpenPlaylist(pathPlaylist);
        }

        /// <summary>
        /// The dialog belongs to ZalraDor.Instance. A failed save is only logged by CreatePlaylist
        /// and not reported here.
        /// </summary>
        private void miPlaylistSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog d = ZalraDor.Instance.savePlaylist;
            if (d.ShowDialog(ZalraDor.Instance) != DialogResult.OK)
            {
                return;
            }
            string path = d.FileName;
            CreatePlaylist(GetSelectedFiles(), ref path);
        }

        // interfaces

        public ConfigTarget GetConfigTarget()
        {
            return ConfigTarget.FilesTab;
        }

        /// <summary>
        /// Shows the rename dialog modally and disposes it afterwards. This method changes nothing
        /// in the table itself.
        /// </summary>
        private void miRenameFile_Click(object sender, EventArgs e)
        {
            string path = this.GetSelectedFile();
            if (path == null)
            {
                return;
            }
            using (RenameFileForm f = new RenameFileForm(path))
            {
                f.ShowDialog();
            }
        }

        /// <summary>
        /// Sets loaded only after layout, so delayed refreshes run from now on. Then it does the
        /// first full, filtered and sorted load.
        /// </summary>
        private void DownloadHistoryPanel_Load(object sender, System.EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixLayout(g, label1,
                    5, textSearch,
                    closeButton, 28,
                    checkOnlyNew
                    );
            }
            this.loaded = true;
            this.RefreshTable();
        }

        private void closeButton_ButtonClicked(object sender, EventArgs e)
        {
            // Clearing the text goes through textSearch_TextChanged, which hides this button and
            // refreshes.
            this.textSearch.Text = "";
        }

        /// <summary>
        /// Shows only the items that fit the selection. oneFile is the first selected file, and it
        /// is only passed on where exactly one file is selected, so the archive, external-app and
        /// PAR checks never get null.
        /// </summary>
        private void ctxMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            List<string> selectedFiles = this.GetSelectedFiles();
            bool one = selectedFiles.Count == 1;
            bool any = selectedFiles.Count >= 1;
            string oneFile = any ? selectedFiles[0] : null;

            this.miDeleteFile.Visible = any;
            this.miMoveFile.Visible = any;
            this.miExtractFile.Visible = PlatformSpecific.Instance.IsRarSupport && one && FileNameUtil.IsArchiveFile(oneFile);
            this.miPlay.Visible = CanPlayFiles(selectedFiles);
            this.miShowSeries.Visible = one;
            this.miOpenExternal.Visible = one && CanOpenExternalApp(oneFile);
            this.miSearchMore.Visible = one;
            this.miPlaylist.Visible = any;
            this.miAutoDownload.Visible = one && Par2Util.IsParFile(oneFile);
            this.miRenameFile.Visible = one;
        }

        private void ctxMenu_Opened(object sender, EventArgs e)
        {
            // Runs after visibility has changed, so separators next to hidden items can be
            // adjusted.
            WinUtil.FixContextMenuSeperators(this.ctxMenu);
        }

    }
}
