/*
 * Drives a DownloadUpdate object. The constructor attaches its Progress, Finished, Error and
 * NotFound handlers, each of which moves its work to the form's thread. Load then starts the
 * download with the check mode. Install becomes enabled only after Finished. When no update is
 * found, the form closes and a message is shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.update
{
	/// <summary>
	/// Downloads the offered setup with progress through DownloadUpdate; Install then runs it.
	/// Closing the form cancels a running download.
	/// </summary>
	public class DownloadUpdateForm : Form
	{
		private static XResource resources = new XResource("Download Update");

		private DownloadUpdate download = new DownloadUpdate();
		private UpdateCheckMode mode;

		private Label labelStatus;
		private ProgressBar progressBar;
		private Button buttonInstall;
		private Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public DownloadUpdateForm(UpdateCheckMode mode)
		{
			InitializeComponent();
			this.mode = mode;

			Icon = ZalraDor.AppIcon;
			Text = resources.TranslateAppName(resources.Title);
			labelStatus.Text = resources["downloading"];
			WinUtil.Translate(resources, buttonInstall);
			buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);

			download.Progress += delegate(UpdateVersionInfo info, int percent)
			{
				// ProgressBar.Value throws outside 0..100, so the percent is clamped: 105 becomes
				// 100 and -3 becomes 0.
				ThreadUtilWindows.RunInMainThreadNoWait(this, delegate { progressBar.Value = Math.Max(0, Math.Min(100, percent)); });
			};
			download.Finished += delegate(UpdateVersionInfo info)
			{
				ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
				{
					// Set explicitly so the bar is full even if the last Progress value shown was
					// below 100.
					progressBar.Value = 100;
					labelStatus.Text = resources["finished", info.Version];
					buttonInstall.Enabled = true;
				});
			};
			download.Error += delegate(UpdateVersionInfo info, Exception error)
			{
				ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
				{
					labelStatus.Text = resources["error", error.Message];
					labelStatus.ForeColor = Color.DarkRed;
				});
			};
			download.NotFound += delegate
			{
				ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
				{
					// Close raises Closed, which cancels the download, before the message box
					// appears.
					Close();
					ShowMsgNoUpdate();
				});
			};
		}

		public static void ShowMsgNoUpdate()
		{
			MessageBox.Show(ZalraDor.Instance, resources.TranslateAppName(resources["no_update"]), resources.TranslateAppName(resources.Title),
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void buttonInstall_Click(object sender, EventArgs e)
		{
			// Disabled first so repeated clicks do not start the install again.
			buttonInstall.Enabled = false;
			download.InstallUpdate();
			Close();
		}

		private void DownloadUpdateForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonInstall, buttonCancel);
				WinUtil.FixButtons(g, buttonInstall, buttonCancel);
			}
			// Started here, after the constructor attached every handler, so no event is missed.
			download.Start(mode);
		}

		private void DownloadUpdateForm_Closed(object sender, EventArgs e)
		{
			// The Cancel button, Escape, the title bar, Install and NotFound all lead here, so
			// every exit cancels the download.
			download.Cancel();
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
			this.labelStatus = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonInstall = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelStatus
			// 
			this.labelStatus.Location = new System.Drawing.Point(12, 12);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(340, 32);
			this.labelStatus.TabIndex = 0;
			this.labelStatus.UseMnemonic = false;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 48);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(340, 16);
			this.progressBar.TabIndex = 1;
			// 
			// buttonInstall
			// 
			this.buttonInstall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonInstall.Enabled = false;
			this.buttonInstall.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonInstall.Location = new System.Drawing.Point(196, 76);
			this.buttonInstall.Name = "buttonInstall";
			this.buttonInstall.Size = new System.Drawing.Size(76, 23);
			this.buttonInstall.TabIndex = 2;
			this.buttonInstall.Text = "Install";
			this.buttonInstall.Click += new System.EventHandler(this.buttonInstall_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(276, 76);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(delegate { Close(); });
			// 
			// DownloadUpdateForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(364, 110);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonInstall);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownloadUpdateForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Closed += new System.EventHandler(this.DownloadUpdateForm_Closed);
			this.Load += new System.EventHandler(this.DownloadUpdateForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
