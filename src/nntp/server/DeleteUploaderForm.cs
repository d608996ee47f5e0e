/*
 * Admin dialog that removes every file one uploader posted to one newsgroup. The constructor takes
 * the author and newsgroup from the chosen article, and the Delete button runs DeleteFiles on an
 * admin RPC connection through RpcClientUtil.Call. DeleteFiles pages through the group's files and
 * collects the IDs whose author matches. It deletes them in batches and marks each one in
 * AdminDeleteFileStatus. The completion callback then marks the uploader on success, logs the
 * count and shows the outcome in the status label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Admin: deletes on the server every file that the article's uploader posted to its
	/// newsgroup, and hides that uploader's files in this client from then on.
	/// </summary>
	public class DeleteUploaderForm : Form
	{
		private static XResource resources = new XResource("Delete Uploader");
		/// <summary>
		/// Number of files asked for per GetGroupFiles page, and also the step by which the offset
		/// advances.
		/// </summary>
		private const int PageSize = 1000;

		private string uploader;
		private string newsgroup;

		private Label labelInfo;
		private Label labelStatus;
		private Button buttonDelete;
		private Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public DeleteUploaderForm(Article article)
		{
			InitializeComponent();
			this.uploader = article.Author;
			this.newsgroup = article.Newsgroup;

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			labelInfo.Text = resources["label_info", uploader, newsgroup];
			buttonDelete.Text = resources.Delete;
			buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			// Delete stays disabled after the run and Cancel turns into OK, so one dialog performs
			// at most one deletion.
			buttonDelete.Enabled = false;
			WinUtil.SetBusy(this, true);
			int numDeleted = 0;
			RpcClientUtil.Call("DeleteUploader", RpcClient.ServerType.ADMIN, 1, 0,
				delegate(RpcClient rpc)
				{
					// If DeleteFiles throws, this assignment never happens and numDeleted stays 0
					// for the log line.
					numDeleted = DeleteFiles(rpc, uploader, newsgroup);
				},
				delegate(bool success)
				{
					if (success)
						AdminDeleteFileStatus.Instance.SetUploaderDeleted(uploader);
					ActionLog.Add("DeleteUploader", uploader + " (" + newsgroup + "): " + numDeleted, !success);
					ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
					{
						WinUtil.SetBusy(this, false);
						labelStatus.Text = success ? resources["deleted", numDeleted] : resources["delete_failed"];
						buttonCancel.Text = resources.OK;
					});
				});
		}

		/// <summary>
		/// Lists the group's files page by page and deletes the uploader's in batches of 100;
		/// returns how many were deleted.
		/// </summary>
		private static int DeleteFiles(RpcClient rpc, string uploader, string newsgroup)
		{
			List<long> fileIDs = new List<long>();
			int total = 0;
			// offset == 0 forces the first request, because total is only known after it. With
			// total 2500 the pages start at 0, 1000 and 2000; offset 3000 is not below 2500 and
			// ends the loop. An empty page also stops it, so a shrinking group cannot keep it
			// going.
			for (int offset = 0; offset == 0 || offset < total; offset += PageSize)
			{
				List<Article> files = rpc.GetGroupFiles(newsgroup, offset, PageSize, out total);
				foreach (Article a in files)
				{
					// Only ServerArticle entries carry a FileID, and the author must match
					// exactly, so the string comparison is case sensitive.
					if (a is ServerArticle && a.Author == uploader)
						fileIDs.Add(((ServerArticle)a).FileID);
				}
				if (files.Count == 0)
					break;
			}
			// A batch's files are marked deleted only after its call returns; if a batch throws,
			// later batches are not sent and the marks already made remain.
			foreach (List<long> part in ListUtil.Split(fileIDs, 100))
			{
				rpc.DeleteFiles(part);
				foreach (long fileID in part)
					AdminDeleteFileStatus.Instance.SetFileDeleted(fileID);
			}
			return fileIDs.Count;
		}

		private void DeleteUploaderForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonDelete, buttonCancel);
				WinUtil.FixButtons(g, buttonDelete, buttonCancel);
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
			this.labelStatus = new System.Windows.Forms.Label();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(12, 12);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(380, 48);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.UseMnemonic = false;
			// 
			// labelStatus
			// 
			this.labelStatus.Location = new System.Drawing.Point(12, 64);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(380, 16);
			this.labelStatus.TabIndex = 1;
			this.labelStatus.UseMnemonic = false;
			// 
			// buttonDelete
			// 
			this.buttonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDelete.Location = new System.Drawing.Point(236, 92);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(76, 23);
			this.buttonDelete.TabIndex = 2;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(316, 92);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(delegate { Close(); });
			// 
			// DeleteUploaderForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(404, 126);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeleteUploaderForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.DeleteUploaderForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
