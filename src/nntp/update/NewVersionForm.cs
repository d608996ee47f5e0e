/*
 * Shows that a newer version is offered and hands off to the download form. The constructor fills
 * the label from the version info, choosing the beta wording when ReleaseType is Beta. The check
 * mode is stored only to pass on to DownloadUpdateForm when Download is clicked, after which this
 * form closes. Later, or Escape, closes the form and does nothing else.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.update
{
	/// <summary>
	/// Tells that a newer version is offered; Download opens the DownloadUpdateForm, which fetches
	/// and installs it.
	/// </summary>
	public class NewVersionForm : Form
	{
		private static XResource resources = new XResource("New Version");

		private UpdateCheckMode mode;

		private Label labelInfo;
		private Button buttonDownload;
		private Button buttonLater;
		private System.ComponentModel.Container components = null;

		public NewVersionForm(UpdateVersionInfo info, UpdateCheckMode mode)
		{
			InitializeComponent();
			this.mode = mode;

			Icon = ZalraDor.AppIcon;
			Text = resources.TranslateAppName(resources.Title);
			// The resource key picks the wording by release type, and the version string is passed
			// as its argument.
			labelInfo.Text = resources.TranslateAppName(resources[info.ReleaseType == ReleaseType.Beta ? "info_beta" : "info", info.Version]);
			WinUtil.Translate(resources, buttonDownload, buttonLater);
			WinUtil.InitColors(this);
		}

		private void buttonDownload_Click(object sender, EventArgs e)
		{
			// The download form is shown modeless before this one closes, so it stays open
			// afterwards; mode tells it who asked for the check.
			new DownloadUpdateForm(mode).Show();
			Close();
		}

		private void NewVersionForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonDownload, buttonLater);
				WinUtil.FixButtons(g, buttonDownload, buttonLater);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelInfo = new System.Windows.Forms.Label();
			this.buttonDownload = new System.Windows.Forms.Button();
			this.buttonLater = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(12, 12);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(340, 48);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.UseMnemonic = false;
			// 
			// buttonDownload
			// 
			this.buttonDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDownload.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDownload.Location = new System.Drawing.Point(196, 72);
			this.buttonDownload.Name = "buttonDownload";
			this.buttonDownload.Size = new System.Drawing.Size(76, 23);
			this.buttonDownload.TabIndex = 1;
			this.buttonDownload.Text = "Download";
			this.buttonDownload.Click += new System.EventHandler(this.buttonDownload_Click);
			// 
			// buttonLater
			// 
			this.buttonLater.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonLater.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonLater.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonLater.Location = new System.Drawing.Point(276, 72);
			this.buttonLater.Name = "buttonLater";
			this.buttonLater.Size = new System.Drawing.Size(76, 23);
			this.buttonLater.TabIndex = 2;
			this.buttonLater.Text = "Later";
			this.buttonLater.Click += new System.EventHandler(delegate { Close(); });
			// 
			// NewVersionForm
			// 
			this.AcceptButton = this.buttonDownload;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonLater;
			this.ClientSize = new System.Drawing.Size(364, 106);
			this.Controls.Add(this.buttonLater);
			this.Controls.Add(this.buttonDownload);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewVersionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.NewVersionForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
