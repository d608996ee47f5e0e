/*
 * Shows a dialog that sends one file to a single recipient and reports the transfer's progress. A
 * file can come from the constructor, the open-file dialog or drag and drop, and SelectFile stores
 * it and enables the send button. Clicking send creates a MyChatFileSender, which runs the
 * transfer on its own thread and passes each status back to the form on the UI thread. When a
 * status reports Finished, the send button becomes an OK button that closes the dialog. Cancel, or
 * closing the form, cancels the running sender and drops the reference to it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp.nntp.chat {
	public class ChatSendFileForm : Form {
		private static XResource resources = new XResource("Chat: Send File");

		private string dstUser;
		private string path;
		
		private ChatFileSender sender;
		/// <summary>
		/// Set once a status reports Finished; after that, buttonSend closes the form instead of
		/// starting another transfer.
		/// </summary>
		private bool finished;
		private Label label1;
		private Label label2;
		private ProgressBar progressBar;
		private Label label3;
		private Button buttonSend;
		private Button buttonCancel;
		private Label labelRecipient;
		private TextBox textBoxFile;
		private Button buttonSelectFile;
		private Label labelStatus;
		private Label labelPercent;
		private OpenFileDialog openFileDialog;
		private System.ComponentModel.Container components = null;

		public ChatSendFileForm(string dstUser) : this(dstUser, null) {

		}

		public ChatSendFileForm(string dstUser, string file) {
			InitializeComponent();

			this.dstUser = dstUser;

			labelRecipient.Text = dstUser;
			// If the file is null or does not exist, nothing is selected and the send button stays
			// disabled until the user picks a file.
			if (file != null && FileUtil.ExistsFile(file)) {
				SelectFile(file);
			}

			Text = resources.Title;
			WinUtil.Translate(resources, new Control[] { label1, label2, buttonSelectFile, label3, labelStatus, buttonSend });
			buttonCancel.Text = resources.Cancel;

			WinUtil.InitColors(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChatSendFileForm));
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.label3 = new System.Windows.Forms.Label();
			this.buttonSend = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelRecipient = new System.Windows.Forms.Label();
			this.textBoxFile = new System.Windows.Forms.TextBox();
			this.buttonSelectFile = new System.Windows.Forms.Button();
			this.labelStatus = new System.Windows.Forms.Label();
			this.labelPercent = new System.Windows.Forms.Label();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(0, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Empfänger:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(0, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 20);
			this.label2.TabIndex = 1;
			this.label2.Text = "Datei:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.progressBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.progressBar.Location = new System.Drawing.Point(81, 124);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(353, 16);
			this.progressBar.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label3.Location = new System.Drawing.Point(0, 96);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 23);
			this.label3.TabIndex = 3;
			this.label3.Text = "Status:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// buttonSend
			// 
			this.buttonSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSend.Enabled = false;
			this.buttonSend.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSend.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonSend.Location = new System.Drawing.Point(316, 152);
			this.buttonSend.Name = "buttonSend";
			this.buttonSend.Size = new System.Drawing.Size(75, 23);
			this.buttonSend.TabIndex = 4;
			this.buttonSend.Text = "Senden";
			this.buttonSend.Click += new System.EventHandler(this.buttonSend_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(396, 152);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "Abbrechen";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// labelRecipient
			// 
			this.labelRecipient.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelRecipient.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelRecipient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelRecipient.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelRecipient.Location = new System.Drawing.Point(81, 24);
			this.labelRecipient.Name = "labelRecipient";
			this.labelRecipient.Size = new System.Drawing.Size(362, 23);
			this.labelRecipient.TabIndex = 6;
			this.labelRecipient.Text = "test";
			this.labelRecipient.UseMnemonic = false;
			// 
			// textBoxFile
			// 
			this.textBoxFile.Location = new System.Drawing.Point(81, 56);
			this.textBoxFile.Name = "textBoxFile";
			this.textBoxFile.ReadOnly = true;
			this.textBoxFile.Size = new System.Drawing.Size(308, 20);
			this.textBoxFile.TabIndex = 7;
			// 
			// buttonSelectFile
			// 
			this.buttonSelectFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonSelectFile.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonSelectFile.Location = new System.Drawing.Point(393, 55);
			this.buttonSelectFile.Name = "buttonSelectFile";
			this.buttonSelectFile.Size = new System.Drawing.Size(75, 23);
			this.buttonSelectFile.TabIndex = 8;
			this.buttonSelectFile.Text = "Auswählen";
			this.buttonSelectFile.Click += new System.EventHandler(this.buttonSelectFile_Click);
			// 
			// labelStatus
			// 
			this.labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.labelStatus.ForeColor = System.Drawing.SystemColors.ControlText;
			this.labelStatus.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelStatus.Location = new System.Drawing.Point(81, 96);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(362, 23);
			this.labelStatus.TabIndex = 9;
			this.labelStatus.Text = "Bitte eine Datei auswählen und auf Senden klicken.";
			this.labelStatus.UseMnemonic = false;
			// 
			// labelPercent
			// 
			this.labelPercent.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelPercent.Location = new System.Drawing.Point(440, 124);
			this.labelPercent.Name = "labelPercent";
			this.labelPercent.Size = new System.Drawing.Size(43, 16);
			this.labelPercent.TabIndex = 10;
			this.labelPercent.Text = "0%";
			this.labelPercent.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ChatSendFileForm
			// 
			this.AcceptButton = this.buttonSend;
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(490, 190);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelPercent);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.buttonSelectFile);
			this.Controls.Add(this.textBoxFile);
			this.Controls.Add(this.labelRecipient);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonSend);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ChatSendFileForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Datei senden";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ChatSendFileForm_DragDrop);
			this.Closed += new System.EventHandler(this.ChatSendFileForm_Closed);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ChatSendFileForm_DragEnter);
			this.Load += new System.EventHandler(this.ChatSendFileForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Clearing the reference after cancelling makes repeat calls harmless, as when the Cancel
		/// click is followed by the Closed event.
		/// </summary>
		private void DoCancel() {
			if (sender != null) {
				sender.DoCancel();
				sender = null;
			}
		}

		private void ChatSendFileForm_Closed(object sender, EventArgs e) {
			DoCancel();
			this.Dispose();
		}

		private void buttonSelectFile_Click(object sender, EventArgs e) {
			if (openFileDialog.ShowDialog(this) != DialogResult.OK) {
				return;
			}
			SelectFile(openFileDialog.FileName);
		}

		private void SelectFile(string path) {
			this.path = path;
			textBoxFile.Text = Path.GetFileName(path);
			buttonSend.Enabled = true;
		}

		private void buttonSend_Click(object sender, EventArgs e) {
			if (finished) {
				Close();
				return;
			}
			if (path == null) {
				return;
			}
			// A non-null sender means a transfer is already running, so a second click cannot
			// start a second transfer at the same time.
			if (this.sender != null) {
				return;
			}

			buttonSend.Enabled = false;
			buttonSelectFile.Enabled = false;
			
			this.sender = new MyChatFileSender(this, path, dstUser);
		}

		/// <summary>
		/// Runs on the UI thread, called through Invoke from MyChatFileSender; a Percent of 42, for
		/// example, sets the bar to 42 and the label to "42%".
		/// </summary>
		private void SetStatus(ChatFileSender.Status status) {
			progressBar.Value = status.Percent;
			labelStatus.Text = status.Message;
			labelStatus.ForeColor = status.Error ? Color.DarkRed : SystemColors.ControlText;
			labelPercent.Text = "" + status.Percent + "%";

			if (status.Finished) {
				buttonSend.Text = "OK";
				buttonSend.Enabled = true;
				buttonCancel.Enabled = false;
				finished = true;
			}
		}

		class MyChatFileSender : ChatFileSender {
			private ChatSendFileForm frm;

			private delegate void SetStatusDlg(ChatFileSender.Status status);


			public MyChatFileSender(ChatSendFileForm frm, string path, string dstUser) : base(path, dstUser) {
				this.frm = frm;
				// The base Run executes on a separate thread named "SendFile", and every status it
				// reports goes through the SetStatus override below.
				ThreadUtil.StartThread("SendFile", new ThreadStart(base.Run));
			}

			/// <summary>
			/// Reports are dropped after a cancel; if the form is already disposed, or the Invoke
			/// throws, the transfer is cancelled, so a worker never keeps writing to a closed
			/// dialog.
			/// </summary>
			protected override void SetStatus(ChatFileSender.Status status) {
				if (canceled) {
					return;
				}
				try {
					if (frm.IsDisposed) {
						DoCancel();
						return;
					}
					frm.Invoke(new SetStatusDlg(frm.SetStatus), new object[] { status });
				} catch (Exception exp) {
					AppLog.Log(exp);
					DoCancel();
				}
			}
		}

		private void ChatSendFileForm_DragEnter(object sender, DragEventArgs e) {
			// Any drag is accepted here; DragDrop then keeps only the first dropped path that is
			// an existing file.
			e.Effect = DragDropEffects.All;
		}

		private void ChatSendFileForm_DragDrop(object sender, DragEventArgs ea) {
			if (ea.Data.GetDataPresent(DataFormats.FileDrop)) {
				string[] paths = (string[]) ea.Data.GetData(DataFormats.FileDrop);
				// Stops at the first existing file, so only one file is ever selected from a
				// multi-file drop; errors on a single path are logged and the next path is tried.
				foreach (string path in paths) {
					try {
						if (File.Exists(path)) {
							SelectFile(path);
							break;
						}
					}
					catch (Exception exp) {
						AppLog.Log(exp);
					}
				}
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e) {
			DoCancel();
			Close();
		}

		private void ChatSendFileForm_Load(object sender, EventArgs e) {
			using (Graphics g = CreateGraphics()) {
				WinUtil.FixOKCancel(this, buttonSend, buttonCancel);
				WinUtil.FixButtons(g, buttonSend, buttonCancel);
				WinUtil.FixButtons(g, buttonSelectFile);
			}
		}
	}
}
