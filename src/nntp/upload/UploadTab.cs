/*
 * Builds the Upload tab. It holds a tab control with the user's own uploads and the browse view,
 * plus a button below them. An admin page is added only when Program.IsFreezoneAdmin is set at
 * construction. The constructor registers the instance in a static field, and Dispose clears it
 * again. A successful new upload switches to the own-uploads page and reloads it.
 */
using System;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// The Upload tab: the own uploads, the uploads of all users by category and, for freezone
	/// admins, the upload administration; the button starts the upload wizard.
	/// </summary>
	public class UploadTab : UserControl
	{
		private static readonly XResource resources = new XResource("Upload Tab");

		/// <summary>
		/// The constructor sets this to the newest instance. Dispose clears it only if it still
		/// points at this one, so disposing an older tab leaves a newer one registered.
		/// </summary>
		public static UploadTab Instance;

		private SmallTabControl tabControl;
		private TabPage tabMyUploads;
		private TabPage tabBrowse;
		private TabPage tabAdmin;
		private MyUploadsPanel myUploadsPanel;
		private BrowseUploadsPanel browseUploadsPanel;
		private Button buttonNewUpload;
		private System.ComponentModel.Container components = null;

		public static string Title
		{
			get { return resources.Title; }
		}

		public UploadTab()
		{
			InitializeComponent();
			Instance = this;

			tabMyUploads.Text = resources["tab_my_uploads"];
			tabBrowse.Text = BrowseUploadsPanel.Title;
			WinUtil.Translate(resources, buttonNewUpload);
			// The admin page is decided once, here; a later change of the admin flag neither adds
			// nor removes it.
			if (Program.IsFreezoneAdmin)
			{
				UploadAdminPanel uploadAdminPanel = new UploadAdminPanel();
				uploadAdminPanel.Dock = DockStyle.Fill;
				tabAdmin = new TabPage(UploadAdminPanel.Title);
				tabAdmin.Controls.Add(uploadAdminPanel);
				tabControl.TabPages.Add(tabAdmin);
				WinUtil.InitColors(tabAdmin);
			}
			WinUtil.InitColors(this);
			WinUtil.InitColors(tabMyUploads);
			WinUtil.InitColors(tabBrowse);
		}

		private void buttonNewUpload_Click(object sender, EventArgs e)
		{
			// The tab switches and reloads only when ShowNewUploadForm returns true; otherwise
			// nothing on the tab changes.
			if (UploadUtilWindows.ShowNewUploadForm(false))
			{
				tabControl.SelectedTab = tabMyUploads;
				myUploadsPanel.Reload(true);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (Instance == this)
					Instance = null;
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer
		private void InitializeComponent()
		{
			this.tabControl = new NntpApp.controls.SmallTabControl();
			this.tabMyUploads = new System.Windows.Forms.TabPage();
			this.tabBrowse = new System.Windows.Forms.TabPage();
			this.myUploadsPanel = new NntpApp.nntp.upload.MyUploadsPanel();
			this.browseUploadsPanel = new NntpApp.nntp.upload.BrowseUploadsPanel();
			this.buttonNewUpload = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.tabMyUploads.SuspendLayout();
			this.tabBrowse.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.tabMyUploads);
			this.tabControl.Controls.Add(this.tabBrowse);
			this.tabControl.Location = new System.Drawing.Point(4, 4);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(784, 520);
			this.tabControl.TabIndex = 0;
			// 
			// tabMyUploads
			// 
			this.tabMyUploads.Controls.Add(this.myUploadsPanel);
			this.tabMyUploads.Name = "tabMyUploads";
			this.tabMyUploads.TabIndex = 0;
			this.tabMyUploads.Text = "My uploads";
			// 
			// tabBrowse
			// 
			this.tabBrowse.Controls.Add(this.browseUploadsPanel);
			this.tabBrowse.Name = "tabBrowse";
			this.tabBrowse.TabIndex = 1;
			this.tabBrowse.Text = "Uploads";
			// 
			// myUploadsPanel
			// 
			this.myUploadsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.myUploadsPanel.Name = "myUploadsPanel";
			this.myUploadsPanel.TabIndex = 0;
			// 
			// browseUploadsPanel
			// 
			this.browseUploadsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.browseUploadsPanel.Name = "browseUploadsPanel";
			this.browseUploadsPanel.TabIndex = 0;
			// 
			// buttonNewUpload
			// 
			this.buttonNewUpload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonNewUpload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonNewUpload.Location = new System.Drawing.Point(676, 530);
			this.buttonNewUpload.Name = "buttonNewUpload";
			this.buttonNewUpload.Size = new System.Drawing.Size(112, 23);
			this.buttonNewUpload.TabIndex = 1;
			this.buttonNewUpload.Text = "New upload";
			this.buttonNewUpload.Click += new System.EventHandler(this.buttonNewUpload_Click);
			// 
			// UploadTab
			// 
			this.Controls.Add(this.buttonNewUpload);
			this.Controls.Add(this.tabControl);
			this.Name = "UploadTab";
			this.Size = new System.Drawing.Size(792, 560);
			this.tabControl.ResumeLayout(false);
			this.tabMyUploads.ResumeLayout(false);
			this.tabBrowse.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
