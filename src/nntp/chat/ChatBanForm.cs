/*
 * Dialog that collects a ban length in days and a comment for the named user. It sends nothing
 * itself: OK and Cancel close it through their DialogResult values, and the caller then reads Days
 * and Comment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// Asks an admin for the length and the reason of a ban; the caller sends it when the dialog
	/// ends with OK.
	/// </summary>
	public class ChatBanForm : Form
	{
		private static XResource resources = new XResource("Chat: Ban User");

		private Label labelUser;
		private Label labelDays;
		private NumericUpDown numericDays;
		private Label labelComment;
		private TextBox textBoxComment;
		private Button buttonOK;
		private Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public ChatBanForm(string nickname)
		{
			InitializeComponent();

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			labelUser.Text = resources["label_user", nickname];
			WinUtil.Translate(resources, labelDays, labelComment);
			buttonOK.Text = resources.OK;
			buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// Whole days from the spin box, which limits the value to 1 through 3650 and starts at 1.
		/// </summary>
		public int Days
		{
			get { return (int)numericDays.Value; }
		}

		public string Comment
		{
			// Trimmed, so a comment of only spaces comes back empty.
			get { return textBoxComment.Text.Trim(); }
		}

		private void ChatBanForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
			// Focus goes to the comment box so the reason can be typed at once.
			textBoxComment.Focus();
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
			this.labelUser = new System.Windows.Forms.Label();
			this.labelDays = new System.Windows.Forms.Label();
			this.numericDays = new System.Windows.Forms.NumericUpDown();
			this.labelComment = new System.Windows.Forms.Label();
			this.textBoxComment = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericDays)).BeginInit();
			this.SuspendLayout();
			// 
			// labelUser
			// 
			this.labelUser.Location = new System.Drawing.Point(12, 12);
			this.labelUser.Name = "labelUser";
			this.labelUser.Size = new System.Drawing.Size(340, 16);
			this.labelUser.TabIndex = 0;
			this.labelUser.UseMnemonic = false;
			// 
			// labelDays
			// 
			this.labelDays.Location = new System.Drawing.Point(12, 40);
			this.labelDays.Name = "labelDays";
			this.labelDays.Size = new System.Drawing.Size(80, 20);
			this.labelDays.TabIndex = 1;
			this.labelDays.Text = "Days:";
			this.labelDays.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// numericDays
			// 
			this.numericDays.Location = new System.Drawing.Point(96, 40);
			this.numericDays.Maximum = new decimal(new int[] { 3650, 0, 0, 0 });
			this.numericDays.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numericDays.Name = "numericDays";
			this.numericDays.Size = new System.Drawing.Size(64, 20);
			this.numericDays.TabIndex = 2;
			this.numericDays.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// labelComment
			// 
			this.labelComment.Location = new System.Drawing.Point(12, 68);
			this.labelComment.Name = "labelComment";
			this.labelComment.Size = new System.Drawing.Size(80, 20);
			this.labelComment.TabIndex = 3;
			this.labelComment.Text = "Comment:";
			this.labelComment.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// textBoxComment
			// 
			this.textBoxComment.Location = new System.Drawing.Point(96, 68);
			this.textBoxComment.Name = "textBoxComment";
			this.textBoxComment.Size = new System.Drawing.Size(256, 20);
			this.textBoxComment.TabIndex = 4;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(196, 104);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 5;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(276, 104);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			// 
			// ChatBanForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(364, 138);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxComment);
			this.Controls.Add(this.labelComment);
			this.Controls.Add(this.numericDays);
			this.Controls.Add(this.labelDays);
			this.Controls.Add(this.labelUser);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChatBanForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.ChatBanForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.numericDays)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
