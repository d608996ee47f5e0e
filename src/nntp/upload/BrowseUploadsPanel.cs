/*
 * Shows uploads by category: a list of upload categories on the left, and a switch panel that
 * displays the uploads for the chosen one. At construction the list gets an "all" entry followed
 * by the saved upload categories. Clicking an entry passes its category, or null for "all", to
 * LoadUploads. LoadUploads records it in currentCategory, forwards it to the switch panel and
 * retitles the label. Layout and resize events stretch the switch panel to fill the space, and F5
 * reloads the current category.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.controls;

namespace NntpApp.nntp.upload
{
	public class BrowseUploadsPanel : UserControl
	{
		private static readonly XResource resources = new XResource("Browse Uploads");
		private PresetGroupCategory currentCategory = null;

		#region Designer
		private System.ComponentModel.IContainer components;
		private TableNewsgroupFilter tableCategories;
		private BrowseUploadsSwitchPanel browseUploadsSwitchPanel;
		private Label labelTitle;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.browseUploadsSwitchPanel = new BrowseUploadsSwitchPanel();
			this.tableCategories = new TableNewsgroupFilter();
			this.labelTitle = new Label();
			this.SuspendLayout();
			// 
			// browseUploadsSwitchPanel
			// 
			this.browseUploadsSwitchPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.browseUploadsSwitchPanel.Location = new Point(164, 25);
			this.browseUploadsSwitchPanel.Name = "browseUploadsSwitchPanel";
			this.browseUploadsSwitchPanel.Size = new Size(529, 469);
			this.browseUploadsSwitchPanel.TabIndex = 1;
			// 
			// tableCategories
			// 
			this.tableCategories.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.tableCategories.BackColor = SystemColors.Control;
			this.tableCategories.CanChangeSelection = true;
			this.tableCategories.Font = new Font("Microsoft Sans Serif", 8.25f);
			this.tableCategories.HeaderHeight = 18;
			this.tableCategories.ItemHeight = 16;
			this.tableCategories.Location = new Point(8, 0);
			this.tableCategories.Name = "tableCategories";
			this.tableCategories.ScrollBarAlwaysVisible = false;
			this.tableCategories.SelectionMode = SelectionMode.One;
			this.tableCategories.Size = new Size(150, 494);
			this.tableCategories.TabIndex = 0;
			this.tableCategories.ClickItem += new Table<NewsgroupFilter>.ClickItemHandler(this.tableCategories_ClickItem);
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.Font = new Font("Tahoma", 9.75f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.labelTitle.Location = new Point(164, 0);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new Size(35, 16);
			this.labelTitle.TabIndex = 2;
			this.labelTitle.Text = "Title";
			this.labelTitle.UseMnemonic = false;
			this.labelTitle.Visible = false;
			// 
			// BrowseUploadsPanel
			// 
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.browseUploadsSwitchPanel);
			this.Controls.Add(this.tableCategories);
			this.Name = "BrowseUploadsPanel";
			this.Size = new Size(724, 505);
			this.Layout += new LayoutEventHandler(this.BrowseUploadsPanel_Layout);
			this.Resize += new EventHandler(this.BrowseUploadsPanel_Resize);
			this.KeyDown += new KeyEventHandler(this.BrowseUploadsPanel_KeyDown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public BrowseUploadsPanel()
		{
			InitializeComponent();

			InitTableCategories();
			WinUtil.InitColors(this);

			// Labels
			labelTitle.Text = UploadTab.Title;
			labelTitle.Visible = true;
		}

		/// <summary>
		/// Title of Uploads Tab
		/// </summary>
		public static string Title
		{
			get { return UploadTab.Title; }
		}

		/// <summary>
		/// Catch-all entry that accepts every group; the click handler turns it into a null
		/// category.
		/// </summary>
		private class NewsgroupFilterAllCategories : NewsgroupFilter
		{
			public override bool Filter(Newsgroup group, bool isSubscribed)
			{
				return true;
			}

			public override string ToString()
			{
				//ignore the newsgroup name and return category name.
				return resources.GetString("all");
			}

			public override XImage GetIcon()
			{
				return XImage.CategoriesLogo;
			}
		}

		#region Methods

		private void InitTableCategories()
		{
			tableCategories.Items.Add(new NewsgroupFilterAllCategories());

			//get the categories that the user has saved.
			tableCategories.Items.AddRange(PresetGroupCategory.GetCategoryFilterListUpload());

			// Row 0 is the all-categories entry added first above.
			tableCategories.SetSelectedIndex(0);

			Table<NewsgroupFilter>.Column c = tableCategories.AddColumn("name", resources["category"], 100);
			c.CanMove = false;
			c.CanResize = false;
			c.CanSort = false;

			c.AddImage(delegate(NewsgroupFilter f) { return Images.Get(f.GetIcon()); }, 20);

			//ignore the newsgroup name and return category name only.
			c.AddText(delegate(NewsgroupFilter f) { return f.ToString(); });
		}

		private DateTime lastCategoryClick = DateTime.MinValue;

		private void tableCategories_ClickItem(NewsgroupFilter filter, int index, string column)
		{
			PresetGroupCategory category = null;
			if (filter is NewsgroupFilterCategory)
				category = ((NewsgroupFilterCategory)filter).Category;

			// The MinValue check lets the very first click through, even though currentCategory
			// and the "all" entry are both null at the start. After that, a repeat click on the
			// same category less than one second after the last accepted one (for example 0.4
			// seconds) is ignored.
			if (currentCategory == category && this.lastCategoryClick != DateTime.MinValue)
			{
				//this logic prevents the same category from being re-clicked too fast. 

				TimeSpan sinceLastClick = DateTime.Now.Subtract(this.lastCategoryClick);
				if (sinceLastClick.TotalSeconds < 1)
				{
					return;
				}
			}

			// Only accepted clicks move the timestamp, so ignored clicks do not extend the
			// one-second window.
			this.lastCategoryClick = DateTime.Now;

            LoadUploads(category, true);
		}

		private void BrowseUploadsPanel_Layout(object sender, LayoutEventArgs e)
		{
			ResizeLayout();
		}

		private void BrowseUploadsPanel_Resize(object sender, EventArgs e)
		{
			ResizeLayout();
		}

		private void ResizeLayout()
		{
			// With the designer sizes, the width is 724 - 164 - 10 = 550 and the height is 494 -
			// 25 + 5 = 474. The panel therefore ends 5 pixels below the category list.
			int width = this.Width - browseUploadsSwitchPanel.Left - 10;
			int height = this.tableCategories.Bottom - browseUploadsSwitchPanel.Top + 5;

			browseUploadsSwitchPanel.SetBounds(browseUploadsSwitchPanel.Left, browseUploadsSwitchPanel.Top, width, height);
		}

		private void tabControl_Selected(object sender, TabControlEventArgs e)
		{
			LoadUploads(currentCategory, true);
		}

		private void LoadUploads(PresetGroupCategory category, bool clear)
		{
            currentCategory = category;

            browseUploadsSwitchPanel.LoadUploads(category, clear);

			labelTitle.Visible = true;
            // A null category, meaning "all", shows the tab title instead of a category name.
            labelTitle.Text = (category != null) ? category.Name : UploadTab.Title;
		}

		private void BrowseUploadsPanel_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.F5:
					e.Handled = true;
					// Passes false for clear, unlike a category click, which passes true.
					LoadUploads(currentCategory, false);
					break;
			}
		}
		#endregion
	}
}
