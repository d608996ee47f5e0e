/*
 * Dialog that takes an e-mail address and requests a trial account for it. The Create button is
 * enabled only while MailUtil.IsValidAddress accepts the typed text, and it is re-checked after
 * each edit and after each failed attempt. A click sends the address through
 * ServerTrialAccountUtil.CreateTestAccount. The reply "OK" shows a success box, calls
 * ZalraDorTrialAccountUtilWindows.SetCreatedAccount and closes the form. Any other reply, or an
 * exception, shows an error box and leaves the dialog open for another try.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.upload;
using NntpApp.util;

#endregion

namespace NntpApp.nntp.server {
	/// <summary>
	/// This class contains the dialog for requesting a free trial account.
	/// </summary>
	public class ZalraDorTrialAccountForm : Form {
		#region Controls

		private Button buttonCancel;
		private Button buttonOK;
		private Label label2;
		private TextBox textBoxEMail;
		private Label labelInfo;

		#endregion
		private Container components;

		public ZalraDorTrialAccountForm() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Icon = forms.ZalraDor.AppIcon;
			Text = resources.Title;
			// Each "$" in the resource text becomes a line break, so "$$" leaves a blank line
			// between the two sentences.
			labelInfo.Text = resources.TranslateAppName(resources["labelInfo"].Replace("$", "\n"));
			WinUtil.Translate(resources, label2, buttonOK);
			buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent() {
			this.textBoxEMail = new System.Windows.Forms.TextBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.labelInfo = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBoxEMail
			// 
			this.textBoxEMail.Location = new System.Drawing.Point(16, 104);
			this.textBoxEMail.Name = "textBoxEMail";
			this.textBoxEMail.Size = new System.Drawing.Size(224, 20);
			this.textBoxEMail.TabIndex = 1;		
			this.textBoxEMail.TextChanged += new System.EventHandler(this.textBoxEMail_TextChanged);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonCancel.Location = new System.Drawing.Point(399, 160);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(79, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.buttonOK.Enabled = false;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(314, 160);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "Create";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// labelInfo
			// 
			this.labelInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelInfo.Location = new System.Drawing.Point(16, 16);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(448, 56);
			this.labelInfo.TabIndex = 3;
			this.labelInfo.Text = "Um ZalraDor kostenlos testen zu können, geben Sie bitte Ihre E-Mail Adresse an.$$D" +
				"ie Zugangsdaten werden Ihnen dann per Mail zugeschickt.";
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(16, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(424, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "Ihre E-Mail Adresse: ";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ZalraDorTrialAccountForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(482, 192);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.textBoxEMail);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ZalraDorTrialAccountForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Kostenloser Testzugang";
			this.Load += new System.EventHandler(this.ZalraDorTrialAccountForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region Buttons and Links

		private void buttonCancel_Click(object sender, EventArgs e) {
			Close();
		}

		private bool CanSubmit() {
			if (!MailUtil.IsValidAddress(textBoxEMail.Text)) {
				return false;
			}
			return true;
		}
		private void CheckSubmitEnabled() {
			buttonOK.Enabled = CanSubmit();
		}
		private void buttonOK_Click(object sender, EventArgs e) {
			if (!CanSubmit()) {
				return;
			}
			// The button is disabled before the request so that repeated clicks cannot start a
			// second request. Failure paths turn it back on through CheckSubmitEnabled.
			buttonOK.Enabled = false;
			CreateAccount();
		}
		private void textBoxEMail_TextChanged(object sender, EventArgs e) {
			CheckSubmitEnabled();
		}
		#endregion
		private static XResource resources = new XResource("Create Trial Account");
		/// <summary>
		/// Sends the account data to the server.
		/// </summary>
		private void CreateAccount() {
			Program.SetLanguage();
			string email = textBoxEMail.Text;
			try {
				// Set only on success. At that point the form is already closed, so the finally
				// block leaves the busy state alone and clears it only after a failure.
				var ok = false;
				WinUtil.SetBusy(this, true);
				try {
					var result = ServerTrialAccountUtil.CreateTestAccount(email);
					if (result == "OK") {
						MessageBox.Show(forms.ZalraDor.Instance,
													resources.GetString("err_success_text"),
													resources.GetString("err_success_caption"),
													MessageBoxButtons.OK, MessageBoxIcon.Information);
						ZalraDorTrialAccountUtilWindows.SetCreatedAccount();
						Close();
						ok = true;
					} else {
						// An empty reply becomes the no-response text. A reply starting with
						// "error-", in any letter case, becomes the general error text. Any other
						// reply is inserted unchanged in place of {0}.
						if (result == "") {
							result = resources.GetString("err_no_response");
						} else if (result.ToLower().StartsWith("error-")) {
							result = resources.GetString("err_general");
						}
						MessageBox.Show(forms.ZalraDor.Instance,
														resources.GetString("err_result_text").Replace("{0}", result),
														resources.GetString("err_result_caption"), 
														MessageBoxButtons.OK, MessageBoxIcon.Error);
						CheckSubmitEnabled();
					}
				} catch (Exception err) {
					MessageBox.Show(forms.ZalraDor.Instance,
													resources.TranslateAppName(resources.GetString("err_connect_text").Replace("{0}", err.Message)),
													resources.GetString("err_connect_caption"), 
													MessageBoxButtons.OK, MessageBoxIcon.Error);
					CheckSubmitEnabled();
				} finally {
					if (!ok) {
						WinUtil.SetBusy(this, false);
					}
				}
			} catch (Exception) {
			}
		}

		private void ZalraDorTrialAccountForm_Load(object sender, EventArgs e) {
			// The graphics object is used only by FixButtons and is disposed when the using block
			// ends.
			using (Graphics g = this.CreateGraphics()) {
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonCancel, buttonOK);
			}
		}
	}
}
