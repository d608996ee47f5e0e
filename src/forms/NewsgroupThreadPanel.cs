/*
 * Shows a newsgroup's threads (Filegroup items) in a sortable, paged table. Open picks the sort
 * order, applies any sort saved for the group, and requests the newest page. LoadThreads cancels
 * any running loader, clears the table and redraws the page links, then starts a LoaderThread that
 * fetches one page through RpcClient on a background thread. That thread hands the result back to
 * ShowResults on the UI thread, which sorts it locally and rebuilds the page links from the
 * server's total. Page links, Previous/Next buttons and ClientUpdated events for the shown group
 * all go through SwitchPage; sort choices are saved per group and per server sort mode in
 * AppConfig.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.nntp.audio;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
    public class NewsgroupThreadPanel : UserControl
    {
        /// <summary>
        /// Number of threads requested per page, and the divisor used to turn the server's total
        /// into a page count.
        /// </summary>
        private const int PageSize = 250;

        /// <summary>
        /// Sent negated to the server with every request. It is part of the saved-sort key and the
        /// visited-link key, and the first Open reads it to choose the starting sort.
        /// </summary>
        public bool ServerSortRating;
        private string sort;
        private bool sortDown;
        private NntpApp.nntp.Newsgroup newsgroup;

        /// <summary>
        /// Total thread count reported by the server. Until a result arrives, Open sets it to
        /// PageSize so that exactly one page is shown.
        /// </summary>
        private int numThreads;
        private int currentPage;
        private int countPages;

        /// <summary>
        /// Ensures the default sort is chosen only on the first Open; later Opens keep the current
        /// sort unless a saved one replaces it.
        /// </summary>
        private bool initSort;

        /// <summary>
        /// The background load in progress, if any. Each LoadThreads replaces it, and StopLoading
        /// cancels it.
        /// </summary>
        private LoaderThread loader;
        private List<NntpApp.nntp.Filegroup> allThreads = new List<NntpApp.nntp.Filegroup>();

        /// <summary>
        /// Built in InitTable but not added to the table there; ShowResults inserts it only for
        /// category newsgroups.
        /// </summary>
        private NntpApp.controls.Table<NntpApp.nntp.Filegroup>.Column columnNewsgroup;
        /// <summary>
        /// Kept in a field so Dispose can unsubscribe the same delegate instance.
        /// </summary>
        private NntpApp.nntp.ClientUpdatedHandler myZalraDorUpdatedHandler;

        private static XResource resources = new XResource("Newsgroup Filegroups Tab");

        #region Windows Form Controls

        private NntpApp.controls.TableFilegroup table;
        private NntpApp.controls.NavigationButton navigationButtons;
        private System.Windows.Forms.Label labelPage;
        private NntpApp.controls.LinkListControl linkListPages;
        private ThreadContextControl threadCtxMenu;
        private ThreadButtonBar threadButtonBar;
        private Container components = null;

        #endregion

        public NewsgroupThreadPanel()
        {
            InitializeComponent();

            InitTable();
            if (NntpApp.Program.IsAdmin)
            {
                table.SelectionMode = SelectionMode.MultiExtended;
            }

            navigationButtons.PreviousClicked += new EventHandler(PreviousClicked);
            navigationButtons.NextClicked += new EventHandler(NextClicked);
            navigationButtons.AddHandler(this);
            navigationButtons.AddHandler(table);

            this.myZalraDorUpdatedHandler = new NntpApp.nntp.ClientUpdatedHandler(this.ZalraDorUpdated);
            // AppEvents.ClientUpdated is a static event, so the subscription keeps this panel
            // reachable until Dispose removes it.
            NntpApp.nntp.AppEvents.ClientUpdated += this.myZalraDorUpdatedHandler;

            // The context menu asks for the current selection through GetSelectedThreads when it
            // needs it.
            threadCtxMenu.SetSelectionSource(new ThreadContextControl.SelectionSource(this.GetSelectedThreads));
            threadCtxMenu.OpenNewsgroupVisible = false;

            table.ContextMenuStrip = threadCtxMenu.ctxMenu;

            WinUtil.Translate(resources, new Control[] { labelPage });
            WinUtil.InitColors(this);
        }

        /// <summary>
        /// Adds the columns in display order, each with a callback that turns a Filegroup into its
        /// cell content.
        /// </summary>
        private void InitTable()
        {
            var cStatus = table.AddColumn("status", "", 20);
            cStatus.MaxWidth = 20;
            cStatus.AddImage(colStatus, 20);

            var cDate = table.AddColumn("date", "Date", 70);
            cDate.AddText(colDate);

            var cSize = table.AddColumn("size", "Size", 55);
            cSize.AddTextStyle(colSize);

            var cCount = table.AddColumn("count", "Num", 30);
            cCount.AddTextStyle(colCount);

            var cInfo = table.AddColumn("info", "", 16);
            cInfo.AddImage(colInfo, 16);
            cInfo.CanResize = false;
            
            var cRating = table.AddColumn("rating", "", 44);
            cRating.AddImage(colRating, 44);

            // Called after the rating column and before the title column is added.
            AudioPlayerUtilWindows.AddColumnFilegroup(table);

            var cTitle = table.AddColumn("title", "Title", 300);
            cTitle.AddTextStyle(colTitle);

            // columnNewsgroup
            this.columnNewsgroup = new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.Column();
            this.columnNewsgroup.AddTextStyle(colNewsgroup);
            this.columnNewsgroup.Width = 90;
            this.columnNewsgroup.Name = "newsgroup";
            this.columnNewsgroup.Caption = resources.GetString("col_newsgroup");

            // Default sort is date, newest first; Open and LoadGroupSettings may replace it.
            sort = "date";
            sortDown = true;
            table.SetSort(sort, sortDown);

            table.Localize(resources);
        }

        private Image colStatus(NntpApp.nntp.Filegroup fg)
        {
            return Images.Get(NntpUtil.GetThreadIcon(fg, true, true));
        }

        private Image colRating(NntpApp.nntp.Filegroup fg)
        {
            return Images.Get(NntpUtil.GetThreadRatingStars(fg));
        }

        private XTextStyle colTitle(NntpApp.nntp.Filegroup fg)
        {
            return NntpUtil.GetThreadTitle(fg);
        }

        private XTextStyle colCount(NntpApp.nntp.Filegroup fg)
        {
            XTextStyle ts = new XTextStyle(fg.CountFiles.ToString());
            ts.Align = TextAlignment.Center;
            // Threads with zero or one file get a dimmed count.
            if (fg.CountFiles <= 1)
            {
                ts.Color = XColor.DimGray;
            }
            return ts;
        }

        private XTextStyle colSize(NntpApp.nntp.Filegroup fg)
        {
            return NntpUtil.FormatSizeStyle(fg.Size);
        }

        private XTextStyle colNewsgroup(NntpApp.nntp.Filegroup fg)
        {
            // Long names are shortened with the BeginningWithDots algorithm.
            return new XTextStyle(fg.Newsgroup) { Shorten = TextShortenAlgorithm.BeginningWithDots };
        }

        private string colDate(NntpApp.nntp.Filegroup fg)
        {
            return NntpUtil.FormatDate(fg.LastDate);
        }

        private Image colInfo(NntpApp.nntp.Filegroup fg)
        {
            // The info icon appears only for threads flagged IsNfo; other rows get no image.
            return fg.IsNfo ? NntpApp.Images.InfoSmall : null;
        }

        public void Open(NntpApp.nntp.Newsgroup newsgroup)
        {
            this.newsgroup = newsgroup;

            if (!initSort)
            {
                initSort = true;
                // remember the setting used at startup of the app
                if (ServerSortRating)
                {
                    sort = "rating";
                    sortDown = true;
                }
                else
                {
                    sort = "date";
                    sortDown = true;
                }
            }

            // A sort saved for this group and sort mode overrides the default chosen above.
            this.LoadGroupSettings();

            // With numThreads at 250, SetupPages computes (250+249)/250 = 1 page until the real
            // total arrives.
            numThreads = PageSize;
            // Mode "last" with index 0 requests the newest threads, which are shown as page 1.
            LoadThreads("last", 0, PageSize, 1);
        }

        private void LoadThreads(string mode, long index, int count, int page)
        {
            // Calls from other threads, such as ClientUpdated handlers, are re-run on the UI
            // thread and return here.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => LoadThreads(mode, index, count, page)));
                return;
            }
            // The same lock is taken in StopLoading. It is reentrant on this thread, so the nested
            // call does not block.
            lock (this)
            {
                try
                {
                    // Only sets the old loader's cancel flag. Its thread may still finish its
                    // request, but it checks the flag before delivering results.
                    StopLoading();
                    currentPage = page;
                    
                    // clear entire table, so doubleclick will not reload the table again
                    if (this.InvokeRequired)
                        this.Invoke(new ClearResultsDlg(ClearResults));
                    else
                        ClearResults();

                    if (this.InvokeRequired)
                        this.Invoke(new SetupPagesDlg(SetupPages));
                    else
                        SetupPages();

                    // The loader starts its thread from its constructor, so creating it is enough
                    // to begin loading.
                    loader = new LoaderThread(newsgroup, this, mode, index, count, page);
                }
                catch (Exception e)
                {
                    NntpApp.nntp.AppLog.Log("LoadThreads", e);
                }
            }
        }

        private delegate void ClearResultsDlg();
        private delegate void SetupPagesDlg();

        private void ClearResults()
        {
            table.Items.Clear();
            table.ScrollTo(0);
            table.Refresh();
        }

        private void StopLoading()
        {
            lock (this)
            {
                if (loader != null)
                {
                    loader.Cancel();
                    loader = null;
                }
            }
        }

        private class LoaderThread
        {
            private NntpApp.nntp.Newsgroup newsgroup;
            private NewsgroupThreadPanel frm;
            private string mode;
            private long index;
            private int count;
            private int page;

            /// <summary>
            /// Volatile because Cancel writes it on the UI thread while Run reads it on the loader
            /// thread.
            /// </summary>
            private volatile bool cancel;

            public LoaderThread(NntpApp.nntp.Newsgroup newsgroup, NewsgroupThreadPanel frm, string mode, long index, int count, int page)
            {
                this.newsgroup = newsgroup;
                this.frm = frm;
                this.mode = mode;
                this.index = index;
                this.count = count;
                this.page = page;

                cancel = false;
                // All fields are assigned before this line, so Run sees the complete request.
                NntpApp.util.ThreadUtil.StartThread("LoadFilegroups", Run);
            }

            private void Run()
            {
                // This early return happens before the try block, so SetBusy is never switched on
                // for a loader cancelled before it started.
                if (cancel) return;
                // Marks this page's link as visited before fetching, so later page lists show it
                // as visited.
                NntpApp.nntp.VisitedLinks.Instance.SetVisited(frm.GetLink(page));
                try
                {
                    WinUtil.SetBusy(frm, true);
                    RpcClient.GroupThreadsResult result;
                    using (RpcClient client = new RpcClient(RpcClient.ServerType.Client))
                    {
                        if (cancel) return;
                        // A category newsgroup is queried across all newsgroups of its category in
                        // one virtual request.
                        if (newsgroup is NntpApp.nntp.CategoryNewsgroup)
                        {
                            result = client.GetGroupThreadsVirtual(
                                ((NntpApp.nntp.CategoryNewsgroup)newsgroup).Category.Newsgroups,
                                mode, index, count, !frm.ServerSortRating);
                        }
                        else
                        {
                            result = client.GetGroupThreads(newsgroup.Name, mode, index, count, !frm.ServerSortRating);
                        }
                    }
                    if (cancel) return;
                    // Invoke waits until ShowResults has finished on the UI thread.
                    frm.Invoke(new ShowResultsDlg(frm.ShowResults), new object[] { result, page });
                }
                catch (Exception e)
                {
                    // Errors from a cancelled load are dropped; other errors go to
                    // AppEvents.Error.
                    if (cancel) return;
                    NntpApp.nntp.AppEvents.Error(e);
                }
                finally
                {
                    // Clears the busy state on every exit from the try block, including the cancel
                    // returns.
                    WinUtil.SetBusy(frm, false);
                }
            }

            public void Cancel()
            {
                cancel = true;
            }
        }

        // must use Control.Invoke(), because this is done in a Thread
        private delegate void ShowResultsDlg(RpcClient.GroupThreadsResult result, int page);

        private void ShowResults(RpcClient.GroupThreadsResult result, int page)
        {
            try
            {
                // The panel may be disposed while a load is still in flight.
                if (this.IsDisposed)
                    return;

                currentPage = page;
                // The table is about to lose its selection, so the button bar is reset to an empty
                // list.
                this.threadButtonBar.SetThreads(new List<NntpApp.nntp.Filegroup>());

                // The newsgroup column is inserted relative to the "size" column only when the
                // rows can come from several groups.
                if (this.newsgroup is NntpApp.nntp.CategoryNewsgroup)
                {
                    this.table.InsertColumn("size", this.columnNewsgroup);
                }
                else
                {
                    this.table.RemoveColumn(this.columnNewsgroup);
                }

                table.SetSort(sort, sortDown);
                allThreads = result.Threads;
                ShowThreads();

                // The real total is stored only after the rows are shown, then SetupPages redraws
                // the links with it.
                numThreads = result.NumThreads;
                SetupPages();
            }
            catch (Exception e)
            {
                NntpApp.nntp.AppLog.Log("NewsgroupThreads", e);
            }
        }

        private void SetupPages()
        {
            // Rounds up. For example, 2600 threads gives 11 pages, and 0 threads gives 0 pages
            // with no links.
            countPages = (numThreads + NewsgroupThreadPanel.PageSize - 1) / NewsgroupThreadPanel.PageSize;
            linkListPages.Clear();

            int p1 = 1;
            int p2 = countPages;
            int maxPages = 6;

            // The window spans at most 6 pages on each side of the current page. With 11 pages on
            // page 1 it shows 1..7, "...", 11; on page 9 it shows 1, "...", 3..11.
            if (currentPage - p1 > maxPages)
            {
                p1 = currentPage - maxPages;
            }
            if (p2 - currentPage > maxPages)
            {
                p2 = currentPage + maxPages;
            }
            if (p1 != 1)
            {
                AddPageLink(1);
                linkListPages.AddText("...");
            }
            for (int i = p1; i <= p2; i++)
            {
                AddPageLink(i);
            }
            if (p2 != countPages)
            {
                linkListPages.AddText("...");
                AddPageLink(countPages);
            }
            labelPage.Visible = true;
            linkListPages.Visible = true;
            linkListPages.Invalidate();
            // Previous and Next are enabled only when a neighbouring page exists within
            // 1..countPages.
            navigationButtons.SetPreviousEnabled(currentPage > 1);
            navigationButtons.SetNextEnabled(currentPage < countPages);
            navigationButtons.Visible = true;
        }

        private void AddPageLink(int cur)
        {
            // The current page is shown as plain text. Other pages become links whose tag is the
            // page number passed to SwitchPage.
            if (cur == currentPage)
                this.linkListPages.AddText(cur.ToString());
            else
            {
                bool visited = NntpApp.nntp.VisitedLinks.Instance.Contains(GetLink(cur));
                this.linkListPages.AddLink(cur.ToString(), visited, this.SwitchPage, cur);
            }
        }

        private string GetLink(int page)
        {
            // The key holds the group name, the sort mode and the page number; page -1 yields an
            // empty page part.
            return ".ng_threads:" + newsgroup.Name + ":" + ServerSortRating + ":" + (page != -1 ? page.ToString() : "");
        }

        public void Clear()
        {
            this.table.Items = new List<NntpApp.nntp.Filegroup>();
            this.table.SetNoSelection();
            this.table.Refresh();

            this.linkListPages.Clear();
        }

        /// <summary>
        /// Returns false, without touching the sort, when no newsgroup is open. Otherwise it
        /// applies a stored sort only when a non-empty one exists, with sortDown defaulting to
        /// true.
        /// </summary>
        private bool LoadGroupSettings()
        {
            if (this.newsgroup == null)
            {
                return false;
            }
            // SaveGroupSettings does nothing while this flag is false.
            this._saveGroupSettings = false;
            try
            {
                string s = this.GetSortKey(this.newsgroup.Name);
                string savedSort = NntpApp.nntp.AppConfig.Instance.GetString(s + ":sort");
                if (StringUtil.IsNotEmpty(savedSort))
                {
                    this.sort = savedSort;
                    this.sortDown = NntpApp.nntp.AppConfig.Instance.GetBool(s + ":sortDown", true);
                }
            }
            finally
            {
                this._saveGroupSettings = true;
                // Runs whether or not a saved sort was found, so the table header always matches
                // sort and sortDown.
                this.table.SetSort(this.sort, this.sortDown);
            }
            return true;
        }

        private string GetSortKey(string newsgroup)
        {
            // Separate suffixes let each server sort mode keep its own saved sort, for example
            // "name:d:sort" and "name:r:sort".
            return newsgroup + (ServerSortRating ? ":r" : ":d");
        }

        /// <summary>
        /// Starts false, so nothing is saved before the first LoadGroupSettings.
        /// </summary>
        private bool _saveGroupSettings = false;

        private void SaveGroupSettings()
        {
            if (this.newsgroup == null)
            {
                return;
            }
            if (!this._saveGroupSettings)
            {
                return;
            }
            string s = this.GetSortKey(this.newsgroup.Name);
            NntpApp.nntp.AppConfig.Instance.Set(s + ":sort", this.sort);
            NntpApp.nntp.AppConfig.Instance.SetBool(s + ":sortDown", this.sortDown);
        }

        public void TabSelected()
        {
            table.Focus();
        }

        private NntpApp.nntp.Filegroup GetSelectedThread()
        {
            return table.GetSelectedItem();
        }

        private void OpenThread()
        {
            NntpApp.nntp.server.ZalraDorUtil.OpenFilegroup(this, GetSelectedThread(), false, true);
        }


        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancels any background load and removes the static event subscription before the
                // controls are disposed.
                StopLoading();
                NntpApp.nntp.AppEvents.ClientUpdated -= this.myZalraDorUpdatedHandler;
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.table = new NntpApp.controls.TableFilegroup();
            this.navigationButtons = new NntpApp.controls.NavigationButton();
            this.labelPage = new System.Windows.Forms.Label();
            this.linkListPages = new NntpApp.controls.LinkListControl();
            this.threadCtxMenu = new NntpApp.forms.ThreadContextControl();
            this.threadButtonBar = new NntpApp.forms.ThreadButtonBar();
            this.SuspendLayout();
            // 
            // table
            // 
            this.table.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.table.BackColor = System.Drawing.SystemColors.Control;
            this.table.CanChangeSelection = true;
            this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.table.HeaderHeight = 18;
            this.table.ItemHeight = 16;
            this.table.Location = new System.Drawing.Point(0, 64);
            this.table.Name = "table";
            this.table.ScrollBarAlwaysVisible = false;
            this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.table.Size = new System.Drawing.Size(836, 384);
            this.table.TabIndex = 0;
            this.table.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SelectionChangedHandler(this.table_SelectionChanged);
            this.table.Search += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SearchHandler(this.table_Search);
            this.table.Sort += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SortEventHandler(this.table_Sort);
            this.table.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.ClickItemHandler(this.table_DoubleClickItem);
            // 
            // navigationButtons
            // 
            this.navigationButtons.Location = new System.Drawing.Point(4, 36);
            this.navigationButtons.Name = "navigationButtons";
            this.navigationButtons.Size = new System.Drawing.Size(152, 24);
            this.navigationButtons.TabIndex = 19;
            this.navigationButtons.Visible = false;
            // 
            // labelPage
            // 
            this.labelPage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelPage.Location = new System.Drawing.Point(160, 40);
            this.labelPage.Name = "labelPage";
            this.labelPage.Size = new System.Drawing.Size(40, 20);
            this.labelPage.TabIndex = 17;
            this.labelPage.Text = "Seite:";
            this.labelPage.Visible = false;
            // 
            // linkListPages
            // 
            this.linkListPages.ColorMouseOver = System.Drawing.Color.Red;
            this.linkListPages.ColorNormal = System.Drawing.Color.MediumBlue;
            this.linkListPages.ColorText = System.Drawing.Color.Black;
            this.linkListPages.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Underline);
            this.linkListPages.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.linkListPages.HSpace = 5;
            this.linkListPages.Location = new System.Drawing.Point(200, 40);
            this.linkListPages.Name = "linkListPages";
            this.linkListPages.Size = new System.Drawing.Size(268, 20);
            this.linkListPages.TabIndex = 16;
            this.linkListPages.Visible = false;
            // 
            // threadCtxMenu
            // 
            this.threadCtxMenu.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.threadCtxMenu.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.threadCtxMenu.Location = new System.Drawing.Point(40, 204);
            this.threadCtxMenu.Name = "threadCtxMenu";
            this.threadCtxMenu.Size = new System.Drawing.Size(128, 20);
            this.threadCtxMenu.TabIndex = 22;
            this.threadCtxMenu.Visible = false;
            // 
            // threadButtonBar
            // 
            this.threadButtonBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.threadButtonBar.Location = new System.Drawing.Point(0, 0);
            this.threadButtonBar.Name = "threadButtonBar";
            this.threadButtonBar.Size = new System.Drawing.Size(832, 36);
            this.threadButtonBar.TabIndex = 23;
            // 
            // NewsgroupThreadPanel
            // 
            this.Controls.Add(this.threadButtonBar);
            this.Controls.Add(this.threadCtxMenu);
            this.Controls.Add(this.navigationButtons);
            this.Controls.Add(this.labelPage);
            this.Controls.Add(this.linkListPages);
            this.Controls.Add(this.table);
            this.Name = "NewsgroupThreadPanel";
            this.Size = new System.Drawing.Size(836, 448);
            this.Load += new System.EventHandler(this.NewsgroupThreadPanel_Load);
            this.ResumeLayout(false);

        }
        #endregion

        private void table_DoubleClickItem(NntpApp.nntp.Filegroup fg, int index, string column)
        {
            NntpApp.nntp.AppCommandsWindows.Instance.FilegroupList_OnDoubleClick(this, fg, column);
        }

        /// <summary>
        /// Records the clicked column and direction, sorts the list in place and saves the choice
        /// for this group.
        /// </summary>
        private void table_Sort(List<NntpApp.nntp.Filegroup> list, string column, bool down)
        {
            sort = column;
            sortDown = down;
            Sort(list);
            SaveGroupSettings();
        }

        private void Sort(List<NntpApp.nntp.Filegroup> list)
        {
            NntpUtil.SortFilegroups(list, sort, sortDown);
        }

        private void PreviousClicked(object sender, EventArgs e)
        {
            if (currentPage > 1)
            {
                SwitchPage(currentPage - 1);
            }
        }

        private void NextClicked(object sender, EventArgs e)
        {
            if (currentPage < countPages)
            {
                SwitchPage(currentPage + 1);
            }
        }

        private void SwitchPage(object obj)
        {
            // Pages count back from the newest threads, so the start index is the total minus page
            // times PageSize. With 600 threads, page 1 gives 350, page 2 gives 100 and page 3
            // gives -150.
            int page = (int)obj;
            long i = numThreads - page * PageSize;
            LoadThreads("start", i, PageSize, page);
        }

        private void Reload()
        {
            // Re-requests the current page in "start" mode with the stored total.
            SwitchPage(currentPage);
        }

        private void ShowThreads()
        {
            // Sorts allThreads in place, and the same list instance becomes the table's items.
            List<NntpApp.nntp.Filegroup> list = allThreads;
            Sort(list);

            table.SetNoSelection();
            table.Items = list;
            table.ScrollTo(0);
            table.Refresh();
        }

        private List<NntpApp.nntp.Filegroup> GetSelectedThreads()
        {
            return table.GetSelectedItems();
        }

        private void ZalraDorUpdated(string newsgroup)
        {
            // Only updates for the group currently shown trigger a reload; LoadThreads moves the
            // work to the UI thread.
            if (this.newsgroup != null && this.newsgroup.Name == newsgroup)
            {
                Reload();
            }
        }

        private bool table_Search(NntpApp.nntp.Filegroup obj, string search)
        {
            // Only the title is lowercased here, so matching relies on the search text already
            // being lowercase.
            return obj.Title.ToLower().IndexOf(search) != -1;
        }

        private void table_SelectionChanged(List<NntpApp.nntp.Filegroup> selectedItems)
        {
            // The button bar always reflects the table's current selection.
            threadButtonBar.SetThreads(selectedItems);
        }

        private void NewsgroupThreadPanel_Load(object sender, EventArgs e)
        {
            // The Graphics from CreateGraphics is disposed once FixLayout has measured the
            // navigation controls.
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixLayout(g,
                    this.navigationButtons,
                    this.labelPage,
                    this.linkListPages
                    );
            }
        }
    }
}
