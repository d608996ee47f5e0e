/*
 * Password gate for switching the filter off. OK compares the typed text with
 * PlatformSpecific.Instance.GetUser(), the same value RpcClient sends as the account password in
 * its handshake. Only on a match does it set DialogResult.OK and close; Cancel ends with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Turning the erotic filter off needs the account password; the dialog ends with OK only when
	/// it matches the stored one.
	/// </summary>
	public class FSKPasswordForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("FSK Password");

		private Label labelInfo;
		private Label labelPassword;
		private TextBox textBoxPassword;
		private Button buttonOK;
		private Button buttonCancel;

		private System.ComponentModel.Container components = null;

		public FSKPasswordForm()
		{
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			WinUtil.Translate(resources, labelInfo, labelPassword);
			WinUtil.InitColors(this);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			string password = PlatformSpecific.Instance.GetUser();
			// An empty stored value rejects every entry. Only the typed text is trimmed, so spaces
			// around the input are ignored, but the stored value must match as it is.
			if (StringUtil.IsEmpty(password) || textBoxPassword.Text.Trim() != password)
			{
				MessageBox.Show(this, resources["wrong_password"], resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				textBoxPassword.SelectAll();
				textBoxPassword.Focus();
				return;
			}
			// buttonOK has no DialogResult of its own, so the result is set here; because
			// AcceptButton is buttonOK, pressing Enter also goes through this check.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void FSKPasswordForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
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
			this.labelPassword = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(20, 20);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(360, 48);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "Enter the password of your account to turn the filter off.";
			// 
			// labelPassword
			// 
			this.labelPassword.Location = new System.Drawing.Point(20, 76);
			this.labelPassword.Name = "labelPassword";
			this.labelPassword.Size = new System.Drawing.Size(100, 20);
			this.labelPassword.TabIndex = 1;
			this.labelPassword.Text = "Password:";
			this.labelPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(124, 76);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(160, 20);
			this.textBoxPassword.TabIndex = 2;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(224, 112);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(304, 112);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// FSKPasswordForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(392, 146);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FSKPasswordForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filter";
			this.Load += new System.EventHandler(this.FSKPasswordForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
