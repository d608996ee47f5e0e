/*
 * Shows every upload in a sortable table for administration, with a state filter and a free-text
 * search above it. Reload fetches the full list in the background and stores it in the uploads
 * field; UpdateUploads then copies it, sorts it with the remembered column and direction, applies
 * the search and state filters, and pushes the result into the table. Context menu actions work on
 * the current table selection and get per-upload callbacks, which are moved onto the UI thread
 * before the table or the cached list is touched. The filter combo and the search box only
 * re-filter the cached list; only Reload, F5 and a new RSS entry query again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.controls;
using NntpApp.nntp;

namespace NntpApp.nntp.upload
{
    public class UploadAdminPanel : System.Windows.Forms.UserControl
    {
		/// <summary>
		/// Combo box item that pairs a state code with its display text; a null state stands for
		/// "no state filter", and ToString supplies the text the combo shows.
		/// </summary>
		private class FilterEntry
		{
			public string State;
			public string Localized;

			public FilterEntry(string state)
			{
				State = state;
				// The null entry has no state to localize, so it takes the "all" caption from the
				// panel resources instead.
				Localized = (state!=null) ? Upload.GetLocalizedState(state, null) : resources["all"];
			}

			public override string ToString()
			{
				return Localized;
			}
		}

		/// <summary>
		/// Static so the nested FilterEntry and the static Title property can read captions without
		/// a panel instance.
		/// </summary>
		public static readonly XResource resources = new XResource("Upload Admin");

        /// <summary>
        /// Cell text providers, kept as fields and handed to the columns in InitTable; each
        /// receives the row's Upload.
        /// </summary>
        private Table<Upload>.GetText getDate = delegate(Upload upload)
        {
            return NntpUtil.FormatDate(upload.Created);
        };

        private Table<Upload>.GetText getAuthor = delegate(Upload upload)
        {
            return upload.Author;
        };

        private Table<Upload>.GetText getCategory = delegate(Upload upload)
        {
            return upload.Category;
        };

        /// <summary>
        /// Unlike the others this returns styled text, so InitTable registers it with AddTextStyle.
        /// </summary>
        private Table<Upload>.GetTextStyle getNewsgroup = delegate(Upload upload)
        {
            return NntpUtil.FormatNewsgroup(upload.Newsgroup);
        };

        private Table<Upload>.GetText getTitle = delegate(Upload upload)
        {
            return upload.Title;
        };

        private Table<Upload>.GetText getStatus = delegate(Upload upload)
        {
            return upload.StateLocalized;
        };

		private Table<Upload>.GetText getLinks = delegate(Upload upload)
		{
			return GetLinks(upload);
		};

		/// <summary>
		/// Null or empty Links yields an empty cell; otherwise all links are joined, e.g. { "a",
		/// "b" } gives "a, b".
		/// </summary>
		private static string GetLinks(Upload upload)
		{
			if(upload.Links==null || upload.Links.Length==0)
			{
				return "";
			}
			else
			{
				return ListUtil.Join(upload.Links, ", ");
			}
		}

        /// <summary>
        /// Last loaded result. It is replaced with a new list instead of being changed in place,
        /// and UpdateUploads and the delete handler work on copies.
        /// </summary>
        private List<Upload> uploads = new List<Upload>();
        /// <summary>
        /// Current sort column key and direction, updated from the table's Sort event and reapplied
        /// by UpdateUploads so a reload keeps the user's ordering.
        /// </summary>
        private string sort = "date";
        private bool sortDown = true;

        public UploadAdminPanel()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // These must follow InitializeComponent because they configure controls it creates;
            // InitFilter selects index 0, which raises SelectedIndexChanged and runs UpdateUploads
            // on the still empty list.
            InitTable();
            WinUtil.InitColors(this);
            InitContextMenu();

			InitFilter();
        }

		private void InitFilter()
		{
			// Order here is the combo order; the leading null is the "all" entry selected below.
			string[] filters = {
				null,
				Upload.StateQueue,
				Upload.StatePrepare,
				Upload.StateUploading,
				Upload.StateNew,
				Upload.StateError,
				Upload.StateRejected,
				Upload.StateRSS,
			};

			foreach(string f in filters)
			{
				comboFilter.Items.Add(new FilterEntry(f));
			}

			comboFilter.SelectedIndex = 0;
			labelFilter.Text = resources["filter:"];
			labelSearch.Text = resources["search:"];

			tableUploads.RedirectInputToTextbox = TextControlAdapter.New(searchTextControl);
		}

		private void InitContextMenu()
		{
			miAccept.Text = resources["accept"];
			miReject.Text = resources["reject"];
			miDelete.Text = resources["delete"];
			miEdit.Text = NewUploadForm.TitleEdit;

			ToolStripMenuItem tsmi;
			foreach(string code in Upload.GetRejectCodes())
			{
                // Copied into a local so each Click closure captures its own code rather than the
                // shared loop variable.
                string rejectCode = code;
                // The empty code shows its translation as is; any other code is wrapped in
                // parentheses, e.g. a translation "X" becomes "(X)".
                string caption = code != "" ? "(" + Upload.GetRejectTranslation(code) + ")" : Upload.GetRejectTranslation(code);
                tsmi = new ToolStripMenuItem(caption);
				tsmi.Click += delegate(object sender, EventArgs e)
				{
					ChangeState(Upload.StateRejected, rejectCode);
				};
				miReject.DropDownItems.Add(tsmi);
			}

			// If the drop-down is not a ToolStripDropDownMenu the cast throws; the error is
			// ignored and the submenu simply keeps its image margin.
			try
			{
				((ToolStripDropDownMenu)miReject.DropDown).ShowImageMargin = false;
			}
			catch{}

			miNewRSS.Text = resources["new_rss"];
		}

        public static string Title
        {
            get
            {
                return resources["this_title"];
            }
        }

        private void InitTable()
        {
            // Columns appear in the order they are added, starting with the icon column.
            UploadTableUtil.AddColumnIcon(tableUploads);

            Table<Upload>.Column column;

            // Date
            // --------------------
            column = tableUploads.AddColumn("date", resources["date"], 80);
            column.AddText(getDate);

            // Author
            // --------------------
            column = tableUploads.AddColumn("author", resources["author"], 100);
            column.AddText(getAuthor);

            // Newsgroup
            // --------------------
            column = tableUploads.AddColumn("newsgroup", resources["newsgroup"], 100);
            column.AddTextStyle(this.getNewsgroup);

            // Category
            // --------------------
            column = tableUploads.AddColumn("category", resources["category"], 100);
            column.AddText(getCategory);

            // Nfo
            // --------------------
            UploadTableUtil.AddColumnInfo(tableUploads);

            // Title
            // --------------------
            UploadTableUtil.AddColumnTitle(tableUploads, 400);

            // Status
            // --------------------
            column = tableUploads.AddColumn("state", resources["status"], 200);
            column.AddText(getStatus);

			// Links
			// --------------------
			column = tableUploads.AddColumn("link", resources["link"], 300);
			column.AddText(getLinks);


			// Applies the initial sort key and direction to the table so its header matches what
			// Sort uses.
			tableUploads.SetSort(sort, sortDown);
        }

        #region Load uploads
        //
        // Load Uploads
        // ------------

		private volatile bool isLoading;

        /// <summary>
        /// The isLoading guard drops a second request while one is running; the flag is cleared
        /// only on the UI thread once results arrive.
        /// </summary>
        public void Reload()
        {
            if (!isLoading)
            {
                isLoading = true;
                WinUtil.SetBusy(this, true);

				// Runs when the query completes; the list is stored first, and UI work is queued
				// to the main thread only if the panel still exists.
				UploadUtil.QueryFinishedDlg finish = delegate(List<Upload> uploads, bool success, int totalNumResults)
				{
					this.uploads = uploads;

					if (!IsDisposed)
					{
						ThreadUtilWindows.RunInMainThreadNoWait(this, 
							delegate()
							{
								WinUtil.SetBusy(this, false);
								isLoading = false;
								UpdateUploads();
							});
					}
				};

                // MaxNumUpload is Int32.MaxValue, so this side puts no limit on the number of
                // results.
                UploadUtil.QueryUploads(
					"admin",
					0,
					0,
					MaxNumUpload,
					true,
					finish);
            }
        }

        /// <summary>
        /// Works on a copy so sorting and filtering never reorder or shrink the cached list; the
        /// search filter runs before the state filter.
        /// </summary>
        private void UpdateUploads()
		{
			List<Upload> list = new List<Upload>(this.uploads);

            Sort(list);

            string filter = searchTextControl.Text;
            if (StringUtil.IsNotEmpty(filter))
            {
                // A null parse result leaves the list unfiltered by search text.
                StringSearch search = StringSearch.Parse(filter);
                if (search != null)
                {
					List<Upload> list2 = new List<Upload>();
                    foreach (Upload upload in list)
                    {
                        // The search text is matched against title, newsgroup, author and only the
                        // first link, joined with spaces.
                        if (search.Search(upload.Title + " " + upload.Newsgroup + " " + upload.Author + " " + ((upload.Links!=null && upload.Links.Length>=1)?upload.Links[0]:"")))
                        {
                            list2.Add(upload);
                        }
                    }
                    list = list2;
                }
            }

            FilterEntry fe = comboFilter.SelectedItem as FilterEntry;
			// The "all" entry has a null State, so it skips this filter.
			if (fe!=null && fe.State!=null)
			{
				List<Upload> list2 = new List<Upload>();
				foreach (Upload upload in list)
				{
					if (upload.State==fe.State)
					{
						list2.Add(upload);
					}
				}
				list = list2;
			}

            tableUploads.ReplaceItems(list);
        }

		private const int MaxNumUpload = Int32.MaxValue;


        /// <summary>
        /// Skipped in design mode so no query runs while the control is being edited.
        /// </summary>
        private void UploadAdminPanel_Load(object sender, System.EventArgs e)
        {
            if (!DesignMode)
            {
                Reload();
            }
        }
        #endregion



        #region Context Menu

		private NntpApp.controls.TableUpload tableUploads;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem miAccept;
		private ToolStripMenuItem miReject;
		private ToolStripMenuItem miDelete;
		private ToolStripSeparator miSeperator1;
		private ToolStripMenuItem miLog;
		private ToolStripMenuItem miAutoUpload;
		private ToolStripMenuItem miEdit;

		private void miAccept_Click(object sender, System.EventArgs e)
		{
			// Accepting moves the upload to the queue state with an empty state parameter.
			ChangeState(Upload.StateQueue, "");
		}

        /// <summary>
        /// Acts on the selection at call time. Each successful upload gets its state set locally
        /// and the table repaints, but the list is not re-filtered, so rows that no longer match
        /// the state filter stay until UpdateUploads runs.
        /// </summary>
        private void ChangeState(string newState, string newStateParam)
		{
			UploadUtil.ChangeUploadState(
					tableUploads.GetSelectedItems(),
					newState,
					newStateParam,
					delegate(Upload upload, bool success)
					{
						ThreadUtilWindows.RunInMainThreadWait(this, 
							delegate()
							{
								if (success && !IsDisposed)
								{
                                    upload.State = newState;
                                    upload.StateParam = newStateParam;
									tableUploads.Refresh();
								}
							});
					});

		}

        private System.Windows.Forms.ComboBox comboFilter;
        private NntpApp.controls.SearchTextControl searchTextControl;
        private System.Windows.Forms.Label labelSearch;
		private System.Windows.Forms.Label labelFilter;
		private ToolStripMenuItem miNewRSS;
		private ToolStripSeparator miSeperator2;

		// called before context menu is shown
        private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
			// Any RSS upload in the selection hides Accept, Reject and their separator; e.g. two
			// selected with one RSS leaves Edit, Delete, Auto Upload and Log. With nothing
			// selected only New RSS shows.
			List<Upload> list = GetSelectedUploads();
			int num = list.Count;

			bool rss = false;
			foreach(Upload up in list)
			{
				if (up.IsRSS) rss = true;
			}

			miAccept.Visible	= num>=1 && !rss;
			miReject.Visible	= num>=1 && !rss;
			miSeperator1.Visible= num>=1 && !rss;
			miEdit.Visible		= num>=1;
			miDelete.Visible	= num>=1;
			miAutoUpload.Visible= num>=1;
			miLog.Visible		= num>=1;
			miSeperator2.Visible= num>=1;
			miNewRSS.Visible	= true;
        }

        private void miDelete_Click(object sender, EventArgs e)
        {
            // Each successful deletion removes that upload from a fresh copy of the cached list
            // and from the table rows, saving the selection before removal and restoring it
            // afterward.
            UploadUtil.DeleteUploads(GetSelectedUploads(),
                delegate(Upload upload, bool success)
                {
                    if (success && !IsDisposed)
                    {
                        ThreadUtilWindows.RunInMainThreadWait(this,
                            delegate()
                            {
                                List<Upload> uploads = new List<Upload>(this.uploads);
                                uploads.Remove(upload);
                                this.uploads = uploads;

                                List<Upload> selection = this.tableUploads.GetSelectedItems();
                                this.tableUploads.Items.Remove(upload);
                                this.tableUploads.SetSelection(selection);
                                this.tableUploads.Refresh();
                            });
                    }
                });
        }

        private List<Upload> GetSelectedUploads()
        {
			return tableUploads.GetSelectedItems();
        }

		private void tableUploads_DoubleClickItem(Upload item, int index, string column)
		{
			// Any column but "nfo" opens the upload's link.
			if (column!="nfo")
			{
				UploadUtilWindows.OpenUploadLink(item);
			}
		}

        private void Sort(List<Upload> list)
        {
			Upload.Sort(list, sort, sortDown);
        }

		/// <summary>
		/// Records the column and direction chosen in the table so later UpdateUploads calls sort
		/// the same way, then sorts the given list in place.
		/// </summary>
		private void tableUploads_Sort(List<Upload> list, string sort, bool sortDown)
		{
			this.sort = sort;
			this.sortDown = sortDown;
			Sort(list);
		}

        private void miLog_Click(object sender, System.EventArgs e)
        {
			List<Upload> list = GetSelectedUploads();
			// Log and Edit act only on exactly one selected upload; otherwise nothing happens.
			if (list.Count == 1)
			{
				UploadUtilWindows.ShowLog(list[0]);
			}
        }

		private void tableUploads_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// F5 reloads from the server; the isLoading guard ignores repeats.
			if (e.KeyCode==Keys.F5)
			{
				Reload();
			}
		}

        private void miAutoUpload_Click(object sender, System.EventArgs e)
        {
            // The table repaints after each callback regardless of success, without waiting for
            // the main thread.
            UploadUtil.ToggleAutoUpload(
				GetSelectedUploads(),
                delegate(Upload upload, bool success)
                {
                    ThreadUtilWindows.RunInMainThreadNoWait(this,
                        delegate()
                        {
							tableUploads.Refresh(); 
                        });
                });
        }

        private void miEdit_Click(object sender, System.EventArgs e)
        {
			List<Upload> list = GetSelectedUploads();
			if (list.Count == 1)
			{
                AppCommandsWindows.Instance.OpenEditUpload(list[0]);
			}
        }
        #endregion

		private void UploadAdminPanel_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			// The Graphics is created for each layout pass and disposed by the using block;
			// labels, combo and search box are passed to FixLayout with the spacing values between
			// them.
			using(Graphics gr = CreateGraphics())
			{
				WinUtil.FixLayout(gr,
					labelFilter, 4,
					comboFilter, 16,
					labelSearch, 4,
					searchTextControl
					);
			}

		}

        private void comboFilter_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Re-filters the cached list only; no query is sent.
            UpdateUploads();
        }

        private void searchTextControl_SearchTextChanged(object sender, System.EventArgs e)
        {
            UpdateUploads();
        }

        private void miNewRSS_Click(object sender, System.EventArgs e)
        {
            // Reloads only if the form reports true.
            if (UploadUtilWindows.ShowNewUploadForm(true))
            {
                Reload();
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Components are released only on explicit disposal, not from the finalizer path.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miAccept = new System.Windows.Forms.ToolStripMenuItem();
			this.miReject = new System.Windows.Forms.ToolStripMenuItem();
			this.miSeperator1 = new System.Windows.Forms.ToolStripSeparator();
			this.miEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.miAutoUpload = new System.Windows.Forms.ToolStripMenuItem();
			this.miLog = new System.Windows.Forms.ToolStripMenuItem();
			this.miSeperator2 = new System.Windows.Forms.ToolStripSeparator();
			this.miNewRSS = new System.Windows.Forms.ToolStripMenuItem();
			this.tableUploads = new NntpApp.controls.TableUpload();
			this.comboFilter = new System.Windows.Forms.ComboBox();
			this.searchTextControl = new NntpApp.controls.SearchTextControl();
			this.labelSearch = new System.Windows.Forms.Label();
			this.labelFilter = new System.Windows.Forms.Label();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAccept,
            this.miReject,
            this.miSeperator1,
            this.miEdit,
            this.miDelete,
            this.miAutoUpload,
            this.miLog,
            this.miSeperator2,
            this.miNewRSS});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.contextMenu.ShowImageMargin = false;
			this.contextMenu.Size = new System.Drawing.Size(128, 192);
			this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
			// 
			// miAccept
			// 
			this.miAccept.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.miAccept.Name = "miAccept";
			this.miAccept.Size = new System.Drawing.Size(127, 22);
			this.miAccept.Text = "Accept";
			this.miAccept.Click += new System.EventHandler(this.miAccept_Click);
			// 
			// miReject
			// 
			this.miReject.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.miReject.Name = "miReject";
			this.miReject.Size = new System.Drawing.Size(127, 22);
			this.miReject.Text = "Reject";
			// 
			// miSeperator1
			// 
			this.miSeperator1.Name = "miSeperator1";
			this.miSeperator1.Size = new System.Drawing.Size(124, 6);
			// 
			// miEdit
			// 
			this.miEdit.Name = "miEdit";
			this.miEdit.Size = new System.Drawing.Size(127, 22);
			this.miEdit.Text = "Edit";
			this.miEdit.Click += new System.EventHandler(this.miEdit_Click);
			// 
			// miDelete
			// 
			this.miDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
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
			this.miAutoUpload.Click += new System.EventHandler(this.miAutoUpload_Click);
			// 
			// miLog
			// 
			this.miLog.Name = "miLog";
			this.miLog.Size = new System.Drawing.Size(127, 22);
			this.miLog.Text = "Log";
			this.miLog.Click += new System.EventHandler(this.miLog_Click);
			// 
			// miSeperator2
			// 
			this.miSeperator2.Name = "miSeperator2";
			this.miSeperator2.Size = new System.Drawing.Size(124, 6);
			// 
			// miNewRSS
			// 
			this.miNewRSS.Name = "miNewRSS";
			this.miNewRSS.Size = new System.Drawing.Size(127, 22);
			this.miNewRSS.Text = "New RSS";
			this.miNewRSS.Click += new System.EventHandler(this.miNewRSS_Click);
			// 
			// tableUploads
			// 
			this.tableUploads.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tableUploads.BackColor = System.Drawing.SystemColors.Control;
			this.tableUploads.CanChangeSelection = true;
			this.tableUploads.ContextMenuStrip = this.contextMenu;
			this.tableUploads.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tableUploads.HeaderHeight = 18;
			this.tableUploads.ItemHeight = 16;
			this.tableUploads.Location = new System.Drawing.Point(8, 28);
			this.tableUploads.Name = "tableUploads";
			this.tableUploads.ScrollBarAlwaysVisible = false;
			this.tableUploads.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.tableUploads.Size = new System.Drawing.Size(601, 316);
			this.tableUploads.TabIndex = 1;
			this.tableUploads.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.upload.Upload>.ClickItemHandler(this.tableUploads_DoubleClickItem);
			this.tableUploads.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tableUploads_KeyDown);
			this.tableUploads.Sort += new NntpApp.controls.Table<NntpApp.nntp.upload.Upload>.SortEventHandler(this.tableUploads_Sort);
			// 
			// comboFilter
			// 
			this.comboFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboFilter.FormattingEnabled = true;
			this.comboFilter.Location = new System.Drawing.Point(42, 1);
			this.comboFilter.MaxDropDownItems = 15;
			this.comboFilter.Name = "comboFilter";
			this.comboFilter.Size = new System.Drawing.Size(175, 21);
			this.comboFilter.TabIndex = 2;
			this.comboFilter.SelectedIndexChanged += new System.EventHandler(this.comboFilter_SelectedIndexChanged);
			// 
			// searchTextControl
			// 
			this.searchTextControl.Location = new System.Drawing.Point(285, 1);
			this.searchTextControl.Name = "searchTextControl";
			this.searchTextControl.SelectionStart = 0;
			this.searchTextControl.Size = new System.Drawing.Size(145, 21);
			this.searchTextControl.TabIndex = 3;
			this.searchTextControl.SearchTextChanged += new System.EventHandler(this.searchTextControl_SearchTextChanged);
			// 
			// labelSearch
			// 
			this.labelSearch.AutoSize = true;
			this.labelSearch.Location = new System.Drawing.Point(235, 5);
			this.labelSearch.Name = "labelSearch";
			this.labelSearch.Size = new System.Drawing.Size(44, 13);
			this.labelSearch.TabIndex = 4;
			this.labelSearch.Text = "Search:";
			// 
			// labelFilter
			// 
			this.labelFilter.AutoSize = true;
			this.labelFilter.Location = new System.Drawing.Point(5, 5);
			this.labelFilter.Name = "labelFilter";
			this.labelFilter.Size = new System.Drawing.Size(32, 13);
			this.labelFilter.TabIndex = 5;
			this.labelFilter.Text = "Filter:";
			// 
			// UploadAdminPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableUploads);
			this.Controls.Add(this.labelSearch);
			this.Controls.Add(this.labelFilter);
			this.Controls.Add(this.searchTextControl);
			this.Controls.Add(this.comboFilter);
			this.Name = "UploadAdminPanel";
			this.Size = new System.Drawing.Size(612, 357);
			this.Load += new System.EventHandler(this.UploadAdminPanel_Load);
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.UploadAdminPanel_Layout);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

        }
        #endregion
    }
}
