/*
 * Shows notification (watch) results in a sortable table, with a checkbox to switch between
 * new-only and all results and a combo box to narrow them to one watch. Results come either from
 * the constructor or from a background load over an RPC client. Each result list is cached per
 * mode, so switching the checkbox back reuses it. Every list shown goes through the same steps:
 * filter by the selected watch (on user changes), drop duplicates, then sort by the current column
 * and direction. The combo box gains one entry per distinct watch ID seen in any loaded list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.Collections;
using System.Text;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.nntp.config;
using NntpApp.nntp.server;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.watch {
	public class WatchResultsForm : UserControl, XTabControl.TabSelectedListener, IConfigTargetTab {

		/// <summary>
		/// Set to the most recently constructed instance and cleared again in Dispose, so it is
		/// null once that instance is disposed.
		/// </summary>
		public static WatchResultsForm Instance = null;

		// ---------------------------------------
		private static XResource resources = new XResource("Notification Result Tab");
		// ---------------------------------------

		private Watch WatchAll;
		/// <summary>
		/// Stays false until the constructor has set up the checkbox and combo box, so the change
		/// events fired during that setup do not start a reload.
		/// </summary>
		private bool listenEvents;
		/// <summary>
		/// Cached result lists, one per checkbox mode; null means that mode has not been loaded
		/// yet.
		/// </summary>
		private List<WatchResult> resultsNew;
		private List<WatchResult> resultsAll;
		private bool newResults;
		private TableWatchResult table;
		private CheckBox checkBoxOnlyNew;
		private ComboBox comboBoxFilter;
		private Label labelFilter;
		private ThreadContextControl threadCtxMenu;
		private LinkLabel linkLabelConfigure;
		private ThreadButtonBar threadButtonBar;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Current sort column key and direction, shared by the initial display, UpdateResults and
		/// table header clicks.
		/// </summary>
		private string sort = "date";
		private bool sortDown = true;
		/// <summary>
		/// Watch IDs already added to the filter combo box, so each watch appears there once even
		/// when it shows up in both cached lists.
		/// </summary>
		Set<long> categoryWatchIDs = new Set<long>();

		public WatchResultsForm(List<WatchResult> watchResults, bool newResults) {
			this.newResults = newResults;
			InitializeComponent();
			InitTable();

			WatchAll = new Watch();
			WatchAll.Name = resources.GetString("all");
			comboBoxFilter.Items.Add(WatchAll);
			comboBoxFilter.SelectedItem = WatchAll;

			if (newResults) {
				this.resultsNew = watchResults;
			} else {
				this.resultsAll = watchResults;
			}
			// Setting Checked here fires CheckedChanged, but listenEvents is still false, so no
			// load is started.
			checkBoxOnlyNew.Checked = newResults;
			table.SetSort(sort, sortDown);

			// With no results passed in, loading runs on a worker thread and the table is filled
			// later through Invoke.
			if (watchResults == null) {
				ThreadUtil.StartThread("WatchResults", LoadAndShowResults);
			} else {
				ShowResults(watchResults);
                InitQueries(watchResults);
            }

			listenEvents = true;
			Instance = this;

			// Context Menu auf Tabelle
			threadCtxMenu.SetSelectionSource(delegate() {
				return GetSelectedThreads();
			});
			table.ContextMenuStrip = this.threadCtxMenu.ctxMenu;

			WinUtil.Translate(resources, checkBoxOnlyNew, labelFilter, linkLabelConfigure);
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// Runs on a worker thread. The IsDisposed check skips the UI update if the control was
		/// closed while loading. The actual table update is marshalled to the UI thread with
		/// Invoke.
		/// </summary>
		private void LoadAndShowResults() {
			WinUtil.SetBusy(this, true);
			try {
				List<WatchResult> results = LoadResults(newResults);
				if (!IsDisposed) {
					Invoke(new ShowResultsDlg(ShowResults), new object[] { results });
				}
			} catch (Exception x) {
				AppLog.Log(x);
			} finally {
				WinUtil.SetBusy(this, false);
			}
		}

        private delegate void ShowResultsDlg(List<WatchResult> watchResults);
		/// <summary>
		/// Shows a list without applying the combo box filter, which fits the constructor path
		/// where the "all" entry is selected.
		/// </summary>
		private void ShowResults(List<WatchResult> watchResults) {
            if (IsDisposed) return;

			if (watchResults == null) return;
            // RemoveDuplicates returns a new list, so the Sort that follows does not reorder the
            // list passed in.
            watchResults = RemoveDuplicates(watchResults);
			watchResults = Sort(watchResults, sort, sortDown);
			table.Items = watchResults;
			table.Refresh();
		}

		// ---------------------------------------------------------
		// Tabelle
		// ---------------------------------------------------------

		private void InitTable() {
			Table<WatchResult>.Column c;
			// The key given to each column is the same string that Sort and table_Sort receive.
			// Status and info are not sortable, so only the other six keys reach Sort.
			c = table.AddColumn("status", "", 20);
				c.MaxWidth = 20;
				c.CanSort = false;
				c.AddImage(colStatus, 20);

			c = table.AddColumn("date", "Date", 70);
				c.AddText(colThreadDate);
			c = table.AddColumn("search", "Suche", 75);
				c.AddText(colSearch);
			c = table.AddColumn("size", "Size", 55);
				c.AddTextStyle(colThreadSize);
			c = table.AddColumn("count", "Files", 50);
				c.AddText(colThreadCount);
			c = table.AddColumn("newsgroup", "Newsgroup", 100);
				c.AddTextStyle(colThreadNewsgroup);
			c = table.AddColumn("info", "", 16);
				c.AddImage(colInfo, 16);
				c.CanResize = false;
				c.CanSort = false;
			c = table.AddColumn("title", "Title", 800);
				c.AddTextStyle(colThreadTitle);

			table.Localize(resources);
			table.LoadConfig("WatchResultsForm");
		}

		// ----------------------

		private Image colStatus(WatchResult wr) {
			XImage icon = NntpUtil.GetThreadIcon(wr.Thread, true, false);
			return Images.Get(icon);
		}

		private string colSearch(WatchResult wr) {
			return wr.Watch.QueryStr;
		}

		private string colThreadDate(WatchResult wr) {
			return NntpUtil.FormatDate(wr.Thread.LastDate);
		}

		private XTextStyle colThreadTitle(WatchResult wr) {
			return NntpUtil.GetThreadTitle(wr.Thread);
		}

		private string colThreadCount(WatchResult wr) {
			return wr.Thread.CountFiles.ToString();
		}

		private XTextStyle colThreadNewsgroup(WatchResult wr) {
			return FormatNewsgroup(wr.Thread.Newsgroup);
		}

		private XTextStyle colThreadSize(WatchResult wr) {
			return NntpUtil.FormatSizeStyle(wr.Thread.Size);
		}

		private Image colInfo(WatchResult wr) {
			// Only threads flagged as Nfo get an icon; the null returned otherwise leaves the cell
			// empty.
			if (wr.Thread.IsNfo) {
				return Images.InfoSmall;
			} else {
				return null;
			}
		}

		private XTextStyle FormatNewsgroup(string groupname) {
			return new XTextStyle(groupname) { Shorten = TextShortenAlgorithm.Path };
		}

		// ------------------------------------

		private List<WatchResult> LoadResults(bool newResults) {
			if (newResults && resultsNew != null) {
				return resultsNew;
			}
			if (!newResults && resultsAll != null) {
				return resultsAll;
			}

			try {
                List<WatchResult> results = new List<WatchResult>();
				using (RpcClient c = new RpcClient()) {
					results = c.WatchResults(newResults, newResults);
				}

                if (newResults) {
					resultsNew = results;
				} else {
					resultsAll = results;
				}

                if (!IsDisposed) {
                    // This method is also called from the worker thread in LoadAndShowResults, so
                    // combo box changes must go through Invoke there. Calls from UpdateResults are
                    // already on the UI thread.
                    if (InvokeRequired) {
                        Invoke(new InitQueriesDlg(InitQueries), new object[] { results });
                    }
                    else {
                        InitQueries(results);
                    }
                }

				return results;
			} catch (Exception x) {
				ZalraDorUtil.Error(this, x);
				return new List<WatchResult>();
			}
		}

        private delegate void InitQueriesDlg(List<NntpApp.nntp.watch.WatchResult> watchResults);
        /// <summary>
        /// Set.Add returns true only for a watch ID not seen before, so a second result for the
        /// same watch adds nothing to the combo box.
        /// </summary>
        private void InitQueries(List<NntpApp.nntp.watch.WatchResult> watchResults) {
            if (watchResults == null) return;
            foreach (NntpApp.nntp.watch.WatchResult wr in watchResults) {
                if (categoryWatchIDs.Add(wr.Watch.WatchID)) {
                    comboBoxFilter.Items.Add(wr.Watch);
                }
            }
        }

		// ---------------------------------------------------------
		// Windows Designer
		// ---------------------------------------------------------

		/// <summary> Releases the component's resources.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Clears the static reference so it does not keep pointing at a disposed control.
				Instance = null;
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			table = new TableWatchResult();
			checkBoxOnlyNew = new CheckBox();
			comboBoxFilter = new ComboBox();
			labelFilter = new Label();
			threadCtxMenu = new ThreadContextControl();
			linkLabelConfigure = new LinkLabel();
			threadButtonBar = new ThreadButtonBar();
			SuspendLayout();
			// 
			// table
			// 
			table.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
			table.BackColor = SystemColors.Control;
			table.CanChangeSelection = true;
			table.Font = new Font("Microsoft Sans Serif", 8.25f);
			table.HeaderHeight = 18;
			table.ItemHeight = 16;
			table.Location = new Point(8, 78);
			table.Name = "table";
			table.ScrollBarAlwaysVisible = false;
			table.SelectionMode = SelectionMode.MultiExtended;
			table.Size = new Size(708, 266);
			table.TabIndex = 0;
			table.SelectionChanged += new Table<WatchResult>.SelectionChangedHandler(table_SelectionChanged);
			table.Sort += new Table<WatchResult>.SortEventHandler(table_Sort);
			table.DoubleClickItem += new Table<WatchResult>.ClickItemHandler(table_DoubleClickItem);
			// 
			// checkBoxOnlyNew
			// 
			checkBoxOnlyNew.FlatStyle = FlatStyle.System;
			checkBoxOnlyNew.ImeMode = ImeMode.NoControl;
			checkBoxOnlyNew.Location = new Point(16, 8);
			checkBoxOnlyNew.Name = "checkBoxOnlyNew";
			checkBoxOnlyNew.Size = new Size(188, 24);
			checkBoxOnlyNew.TabIndex = 1;
			checkBoxOnlyNew.Text = "Nur neue Ergebnisse";
			checkBoxOnlyNew.CheckedChanged += new EventHandler(checkBoxOnlyNew_CheckedChanged);
			// 
			// comboBoxFilter
			// 
			comboBoxFilter.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBoxFilter.Location = new Point(308, 8);
			comboBoxFilter.Name = "comboBoxFilter";
			comboBoxFilter.Size = new Size(144, 21);
			comboBoxFilter.TabIndex = 2;
			comboBoxFilter.SelectedIndexChanged += new EventHandler(comboBoxFilter_SelectedIndexChanged);
			// 
			// labelFilter
			// 
			labelFilter.ImeMode = ImeMode.NoControl;
			labelFilter.Location = new Point(188, 8);
			labelFilter.Name = "labelFilter";
			labelFilter.Size = new Size(116, 23);
			labelFilter.TabIndex = 3;
			labelFilter.Text = "Suchabfrage:";
			labelFilter.TextAlign = ContentAlignment.MiddleRight;
			// 
			// threadCtxMenu
			// 
			threadCtxMenu.BackColor = Color.FromArgb(240, 240, 240);
			threadCtxMenu.ForeColor = Color.FromArgb(0, 0, 0);
			threadCtxMenu.Location = new Point(40, 136);
			threadCtxMenu.Name = "threadCtxMenu";
			threadCtxMenu.Size = new Size(128, 20);
			threadCtxMenu.TabIndex = 20;
			threadCtxMenu.Visible = false;
			// 
			// linkLabelConfigure
			// 
			linkLabelConfigure.ImeMode = ImeMode.NoControl;
			linkLabelConfigure.LinkArea = new LinkArea(0, 21);
			linkLabelConfigure.LinkColor = Color.DarkBlue;
			linkLabelConfigure.Location = new Point(496, 12);
			linkLabelConfigure.Name = "linkLabelConfigure";
			linkLabelConfigure.Size = new Size(192, 24);
			linkLabelConfigure.TabIndex = 21;
			linkLabelConfigure.TabStop = true;
			linkLabelConfigure.Text = "Edit Notifications";
			linkLabelConfigure.UseCompatibleTextRendering = true;
			linkLabelConfigure.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabelConfigure_LinkClicked);
			// 
			// threadButtonBar
			// 
			threadButtonBar.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
			threadButtonBar.Location = new Point(12, 40);
			threadButtonBar.Name = "threadButtonBar";
			threadButtonBar.Size = new Size(704, 32);
			threadButtonBar.TabIndex = 22;
			// 
			// WatchResultsForm
			// 
			Controls.Add(threadButtonBar);
			Controls.Add(linkLabelConfigure);
			Controls.Add(threadCtxMenu);
			Controls.Add(comboBoxFilter);
			Controls.Add(labelFilter);
			Controls.Add(checkBoxOnlyNew);
			Controls.Add(table);
			ImeMode = ImeMode.NoControl;
			Name = "WatchResultsForm";
			Size = new Size(724, 352);
			Load += new EventHandler(WatchResultsForm_Load);
			ResumeLayout(false);
		}


		// ---------------------------------------------------------
		// Events
		// ---------------------------------------------------------

		private void WatchResultsForm_Closed(object sender, EventArgs e) {
			Dispose();
		}

		private void checkBoxOnlyNew_CheckedChanged(object sender, EventArgs e) {
			if (listenEvents) {
				UpdateResults();
			}
		}

		private void comboBoxFilter_SelectedIndexChanged(object sender, EventArgs e) {
			if (listenEvents) {
				UpdateResults();
			}
		}

		// --------------------------------------

		private void UpdateResults() {
			// Runs on the UI thread and may block there while LoadResults fetches an uncached
			// mode. Selection, focus and scroll position are reset because the row set has
			// changed.
			bool newResults = checkBoxOnlyNew.Checked;
			List<WatchResult> results = LoadResults(newResults);

			Watch selectedFilter = (Watch)comboBoxFilter.SelectedItem;
			results = FilterResults(results, selectedFilter);
            results = RemoveDuplicates(results);
            results = Sort(results, sort, sortDown);

			table.Items = results;
			table.SetNoSelection();
			table.SetNoFocus();
			table.ScrollTo(0);
			table.Refresh();
		}

        /// <summary>
        /// Keeps the first result for each pair of thread title and file count. For example, two
        /// results for the title "X" with 3 files (possibly from different watches) become one row,
        /// while "X" with 4 files stays a separate row.
        /// </summary>
        private List<WatchResult> RemoveDuplicates(List<WatchResult> list) {
            List<WatchResult> rv = new List<WatchResult>();
            Set<string> set = new Set<string>();
            foreach (WatchResult wr in list) {
                if (set.Add(wr.Thread.Title+"/"+wr.Thread.CountFiles)) {
                    rv.Add(wr);
                }
            }
            return rv;
        }

		private List<WatchResult> FilterResults(List<WatchResult> watchResults, Watch watch) {
			// alle anzeigen
			if (watch == WatchAll) {
				return watchResults;
			}

			// Watch filtern
			List<WatchResult> rv = new List<WatchResult>();
			foreach (WatchResult wr in watchResults) {
				if (wr.Watch.WatchID == watch.WatchID) {
					rv.Add(wr);
				}
			}
			return rv;
		}

		// --------------------------------------

		private List<WatchResult> Sort(List<WatchResult> list, string sort, bool down) {
			if (sort == "search") {
				list.Sort (new SortSearch());
			}
			if (sort == "date") {
				list.Sort (new SortDelegate (new nntp.Filegroup.SortLastDate()));
			}
			if (sort == "size") {
				list.Sort (new SortDelegate (new nntp.Filegroup.SortSize()));
			}
			if (sort == "count") {
				list.Sort (new SortDelegate (new nntp.Filegroup.SortCount()));
			}
			if (sort == "newsgroup") {
				list.Sort (new SortDelegate (new nntp.Filegroup.SortNewsgroup()));
			}
			if (sort == "title") {
				list.Sort (new SortDelegate (new nntp.Filegroup.SortTitle()));
			}
			// Default
			if (sort == "date" || sort == "count" || sort == "size") {
				down = !down;
			}
			if (!down) {
				list.Reverse();
			}
			return list;
		}

		/// <summary>
		/// Adapts a Filegroup comparer to WatchResult by comparing the Thread of each result.
		/// </summary>
		private class SortDelegate : IComparer<WatchResult> {
			private IComparer<nntp.Filegroup> threadComparer;

			public SortDelegate(IComparer<nntp.Filegroup> threadComparer) {
				this.threadComparer = threadComparer;
			}

			public int Compare(WatchResult x, WatchResult y) {
				return this.threadComparer.Compare(x.Thread, y.Thread);
			}
		}

		/// <summary>
		/// Orders by query string, with the thread title as the second key.
		/// </summary>
		private class SortSearch : DelegateComparer<WatchResult> {
			public override IComparable Get(WatchResult wr) {
				return wr.Watch.QueryStr;
			}

			public override IComparable Get2(WatchResult wr) {
				return wr.Thread.Title;
			}
		}

		/// <summary>
		/// Stores the column and direction so later reloads keep them, then sorts the list the
		/// table passes in, in place.
		/// </summary>
		private void table_Sort(List<WatchResult> list, string column, bool down) {
			this.sort = column;
			this.sortDown = down;
			Sort(list, column, down);
		}

		private Filegroup GetThread() {
			WatchResult wr = table.GetSelectedItem();
			if (wr == null) return null;
			return wr.Thread;
		}

		private List<Filegroup> GetSelectedThreads() {
			List<Filegroup> list = new List<Filegroup>();
			foreach (WatchResult wr in table.GetSelectedItems()) {
				list.Add(wr.Thread);
			}
			return list;
		}


		private void table_DoubleClickItem(WatchResult result, int index, string column) {
			if (result == null) return;
			// A double-click on the info cell of an Nfo thread opens the text view; any other cell
			// opens the overview.
			if ((column == "info") && (result.Thread.IsNfo)) {
				ZalraDorUtil.OpenFilegroup(this, result.Thread, FilegroupView.Text, false, true);
			}
			else {
				ZalraDorUtil.OpenFilegroup(this, result.Thread, FilegroupView.Overview, false, true);
			}
		}

		public void TabSelected() {
			table.Focus();
		}

		public ConfigTarget GetConfigTarget() {
			return ConfigTarget.Watch;
		}

		private void linkLabelConfigure_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			AppCommandsWindows.Instance.OpenWatchConfig();
		}

		/// <summary>
		/// Passes the threads behind the selected rows to the button bar, which updates on every
		/// selection change.
		/// </summary>
		private void table_SelectionChanged(List<WatchResult> selectedItems) {
			List<Filegroup> list = new List<Filegroup>();
			foreach (WatchResult result in selectedItems) {
				list.Add(result.Thread);
			}
			this.threadButtonBar.SetThreads(list);
		}

		private void WatchResultsForm_Load(object sender, EventArgs e) {
			using(Graphics g=CreateGraphics()){
				WinUtil.FixLayout(g, this.checkBoxOnlyNew, 20, this.labelFilter, 5, this.comboBoxFilter, 30, this.linkLabelConfigure);
			}
		}

	}
}
