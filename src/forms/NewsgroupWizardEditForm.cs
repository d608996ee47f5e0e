/*
 * A dialog for picking which newsgroups of one category to subscribe to. On Load it lays out the
 * buttons, then a background thread fetches up to MaxNewsgroups preset groups for the category,
 * may drop erotic ones, sorts them, works out the starting selection and hands the list to the
 * table on the UI thread. Clicking the checkbox column, or double-clicking any other column,
 * toggles a group in the subscribed set. The cell renderers and the subscribe sort read that set.
 * The search box filters a sorted copy of the full list, and GetSubscribed exposes the edited set.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.controls;

namespace NntpApp.forms
{
	public class NewsgroupWizardEditForm : Form
	{
		private TableNewsgroup table;
		
		/// <summary>
		/// Cap passed to the preset lookup, limiting how many groups are fetched for the category.
		/// </summary>
		private const int MaxNewsgroups = 2000;
		
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelCategoryName;
		private System.Windows.Forms.PictureBox pictureBoxCategoryIcon;
		private System.Windows.Forms.Label labelSearch;
		private SearchTextControl searchTextControl;
		
		private System.ComponentModel.Container components = null;

		private static XResource resources = new XResource("Newsgroup Wizard: Select");
		private int categoryID;
		private bool selectedTop10;
		private List<Newsgroup> newsgroups;
		/// <summary>
		/// Copy of the starting selection, taken once loading has finished.
		/// </summary>
		private Set<Newsgroup> oldSubscribed;
		/// <summary>
		/// The set the user edits; colSubscribed, colNewsgroup and the "subscribe" sort all read
		/// it, so changes show only after a table refresh.
		/// </summary>
		private Set<Newsgroup> subscribed;
		/// <summary>
		/// When not null, a copy of it replaces the computed starting selection entirely.
		/// </summary>
		private Set<Newsgroup> preSubscribed;

		// Enthaelt die aktuelle Sortierungsspalte
		private string sort = "size";

		// Enthaelt die Sortierrichtung (aufsteigend/absteigend)
		private bool sortDown = true;

		public NewsgroupWizardEditForm(Image icon, string categoryName, int categoryID, bool selectTop10, Set<Newsgroup> preSubscribed)
		{
			// The list starts empty, so the table shows nothing until LoadNewsgroups finishes.
			this.categoryID = categoryID;
			this.selectedTop10 = selectTop10;
			this.newsgroups = new List<Newsgroup>();
			this.subscribed = new Set<Newsgroup>();
			this.oldSubscribed = new Set<Newsgroup>();
			this.preSubscribed = preSubscribed;

			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			
			// Init table
			InitTable();
			
			// Init icon
			if (icon != null)
			{
				pictureBoxCategoryIcon.Image = icon;
			}
			else
			{
				pictureBoxCategoryIcon.Visible = false;
			}
			
			// Init category name
			if (categoryName != null)
			{
				labelCategoryName.Text = categoryName;
			}
			
			// Localize
			this.Text = resources.Title;
			WinUtil.Translate(resources, labelSearch);
			buttonOK.Text = resources.OK;
			buttonCancel.Text = resources.Cancel;
			
			// Init colors
			WinUtil.InitColors(this);
		}

		private void InitTable()
		{
			// The column keys "subscribe" and "name" must match the strings compared in
			// table_ClickItem, table_DoubleClickItem and Sort.
			Table<Newsgroup>.Column column = table.AddColumn("subscribe", "", 20);
			column.ShowSortArrow = false;
			column.MaxWidth = 30;
			column.AddImage(colSubscribed, 20);
			column = table.AddColumn("name", "Newsgroup", 510);
			column.AddImage(colIcon, 20);
			column.AddTextStyle(colNewsgroup);
			NntpUtilWindows.AddNewsgroupSizeColumn(table, delegate(Newsgroup group) { return group; });
					
			Sort(newsgroups);		
			
			table.Items = newsgroups;
			table.SetSort(sort, sortDown);
			table.Localize(resources);
			table.LoadConfig("NewsgroupWizardEdit2");
			// Keystrokes aimed at the table are passed to the search box.
			table.RedirectInputToTextbox = TextControlAdapter.New(searchTextControl);
		}
		
		// Nicht-UI-Thread
		private Image colSubscribed(object obj)
		{
			// The cell value arrives as object and is cast, so the table must hold only Newsgroup
			// items.
			if (subscribed.Contains((Newsgroup) obj))
				return Images.CheckboxOn;
			return Images.CheckboxOff;
		}

		private Image colIcon(Newsgroup group)
		{
			return Images.Get(NntpUtil.GetNewsgroupIcon(group));
		}

		private XTextStyle colNewsgroup(Newsgroup group)
		{
			XTextStyle ts = new XTextStyle(group.Name);
			// Being subscribed takes priority: a subscribed group with activity 150 is dark blue,
			// not dim gray; only unsubscribed groups under 200 are grayed.
			if (subscribed.Contains(group))
				ts.Color = XColor.DarkBlue;
			else if (group.Activity < 200)
				ts.Color = XColor.DimGray;
			return ts;
		}

		private string colFiles(Newsgroup group)
		{
			return group.NumFiles.ToString();
		}

		private string colFilegroups(Newsgroup group)
		{
			return group.NumFileGroups.ToString();
		}

		private XTextStyle colThumbnails(Newsgroup group)
		{
			return NntpUtil.FormatNewsgroupThumbnails(group.Thumbnails);
		}

		private string colArticles(Newsgroup group)
		{
			return NntpUtil.FormatNewsgroupSize(group.Activity);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );

		}

		#region Windows Form Designer Generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.table = new NntpApp.controls.TableNewsgroup();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelCategoryName = new System.Windows.Forms.Label();
			this.pictureBoxCategoryIcon = new System.Windows.Forms.PictureBox();
			this.labelSearch = new System.Windows.Forms.Label();
			this.searchTextControl = new NntpApp.controls.SearchTextControl();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxCategoryIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			            | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right;
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.CanChangeSelection = true;
			this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(8, 40);
			this.table.Name = "table";
			this.table.ScrollBarAlwaysVisible = false;
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.table.Size = new System.Drawing.Size(614, 412);
			this.table.TabIndex = 0;
			this.table.Sort += new NntpApp.controls.Table<NntpApp.nntp.Newsgroup>.SortEventHandler(this.table_Sort);
			this.table.ClickItem += new NntpApp.controls.Table<NntpApp.nntp.Newsgroup>.ClickItemHandler(this.table_ClickItem);
			this.table.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.Newsgroup>.ClickItemHandler(this.table_DoubleClickItem);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(464, 464);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(544, 464);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Abbrechen";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelCategoryName
			// 
			this.labelCategoryName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelCategoryName.Location = new System.Drawing.Point(40, 8);
			this.labelCategoryName.Name = "labelCategoryName";
			this.labelCategoryName.Size = new System.Drawing.Size(256, 24);
			this.labelCategoryName.TabIndex = 3;
			this.labelCategoryName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pictureBoxCategoryIcon
			// 
			this.pictureBoxCategoryIcon.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBoxCategoryIcon.Location = new System.Drawing.Point(12, 8);
			this.pictureBoxCategoryIcon.Name = "pictureBoxCategoryIcon";
			this.pictureBoxCategoryIcon.Size = new System.Drawing.Size(24, 24);
			this.pictureBoxCategoryIcon.TabIndex = 4;
			this.pictureBoxCategoryIcon.TabStop = false;
			// 
			// labelSearch
			// 
			this.labelSearch.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.labelSearch.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelSearch.Location = new System.Drawing.Point(419, 8);
			this.labelSearch.Name = "labelSearch";
			this.labelSearch.Size = new System.Drawing.Size(84, 23);
			this.labelSearch.TabIndex = 21;
			this.labelSearch.Text = "Search:";
			this.labelSearch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// searchTextControl
			// 
			this.searchTextControl.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.searchTextControl.Location = new System.Drawing.Point(509, 8);
			this.searchTextControl.Name = "searchTextControl";
			this.searchTextControl.SelectionStart = 0;
			this.searchTextControl.Size = new System.Drawing.Size(111, 20);
			this.searchTextControl.TabIndex = 22;
			this.searchTextControl.SearchTextChanged += new System.EventHandler(this.searchTextControl_SearchTextChanged);
			// 
			// NewsgroupWizardEditForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(630, 496);
			this.Controls.Add(this.searchTextControl);
			this.Controls.Add(this.labelSearch);
			this.Controls.Add(this.pictureBoxCategoryIcon);
			this.Controls.Add(this.labelCategoryName);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.table);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewsgroupWizardEditForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Newsgroups auswählen";
			this.Load += new System.EventHandler(this.NewsgroupWizardEditForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxCategoryIcon)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		
		private void table_ClickItem(Newsgroup group, int index, string column)
		{
			// A single click toggles only on the checkbox column.
			if (column == "subscribe")
			{
				ToggleSubscription(group);
			}
		}

		private void table_DoubleClickItem(Newsgroup group, int index, string column)
		{
			// A double-click toggles only outside the checkbox column, so the name cell also works
			// as a toggle.
			if (column != "subscribe")
			{
				ToggleSubscription(group);
			}
		}
		
		private void ToggleSubscription(Newsgroup group)
		{
			if (subscribed.Contains(group))
				subscribed.Remove(group);
			else
				subscribed.Add(group);
			// The refresh repaints the checkbox image and the name color, which are read from the
			// set at draw time.
			table.Refresh();
		}
		
		private void Sort(List<Newsgroup> list)
		{
			// An unknown column key leaves the order unchanged, and only the reversal below
			// applies.
			if (sort == "name")
				list.Sort(new Newsgroup.SortName());
			else if (sort == "size")
				list.Sort(new Newsgroup.SortSize());
			else if (sort == "subscribe")
				list.Sort(new Newsgroup.SortSubscribedObject(subscribed));
			// When sortDown is false, the order the comparer produced is reversed.
			if (! sortDown)	
				list.Reverse();
		}
				
		private void table_Sort(List<Newsgroup> list, string column, bool down)
		{
			// The column and direction are stored so that later Sort calls, from loading and from
			// searching, keep the order the user chose.
			sort = column;
			sortDown = down;
			Sort(list);
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}
		
		public Set<Newsgroup> GetSubscribed()
		{
			return subscribed;
		}
		
		private void LoadNewsgroups()
		{
			WinUtil.SetBusy(this, true);
			// Sort and InitSubscribed run on this worker thread; only the table update is
			// marshalled back to the UI thread.
			ThreadUtil.StartThread("LoadPresetNewsgroups", delegate() {
				try
				{
					List<int> ids = new List<int>();
					ids.Add(categoryID);

					// Get groups from database (max. groups pro category)
					newsgroups = PresetGroups.Instance.Get(ids, MaxNewsgroups)[categoryID];

					if (AppConfig.Instance.GetFilterErotic())
						newsgroups = NntpUtil.RemoveEroticNewsgroups(newsgroups);
									
					// Sort			
					Sort(newsgroups);
					
					// Get subscribed newsgroups (from database)
					subscribed = InitSubscribed(newsgroups);
					oldSubscribed = new Set<Newsgroup>(subscribed);
					
					// Skips the UI update if the form was closed while loading.
					if (! IsDisposed)
					{
						ThreadUtilWindows.RunInMainThreadWait(this, delegate
						{
							// Update table
							table.Items = newsgroups;
							table.Refresh();
						});
					}
				}
				catch (Exception e)
				{
					WinUtil.SetBusy(this, false);
					// Shows the error on the UI thread and leaves the table as it was.
					ThreadUtilWindows.RunInMainThreadWait(this, delegate() { MessageBox.Show(this, e.Message); });
				}
				finally
				{
					WinUtil.SetBusy(this, false);
				}
			});
		}
		
		private Set<Newsgroup> InitSubscribed(List<Newsgroup> newsgroups)
		{
			newsgroups = new List<Newsgroup>(newsgroups);
			// Works on a copy so the size sort does not reorder the displayed list; this order
			// also decides which ten groups are taken below.
			newsgroups.Sort(new Newsgroup.SortSize());
			
			// Vorausgewählte Newsgroups
			if (preSubscribed != null)
				return new Set<Newsgroup>(preSubscribed);
			
			// Reached only when no preset selection was passed: it starts from existing
			// subscriptions whose names are assigned to categories.
			Set<Newsgroup> subscribed = new Set<Newsgroup>();
			
			// Ersetze bestehende Abonnements
			Set<string> usenetSubscribed = NewsgroupList.Subscribed.GetNewsgroupNamesAssignedToCategories();
			foreach (Newsgroup group in newsgroups)
			{
				if (usenetSubscribed.Contains(group.Name))
					subscribed.Add(group);
			}
			
			// Dazu 10 Stueck
			if ((selectedTop10))
			{
				// Markiere die n groessten Newsgroups
				foreach (Newsgroup group in ListUtil.First(10, newsgroups))
					subscribed.Add(group);					
			}
			
			return subscribed;
		}

		private void searchTextControl_SearchTextChanged(object sender, System.EventArgs e)
		{
			// Filters a copy of the full loaded list, re-sorted with the current column, so
			// clearing the search restores every group.
			List<Newsgroup> searchResult = new List<Newsgroup>(newsgroups);
			Sort(searchResult);
			
			string search = searchTextControl.Text.ToLower();
			// An empty search, or a pattern StringSearch cannot parse, shows the unfiltered list.
			if (StringUtil.IsNotEmpty(search))
			{
				StringSearch parser = StringSearch.Parse(search);
				if (parser != null)
				{
					List<Newsgroup> tmpSearchResult = new List<Newsgroup>();
					foreach (Newsgroup group in searchResult)
					{
						if (parser.Search(group.Name))
							tmpSearchResult.Add(group);
					}
					searchResult = tmpSearchResult;
				}
			}

			// Selection and scroll are reset because positions in the old list no longer match the
			// new items.
			table.SetNoSelection();
			table.ScrollTo(0);
			table.Items = searchResult;
			table.Refresh();
			searchTextControl.Focus();
		}

		private void NewsgroupWizardEditForm_Load(object sender, System.EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				// The buttons are laid out before loading starts, while a Graphics object is
				// available for measuring.
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, new Button[] { buttonOK, buttonCancel });
			}
			LoadNewsgroups();
		}
	}
}
