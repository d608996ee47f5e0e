/*
 * Modal dialog asking for a RAR archive password. AskPassword builds it, shows it, reads the
 * result and disposes it. The constructor replaces the designer texts with resource texts, and OK
 * and Cancel end the dialog through their DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.rar {
	/// <summary>
	/// Asks for the password of a RAR archive; the check box allows sending it to the service, so
	/// that others who download the archive get it.
	/// </summary>
	public class UnRarPasswordForm : Form {
		private static XResource resources = new XResource("Unrar Password Form");

		private Label labelInfo;
		private TextBox textPassword;
		private CheckBox checkSubmit;
		private Button buttonOK;
		private Button buttonCancel;

		private UnRarPasswordForm() {
			InitializeComponent();
			Text = resources.Title;
			buttonOK.Text = resources.OK;
			buttonCancel.Text = resources.Cancel;
			WinUtil.Translate(resources, labelInfo, checkSubmit);
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// null when the user cancels; submit tells whether the password may be sent.
		/// </summary>
		public static string AskPassword(out bool submit) {
			using (UnRarPasswordForm form = new UnRarPasswordForm()) {
				bool ok = form.ShowDialog() == DialogResult.OK;
				// Cancelling clears submit even when the box is ticked.
				submit = ok && form.checkSubmit.Checked;
				// An empty box returns an empty string, so only cancelling gives null.
				return ok ? form.textPassword.Text : null;
			}
		}

		private void InitializeComponent() {
			this.labelInfo = new System.Windows.Forms.Label();
			this.textPassword = new System.Windows.Forms.TextBox();
			this.checkSubmit = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(12, 12);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(316, 20);
			this.labelInfo.Text = "Das Archiv ist mit einem Passwort geschützt:";
			// 
			// textPassword
			// 
			this.textPassword.Location = new System.Drawing.Point(12, 36);
			this.textPassword.Name = "textPassword";
			this.textPassword.Size = new System.Drawing.Size(316, 20);
			this.textPassword.TabIndex = 0;
			// 
			// checkSubmit
			// 
			this.checkSubmit.Location = new System.Drawing.Point(12, 62);
			this.checkSubmit.Name = "checkSubmit";
			this.checkSubmit.Size = new System.Drawing.Size(316, 20);
			this.checkSubmit.TabIndex = 1;
			this.checkSubmit.Text = "Passwort anderen Benutzern mitteilen";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(172, 92);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 2;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(252, 92);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 3;
			// 
			// UnRarPasswordForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(340, 126);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.textPassword);
			this.Controls.Add(this.checkSubmit);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UnRarPasswordForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.UnRarPasswordForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void UnRarPasswordForm_Load(object sender, EventArgs e) {
			using (Graphics g = CreateGraphics()) {
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
		}
	}
}
