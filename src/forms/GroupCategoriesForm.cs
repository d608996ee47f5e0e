/*
 * Provides a single-instance window for creating, deleting and renaming newsgroup categories and
 * for ticking which newsgroups belong to each one, with every edit staged until OK is pressed. The
 * constructor copies the subscribed list's categories into local name and group maps. Later edits
 * read and write only those maps and append Action records to a pending list, where a new record
 * can cancel earlier conflicting ones. Choosing a category in the left table loads its ticked
 * group names and a filter, and UpdateGroupList then rebuilds the right table from that filter and
 * the search text. OK replays the pending actions against the subscribed list in order, while
 * Cancel closes without replaying them, and the listenEvents flag mutes the rename and
 * category-selection handlers while the form changes controls itself.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
	public class GroupCategoriesForm : Form
	{
		private static XResource resources = new XResource("Manage Categories");
		/// <summary>
		/// Holds the open form so ShowForm can reuse it; the constructor sets it and Dispose clears
		/// it.
		/// </summary>
		private static GroupCategoriesForm Instance = null;

		/// <summary>
		/// Kinds of staged edit; Action.Apply maps each kind to one NewsgroupList call.
		/// </summary>
		private enum ActionEnum
		{
			NewCategory = 0,
			DeleteCategory = 1,
			RenameCategory = 2,
			AddGroupToCategory = 3,
			RemoveGroupFromCategory = 4,
		}

		/// <summary>
		/// One staged edit, recorded while the user works and replayed against the real list only
		/// by CommitChanges.
		/// </summary>
		private class Action
		{
			private ActionEnum cmd;
			private NewsgroupList.Category category;
			/// <summary>
			/// Holds the new name for a rename or the newsgroup name for an add or remove; it is
			/// null for create and delete.
			/// </summary>
			private string value;

			public Action(ActionEnum cmd, NewsgroupList.Category category, string value)
			{
				this.cmd = cmd;
				this.category = category;
				this.value = value;
			}

			public void Apply(NewsgroupList list)
			{
				switch (this.cmd)
				{
					case ActionEnum.NewCategory:
						list.AddCategory(this.category);
						break;
					case ActionEnum.DeleteCategory:
						list.RemoveCategory(this.category);
						break;
					case ActionEnum.RenameCategory:
						list.RenameCategory(this.category, this.value);
						break;
					case ActionEnum.AddGroupToCategory:
						list.AddGroupToCategory(this.category, this.value);
						break;
					case ActionEnum.RemoveGroupFromCategory:
						list.RemoveGroupFromCategory(this.category, this.value);
						break;
				}
			}

			/// <summary>
			/// Decides whether this newer action makes an earlier one obsolete; AddAction drops
			/// every earlier action for which this returns true. A delete wipes every earlier
			/// action on the same category, a rename replaces an earlier rename, and adding and
			/// removing the same group undo each other. Example: adding "a" to X and then removing
			/// "a" from X leaves only the remove in the list.
			/// </summary>
			public bool CancelsOther(Action other)
			{
				if (this.cmd == ActionEnum.DeleteCategory)
					return other.category == this.category;
				else if (this.cmd == ActionEnum.RenameCategory)
					return other.category == this.category && other.cmd == ActionEnum.RenameCategory;
				else if (this.cmd == ActionEnum.AddGroupToCategory)
					return other.category == this.category && other.cmd == ActionEnum.RemoveGroupFromCategory && other.value == this.value;
				else if (this.cmd == ActionEnum.RemoveGroupFromCategory)
					return other.category == this.category && other.cmd == ActionEnum.AddGroupToCategory && other.value == this.value;
				// Creating a category never cancels anything.
				return false;
			}
		}

		/// <summary>
		/// Table row for a category; its text is the staged name rather than the category's own
		/// Name.
		/// </summary>
		public class CategoryWrapper
		{
			private GroupCategoriesForm frm;
			public NewsgroupList.Category Category;
			public CategoryWrapper(GroupCategoriesForm frm, NewsgroupList.Category cat)
			{
				this.frm = frm;
				this.Category = cat;
			}
			public override string ToString()
			{
				return frm.GetCategoryName(Category);
			}
			/// <summary>
			/// Equality and hash go by the wrapped category, so a freshly built wrapper can locate,
			/// remove or select the existing row for that category.
			/// </summary>
			public override bool Equals(object obj)
			{
				return ((CategoryWrapper)obj).Category == this.Category;
			}
			public override int GetHashCode()
			{
				return Category.GetHashCode();
			}
		}


		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Button buttonNew;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Panel panelFrame;
		private NntpApp.controls.ComboBoxEx comboBoxFilter;
		private NntpApp.controls.TableNewsgroup tableSelect;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.ContextMenu ctxMenu;
		private System.Windows.Forms.MenuItem miDelete;
		private System.Windows.Forms.MenuItem miNew; 
		private System.Windows.Forms.ContextMenuStrip ctxMenuNewsgroups;
		private System.Windows.Forms.ToolStripMenuItem miOpenNewsgroup;
		private NntpApp.controls.SearchTextControl searchTextControl;

		private NntpApp.controls.TableCategoryWrapper tableCategories;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Names of the groups ticked for the current category; SelectCategory replaces this set
		/// whenever another category is chosen.
		/// </summary>
		private Set<string> selected = new Set<string>();
		/// <summary>
		/// Staged per-category group lists and names, seeded from the real categories in the
		/// constructor and changed only locally until commit.
		/// </summary>
		private Map<NewsgroupList.Category, List<string>> categoryToGroups = new Map<NewsgroupList.Category, List<string>>();
		private Map<NewsgroupList.Category, string> categoryToName = new Map<NewsgroupList.Category, string>();
		private System.Windows.Forms.Label labelSearch;
		private System.Windows.Forms.Label labelFilter;
		/// <summary>
		/// Two-way map between filter ids and combo entries; the id is the value stored in the app
		/// config for each category.
		/// </summary>
		private Dictionary<string, NewsgroupFilter> idToFilter = new Dictionary<string, NewsgroupFilter>();
		private Dictionary<NewsgroupFilter, string> filterToID = new Dictionary<NewsgroupFilter, string>();
		/// <summary>
		/// Pending edits in the order they were made, already pruned by AddAction.
		/// </summary>
		private List<Action> actions = new List<Action>();

		// listenEvents is false while we are programmatically changing selection etc.
		private bool listenEvents = true;
		private System.Windows.Forms.Button buttonDownloadList;

		/// <summary>
		/// Current sort column and direction for the newsgroup table, kept so that rebuilt lists
		/// keep the user's order.
		/// </summary>
		private string sort;
		private bool sortDown;

		private GroupCategoriesForm(NewsgroupList.Category selectCategory)
		{
			GroupCategoriesForm.Instance = this;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;

			// Iterates a copy of the filtered categories and snapshots each category's group list,
			// so edits made here leave the live category untouched until commit.
			foreach (NewsgroupList.Category cat in new List<NewsgroupList.Category>(NewsgroupList.Subscribed.CategoriesFiltered))
			{
				this.tableCategories.Items.Add(new CategoryWrapper(this, cat));
				this.categoryToGroups[cat] = new List<string>(cat.Newsgroups);
				this.categoryToName[cat] = cat.Name;
			}
			this.Text = resources["manage_newsgroups"];

			WinUtil.Translate(resources, new Control[] { buttonNew, buttonDelete, labelName, labelFilter, labelSearch });
			WinUtil.Translate(resources, miDelete, "miDelete");
			WinUtil.Translate(resources, miNew, "miNew");
			buttonCancel.Text = resources.Cancel;
			buttonOK.Text = resources.OK;
			buttonDownloadList.Text = resources["downloadList"];
			miOpenNewsgroup.Text = new XResource("Article Context Menu")["miOpenNewsgroup"];
			miOpenNewsgroup.Image = Images.Newsgroup;

			// The tables need their columns, and the combo needs its filters, before
			// SelectCategory can select rows and filter entries.
			this.InitTableNewsgroups();
			this.InitTableCategories();
			this.InitFilters();
			WinUtil.InitColors(this);
			if (selectCategory != null)
				this.SelectCategory(selectCategory);
		}

		private void InitTableNewsgroups()
		{
			// Narrow checkbox column. Clicking one of its cells toggles membership and clicking
			// its header toggles the filter, so sorting on it is disabled.
			Table<Newsgroup>.Column colSel = this.tableSelect.AddColumn("select", "", 20);
			colSel.ShowSortArrow = false;
			colSel.CanSort = false;
			tableSelect.ClickHeader += new Table<Newsgroup>.ClickHeaderHandler(tableSelect_ClickHeader);
			colSel.MaxWidth = 30;
			colSel.AddImage(new Table<Newsgroup>.GetImage(colSelected), 20);

			Table<Newsgroup>.Column col1 = this.tableSelect.AddColumn("newsgroup", resources["newsgroup"], 440);
			col1.AddImage(new Table<Newsgroup>.GetImage(this.ColNewsgroupIcon), 20);
			col1.AddTextStyle(new Table<Newsgroup>.GetTextStyle(this.colName));

			Table<Newsgroup>.Column colsize = NntpUtilWindows.AddNewsgroupSizeColumn<Newsgroup>(tableSelect, delegate(Newsgroup ng)
			{
				return ng;
			});

			colsize.CanMove = false;

			this.tableSelect.CaptureFocus = false;
			// Typing while a table has focus goes into the search box.
			this.tableSelect.RedirectInputToTextbox = TextControlAdapter.New(this.searchTextControl);

			// The default order is by name ascending; sortDown being true means SortNewsgroups
			// does not reverse the list.
			this.sort = "newsgroup";
			this.sortDown = true;
			this.tableCategories.SetSort(this.sort, this.sortDown);
		}

		private void tableSelect_ClickHeader(string column)
		{
			if (column == "select")
				this.ToggleFilter();
		}

		/// <summary>
		/// Flips between the assigned-to-category view and a broader one. From the assigned view it
		/// picks the filter that GetBestMatchingFilterForCategory suggests, or else the "all"
		/// filter. From any other view it goes back to index 0, which InitFilters fills with the
		/// assigned-category filter. Changing the combo selection fires
		/// comboBoxFilter_SelectedIndexChanged, which stores the choice and rebuilds the list.
		/// </summary>
		private void ToggleFilter()
		{
			NewsgroupFilter filter = this.comboBoxFilter.SelectedItem as NewsgroupFilter;
			if (filter == null)
				return;

			if (filter is NewsgroupFilterAssignedCategory)
			{
				if (this.currentCategory != null)
				{
					NewsgroupFilter bestFilter = this.GetBestMatchingFilterForCategory(this.currentCategory);
					if (bestFilter == null)
					{
						this.idToFilter.TryGetValue("all", out bestFilter);
					}
					if (bestFilter != null)
					{
						this.comboBoxFilter.SelectedItem = bestFilter;
					}
				}
			}
			else
			{
			    this.comboBoxFilter.SelectedIndex = 0;
			}
		}

		private void InitTableCategories()
		{
			Table<CategoryWrapper>.Column col = this.tableCategories.AddColumn("category", resources["labelCategories"], 200);
			col.CanSort = false;
			col.CanMove = false;
			col.AddImage(new Table<CategoryWrapper>.GetImage(this.CategoriesColIcon), 16);
			col.AddText(new Table<CategoryWrapper>.GetText(this.CategoriesColCategoryName));
			this.tableCategories.CaptureFocus = false;
			this.tableCategories.RedirectInputToTextbox = TextControlAdapter.New(this.searchTextControl);
		}

		/// <summary>
		/// The current category's row gets the highlighted folder image.
		/// </summary>
		private Image CategoriesColIcon(CategoryWrapper category)
		{
			if (this.currentCategory != null && this.currentCategory == category.Category)
			{
				return Images.GetRequested(Images.Folder);
			}
			return Images.Folder;
		}

		private string CategoriesColCategoryName(object obj)
		{
			return this.GetCategoryName(((CategoryWrapper)obj).Category);
		}

		private Image colSelected(Newsgroup group)
		{
			return this.IsSelected(group) ? Images.CheckboxOn : Images.CheckboxOff;
		}

		private Image ColNewsgroupIcon(Newsgroup group)
		{
			return Images.Get(NntpUtil.GetNewsgroupIcon(group));
		}

		/// <summary>
		/// Ticked groups are drawn in dark blue.
		/// </summary>
		public XTextStyle colName(Newsgroup group)
		{
			XTextStyle ts = new XTextStyle(group.Name);
			if (this.IsSelected(group))
				ts.Color = XColor.DarkBlue;
			return ts;
		}

		private bool IsSelected(Newsgroup group)
		{
			return this.selected.Contains(group.Name);
		}

		/// <param name="selectCategory">If not null, this category will be selected</param>
		static public void ShowForm(NewsgroupList.Category selectCategory)
		{
			if (!WinUtil.BringToFront(GroupCategoriesForm.Instance))
			{
				GroupCategoriesForm frm = new GroupCategoriesForm(selectCategory);
				frm.Show();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Clearing Instance lets the next ShowForm call build a fresh form.
				GroupCategoriesForm.Instance = null;
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonNew = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.panelFrame = new System.Windows.Forms.Panel();
			this.comboBoxFilter = new NntpApp.controls.ComboBoxEx();
			this.tableSelect = new NntpApp.controls.TableNewsgroup();
			this.ctxMenuNewsgroups = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miOpenNewsgroup = new System.Windows.Forms.ToolStripMenuItem();
			this.searchTextControl = new NntpApp.controls.SearchTextControl();
			this.labelFilter = new System.Windows.Forms.Label();
			this.labelSearch = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.ctxMenu = new System.Windows.Forms.ContextMenu();
			this.miNew = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.tableCategories = new NntpApp.controls.TableCategoryWrapper();
			this.buttonDownloadList = new System.Windows.Forms.Button();
			this.panelFrame.SuspendLayout();
			this.ctxMenuNewsgroups.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelName.Location = new System.Drawing.Point(12, 8);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(40, 24);
			this.labelName.TabIndex = 1;
			this.labelName.Text = "Name:";
			this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelName.Click += new System.EventHandler(this.labelName_Click);
			// 
			// textBoxName
			// 
			this.textBoxName.Enabled = false;
			this.textBoxName.Location = new System.Drawing.Point(64, 8);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(168, 20);
			this.textBoxName.TabIndex = 2;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// buttonNew
			// 
			this.buttonNew.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.buttonNew.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonNew.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonNew.Location = new System.Drawing.Point(8, 496);
			this.buttonNew.Name = "buttonNew";
			this.buttonNew.Size = new System.Drawing.Size(96, 23);
			this.buttonNew.TabIndex = 5;
			this.buttonNew.Text = "Neue Kategorie";
			this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
			// 
			// buttonDelete
			// 
			this.buttonDelete.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.buttonDelete.Enabled = false;
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDelete.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonDelete.Location = new System.Drawing.Point(112, 496);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(64, 23);
			this.buttonDelete.TabIndex = 6;
			this.buttonDelete.Text = "Löschen";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// panelFrame
			// 
			this.panelFrame.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.panelFrame.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelFrame.Controls.Add(this.comboBoxFilter);
			this.panelFrame.Controls.Add(this.tableSelect);
			this.panelFrame.Controls.Add(this.textBoxName);
			this.panelFrame.Controls.Add(this.labelName);
			this.panelFrame.Controls.Add(this.searchTextControl);
			this.panelFrame.Controls.Add(this.labelFilter);
			this.panelFrame.Controls.Add(this.labelSearch);
			this.panelFrame.Location = new System.Drawing.Point(204, 8);
			this.panelFrame.Name = "panelFrame";
			this.panelFrame.Size = new System.Drawing.Size(574, 484);
			this.panelFrame.TabIndex = 8;
			// 
			// comboBoxFilter
			// 
			this.comboBoxFilter.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboBoxFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFilter.Enabled = false;
			this.comboBoxFilter.Location = new System.Drawing.Point(56, 55);
			this.comboBoxFilter.MaxDropDownItems = 20;
			this.comboBoxFilter.Name = "comboBoxFilter";
			this.comboBoxFilter.Size = new System.Drawing.Size(234, 21);
			this.comboBoxFilter.TabIndex = 6;
			this.comboBoxFilter.SelectedIndexChanged += new System.EventHandler(this.comboBoxFilter_SelectedIndexChanged);
			// 
			// tableSelect
			// 
			this.tableSelect.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.tableSelect.BackColor = System.Drawing.SystemColors.Control;
			this.tableSelect.CanChangeSelection = true;
			this.tableSelect.ContextMenuStrip = this.ctxMenuNewsgroups;
			this.tableSelect.Enabled = false;
			this.tableSelect.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableSelect.HeaderHeight = 18;
			this.tableSelect.ItemHeight = 16;
			this.tableSelect.Location = new System.Drawing.Point(12, 81);
			this.tableSelect.Name = "tableSelect";
			this.tableSelect.ScrollBarAlwaysVisible = false;
			this.tableSelect.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.tableSelect.Size = new System.Drawing.Size(550, 391);
			this.tableSelect.TabIndex = 5;
			this.tableSelect.Sort += new NntpApp.controls.Table<Newsgroup>.SortEventHandler(this.tableSelect_Sort);
			this.tableSelect.ClickItem += new NntpApp.controls.Table<Newsgroup>.ClickItemHandler(this.tableSelect_ClickItem);
			this.tableSelect.DoubleClickItem += new NntpApp.controls.Table<Newsgroup>.ClickItemHandler(this.tableSelect_DoubleClickItem);
			// 
			// ctxMenuNewsgroups
			// 
			this.ctxMenuNewsgroups.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miOpenNewsgroup});
			this.ctxMenuNewsgroups.Name = "ctxMenuNewsgroups";
			this.ctxMenuNewsgroups.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.ctxMenuNewsgroups.Size = new System.Drawing.Size(169, 26);
			this.ctxMenuNewsgroups.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenuNewsgroups_Opening);
			// 
			// miOpenNewsgroup
			// 
			this.miOpenNewsgroup.Name = "miOpenNewsgroup";
			this.miOpenNewsgroup.Size = new System.Drawing.Size(168, 22);
			this.miOpenNewsgroup.Text = "Open Newsgroup";
			this.miOpenNewsgroup.Click += new System.EventHandler(this.miOpenNewsgroup_Click);
			// 
			// searchTextControl
			// 
			this.searchTextControl.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.searchTextControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
			this.searchTextControl.Enabled = false;
			this.searchTextControl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.searchTextControl.Location = new System.Drawing.Point(422, 54);
			this.searchTextControl.Name = "searchTextControl";
			this.searchTextControl.SelectionStart = 0;
			this.searchTextControl.Size = new System.Drawing.Size(137, 24);
			this.searchTextControl.TabIndex = 7;
			this.searchTextControl.SearchTextChanged += new System.EventHandler(this.searchTextControl_SearchTextChanged);
			// 
			// labelFilter
			// 
			this.labelFilter.Location = new System.Drawing.Point(13, 57);
			this.labelFilter.Name = "labelFilter";
			this.labelFilter.Size = new System.Drawing.Size(41, 16);
			this.labelFilter.TabIndex = 9;
			this.labelFilter.Text = "Filter:";
			this.labelFilter.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelFilter.Click += new System.EventHandler(this.labelFilter_Click);
			// 
			// labelSearch
			// 
			this.labelSearch.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.labelSearch.Location = new System.Drawing.Point(338, 57);
			this.labelSearch.Name = "labelSearch";
			this.labelSearch.Size = new System.Drawing.Size(77, 15);
			this.labelSearch.TabIndex = 8;
			this.labelSearch.Text = "Search:";
			this.labelSearch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.labelSearch.Click += new System.EventHandler(this.labelSearch_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(626, 496);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 9;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(706, 496);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 10;
			this.buttonCancel.Text = "Abbrechen";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// ctxMenu
			// 
			this.ctxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miNew,
            this.miDelete});
			// 
			// miNew
			// 
			this.miNew.Index = 0;
			this.miNew.Text = "Neue Kategorie";
			this.miNew.Click += new System.EventHandler(this.miNew_Click);
			// 
			// miDelete
			// 
			this.miDelete.Index = 1;
			this.miDelete.Text = "Kategorie löschen";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// tableCategories
			// 
			this.tableCategories.AllowDrop = true;
			this.tableCategories.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left)));
			this.tableCategories.BackColor = System.Drawing.SystemColors.Control;
			this.tableCategories.CanChangeSelection = true;
			this.tableCategories.ContextMenu = this.ctxMenu;
			this.tableCategories.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableCategories.HeaderHeight = 18;
			this.tableCategories.ImeMode = System.Windows.Forms.ImeMode.On;
			this.tableCategories.ItemHeight = 16;
			this.tableCategories.Location = new System.Drawing.Point(8, 8);
			this.tableCategories.Name = "tableCategories";
			this.tableCategories.ScrollBarAlwaysVisible = false;
			this.tableCategories.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.tableCategories.Size = new System.Drawing.Size(192, 484);
			this.tableCategories.TabIndex = 12;
			this.tableCategories.SelectionChanged += new NntpApp.controls.Table<GroupCategoriesForm.CategoryWrapper>.SelectionChangedHandler(this.tableCategories_SelectionChanged);
			// 
			// buttonDownloadList
			// 
			this.buttonDownloadList.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.buttonDownloadList.Location = new System.Drawing.Point(185, 496);
			this.buttonDownloadList.Name = "buttonDownloadList";
			this.buttonDownloadList.Size = new System.Drawing.Size(88, 23);
			this.buttonDownloadList.TabIndex = 13;
			this.buttonDownloadList.Text = "Download List";
			this.buttonDownloadList.UseVisualStyleBackColor = true;
			this.buttonDownloadList.Click += new System.EventHandler(this.buttonDownloadList_Click);
			// 
			// GroupCategoriesForm
			// 
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(786, 526);
			this.Controls.Add(this.buttonDownloadList);
			this.Controls.Add(this.tableCategories);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.panelFrame);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonNew);
			this.MaximizeBox = false;
			this.Name = "GroupCategoriesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Kategorien verwalten";
			this.Closed += new System.EventHandler(this.GroupCategoriesForm_Closed);
			this.Activated += new System.EventHandler(this.GroupCategoriesForm_Activated);
			this.Load += new System.EventHandler(this.GroupCategoriesForm_Load);
			this.panelFrame.ResumeLayout(false);
			this.panelFrame.PerformLayout();
			this.ctxMenuNewsgroups.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Closing disposes the form, which also clears Instance.
		/// </summary>
		private void GroupCategoriesForm_Closed(object sender, System.EventArgs e)
		{
			this.Dispose();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Only OK applies the pending actions; Cancel and closing the window leave the real
		/// categories unchanged.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			this.CommitChanges();
			this.Close();
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			this.DeleteCategory();
		}

		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			this.DeleteCategory();
		}

		private void buttonNew_Click(object sender, System.EventArgs e)
		{
			this.NewCategory();
		}

		private void miNew_Click(object sender, System.EventArgs e)
		{
			this.NewCategory();
		}

		/// <summary>
		/// Returns the staged list for a category. When the lookup yields null, as for a category
		/// created in this form, it creates and stores an empty list. Callers change the returned
		/// list in place.
		/// </summary>
		private List<string> GetGroupsForCategory(NewsgroupList.Category cat)
		{
			List<string> groups = this.categoryToGroups[cat];
			if (groups == null)
			{
				groups = new List<string>();
				this.categoryToGroups[cat] = groups;
			}
			return groups;
		}

		/// <summary>
		/// Returns the staged name; when none is stored it falls back to the category's own Name
		/// and caches it.
		/// </summary>
		private string GetCategoryName(NewsgroupList.Category cat)
		{
			string name = this.categoryToName[cat];
			if (name == null)
			{
				name = cat.Name;
				this.categoryToName[cat] = name;
			}
			return name;
		}

		/// <summary>
		/// Deletes every selected category, which may be several after a multi-selection. It loops
		/// over a copy of the selection because each deletion changes the table.
		/// </summary>
		private void DeleteCategory()
		{
			List<CategoryWrapper> selectedItems = this.tableCategories.GetSelectedItems();
			foreach(CategoryWrapper cat in new List<CategoryWrapper>(selectedItems))
			{
				this.DeleteCategory(cat.Category);
			}
			this.tableCategories.Refresh();
		}

		private void DeleteCategory(NewsgroupList.Category cat)
		{
			if (cat == null)
				return;
			this.listenEvents = false;
			try
			{
				// The row is found by its category, thanks to CategoryWrapper.Equals.
				this.tableCategories.Items.Remove(new CategoryWrapper(this, cat));

				this.AddAction(new Action(ActionEnum.DeleteCategory, cat, null));

				// Clears the editor panel, since the deleted category can no longer be edited.
				this.SelectCategory(null);
			}
			finally
			{
				this.listenEvents = true;
			}
		}

		/// <summary>
		/// Creates a category with the default name, selects it in both the editor and the table,
		/// and stages a NewCategory action. The new category has no staged entries yet, so its name
		/// and group list come from the lazy fallbacks.
		/// </summary>
		private void NewCategory()
		{
			this.listenEvents = false;
			try
			{
				NewsgroupList.Category cat = new NewsgroupList.Category(resources["name_new_category"]);
				this.SelectCategory(cat);
				var wrapper = new CategoryWrapper(this, cat);
				this.tableCategories.Items.Add(wrapper);
				this.tableCategories.SetSelectedItem(wrapper);
				this.AddAction(new Action(ActionEnum.NewCategory, cat, null));
				this.tableCategories.Refresh();
			}
			finally
			{
				this.listenEvents = true;
			}
		}

		/// <summary>
		/// Called from the name box on each text change. An empty name falls back to the default
		/// name, and an unchanged name stages nothing. Otherwise the staged name is set and a
		/// RenameCategory action replaces any earlier rename of the same category. Replacing the
		/// row with an equal wrapper at its index makes the table redraw it with the new name.
		/// </summary>
		private void RenameCategory(string newName)
		{
			if (StringUtil.IsEmpty(newName))
			{
				newName = resources["name_new_category"];
			}
			this.listenEvents = false;
			try
			{
				NewsgroupList.Category cat = this.currentCategory;
				if (cat == null)
					return;
				if (this.GetCategoryName(cat) == newName)
				{
					return;
				}
				this.categoryToName[cat] = newName;

				this.AddAction(new Action(ActionEnum.RenameCategory, cat, newName));

				var wrapper = new CategoryWrapper(this, cat);
				var index = this.tableCategories.Items.IndexOf(wrapper);
				if (index != -1)
					this.tableCategories.Items[index] = wrapper;
				this.tableCategories.Refresh();
			}
			finally
			{
				this.listenEvents = true;
			}
		}

		/// <summary>
		/// Adds the group to the staged list and stages the action; the caller has already updated
		/// selected.
		/// </summary>
		private void AddGroupToCategory(string groupName)
		{
			if (this.currentCategory == null)
				return;
			var groups = this.GetGroupsForCategory(this.currentCategory);
			groups.Add(groupName);

			this.AddAction(new Action(ActionEnum.AddGroupToCategory, this.currentCategory, groupName));
		}

		private void RemoveGroupFromCategory(string groupName)
		{
			if (this.currentCategory == null)
				return;
			var groups = this.GetGroupsForCategory(this.currentCategory);
			groups.Remove(groupName);

			this.AddAction(new Action(ActionEnum.RemoveGroupFromCategory, this.currentCategory, groupName));
		}

		private NewsgroupList.Category currentCategory;

		/// <summary>
		/// Rebuilds the pending list without the actions the new one cancels, then appends the new
		/// one, so the list keeps edit order. Example: pending [rename X to "A", add g to X] plus a
		/// new rename of X to "B" drops the first action, giving [add g to X, rename X to "B"].
		/// </summary>
		private void AddAction(Action action)
		{
			lock (this)
			{
				List<Action> newActions = new List<Action>();

				foreach (Action a in this.actions)
				{
					if (!action.CancelsOther(a))
					{
						newActions.Add(a);
					}
				}
				newActions.Add(action);
				this.actions = newActions;
			}
		}

		/// <summary>
		/// Ignored while the form sets the text itself, as SelectCategory does, so loading a
		/// category's name does not stage a rename.
		/// </summary>
		private void textBoxName_TextChanged(object sender, System.EventArgs e)
		{
			if (this.listenEvents)
			{
				this.RenameCategory(this.textBoxName.Text);
			}
		}

		// Select a category. If cat is null then no category is selected.
		private void SelectCategory(NewsgroupList.Category cat)
		{
			if (this.currentCategory == cat)
				return;

			this.currentCategory = cat;

			this.listenEvents = false;
			try
			{
				if (cat != null)
				{
					this.textBoxName.Enabled = true;
					this.textBoxName.Text = this.GetCategoryName(cat);
					this.textBoxName.Select(0, 0);

					this.searchTextControl.Enabled = true;
					this.searchTextControl.Text = "";
					this.comboBoxFilter.Enabled = true;
					// Takes a fresh set copied from the staged list; ToggleNewsgroups then updates
					// the set and the staged list separately.
					this.selected = new Set<string>(this.GetGroupsForCategory(cat));
					this.tableCategories.SetSelectedItem(new CategoryWrapper(this, cat));

					// Restores the filter saved for this category, or one guessed from its groups;
					// otherwise it falls back to index 0, the assigned-category view.
					NewsgroupFilter filter = this.GetFilterForCategory(cat);
					if (filter != null)
					{
						this.comboBoxFilter.SelectedItem = filter;
					}
					else
					{
						this.comboBoxFilter.SelectedIndex = 0;
					}

					this.UpdateGroupList();
				}
				else
				{
					this.textBoxName.Text = "";
					this.textBoxName.Enabled = false;

					this.searchTextControl.Enabled = false;
					this.searchTextControl.Text = "";
					this.comboBoxFilter.Enabled = false;
					this.selected.Clear();
					this.tableSelect.Enabled = false;
					this.tableSelect.Items.Clear();
					this.tableSelect.ScrollTo(0);
					this.tableSelect.Refresh();
				}
				// Enabled only for a single category; tableCategories_SelectionChanged re-enables
				// it for a multi-selection.
				this.buttonDelete.Enabled = cat != null;

				if (cat != null)
				{
				    this.tableSelect.Focus();
				}
			}
			finally
			{
				this.listenEvents = true;
			}
		}

		/// <summary>
		/// Persists the chosen filter's id under "mgcat:" plus the category's Name; an unknown
		/// filter or a missing category is ignored. The key uses the category's own Name, not a
		/// staged rename.
		/// </summary>
		private void SetFilterForCategory(NewsgroupList.Category cat, NewsgroupFilter filter)
		{
			if (cat == null || filter == null || !this.filterToID.ContainsKey(filter))
				return;
			string value = this.filterToID[filter];
			AppConfig.Instance.Set("mgcat:" + cat.Name, value);
		}

		/// <summary>
		/// A saved id that still maps to a filter wins; otherwise the filter is guessed from the
		/// category's groups.
		/// </summary>
		private NewsgroupFilter GetFilterForCategory(NewsgroupList.Category cat)
		{
			if (cat == null)
			{
				return null;
			}
			string id = AppConfig.Instance.GetString("mgcat:" + cat.Name);
			if (StringUtil.IsNotEmpty(id) && this.idToFilter.ContainsKey(id))
			{
				return this.idToFilter[id];
			}
			return this.GetBestMatchingFilterForCategory(cat);
		}

		/// <summary>
		/// Counts how often each preset category id appears in the CategoryIDs of the groups in the
		/// category's Newsgroups, and returns the filter for the most frequent id. Each group is
		/// looked up in AllGroups first and then in the subscribed list, and groups found in
		/// neither add nothing. Example: groups tagged {3,5}, {3} and {7} give counts 3→2, 5→1 and
		/// 7→1, so the result is the "cat:3" filter if InitFilters registered one.
		/// </summary>
		private NewsgroupFilter GetBestMatchingFilterForCategory(NewsgroupList.Category cat)
		{
			if (cat == null)
			{
				return null;
			}
			var countByCategoryId = new Dictionary<int, int>();
			List<string> names = this.GetGroupsForCategory(cat);
			if (names != null)
			{
				foreach (String name in cat.Newsgroups)
				{
					Newsgroup group = NewsgroupList.AllGroups.Find(name);
					if (group == null)
						group = NewsgroupList.Subscribed.Find(name);
					if (group != null && group.CategoryIDs != null)
					{
						foreach (int id in group.CategoryIDs)
						{
							if (countByCategoryId.ContainsKey(id))
							{
								countByCategoryId[id] = countByCategoryId[id] + 1;
							}
							else
							{
								countByCategoryId[id] = 1;
							}
						}
					}
				}
			}

			int bestID = 0;
			int bestCount = 0;
			// The strict > keeps the first id reached among equal counts.
			foreach(int id in countByCategoryId.Keys)
			{
				if (countByCategoryId[id] > bestCount)
				{
					bestID = id;
					bestCount = countByCategoryId[id];
				}
			}

			// With no counted ids the result is null, and callers pick a default.
			if (bestCount >= 1)
			{
				string bestFilterID = "cat:" + bestID;
				if (this.idToFilter.ContainsKey(bestFilterID))
					return this.idToFilter[bestFilterID];
			}

			return null;
		}



		/// <summary>
		/// Rebuilds the newsgroup table from the selected filter and the search text. The
		/// subscribed filter lists subscribed groups, and the assigned-category filter lists only
		/// the subscribed groups that are ticked. Every other filter tests each group in AllGroups
		/// with its own Filter method. An empty search matches every group.
		/// </summary>
		private void UpdateGroupList()
		{
            List<Newsgroup> list = new List<Newsgroup>();

			StringSearch search = null;
			string text = this.searchTextControl.Text;
			if (StringUtil.IsNotEmpty(text))
			{
				search = StringSearch.Parse(text);
			}

			NewsgroupFilter filter = this.comboBoxFilter.SelectedItem as NewsgroupFilter;
			// A null selection is treated like the all-groups filter.
			if (filter == null)
				filter = new NewsgroupFilterAllGroups();
            if (filter is NewsgroupFilterSubscribed)
            {
                foreach (Newsgroup group in NewsgroupList.Subscribed)
                {
                    if (this.Matches(group, search))
                        list.Add(group);
                }
            }
            else if (filter is NewsgroupFilterAssignedCategory)
            {
                foreach (Newsgroup group in NewsgroupList.Subscribed)
                {
                    if (this.selected.Contains(group.Name) && this.Matches(group, search))
                        list.Add(group);
                }
            }
            else
            {
                foreach (Newsgroup group in NewsgroupList.AllGroups)
                {
                    if (filter.Filter(group, false) && this.Matches(group, search))
                        list.Add(group);
                }
            }

			// When the erotic-filter setting is on, matching groups are removed from every view.
			if (AppConfig.Instance.GetFilterErotic())
				list = NntpUtil.RemoveEroticNewsgroups(list);

			this.SortNewsgroups(list);

			this.tableSelect.Enabled = true;
			this.tableSelect.Items = list;
			// Clears the row selection and scrolls to the top, since the rows have changed.
			this.tableSelect.SetNoSelection();
			this.tableSelect.ScrollTo(0);
			this.tableSelect.Refresh();
			// If a search finds nothing among the category's assigned groups, this switches to
			// index 1, the "all" filter. That fires the combo handler, which keeps the search text
			// and rebuilds the list from all groups.
			if (search != null && list.Count == 0 && this.comboBoxFilter.SelectedIndex == 0)
				this.comboBoxFilter.SelectedIndex = 1;
		}

		/// <summary>
		/// Sorts in place by name or by size, and sortDown false reverses the order. Any other
		/// column leaves the list in the order it was built.
		/// </summary>
		private void SortNewsgroups(List<Newsgroup> list)
		{
			if (this.sort == "newsgroup")
			{
				list.Sort(new Newsgroup.SortName());
				if (!this.sortDown)
					list.Reverse();
			}
			else if (this.sort == "size")
			{
				list.Sort(new Newsgroup.SortSize());
				if (!this.sortDown)
					list.Reverse();
			}
		}

		private bool Matches(Newsgroup group, StringSearch search)
		{
			if (search == null)
				return true;

			return search.Search(group.Name);
		}

		/// <summary>
		/// Registers a filter in the combo and in both id maps; the order of these calls fixes the
		/// combo indices.
		/// </summary>
		private void AddFilter(string id, NewsgroupFilter filter)
		{
			this.comboBoxFilter.Items.Add(filter);
			this.idToFilter[id] = filter;
			this.filterToID[filter] = id;
		}

		/// <summary>
		/// Index 0 must be the assigned-category filter and index 1 the all-groups filter, because
		/// ToggleFilter, SelectCategory, UpdateGroupList and comboBoxFilter_SelectedIndexChanged
		/// rely on those indices. Binary presets follow with ids of "cat:" plus their ID.
		/// Different-language presets are skipped, and so are the two erotic ones when the erotic
		/// setting is on.
		/// </summary>
		private void InitFilters()
		{
			this.comboBoxFilter.Items.Clear();
			this.AddFilter("category", new NewsgroupFilterAssignedCategory());
			this.AddFilter("all", new NewsgroupFilterAllGroups());
			this.AddFilter("all_binary", new NewsgroupFilterAllBinary());
			this.AddFilter("all_text", new NewsgroupFilterText());
			string binDesc = resources["binary"];
			bool filterErotic = AppConfig.Instance.GetFilterErotic();
			this.AddFilter("empty", new NewsgroupFilterEmpty(""));
			foreach (PresetGroupCategory cat in PresetGroupCategory.AllBinary)
			{
				if (!PresetGroupCategory.IsDifferentLanguageCategory(cat))
				{
					if (filterErotic)
					{
						if (cat == PresetGroupCategory.BinaryEroticImage || cat == PresetGroupCategory.BinaryEroticVideo)
							continue;
					}
					AddFilter("cat:" + cat.ID, new NewsgroupFilterCategory(cat, binDesc + " " + cat.Name));
				}
			}
			this.comboBoxFilter.SelectedIndex = 0;

			comboBoxFilter.GetText = delegate (object item)
			{
				return item.ToString();
			};
			comboBoxFilter.GetIcon = delegate (object item)
			{
				return Images.Get(((NewsgroupFilter)item).GetIcon());
			};
		}

		// Take formerly recorded changes and apply them to the newsgroup categories
		private void CommitChanges()
		{
			// Replays the pending actions in edit order against the subscribed list, then empties
			// the pending list.
			NewsgroupList list = NewsgroupList.Subscribed;
			foreach(Action a in this.actions)
			{
				a.Apply(list);
			}
			this.actions.Clear();
		}

		/// <summary>
		/// Adjusts button sizes and the spacing between labels and controls once the form can
		/// measure text.
		/// </summary>
		private void GroupCategoriesForm_Load(object sender, System.EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, new Button[] { this.buttonNew, this.buttonDelete, this.buttonDownloadList });
				WinUtil.FixButtons(g, new Button[] { this.buttonOK, this.buttonCancel });
				WinUtil.FixLayout(g, new object[] { this.labelName, 5, this.textBoxName });
				WinUtil.FixLayout(g, new object[] { this.labelFilter, 3, this.comboBoxFilter });
				WinUtil.FixLayout(g, new object[] { this.buttonDelete, 20, this.buttonDownloadList });
			}
		}

		/// <summary>
		/// A click in the checkbox column toggles just that one group.
		/// </summary>
		private void tableSelect_ClickItem(Newsgroup group, int index, string column)
		{
			if (column == "select" && group != null)
			{
				List<Newsgroup> newsgroups = new List<Newsgroup>();
				newsgroups.Add(group);
				this.ToggleNewsgroups(newsgroups);
			}
		}

		/// <summary>
		/// A double click anywhere else toggles every selected row at once.
		/// </summary>
		private void tableSelect_DoubleClickItem(Newsgroup group, int index, string column)
		{
			if (column != "select")
			{
				this.ToggleNewsgroups(this.tableSelect.GetSelectedItems());
			}
		}

		/// <summary>
		/// Ticks all the given groups unless they are all ticked already, in which case it unticks
		/// them all. Each group whose state actually changes stages one action. Example: with a
		/// ticked and b unticked, toggling [a, b] ticks b only.
		/// </summary>
		private void ToggleNewsgroups(List<Newsgroup> newsgroups)
		{
			bool allSelected = true;
			foreach (Newsgroup group in newsgroups)
			{
				if (!this.selected.Contains(group.Name))
					allSelected = false;
			}
			if (!allSelected)
			{
				foreach (Newsgroup group in newsgroups)
				{
					if (this.selected.Add(group.Name))
						this.AddGroupToCategory(group.Name);
				}
			}
			else
			{
				foreach (Newsgroup group in newsgroups)
				{
					if (this.selected.Remove(group.Name))
						this.RemoveGroupFromCategory(group.Name);
				}
			}
			this.tableSelect.Refresh();
		}

		/// <summary>
		/// Zero or one selected category loads that category or clears the panel. Several selected
		/// categories clear the panel but keep Delete enabled, so they can be deleted together. The
		/// handler is skipped while the form selects rows itself.
		/// </summary>
		private void tableCategories_SelectionChanged(List<CategoryWrapper> selectedItems)
		{
			if (this.listenEvents == false)
				return;
			int count = this.tableCategories.GetSelectedItems().Count;
			if (count == 0 || count == 1)
			{
				CategoryWrapper selCat = this.tableCategories.GetSelectedItem();
				this.SelectCategory(selCat != null ? selCat.Category : null);
			}
			else
			{
				this.SelectCategory(null);
				this.buttonDelete.Enabled = true;
			}
		}

		/// <summary>
		/// Choosing the assigned-category filter clears the search so that the whole assignment is
		/// shown. The choice is saved for the current category before the list is rebuilt.
		/// </summary>
		private void comboBoxFilter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.comboBoxFilter.SelectedIndex == 0)
			{
				this.searchTextControl.Text = "";
			}
			var filter = this.comboBoxFilter.SelectedItem as NewsgroupFilter;
			this.SetFilterForCategory(this.currentCategory, filter);
			this.UpdateGroupList();
		}

		private void searchTextControl_SearchTextChanged(object sender, System.EventArgs e)
		{
			this.UpdateGroupList();
		}

		/// <summary>
		/// Called by the table when the user sorts a column; it remembers the column and direction
		/// so UpdateGroupList reuses them.
		/// </summary>
		private void tableSelect_Sort(List<Newsgroup> list, string column, bool down)
		{
			this.sort = column;
			this.sortDown = down;
			this.SortNewsgroups(list);
		}

		/// <summary>
		/// Focus goes to the newsgroup table only when exactly one group is ticked; otherwise it
		/// goes to the category table.
		/// </summary>
		private void GroupCategoriesForm_Activated(object sender, System.EventArgs e)
		{
			if (this.selected.Count == 1)
			{
				this.tableSelect.Focus();
			}
			else
			{
				this.tableCategories.Focus();
			}
		}

		/// <summary>
		/// Shows the download dialog modally, then rebuilds the list so it reflects the group lists
		/// as they stand after the dialog.
		/// </summary>
		private void buttonDownloadList_Click(object sender, System.EventArgs e)
		{
			DownloadGroups frm = new DownloadGroups();
			frm.Location = new Point(this.Left + 50, this.Top + 50);
			frm.ShowDialog();
			UpdateGroupList();
		}

		private void labelFilter_Click(object sender, EventArgs e)
		{
			this.ToggleFilter();
		}

		private void labelSearch_Click(object sender, EventArgs e)
		{
			this.searchTextControl.Focus();
		}

		private void labelName_Click(object sender, EventArgs e)
		{
			this.textBoxName.Focus();
		}

		private void miOpenNewsgroup_Click(object sender, EventArgs e)
		{
			Newsgroup group = this.tableSelect.GetSelectedItem();
			if (group != null)
				AppCommandsWindows.Instance.OpenNewsgroup(group);
		}

		/// <summary>
		/// Open is offered only when exactly one newsgroup row is selected.
		/// </summary>
		private void ctxMenuNewsgroups_Opening(object sender, CancelEventArgs e)
		{
			this.miOpenNewsgroup.Enabled = this.tableSelect.GetSelectedItems().Count == 1;
		}
	}
}
