/*
 * Dialog for a file offered by another chat user: it shows the sender, the file name and the size
 * from a ChatFileReceiver.FileInfo, then progress reports. Accept opens a save dialog pre-filled
 * with the offered name. A confirmed path disables Accept and is raised through FileSelected.
 * SetStatus shows ChatFileReceiver.Status values on the label and progress bar. The Cancel button
 * and Escape only close the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// Offers a file that another chat user sends. Accept asks where to save it and hands the
	/// path to FileSelected; closing the form refuses or cancels the transfer.
	/// </summary>
	public class ChatReceiveFileForm : Form
	{
		private static XResource resources = new XResource("Chat: Receive File");

		public delegate void FileSelectedDlg(string path);
		public event FileSelectedDlg FileSelected;

		private ChatFileReceiver.FileInfo fileInfo;

		private Label labelSender;
		private Label labelFile;
		private Label labelStatus;
		private ProgressBar progressBar;
		private Button buttonAccept;
		private Button buttonCancel;
		private SaveFileDialog saveFileDialog;
		private System.ComponentModel.Container components = null;

		public ChatReceiveFileForm(ChatFileReceiver.FileInfo fileInfo)
		{
			InitializeComponent();
			this.fileInfo = fileInfo;

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			labelSender.Text = resources["label_sender", fileInfo.User];
			labelFile.Text = fileInfo.Filename + " (" + NntpUtil.FormatSize(fileInfo.Size) + ")";
			labelStatus.Text = resources["label_accept"];
			WinUtil.Translate(resources, buttonAccept);
			buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
		}

		public void SetStatus(ChatFileReceiver.Status status)
		{
			// Clamps to the bar's 0 to 100 range. For example, a Percent of 150 from a receiver
			// that got more than the announced size shows as 100, and -5 shows as 0.
			progressBar.Value = Math.Max(0, Math.Min(100, status.Percent));
			labelStatus.Text = status.Message;
			labelStatus.ForeColor = status.Error ? Color.DarkRed : SystemColors.ControlText;
			// Once finished, accepting is no longer possible, and the Cancel button becomes OK so
			// that it only closes the form.
			if (status.Finished)
			{
				buttonAccept.Enabled = false;
				buttonCancel.Text = resources.OK;
			}
		}

		private void buttonAccept_Click(object sender, EventArgs e)
		{
			saveFileDialog.FileName = fileInfo.Filename;
			if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
				return;

			// Disabled before FileSelected is raised so that a second click cannot hand over
			// another path. A canceled save dialog returns above and leaves Accept enabled.
			buttonAccept.Enabled = false;
			if (FileSelected != null)
				FileSelected(saveFileDialog.FileName);
		}

		private void ChatReceiveFileForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonAccept, buttonCancel);
				WinUtil.FixButtons(g, buttonAccept, buttonCancel);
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
			this.labelSender = new System.Windows.Forms.Label();
			this.labelFile = new System.Windows.Forms.Label();
			this.labelStatus = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonAccept = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// labelSender
			// 
			this.labelSender.Location = new System.Drawing.Point(12, 12);
			this.labelSender.Name = "labelSender";
			this.labelSender.Size = new System.Drawing.Size(400, 16);
			this.labelSender.TabIndex = 0;
			this.labelSender.UseMnemonic = false;
			// 
			// labelFile
			// 
			this.labelFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelFile.Location = new System.Drawing.Point(12, 32);
			this.labelFile.Name = "labelFile";
			this.labelFile.Size = new System.Drawing.Size(400, 16);
			this.labelFile.TabIndex = 1;
			this.labelFile.UseMnemonic = false;
			// 
			// labelStatus
			// 
			this.labelStatus.Location = new System.Drawing.Point(12, 60);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(400, 16);
			this.labelStatus.TabIndex = 2;
			this.labelStatus.UseMnemonic = false;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 80);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(400, 16);
			this.progressBar.TabIndex = 3;
			// 
			// buttonAccept
			// 
			this.buttonAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAccept.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAccept.Location = new System.Drawing.Point(256, 108);
			this.buttonAccept.Name = "buttonAccept";
			this.buttonAccept.Size = new System.Drawing.Size(76, 23);
			this.buttonAccept.TabIndex = 4;
			this.buttonAccept.Text = "Accept";
			this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(336, 108);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(delegate { Close(); });
			// 
			// ChatReceiveFileForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(424, 142);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonAccept);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.labelFile);
			this.Controls.Add(this.labelSender);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ChatReceiveFileForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.ChatReceiveFileForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
