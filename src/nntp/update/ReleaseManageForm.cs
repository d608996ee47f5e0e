/*
 * Shows the version the update server returns for a manual check, and opens the statistics form on
 * request. The constructor defines two columns, version and release type, each reading its text
 * from an UpdateVersionInfo. Load starts an RPC against the update server, and its callback posts
 * the result to the main thread to refill the table. The table therefore holds at most one row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.update
{
	/// <summary>
	/// Admin: the version the update server offers to this client, and the statistics of the
	/// versions in use (UpdateStatisticsForm).
	/// </summary>
	public class ReleaseManageForm : Form
	{
		private static XResource resources = new XResource("Release Manage");

		private TableUpdateVersionInfo table;
		private Button buttonStatistics;
		private Button buttonOK;
		private System.ComponentModel.Container components = null;

		public ReleaseManageForm()
		{
			InitializeComponent();

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			Table<UpdateVersionInfo>.Column col = table.AddColumn("version", resources["version"], 120);
			col.AddText(delegate(UpdateVersionInfo info) { return info.Version; });
			col = table.AddColumn("type", resources["type"], 120);
			col.AddText(delegate(UpdateVersionInfo info) { return info.ReleaseType.ToString(); });
			WinUtil.Translate(resources, buttonStatistics);
			WinUtil.InitColors(this);
		}

		private void ReleaseManageForm_Load(object sender, EventArgs e)
		{
			// The finishing delegate ignores success, so a failed call leaves the table as it was
			// and shows no message.
			RpcClientUtil.Call("ReleaseManage", RpcClient.ServerType.Update, 1, 0,
				delegate(RpcClient rpc)
				{
					UpdateVersionInfo info = rpc.UpdateCheck(UpdateCheckMode.ManuallyByUser);
					// The table may only be changed on the UI thread; NoWait posts the change
					// without blocking the RPC callback.
					ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
					{
						// A null answer gives an empty list rather than null Items, so the table
						// shows no rows.
						table.Items = info != null ? new List<UpdateVersionInfo> { info } : new List<UpdateVersionInfo>();
						table.Refresh();
					});
				},
				delegate(bool success) { });
		}

		private void buttonStatistics_Click(object sender, EventArgs e)
		{
			// Each click opens another modeless statistics window.
			new UpdateStatisticsForm().Show();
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
			this.table = new NntpApp.controls.TableUpdateVersionInfo();
			this.buttonStatistics = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(4, 4);
			this.table.Name = "table";
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.table.Size = new System.Drawing.Size(408, 120);
			this.table.TabIndex = 0;
			// 
			// buttonStatistics
			// 
			this.buttonStatistics.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonStatistics.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonStatistics.Location = new System.Drawing.Point(4, 132);
			this.buttonStatistics.Name = "buttonStatistics";
			this.buttonStatistics.Size = new System.Drawing.Size(96, 23);
			this.buttonStatistics.TabIndex = 1;
			this.buttonStatistics.Text = "Statistics";
			this.buttonStatistics.Click += new System.EventHandler(this.buttonStatistics_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(336, 132);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(delegate { Close(); });
			// 
			// ReleaseManageForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(416, 164);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonStatistics);
			this.Controls.Add(this.table);
			this.Name = "ReleaseManageForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Updates";
			this.Load += new System.EventHandler(this.ReleaseManageForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
