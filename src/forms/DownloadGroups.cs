/*
 * On Load a worker thread fetches the server's group list at high priority, adds each name not yet
 * in AllGroups, saves the list and then posts back to the UI thread to report and close. The
 * volatile canceled flag is the only state the Cancel button shares with that thread. Failures are
 * logged and shown as an error box before the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Downloads the news server's list of groups into the list of all groups. Groups already
	/// known keep their data; the dialog closes itself when the list is in.
	/// </summary>
	public class DownloadGroups : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Download Groups");

		private Label labelInfo;
		private ProgressBar progressBar;
		private Button buttonCancel;
		private volatile bool canceled;

		private System.ComponentModel.Container components = null;

		public DownloadGroups()
		{
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.buttonCancel.Text = resources.Cancel;
			WinUtil.Translate(resources, labelInfo);
			WinUtil.InitColors(this);
		}

		private void Download()
		{
			try
			{
				List<NntpProtocol.GroupInfo> groups = new NntpClient(NntpClient.Priority.High).GetGroupList();
				int added = 0;
				foreach (NntpProtocol.GroupInfo info in groups)
				{
					// The flag is checked once per group, so a cancel during GetGroupList does not
					// stop the download itself, only the adding that follows.
					if (canceled)
						break;
					if (!NewsgroupList.AllGroups.Contains(info.Name))
					{
						NewsgroupList.AllGroups.Add(new Newsgroup(info.Name));
						added++;
					}
				}
				// The list is saved even after a cancel, so groups added up to that point are
				// kept.
				NewsgroupList.AllGroups.Save();
				// Message boxes and Close must run on the UI thread, because Download runs on the
				// worker thread.
				ThreadUtilWindows.RunInMainThreadNoWait(this, delegate {
					if (!canceled)
					{
						// Example: the server lists 500 groups and 480 are already known, so the
						// message gets 500 and 20.
						MessageBox.Show(this, resources["finished", groups.Count, added], resources.Title);
					}
					Close();
				});
			}
			catch (Exception ex)
			{
				AppLog.Log("DownloadGroups", ex);
				ThreadUtilWindows.RunInMainThreadNoWait(this, delegate {
					MessageBox.Show(this, resources["error"] + "\n" + ex.Message, resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					Close();
				});
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			canceled = true;
			Close();
		}

		private void DownloadGroups_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixButtons(g, buttonCancel);
			}
			// The thread starts on Load, after the button has been sized.
			ThreadUtil.StartThread("DownloadGroups", Download);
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
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(20, 20);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(360, 20);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "The list of newsgroups is being downloaded...";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(20, 48);
			this.progressBar.MarqueeAnimationSpeed = 50;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(360, 16);
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar.TabIndex = 1;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(304, 76);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// DownloadGroups
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(392, 110);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DownloadGroups";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Newsgroups";
			this.Load += new System.EventHandler(this.DownloadGroups_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
