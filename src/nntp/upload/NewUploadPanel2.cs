/*
 * Lets the user pick a category and then a newsgroup for an upload, writing both choices onto the
 * Upload object. Each category or search change rebuilds the newsgroup table from all known
 * groups, filters it, and sorts it by size. Static fields remember the last choices as defaults
 * for later panels. Next is enabled only with a nonzero category and a selected newsgroup row.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	public class NewUploadPanel2 : NewUploadPanel
	{
		private IContainer components;

		private TableNewsgroupFilter tableCategory;
		private TableNewsgroup tableNewsgroups;
		private Label labelNewsgroup;
		private SearchTextControl searchTextControl;
		private Label labelSearch;

		private Upload upload;

		/// <summary>
		/// These are static, so every instance shares them; Init uses them when the upload names no
		/// category or newsgroup.
		/// </summary>
		private static NewsgroupFilter lastSelectedCategory;
		private static Newsgroup lastSelectedNewsgroup;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			labelNewsgroup = new Label();
			tableCategory = new TableNewsgroupFilter();
			tableNewsgroups = new TableNewsgroup();
			searchTextControl = new SearchTextControl();
			labelSearch = new Label();
			SuspendLayout();
			// 
			// labelNewsgroup
			// 
			labelNewsgroup.AutoSize = true;
			labelNewsgroup.Location = new Point(12, 19);
			labelNewsgroup.Name = "labelNewsgroup";
			labelNewsgroup.Size = new Size(64, 13);
			labelNewsgroup.TabIndex = 20;
			labelNewsgroup.Text = "Newsgroup:";
			// 
			// tableCategory
			// 
			tableCategory.BackColor = SystemColors.Control;
			tableCategory.CanChangeSelection = true;
			tableCategory.Font = new Font("Microsoft Sans Serif", 8.25F);
			tableCategory.HeaderHeight = 18;
			tableCategory.ItemHeight = 16;
			tableCategory.Location = new Point(15, 44);
			tableCategory.Name = "tableCategory";
			tableCategory.ScrollBarAlwaysVisible = false;
			tableCategory.SelectionMode = SelectionMode.One;
			tableCategory.Size = new Size(186, 243);
			tableCategory.TabIndex = 22;
			tableCategory.SelectionChanged += tableCategory_SelectionChanged;
			// 
			// tableNewsgroups
			// 
			tableNewsgroups.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
			                          | AnchorStyles.Right);
			tableNewsgroups.BackColor = SystemColors.Control;
			tableNewsgroups.CanChangeSelection = true;
			tableNewsgroups.Font = new Font("Microsoft Sans Serif", 8.25F);
			tableNewsgroups.HeaderHeight = 18;
			tableNewsgroups.ItemHeight = 16;
			tableNewsgroups.Location = new Point(207, 71);
			tableNewsgroups.Name = "tableNewsgroups";
			tableNewsgroups.ScrollBarAlwaysVisible = false;
			tableNewsgroups.SelectionMode = SelectionMode.One;
			tableNewsgroups.Size = new Size(214, 216);
			tableNewsgroups.TabIndex = 21;
			tableNewsgroups.SelectionChanged += tableNewsgroups_SelectionChanged;
			tableNewsgroups.Load += tableNewsgroups_Load;
			// 
			// searchTextControl
			// 
			searchTextControl.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) 
			                            | AnchorStyles.Right);
			searchTextControl.Location = new Point(256, 44);
			searchTextControl.Name = "searchTextControl";
			searchTextControl.SelectionStart = 0;
			searchTextControl.Size = new Size(165, 21);
			searchTextControl.TabIndex = 23;
			searchTextControl.SearchTextChanged += searchTextControl_SearchTextChanged;
			searchTextControl.MouseHover += searchTextControl_MouseHover;
			// 
			// labelSearch
			// 
			labelSearch.AutoSize = true;
			labelSearch.Location = new Point(206, 48);
			labelSearch.Name = "labelSearch";
			labelSearch.Size = new Size(44, 13);
			labelSearch.TabIndex = 24;
			labelSearch.Text = "Search:";
			labelSearch.Click += labelSearch_Click;
			labelSearch.MouseHover += labelSearch_MouseHover;
			// 
			// NewUploadPanel2
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(labelSearch);
			Controls.Add(searchTextControl);
			Controls.Add(tableCategory);
			Controls.Add(tableNewsgroups);
			Controls.Add(labelNewsgroup);
			Name = "NewUploadPanel2";
			Size = new Size(434, 316);
			ResumeLayout(false);
			PerformLayout();
		}

		public NewUploadPanel2()
		{
			InitializeComponent();

			InitTableCategories();
			InitTableNewsgroups();

			tableCategory.SelectionChanged += tableCategory_SelectionChanged;

			labelNewsgroup.Text = resources["label_newsgroup"];
			labelSearch.Text = resources["search:"];
		}

		public override void Init(Upload upload)
		{
			NewsgroupFilter categoryFilter = lastSelectedCategory;
			Newsgroup group = lastSelectedNewsgroup;

			// A category ID of zero or less keeps the remembered category, and so does an ID that
			// matches no upload filter.
			if (upload.CategoryID > 0)
			{
				foreach (NewsgroupFilter filter in server.PresetGroupCategory.GetCategoryFilterListUpload())
				{
					if (filter is NewsgroupFilterCategory && ((NewsgroupFilterCategory)filter).CategoryID == upload.CategoryID)
					{
						categoryFilter = filter;
						break;
					}
				}
			}

			if (StringUtil.IsNotEmpty(upload.Newsgroup))
			{
				group = NewsgroupList.AllGroups.Find(upload.Newsgroup);
			}

			if (categoryFilter != null)
			{
				// this.upload is assigned only at the end of Init, so UpdateNewsgroups below
				// cannot write the category back; it is copied onto the upload here instead.
				if (categoryFilter is NewsgroupFilterCategory)
				{
					upload.CategoryID = ((NewsgroupFilterCategory)categoryFilter).CategoryID;
				}

				tableCategory.SetSelectedItem(categoryFilter);
				UpdateNewsgroups();
				tableCategory.Refresh();
			}

			if (group != null)
			{
				upload.Newsgroup = group.Name;
				tableNewsgroups.SetSelectedItem(group);
				int index = tableNewsgroups.Items.IndexOf(group);
				// Keeps two rows visible above the selection: index 5 scrolls to row 3, while
				// index 0, 1 or -1 (not found) scrolls to row 0.
				tableNewsgroups.ScrollTo(Math.Max(0, index - 2));
				tableNewsgroups.Refresh();
			}

			this.upload = upload;
		}

		void InitTableCategories()
		{
			tableCategory.Items.AddRange(server.PresetGroupCategory.GetCategoryFilterListUpload());

			TableNewsgroupFilter.Column column = tableCategory.AddColumn("name", resources["category"], 100);
			column.CanMove = false;
			column.CanSort = false;
			column.CanResize = false;

			column.AddImage(delegate(NewsgroupFilter f) { return Images.Get(f.GetIcon()); }, 20);
			column.AddText(delegate(NewsgroupFilter f) { return f.ToString(); });

			tableCategory.RedirectInputToTextbox = TextControlAdapter.New(searchTextControl);
		}

		void InitTableNewsgroups()
		{
			TableNewsgroup.Column column = tableNewsgroups.AddColumn("name", resources["newsgroup"], 100);
			column.CanMove = false;
			column.CanSort = false;
			column.CanResize = false;

			column.AddImage(delegate(Newsgroup ng) { return Images.Get(NntpUtil.GetNewsgroupIcon(ng)); }, 20);
			column.AddText(delegate(Newsgroup ng) { return ng.Name; });

			tableNewsgroups.RedirectInputToTextbox = TextControlAdapter.New(searchTextControl);
		}

		void tableCategory_SelectionChanged(List<NewsgroupFilter> selected)
		{
			UpdateNewsgroups();

			// Only a single selection is remembered, and the remembered newsgroup is cleared
			// because the table was just rebuilt for the new category.
			if (selected.Count == 1)
			{
				lastSelectedCategory = selected[0];
				lastSelectedNewsgroup = null;
			}
		}

		void UpdateNewsgroups()
		{
			NewsgroupFilter filter = tableCategory.GetSelectedItem();
			if (filter == null) return;

			StringSearch search = null;
			string s = searchTextControl.Text;
			if (StringUtil.IsNotEmpty(s))
			{
				search = StringSearch.Parse(s);
			}

			if(Program.IsFreezoneAdmin && search != null)
				filter = new NewsgroupFilterAllBinary();

			List<Newsgroup> list = new List<Newsgroup>();
			foreach (Newsgroup ng in NewsgroupList.AllGroups)
			{
				if (filter.Filter(ng, false))
				{
					if (search == null || search.Search(ng.Name))
					{
						if (IncludeNewsgroup(ng))
						{
							list.Add(ng);
						}
					}
				}
			}

			// Rebuilding clears the selection and focus, so the Next check that follows leaves
			// Next disabled until a newsgroup is chosen again.
			list.Sort(new Newsgroup.SortSize());
			tableNewsgroups.Items = list;
			tableNewsgroups.SetNoFocus();
			tableNewsgroups.SetNoSelection();
			tableNewsgroups.ScrollTo(0);
			tableNewsgroups.Refresh();

			CheckNextButtonEnabled();

			// During Init upload is still null at this point, and a filter that is not a
			// NewsgroupFilterCategory leaves the stored category unchanged.
			if (upload != null && filter is NewsgroupFilterCategory)
			{
				upload.CategoryID = ((NewsgroupFilterCategory)filter).CategoryID;
			}
		}

		bool IncludeNewsgroup(Newsgroup ng)
		{
			// Groups whose names contain "lossless" or end in ".d" are never offered.
			return !ng.Name.Contains("lossless") && !ng.Name.EndsWith(".d");
		}

		void tableNewsgroups_Load(object sender, EventArgs e)
		{
			// Sizes the label to its text, then stretches the box to the table's right edge: a
			// label ending at 250 and a table ending at 421 give a box at 254 with width 167.
			labelSearch.Width = labelSearch.PreferredWidth;
			searchTextControl.Left = labelSearch.Right + 4;
			searchTextControl.Width = tableNewsgroups.Right - searchTextControl.Left;
		}

		void tableNewsgroups_SelectionChanged(List<Newsgroup> list)
		{
			if (upload != null)
			{
				// Any count other than one clears the upload's newsgroup but leaves the remembered
				// newsgroup as it was.
				if (list.Count == 1)
				{
					Newsgroup ng = list[0];
					upload.Newsgroup = ng.Name;
					lastSelectedNewsgroup = ng;
				}
				else
				{
					upload.Newsgroup = "";
				}
			}

			CheckNextButtonEnabled();
		}

		public override void CheckNextButtonEnabled()
		{
			// Parent must be set before any selection event fires, since every check calls through
			// it.
			Parent.SetNextButtonEnabled(IsCategorySelected() && IsNewsgroupSelected());
		}

		bool IsNewsgroupSelected()
		{
			return tableNewsgroups.GetSelectedItems().Count >= 1;
		}

		bool IsCategorySelected()
		{
			// This stays false until Init has stored the upload.
			return upload != null && upload.CategoryID != 0;
		}

		public override void PanelActivated()
		{
			tableNewsgroups.Focus();
		}

		void searchTextControl_SearchTextChanged(object sender, EventArgs e)
		{
			UpdateNewsgroups();
		}

		void labelSearch_MouseHover(object sender, EventArgs e)
		{
			FocusSearch();
		}

		void searchTextControl_MouseHover(object sender, EventArgs e)
		{
			FocusSearch();
		}

		void labelSearch_Click(object sender, EventArgs e)
		{
			FocusSearch();
		}

		void FocusSearch()
		{
			searchTextControl.Focus();
		}
	}
}
