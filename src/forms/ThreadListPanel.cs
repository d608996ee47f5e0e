/*
 * Lists the file groups of one newsgroup in a sortable, filterable table, with context-menu
 * actions and toolbar buttons for downloading headers. ShowThreads switches the group: it resets
 * the search and the table, restores per-group settings from AppConfig, then calls FillThreads.
 * FillThreads rebuilds the rows from the spool's group summary, applying the search, "only new"
 * and "only files" filters, and Sort orders them. Selecting a row marks it seen and analyses its
 * articles into threadInfo, which the context menu and double-click use to decide which actions
 * apply. Header-download state arrives through AppEvents and updateButtons, and the button changes
 * are applied on the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using NntpApp.nntp;
using NntpApp.task;
using NntpApp.controls;
using NntpApp.util;
using NntpApp.nntp.newzbin;

namespace NntpApp.forms {
	/// <summary>
	/// TabSelected comes from XTabControl.TabSelectedListener and moves focus to the search box
	/// when this panel's tab is shown.
	/// </summary>
	public class ThreadListPanel : UserControl, XTabControl.TabSelectedListener {
		/// <summary>
		/// Handlers receive the group name and the selected file group; on a group change the file
		/// group argument is null.
		/// </summary>
		public event ThreadSelectedHandler ThreadSelected {
			add { threadSelectedHandlers += value; }
			remove { threadSelectedHandlers -= value; }
		}
		/// <summary>
		/// Analysis of the articles of the first selected row. It is null until a row is selected
		/// and is reset on a group change; while it is null, the context menu and double-click do
		/// nothing.
		/// </summary>
		ThreadAnalyser threadInfo;
		/// <summary>
		/// Column key used by Sort: "date", "size", "count", "title" or "status", as named in
		/// InitTable.
		/// </summary>
		string sort;
		bool sortDown;
		/// <summary>
		/// Message IDs that passed the "not seen" test during a fill since newThreads was last
		/// cleared. Selecting a row marks it Seen, and this set keeps such rows visible under "only
		/// new" until FillThreads(true) or miMarkRead_Click clears it.
		/// </summary>
		Map<string, bool> newThreads = new Map<string, bool>();
		DelayedTask updateButtons;

		string groupName;
		XToolbarItem bMoreHeaders;
		XToolbarItem bAllHeaders;
		XToolbarItem bCancelHeaders;
		XToolbarItem bPost;

		string strUpdated;
		string strSeen;
		string strWatched;
		string strIgnored;
		string strNew;
		string strFinished;
		string strWaiting;

		ThreadSelectedHandler threadSelectedHandlers;

		/// <summary>
		/// Static, so every panel shares one resource set for column headers, status texts and menu
		/// labels.
		/// </summary>
		static XResource resources = new XResource("Articles Tab: Filegroups");

		/// <summary>
		/// Kept in a field so Dispose can unsubscribe the same delegate it subscribed.
		/// </summary>
		HeaderDownloadChangedHandler myHeaderDownloadChanged;

		#region UI objects
		private System.ComponentModel.Container components = null;
		private NntpApp.controls.TableFilegroup table;
		private System.Windows.Forms.CheckBox chkOnlyNew;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.MenuItem miDownloadAll;
		private System.Windows.Forms.MenuItem miViewDiscussion;
		private System.Windows.Forms.MenuItem miSlideshow;
		private System.Windows.Forms.MenuItem miDownloadSingle;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem miMarkRead;
		private System.Windows.Forms.MenuItem miCreateNzb;
		private System.Windows.Forms.MenuItem miWatchThread;
		private System.Windows.Forms.MenuItem miIgnoreThread;
		private System.Windows.Forms.MenuItem miNewTab;
		private System.Windows.Forms.TextBox find;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox chkOnlyFiles;
		private System.Windows.Forms.SaveFileDialog saveNzb;
		private CloseButton resetSearchButton;
		private XToolbar toolbar;
		private System.Windows.Forms.MenuItem miClearSeen;
		#endregion

		public ThreadListPanel() {
			InitializeComponent();
			InitTable();
			InitToolbar();

			AppEvents.ThreadUpdated += new ThreadUpdatedHandler(AppEvents_ThreadUpdated);

			// These override the designer defaults. The CheckedChanged handlers they raise do
			// nothing useful yet, because groupName is still null and SaveGroupSettings returns
			// early.
			chkOnlyNew.Checked = false;
			chkOnlyFiles.Checked = true;

			myHeaderDownloadChanged = new HeaderDownloadChangedHandler(onHeaderDownloadChanged);
			AppEvents.HeaderDownloadChanged += myHeaderDownloadChanged;

			// With groupName null this first call leaves the header buttons disabled, as
			// InitToolbar set them.
			updateButtons = new DelayedTask(300, new System.Threading.ThreadStart(_onHeaderDownloadChanged));
			onHeaderDownloadChanged();

			// Cached once, because getStatus runs for every painted row and twice per comparison
			// when sorting by status.
			strFinished = resources["status_finished"];
			strNew = resources["status_new"];
			strIgnored = resources["status_ignored"];
			strWatched = resources["status_watched"];
			strSeen = resources["status_seen"];
			strUpdated = resources["status_updated"];
			strWaiting = resources["status_waiting"];

			// Localize
			WinUtil.Translate(resources, new Control[] { chkOnlyFiles, chkOnlyNew, label1 }); 
			WinUtil.Translate(resources, miDownloadAll, "miDownloadAll");
			WinUtil.Translate(resources, miDownloadSingle, "miDownloadSingle");
			WinUtil.Translate(resources, miOpen, "miOpen");
			WinUtil.Translate(resources, miViewDiscussion, "miViewDiscussion");
			WinUtil.Translate(resources, miSlideshow, "miSlideshow");
			WinUtil.Translate(resources, miNewTab, "miNewTab");
			WinUtil.Translate(resources, miCreateNzb, "miCreateNzb");
			WinUtil.Translate(resources, miWatchThread, "miWatchThread");
			WinUtil.Translate(resources, miIgnoreThread, "miIgnoreThread");
			WinUtil.Translate(resources, miClearSeen, "miClearSeen");
			WinUtil.Translate(resources, miMarkRead, "miMarkRead");
			WinUtil.InitColors(this);
		}

		#region Construction
		/// <summary>
		/// The three header buttons start disabled and are only enabled once SetHeaderButton sees
		/// an Idle state for a group.
		/// </summary>
		void InitToolbar() {
			bMoreHeaders = toolbar.AddItem(resources["buttonHeaders"], Images.ScrollRefresh, new System.EventHandler(this.buttonHeaders_Click));
			bMoreHeaders.Enabled = false;
			bAllHeaders = toolbar.AddItem(resources["buttonAllHeaders"], Images.Scroll, new System.EventHandler(this.buttonAllHeaders_Click));
			bAllHeaders.Enabled = false;
			bCancelHeaders = toolbar.AddItem(resources["button_cancel"], Images.Delete, new System.EventHandler(this.buttonCancelHeaders_Click));
			bCancelHeaders.Enabled = false;
			bPost = toolbar.AddItem(resources["buttonPost"], Images.Notebook, new System.EventHandler(this.buttonPost_Click));
			bPost.BeginGroup = true;
			GraphicsUtil.InitDefaultToolbar(toolbar);
			toolbar.MarginLeft = 5;
		}

		/// <summary>
		/// The column keys given here are the strings Sort and table_Sort compare against.
		/// </summary>
		void InitTable() {
			Table<Filegroup>.Column c;

			c = table.AddColumn("icon", "", 20);
			c.AddImage(new Table<Filegroup>.GetImage(GetIcon), 20);
			
			c = table.AddColumn("date", "Date", 70);
			c.AddText(new Table<Filegroup>.GetText(getDate));

			c = table.AddColumn("size", "Size", 55);
			c.AddTextStyle(new Table<Filegroup>.GetTextStyle(getSize));
			
			c = table.AddColumn("count", "Num.", 30);
			c.AddTextStyle(new Table<Filegroup>.GetTextStyle(getCount));

			c = table.AddColumn("status", "State", 65);
			c.AddTextStyle(new Table<Filegroup>.GetTextStyle(getStatus));

			c = table.AddColumn("title", "Title", 300);
			c.AddTextStyle(new Table<Filegroup>.GetTextStyle(getTitle));

			// Default is newest first. LoadGroupSettings replaces it when the group has a stored
			// sort.
			sort = "date";
			sortDown = true;
			table.SetSort(sort, sortDown);
			table.Localize(resources);
			table.LoadConfig("ThreadListPanel");
		}
		#endregion

		#region UI Handler
		Image GetIcon(Filegroup fg) {
			return Images.Get(NntpUtil.GetThreadIcon(fg, false, true));
		}

		/// <summary>
		/// Seen, Watched and Ignored titles get their own colours; other states keep the table's
		/// default colour.
		/// </summary>
		XTextStyle getTitle(Filegroup thread) {
			XTextStyle ts = new XTextStyle(thread.NiceTitle);
			ViewState s = thread.GetState();
			switch (s) {
				case ViewState.Seen:
					ts.Color = XColor.DimGray;
					break;
				case ViewState.Watched:
					ts.Color = XColor.DarkBlue;
					break;
				case ViewState.Ignored:
					ts.Color = XColor.DarkRed;
					break;
			}
			return ts;
		}

		XTextStyle getCount(Filegroup fg) {
			int n = fg.CountFiles;
			XTextStyle ts = new XTextStyle(n.ToString());
			ts.Align = HorzAlign.Center;
			// Groups with zero or one file are dimmed.
			if (n<=1)
				ts.Color = XColor.DimGray;
			return ts;
		}

		XTextStyle getSize(Filegroup fg) {
			return NntpUtil.FormatSizeStyle(fg.Size);
		}

		/// <summary>
		/// An entry in DownloadProgress takes precedence over the view state. SortIndex sets the
		/// ascending status order: Watched -100, Finished 100, active downloads 200–300, Waiting
		/// 300, New 400, Updated 500, Seen 600, Ignored 1000.
		/// </summary>
		XTextStyle getStatus(Filegroup fg) {
			XTextStyle ts = new XTextStyle();
			DownloadProgress.ProgressEntry p = DownloadProgress.GetEntry(fg.MessageID);
			if (p==null) {
				ViewState s = fg.GetState();
				if (s == ViewState.Updated) {
					ts.Text = strUpdated;
					ts.SortIndex = 500;
				}
				else if (s == ViewState.Seen) {
					ts.Text = strSeen;
					ts.SortIndex = 600;
				}
				else if (s == ViewState.Watched) {
					ts.Text = strWatched;
					ts.SortIndex = -100;
				}
				else if (s == ViewState.Ignored) {
					ts.Text = strIgnored;
					ts.SortIndex = 1000;
				}
				else {
					ts.Text = strNew;
					ts.SortIndex = 400;
				}
			}
			else {
				if (p.IsFinished) {
					ts.Text = strFinished;
					ts.SortIndex = 100;
				}
				else if (!p.IsActive || p.Percent < 0) {
					ts.Text = strWaiting;
					ts.SortIndex = 300;
				}
				else {
					ts.Text = p.Percent + "%";
					// Fuller downloads sort earlier: 75% gives 200 + 25 = 225 and 10% gives 290,
					// while 0% gives 300, the same as Waiting.
					ts.SortIndex = 200 + (100-p.Percent);
				}
			}
			return ts;
		}

		string getDate(Filegroup fg) {
			return NntpUtil.FormatDate(fg.LastDate);
		}

		#endregion

		#region public: Load new Articles and Threads
		/// <summary>
		/// A null group, or the group already shown, is ignored. The rest runs on the UI thread
		/// without waiting for it.
		/// </summary>
		public void ShowThreads(Newsgroup group) {
			if (group==null)
				return;
			if (groupName!=null && groupName==group.Name)
				return;
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate() {
				SpoolMaintenance.CheckUpdate(group.Name, false);
				onHeaderDownloadChanged();
				// groupName must be set before LoadGroupSettings and FillThreads, which both read
				// it. Clearing find.Text on the next lines can raise find_TextChanged, which also
				// refills the table for the new group.
				groupName = group.Name;
				find.Enabled = true;
				find.Text = "";
				table.Items = new List<Filegroup>();
				table.ScrollTo(0);
				threadInfo = null;
				// With no stored settings, "only new" is turned off and "only files" follows the
				// AllBinaries filter for this group. Because LoadGroupSettings has re-enabled
				// saving by then, these checkbox changes are written back through their
				// CheckedChanged handlers.
				if (!LoadGroupSettings()) {
					chkOnlyNew.Checked = false;
					chkOnlyFiles.Checked = NewsgroupFilter.AllBinaries.Filter(group, true);
				}
				FillThreads(true);
				if (threadSelectedHandlers!=null)
					threadSelectedHandlers(group.Name, null);
			});
		}
		#endregion

		#region public: Clear
		/// <summary>
		/// groupName becomes empty rather than null; FillThreads treats empty as "no group".
		/// </summary>
		public void Clear() {
			groupName = "";
			table.Items.Clear();
			table.ItemsUpdated();
		}
		#endregion

		#region Filter Threads
		/// <summary>
		/// changedGroup true clears newThreads and drops the selection; false keeps the previous
		/// selection when that item is still listed.
		/// </summary>
		public void FillThreads(bool changedGroup) {
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate() {
				if (StringUtil.IsEmpty(groupName))
					return;

				// Build Search
				StringSearch search = null;
				// The search is lowercased before parsing. While a search is active the "only new"
				// filter is ignored.
				string searchWord = find.Text.ToLower();
				if (StringUtil.IsNotEmpty(searchWord))
					search = StringSearch.Parse(searchWord);

				// Group
				Filegroup old = table.GetSelectedItem();
				GroupSummary group = SpoolFile.Instance.LoadGroupSummary(groupName, false);

				// Refill
				table.SuspendLayout();
				table.Items.Clear();
				List<Filegroup> all = group.Threads;
				if (changedGroup) {
					newThreads.Clear();
				}
				bool onlyNew = chkOnlyNew.Checked;
				bool filterFiles = chkOnlyFiles.Checked;

				if (search!=null)
					onlyNew = false;

				// Example under "only new": a Seen group with no download entry that is not in
				// newThreads is left out. A Neutral group is accepted and recorded, so it stays
				// after being marked seen. An Ignored group is always left out, even if recorded.
				// Without "only new", every group matching the search and the file filter is
				// listed.
				foreach (Filegroup fg in all) {
					if (search==null || search.Search(fg.Title)) {
						ViewState s = fg.GetState();
						bool accept = s != ViewState.Seen;
						if (!accept) {
							if (DownloadProgress.GetEntry(fg.MessageID)!=null)
								accept = true;
						}
						if (!accept && newThreads.ContainsKey(fg.MessageID))
							accept = true;
						else if (accept && !newThreads.ContainsKey(fg.MessageID))
							newThreads[fg.MessageID] = true;
						if (s==ViewState.Ignored)
							accept = false;

						if (!onlyNew || accept) {
							if (!filterFiles || IsThreadFiles(fg))
								table.Items.Add(fg);
						}
					}
				}
				// Items were rebuilt in the summary's order, so they must be sorted again.
				Sort();
				if (changedGroup) {
					table.SetNoFocus();
					table.SetNoSelection();
				}
				else {
					int index = -1;
					if (old!=null)
						index = table.Items.IndexOf(old);
					// IndexOf returns -1 when the old item is no longer listed, which leaves
					// nothing selected.
					table.SetSelectedIndex(index);
				}
				table.ResumeLayout();
				table.Refresh();
			});
		}

		/// <summary>
		/// A group counts as files only if it has at least one file and its Size is at least
		/// 1000000.
		/// </summary>
		bool IsThreadFiles(Filegroup thread) {
			if (thread.CountFiles==0)
				return false;
			return thread.Size >= 1000000;
		}
		#endregion

		#region Designer-generated Code
		/// <summary>
		/// The ThreadUpdated removal uses a new delegate, which still matches because C# delegates
		/// compare by target and method.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				AppEvents.HeaderDownloadChanged -= myHeaderDownloadChanged;
				AppEvents.ThreadUpdated -= new ThreadUpdatedHandler(AppEvents_ThreadUpdated);
				if (components!=null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The German texts and chkOnlyNew's checked default set here are replaced by the
		/// constructor through WinUtil.Translate and explicit assignments.
		/// </summary>
		private void InitializeComponent() {
			this.chkOnlyNew = new System.Windows.Forms.CheckBox();
			this.table = new NntpApp.controls.TableFilegroup();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.miDownloadAll = new System.Windows.Forms.MenuItem();
			this.miDownloadSingle = new System.Windows.Forms.MenuItem();
			this.miOpen = new System.Windows.Forms.MenuItem();
			this.miViewDiscussion = new System.Windows.Forms.MenuItem();
			this.miSlideshow = new System.Windows.Forms.MenuItem();
			this.miNewTab = new System.Windows.Forms.MenuItem();
			this.miCreateNzb = new System.Windows.Forms.MenuItem();
			this.miWatchThread = new System.Windows.Forms.MenuItem();
			this.miIgnoreThread = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miClearSeen = new System.Windows.Forms.MenuItem();
			this.miMarkRead = new System.Windows.Forms.MenuItem();
			this.saveNzb = new System.Windows.Forms.SaveFileDialog();
			this.find = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.chkOnlyFiles = new System.Windows.Forms.CheckBox();
			this.resetSearchButton = new NntpApp.controls.CloseButton();
			this.toolbar = new NntpApp.controls.XToolbar();
			this.SuspendLayout();
			// 
			// chkOnlyNew
			// 
			this.chkOnlyNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkOnlyNew.Checked = true;
			this.chkOnlyNew.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOnlyNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkOnlyNew.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkOnlyNew.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkOnlyNew.Location = new System.Drawing.Point(572, 6);
			this.chkOnlyNew.Name = "chkOnlyNew";
			this.chkOnlyNew.Size = new System.Drawing.Size(88, 24);
			this.chkOnlyNew.TabIndex = 9;
			this.chkOnlyNew.Text = "Nur neue";
			this.chkOnlyNew.CheckedChanged += new System.EventHandler(this.chkOnlyNew_CheckedChanged);
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.CanChangeSelection = true;
			this.table.ContextMenu = this.contextMenu;
			this.table.Font = new System.Drawing.Font("Arial", 8.25F);
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(0, 33);
			this.table.Name = "table";
			this.table.ScrollBarAlwaysVisible = true;
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.table.Size = new System.Drawing.Size(848, 279);
			this.table.TabIndex = 4;
			this.table.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SelectionChangedHandler(this.table_SelectionChanged);
			this.table.Sort += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SortEventHandler(this.table_Sort);
			this.table.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.ClickItemHandler(this.table_DoubleClickItem);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miDownloadAll,
																						this.miDownloadSingle,
																						this.miOpen,
																						this.miViewDiscussion,
																						this.miSlideshow,
																						this.miNewTab,
																						this.miCreateNzb,
																						this.miWatchThread,
																						this.miIgnoreThread,
																						this.menuItem1,
																						this.miClearSeen,
																						this.miMarkRead});
			this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
			// 
			// miDownloadAll
			// 
			this.miDownloadAll.Index = 0;
			this.miDownloadAll.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.miDownloadAll.Text = "Alle Downloaden";
			this.miDownloadAll.Click += new System.EventHandler(this.miDownloadAll_Click);
			// 
			// miDownloadSingle
			// 
			this.miDownloadSingle.Index = 1;
			this.miDownloadSingle.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
			this.miDownloadSingle.Text = "Downloaden";
			this.miDownloadSingle.Click += new System.EventHandler(this.miDownloadSingle_Click);
			// 
			// miOpen
			// 
			this.miOpen.Index = 2;
			this.miOpen.Text = "Datei öffnen";
			this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
			// 
			// miViewDiscussion
			// 
			this.miViewDiscussion.Index = 3;
			this.miViewDiscussion.Text = "Diskussion zeigen";
			this.miViewDiscussion.Click += new System.EventHandler(this.miViewDiscussion_Click);
			// 
			// miSlideshow
			// 
			this.miSlideshow.Index = 4;
			this.miSlideshow.Text = "Diashow";
			this.miSlideshow.Click += new System.EventHandler(this.miSlideshow_Click);
			// 
			// miNewTab
			// 
			this.miNewTab.Index = 5;
			this.miNewTab.Text = "In neuen Tab öffnen";
			this.miNewTab.Click += new System.EventHandler(this.miNewTab_Click);
			// 
			// miCreateNzb
			// 
			this.miCreateNzb.Index = 6;
			this.miCreateNzb.Text = "NZB Datei erstellen";
			this.miCreateNzb.Click += new System.EventHandler(this.miCreateNzb_Click);
			// 
			// miWatchThread
			// 
			this.miWatchThread.Index = 7;
			this.miWatchThread.Text = "Dateigruppe beobachten";
			this.miWatchThread.Click += new System.EventHandler(this.miWatchThread_Click);
			// 
			// miIgnoreThread
			// 
			this.miIgnoreThread.Index = 8;
			this.miIgnoreThread.Text = "Dateigruppe ignorieren";
			this.miIgnoreThread.Click += new System.EventHandler(this.miIgnoreThread_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 9;
			this.menuItem1.Text = "-";
			// 
			// miClearSeen
			// 
			this.miClearSeen.Index = 10;
			this.miClearSeen.Text = "Gesehene ausblenden";
			this.miClearSeen.Click += new System.EventHandler(this.miClearSeen_Click);
			// 
			// miMarkRead
			// 
			this.miMarkRead.Index = 11;
			this.miMarkRead.Text = "Als gelesen markieren";
			this.miMarkRead.Click += new System.EventHandler(this.miMarkRead_Click);
			// 
			// saveNzb
			// 
			this.saveNzb.RestoreDirectory = true;
			// 
			// find
			// 
			this.find.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.find.Enabled = false;
			this.find.Location = new System.Drawing.Point(696, 6);
			this.find.Name = "find";
			this.find.Size = new System.Drawing.Size(124, 20);
			this.find.TabIndex = 12;
			this.find.TextChanged += new System.EventHandler(this.find_TextChanged);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(644, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 23);
			this.label1.TabIndex = 13;
			this.label1.Text = "Suche:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// chkOnlyFiles
			// 
			this.chkOnlyFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkOnlyFiles.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkOnlyFiles.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.chkOnlyFiles.Location = new System.Drawing.Point(476, 6);
			this.chkOnlyFiles.Name = "chkOnlyFiles";
			this.chkOnlyFiles.Size = new System.Drawing.Size(88, 24);
			this.chkOnlyFiles.TabIndex = 14;
			this.chkOnlyFiles.Text = "Nur Dateien";
			this.chkOnlyFiles.CheckedChanged += new System.EventHandler(this.chkOnlyFiles_CheckedChanged);
			// 
			// resetSearchButton
			// 
			this.resetSearchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.resetSearchButton.Location = new System.Drawing.Point(824, 9);
			this.resetSearchButton.Name = "resetSearchButton";
			this.resetSearchButton.Size = new System.Drawing.Size(16, 16);
			this.resetSearchButton.TabIndex = 17;
			this.resetSearchButton.Visible = false;
			this.resetSearchButton.ButtonClicked += new System.EventHandler(this.resetSearchButton_ButtonClicked);
			// 
			// toolbar
			// 
			this.toolbar.BackColor = System.Drawing.SystemColors.Control;
			this.toolbar.BoundsSpacing = 2;
			this.toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolbar.ItemSpacing = 10;
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.MarginBottom = 5;
			this.toolbar.MarginLeft = 10;
			this.toolbar.MarginRight = 10;
			this.toolbar.MarginTop = 5;
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(449, 34);
			this.toolbar.TabIndex = 18;
			// 
			// ThreadListPanel
			// 
			this.Controls.Add(this.table);
			this.Controls.Add(this.toolbar);
			this.Controls.Add(this.resetSearchButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.find);
			this.Controls.Add(this.chkOnlyNew);
			this.Controls.Add(this.chkOnlyFiles);
			this.Name = "ThreadListPanel";
			this.Size = new System.Drawing.Size(848, 312);
			this.Load += new System.EventHandler(this.ThreadListPanel_Load);
			this.Resize += new System.EventHandler(this.ThreadList_Layout);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Search
		/// <summary>
		/// The reset button shows only while there is search text, and "only new" is disabled then
		/// because FillThreads ignores it during a search. Each keystroke refills as a group
		/// change, so newThreads is cleared and the selection dropped.
		/// </summary>
		private void find_TextChanged(object sender, System.EventArgs e) {
			bool hasSearchText = StringUtil.IsNotEmpty(find.Text);
			resetSearchButton.Visible = hasSearchText;
			chkOnlyNew.Enabled = !hasSearchText;
			if (groupName!=null) {
				table.ScrollTo(0);
				FillThreads(true);
			}
		}
		#endregion

		#region Handle Selection/Layout
		/// <summary>
		/// Only the first selected item is marked seen, reported and analysed, even when several
		/// rows are selected. Watched, Seen and Ignored states are left as they are.
		/// </summary>
		private void table_SelectionChanged(List<Filegroup> selected) {
			if (selected.Count==0)
				return;
			Filegroup fg = selected[0];
			ViewState s = fg.GetState();
			if (s != ViewState.Watched && s != ViewState.Seen && s != ViewState.Ignored)
				fg.SetSeen();
			if (threadSelectedHandlers!=null)
				threadSelectedHandlers(groupName, fg);

			List<Article> list = SpoolFile.Instance.GetThreadArticles(groupName, fg);
			threadInfo = new ThreadAnalyser();
			threadInfo.Analyse(list);
		}

		/// <summary>
		/// The checkboxes are hidden when the toolbar reaches into them; the label and the search
		/// box are hidden once they are pushed past the left edge.
		/// </summary>
		private void ThreadList_Layout(object sender, System.EventArgs e) {
			chkOnlyFiles.Visible = toolbar.Right < chkOnlyFiles.Left;
			chkOnlyNew.Visible = toolbar.Right < chkOnlyNew.Left;
			label1.Visible = label1.Left>0;
			find.Visible = find.Left>0;
		}
		#endregion

		#region Action: Show Slideshow and View Discussion (MessageBase)
		/// <summary>
		/// The action comes from threadInfo, the analysis of the first selected row, not from the
		/// fg argument.
		/// </summary>
		private void table_DoubleClickItem(Filegroup fg, int index, string column) {
			if (threadInfo==null)
				return;
			switch (threadInfo.SuggestedAction) {
				case ThreadAnalyser.Action.DownloadList: DoOpenFile(); break;
				case ThreadAnalyser.Action.Slideshow: DoShowSlideshow(); break;
				case ThreadAnalyser.Action.Discussion: DoViewDiscussion(); break;
			}
		}
		#endregion

		#region Handle Sorting
		/// <summary>
		/// Stores the chosen column and direction, then persists them for the current group.
		/// </summary>
		private void table_Sort(List<Filegroup> list, string column, bool down) {
			sort = column;
			sortDown = down;
			Sort();
			SaveGroupSettings();
		}

		/// <summary>
		/// The comparers' own order is reversed when sortDown equals sortRev. Date descending: true
		/// ^ true is false, so the list is reversed. Title descending: true ^ false is true, so it
		/// is not. Other keys such as "icon" sort nothing, but the list may still be reversed.
		/// </summary>
		void Sort() {
			if (sort==null)
				return;
			List<Filegroup> group = table.Items;
			bool sortRev = true;
			if (sort=="date")
				group.Sort(new Filegroup.SortLastDate());
			if (sort=="size")
				group.Sort(new Filegroup.SortSize());
			if (sort=="count")
				group.Sort(new Filegroup.SortCount());
			if (sort=="title") {
				group.Sort(new Filegroup.SortNiceTitle());
				sortRev = false;
			}
			if (sort=="status") {
				group.Sort(new SortStatus<Filegroup>(getStatus));
				sortRev = false;
			}
			if (!(sortDown ^ sortRev))
				group.Reverse();
		}
		#endregion

		#region Compare object: according to this.myColumnName
		/// <summary>
		/// Orders items by the SortIndex that the status delegate assigns, so ascending order puts
		/// Watched first and Ignored last.
		/// </summary>
		class SortStatus<T> : IComparer<T> {
			Table<T>.GetTextStyle getStatus;

			public SortStatus(Table<T>.GetTextStyle getStatus) {
				this.getStatus = getStatus;
			}
			
			public int Compare(T ox, T oy) {
				XTextStyle sx = getStatus(ox);
				XTextStyle sy = getStatus(oy);
				// Only the sign of the difference is used, mapped to -1, 0 or 1.
				double value = sx.SortIndex - sy.SortIndex;
				if (value>0)
					return 1;
				else if (value<0)
					return -1;
				else
					return 0;
			}
		}
		#endregion

		#region Misc Events
		/// <summary>
		/// The filter change refills as a group change and is saved for this group.
		/// </summary>
		private void chkOnlyNew_CheckedChanged(object sender, System.EventArgs e) {
			table.ScrollTo(0);
			FillThreads(true);
			SaveGroupSettings();
		}

		/// <summary>
		/// Returns early without a thread analysis, which leaves the visibility from the previous
		/// popup in place.
		/// </summary>
		private void contextMenu_Popup(object sender, System.EventArgs e) {
			if (threadInfo==null)
				return;
			List<Filegroup> threads = table.GetSelectedItems();
			bool single = threads.Count == 1;

			// && binds tighter than ||, so this is visible for one row whose analysis allows a
			// list download, or for any selection of two or more rows.
			miDownloadAll.Visible = single && threadInfo.DownloadListEnabled || threads.Count >= 2;
			miDownloadSingle.Visible = single && threadInfo.DownloadSingleEnabled;
			miOpen.Visible = single && threadInfo.DownloadSingleEnabled;
			miSlideshow.Visible = threads.Count>=1 && threadInfo.SlideshowEnabled;
			miViewDiscussion.Visible = single && threadInfo.DiscussionEnabled;
			miCreateNzb.Visible = single && (threadInfo.DownloadSingleEnabled || threadInfo.DownloadListEnabled);
			Filegroup fg = GetThread();
			if (fg!=null) {
				// Watch and ignore are offered only for a single selected row, and each is checked
				// when it is that row's current state.
				miWatchThread.Visible = single;
				miWatchThread.Checked = fg.GetState()==ViewState.Watched;
			}
			else
				miWatchThread.Visible = false;
			
			if (fg!=null) {
				miIgnoreThread.Visible = single;
				miIgnoreThread.Checked = fg.GetState()==ViewState.Ignored;
			}
			else
				miIgnoreThread.Visible = false;
			
		}

		private void miViewDiscussion_Click(object sender, System.EventArgs e) {
			DoViewDiscussion();
		}

		private void miSlideshow_Click(object sender, System.EventArgs e) {
			DoShowSlideshow();
		}


		/// <summary>
		/// Concatenates the articles of every selected row and returns null instead of an empty
		/// list, so callers need only a null check.
		/// </summary>
		List<Article> GetCurrentArticles() {
			List<Article> result = new List<Article>();
			foreach (Filegroup fg in table.GetSelectedItems()) {
				List<Article> l = SpoolFile.Instance.GetThreadArticles(groupName, fg);
				if (l!=null)
					result.AddRange(l);
			}
			if (result.Count==0)
				return null;
			else
				return result;
		}

		/// <summary>
		/// A discussion task is queued only if the articles include text messages.
		/// </summary>
		void DoViewDiscussion() {
			List<Article> list = GetCurrentArticles();
			if (list==null)
				return;
			TaskViewDiscussion td = new TaskViewDiscussion(groupName, list);
			if (td.ExistTextMessages())
				TaskManager.Instance.AddTask(td);
		}

		void DoShowSlideshow() {
			List<Article> articles = GetCurrentArticles();
			if (articles==null || articles.Count == 0)
				return;
			
			ImageViewer iv = new ImageViewer();
			iv.ImageList.Newsgroup = groupName;
			iv.ImageList.AddArticles(articles);
			iv.StartSlideshow();
		}

		/// <summary>
		/// Returns the message ID of the selected item, or null when nothing is selected.
		/// </summary>
		private string GetThreadID() {
			Filegroup fg = table.GetSelectedItem();
			if (fg==null)
				return null;
			else
				return fg.MessageID;
		}

		private Filegroup GetThread() {
			return table.GetSelectedItem();
		}
		#endregion

		#region Misc
		private void miOpen_Click(object sender, System.EventArgs e) {
			DoOpenFile();
		}

		/// <summary>
		/// Opens the file chosen by the analysis of the first selected row.
		/// </summary>
		void DoOpenFile() {
			if (threadInfo==null || threadInfo.DownloadFile == null)
				return;
			TaskDownloadOpen t = new TaskDownloadOpen(groupName, GetThread(), threadInfo.DownloadFile);
			TaskManager.Instance.AddTask(t);
		}

		/// <summary>
		/// Any thread update refills the table and keeps the selection; the thread ID is not
		/// checked.
		/// </summary>
		private void AppEvents_ThreadUpdated(string threadID) {
			FillThreads(false);
		}
		#endregion

		#region Download Context Menu
		/// <summary>
		/// Only articles that are not yet requested or downloaded and are complete are queued. The
		/// task is named after the group from GetThread even when several rows are selected.
		/// </summary>
		private void miDownloadAll_Click(object sender, System.EventArgs e) {
			List<Article> list = GetCurrentArticles();
			if (list==null)
				return;
			List<Article> articles = new List<Article>();
			foreach (Article a in list) {
				if ((!a.IsRequested) && (!a.IsDownloaded) && a.IsComplete())
					articles.Add(a);
			}
			Filegroup fg = GetThread();
			if (fg!=null)
				new TaskDownload(groupName, fg.MessageID, fg.Title, articles, true).Run();
		}

		private void miDownloadSingle_Click(object sender, System.EventArgs e) {
			if (threadInfo==null || threadInfo.DownloadFile == null)
				return;
			Filegroup fg = GetThread();
			if (fg!=null) {
				TaskDownload td = new TaskDownload(groupName, fg.MessageID, fg.Title, threadInfo.DownloadFile);
				td.Start();
			}
		}
		#endregion

		#region Misc Functions
		/// <summary>
		/// Marks every listed Neutral or Updated group as seen and clears newThreads, so under
		/// "only new" those groups disappear on the refill.
		/// </summary>
		private void miMarkRead_Click(object sender, System.EventArgs e) {
			foreach (Filegroup fg in table.Items) {
				ViewState s = fg.GetState();
				if ((s==ViewState.Neutral) || (s==ViewState.Updated))
					fg.SetSeen();
			}
			newThreads.Clear();
			FillThreads(false);
		}
		#endregion

		#region DownloadProgress-Events
		/// <summary>
		/// Repaints so the status column shows the new progress, but only for entries of the group
		/// on screen.
		/// </summary>
		private void DownloadProgress_Progress(DownloadProgress.ProgressEntry entry) {
			if (entry.groupName == groupName) {
				table.Refresh();
			}
		}
		#endregion

		/// <summary>
		/// Text-like articles are left out of the NZB. The default name is the cleaned title cut to
		/// 40 characters plus ".nzb", placed in the folder of the last saved file, or in "." plus
		/// the separator when there was none. An existing file is deleted before exporting.
		/// </summary>
		private void miCreateNzb_Click(object sender, System.EventArgs e) {
			Filegroup fg = GetThread();
			if (fg==null)
				return;

			List<Article> articles = GetCurrentArticles();
			if (articles==null)
				return;
			List<NewzbinFile.NFile> selected = new List<NewzbinFile.NFile>();
			foreach (Article a in articles) {
				if (!NntpUtil.IsMaybeTextMessage(a))
					selected.Add(NewzbinUtil.Convert(a, groupName));
			}
			string folder = FileNameUtil.GetFolder(saveNzb.FileName);
			if (StringUtil.IsEmpty(folder))
				folder = "." + Path.DirectorySeparatorChar;
			string name = FileNameUtil.FixDownloadFilename(fg.Title);
			name = StringUtil.Left(name, 40);
			name = Path.Combine(folder, name + ".nzb");
			saveNzb.FileName = name;
			DialogResult dr = saveNzb.ShowDialog(this);
            if (dr == DialogResult.OK) {
				name = saveNzb.FileName;
				if (File.Exists(name))
					File.Delete(name);
				NewzbinFileCreate nv = new NewzbinFileCreate();
				nv.Export(selected, name);
			}
		}

		private void miWatchThread_Click(object sender, System.EventArgs e) {
			ToggleState(ViewState.Watched);
		}

		private void miIgnoreThread_Click(object sender, System.EventArgs e) {
			ToggleState(ViewState.Ignored);
		}

		/// <summary>
		/// Toggling a state the group already has sets it to Seen, not to its earlier state:
		/// Watched then Watch again gives Seen. Only a repaint follows, so an ignored row stays
		/// listed until the next fill.
		/// </summary>
		void ToggleState(ViewState state) {
			// Set the state of this thread to this one.
			// (or if it already was this state, simply disable the setting)
			Filegroup fg = GetThread();
			if (fg==null)
				return;
			bool set = fg.GetState()==state;
			fg.SetState(set ? ViewState.Seen : state);
			table.Refresh();
		}

		/// <summary>
		/// Setting the checkbox refills and saves if its state changed; the explicit refill covers
		/// the case where it was already checked.
		/// </summary>
		private void miClearSeen_Click(object sender, System.EventArgs e) {
			chkOnlyNew.Checked = true;
			FillThreads(true);
		}

		private void miNewTab_Click(object sender, System.EventArgs e) {
			Filegroup fg = GetThread();
			if (fg==null)
				return;
			bool openedNew;
			AppCommandsWindows.Instance.ShowThreadFiles(groupName, fg, fg.Title, FilegroupView.Articles, out openedNew);
		}


		#region Downloading all Headers
		/// <summary>
		/// Header state changes are passed to updateButtons rather than to _onHeaderDownloadChanged
		/// directly.
		/// </summary>
		void onHeaderDownloadChanged() {
			updateButtons.Run();
		}

		/// <summary>
		/// Asks the spool for the group's current header task; SetHeaderButton then applies it on
		/// the UI thread.
		/// </summary>
		void _onHeaderDownloadChanged() {
			if (groupName==null)
				return;
			HeaderUpdateCommand currentTask = SpoolMaintenance.GetCurrentUpdateTask(groupName);
			SetHeaderButton(currentTask);
		}

		/// <summary>
		/// Idle enables both download buttons and disables cancel; any update state does the
		/// reverse. Other values only repaint the toolbar.
		/// </summary>
		void SetHeaderButton(HeaderUpdateCommand cmd) {
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate() {
				switch (cmd) {
					case HeaderUpdateCommand.Idle:
						bAllHeaders.Enabled = true;
						bMoreHeaders.Enabled = true;
						bCancelHeaders.Enabled = false;
						break;
					case HeaderUpdateCommand.Update:
					case HeaderUpdateCommand.UpdateManual:
					case HeaderUpdateCommand.UpdateAll:
						bAllHeaders.Enabled = false;
						bMoreHeaders.Enabled = false;
						bCancelHeaders.Enabled = true;
						break;
				}
				toolbar.Refresh();
			});
		}

		/// <summary>
		/// The buttons are switched at once, and then the real task state is queried again.
		/// </summary>
		private void buttonHeaders_Click(object sender, System.EventArgs e) {
			if (groupName!=null) {
				SpoolMaintenance.DownloadMoreHeaders(groupName);
				SetHeaderButton(HeaderUpdateCommand.UpdateManual);
				onHeaderDownloadChanged();
			}
		}

		private void buttonAllHeaders_Click(object sender, System.EventArgs e) {
			if (groupName!=null) {
				SpoolMaintenance.DownloadAllHeaders(groupName);
				SetHeaderButton(HeaderUpdateCommand.UpdateAll);
				onHeaderDownloadChanged();
			}
		}

		/// <summary>
		/// Cancel acts only while a header task is running; the buttons go to Idle before the
		/// cancel is issued.
		/// </summary>
		private void buttonCancelHeaders_Click(object sender, System.EventArgs e) {
			if (groupName==null)
				return;
			if (SpoolMaintenance.GetCurrentUpdateTask(groupName) != HeaderUpdateCommand.Idle) {
				SetHeaderButton(HeaderUpdateCommand.Idle);
				SpoolMaintenance.CancelUpdate(groupName);
			}
		}
		#endregion

		#region Search-related
		private void buttonFindClear_Click(object sender, System.EventArgs e) {
			find.Text = "";
		}

		/// <summary>
		/// Selecting all the text lets the next typed search replace the old one.
		/// </summary>
		public void TabSelected() {
			find.SelectAll();
			find.Focus();
		}

		private void chkOnlyFiles_CheckedChanged(object sender, System.EventArgs e) {
			table.ScrollTo(0);
			FillThreads(true);
			SaveGroupSettings();
		}
		#endregion

		#region Group Settings Load / Save
		/// <summary>
		/// False by default, so nothing is saved before the first LoadGroupSettings. It is also
		/// false while loading, so the checkbox changes made by loading do not write back partly
		/// loaded values.
		/// </summary>
		bool _saveGroupSettings;

		/// <summary>
		/// Load the settings for that group, and assign them to the local variables.
		/// </summary>
		/// <returns>Whether the settings have been loaded or not.</returns>
		private bool LoadGroupSettings() {
			if (groupName==null)
				return false;
			_saveGroupSettings = false;
			try {
				// Settings are keyed by group name plus suffix; for group "alt.x" the sort is
				// stored under "alt.x:sort". Without a stored sort nothing else is read and false
				// is returned.
				string s = AppConfig.Instance.GetString(groupName + ":sort");
				if (StringUtil.IsEmpty(s))
					return false;
				sort = s;
				sortDown = AppConfig.Instance.GetBool(groupName + ":sortDown", true);
				table.SetSort(s, sortDown);
				chkOnlyFiles.Checked = AppConfig.Instance.GetBool(groupName + ":onlyFiles", true);
				chkOnlyNew.Checked = AppConfig.Instance.GetBool(groupName + ":onlyNew", false);
			}
			finally {
				_saveGroupSettings = true;
			}
			return true;
		}

		/// <summary>
		/// Save the group settings in the variables
		/// </summary>
		private void SaveGroupSettings() {
			// Skipped when there is no group or while loading is in progress.
			if (groupName==null)
				return;
			if (!_saveGroupSettings)
				return;
			AppConfig.Instance.Set(groupName + ":sort", sort);
			AppConfig.Instance.SetBool(groupName + ":sortDown", sortDown);
			AppConfig.Instance.SetBool(groupName + ":onlyFiles", chkOnlyFiles.Checked);
			AppConfig.Instance.SetBool(groupName + ":onlyNew", chkOnlyNew.Checked);
		}
		#endregion

		/// <summary>
		/// Opens a new message window for posting to the current group.
		/// </summary>
		private void buttonPost_Click(object sender, System.EventArgs e) {
			WriteMessageForm form = new WriteMessageForm(groupName, null, null);
			form.Show();
		}
		
		/// <summary>
		/// The layout runs twice. After the first pass chkOnlyFiles is shifted right by the space
		/// left between the reset button and the panel's right edge, less 4, and the second pass
		/// places the row again from that new start.
		/// </summary>
		private void ThreadListPanel_Load(object sender, System.EventArgs e) {
			using (Graphics gg = CreateGraphics()) {
				for (int i=0; i<2; i++) {
					WinUtil.FixLayout(gg,
						chkOnlyFiles, 4,
						chkOnlyNew, 8,
						label1, 4,
						find, resetSearchButton);
					if (i==0) {
						chkOnlyFiles.Left += this.Width - resetSearchButton.Right - 4;
					}
				}
				toolbar.Width = toolbar.GetPreferredWidth();
			}
		}

		/// <summary>
		/// Clearing the text raises find_TextChanged, which hides this button and refills the
		/// table.
		/// </summary>
		private void resetSearchButton_ButtonClicked(object sender, System.EventArgs e) {
			find.Text = "";
		}
	}
}
