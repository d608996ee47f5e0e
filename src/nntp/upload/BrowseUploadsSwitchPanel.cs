/*
 * Holds two upload lists on tabs; SetMode(true) switches the second list to best-rated mode. Only
 * the list on the selected tab is loaded. LoadUploads records the category, so a later tab switch
 * can reload the newly shown list with the same category, clearing it first. Load starts the first
 * load at run time.
 */
using System;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// The newest and the best rated uploads of a category, one tab each; the shown tab loads the
	/// category.
	/// </summary>
	public class BrowseUploadsSwitchPanel : UserControl
	{
		private static readonly XResource resources = new XResource("Browse Uploads");

		private PresetGroupCategory category;

		private SmallTabControl tabControl;
		private TabPage tabNew;
		private TabPage tabBest;
		private BrowseUploadsListPanel listNew;
		private BrowseUploadsListPanel listBest;
		private System.ComponentModel.Container components = null;

		public BrowseUploadsSwitchPanel()
		{
			InitializeComponent();

			listBest.SetMode(true);
			tabNew.Text = resources["tab_new"];
			tabBest.Text = resources["tab_best"];
			WinUtil.InitColors(this);
			WinUtil.InitColors(tabNew);
			WinUtil.InitColors(tabBest);
		}

		public void LoadUploads(PresetGroupCategory category, bool clear)
		{
			this.category = category;
			// Picking by the selected tab means the hidden list is not loaded until its tab is
			// shown.
			BrowseUploadsListPanel list = tabControl.SelectedTab == tabBest ? listBest : listNew;
			if (clear)
				list.Clear();
			list.LoadUploads(category);
		}

		private void BrowseUploadsSwitchPanel_Load(object sender, EventArgs e)
		{
			// DesignMode keeps the designer from loading; at run time category is still null here
			// unless LoadUploads was called before the panel loaded.
			if (!DesignMode)
				LoadUploads(category, true);
		}

		private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The list is always cleared, so returning to a tab fetches its uploads again from the
			// start.
			LoadUploads(category, true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer
		private void InitializeComponent()
		{
			this.tabControl = new NntpApp.controls.SmallTabControl();
			this.tabNew = new System.Windows.Forms.TabPage();
			this.tabBest = new System.Windows.Forms.TabPage();
			this.listNew = new NntpApp.nntp.upload.BrowseUploadsListPanel();
			this.listBest = new NntpApp.nntp.upload.BrowseUploadsListPanel();
			this.tabControl.SuspendLayout();
			this.tabNew.SuspendLayout();
			this.tabBest.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tabNew);
			this.tabControl.Controls.Add(this.tabBest);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.TabIndex = 0;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
			// 
			// tabNew
			// 
			this.tabNew.Controls.Add(this.listNew);
			this.tabNew.Name = "tabNew";
			this.tabNew.TabIndex = 0;
			this.tabNew.Text = "New";
			// 
			// tabBest
			// 
			this.tabBest.Controls.Add(this.listBest);
			this.tabBest.Name = "tabBest";
			this.tabBest.TabIndex = 1;
			this.tabBest.Text = "Best";
			// 
			// listNew
			// 
			this.listNew.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listNew.Name = "listNew";
			this.listNew.TabIndex = 0;
			// 
			// listBest
			// 
			this.listBest.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBest.Name = "listBest";
			this.listBest.TabIndex = 0;
			// 
			// BrowseUploadsSwitchPanel
			// 
			this.Controls.Add(this.tabControl);
			this.Name = "BrowseUploadsSwitchPanel";
			this.Size = new System.Drawing.Size(529, 469);
			this.Load += new System.EventHandler(this.BrowseUploadsSwitchPanel_Load);
			this.tabControl.ResumeLayout(false);
			this.tabNew.ResumeLayout(false);
			this.tabBest.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
