/*
 * This modal dialog wraps a ConfigTabServer. The tab loads its settings in the constructor and is
 * told it is selected on Load. On OK it is validated, saved and finished, in that order. Any
 * exception keeps the dialog open, and success sets DialogResult to OK and closes it. Cancel
 * closes through the DialogResult set in the designer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.nntp.config;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Asks for the account when none is configured. It holds the account page of the settings,
	/// so the login is checked and saved the same way; the link opens the page to create one.
	/// </summary>
	public class AccountWizardForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Account Wizard");

		private Label labelInfo;
		private ConfigTabServer tabAccount;
		private LinkLabel linkCreateAccount;
		private Button buttonOK;
		private Button buttonCancel;

		private System.ComponentModel.Container components = null;

		public AccountWizardForm()
		{
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.TranslateAppName(resources.Title, false);
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			this.labelInfo.Text = resources.TranslateAppName(resources["labelInfo"], false);
			WinUtil.Translate(resources, linkCreateAccount);
			WinUtil.InitColors(this);

			tabAccount.CfgLoad();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			WinUtil.SetBusy(this, true);
			try
			{
				// Validation throws before anything is saved, and if saving throws, CfgFinished is
				// not reached.
				tabAccount.CfgValidate();
				tabAccount.CfgSave();
				tabAccount.CfgFinished();
			}
			catch (Exception ex)
			{
				WinUtil.SetBusy(this, false);
				// A ConfigException can carry the control that holds the bad input. It gets the
				// focus after the message so it can be corrected at once. An empty message shows
				// no box, but the control is still focused.
				Control control = ex is ConfigException ? ((ConfigException)ex).Control : null;
				if (StringUtil.IsNotEmpty(ex.Message))
				{
					// Busy is cleared before this box opens, so the dialog is usable while it
					// shows; the finally block clears it again after the return.
					MessageBox.Show(this, ex.Message, resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
				if (control != null)
				{
					control.Focus();
				}
				return;
			}
			finally
			{
				WinUtil.SetBusy(this, false);
			}
			// Reached only when all three steps succeeded.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void linkCreateAccount_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			WinUtil.OpenURL(Partner.Instance.GetCreateAccountExternalURL());
		}

		private void AccountWizardForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
			// Runs after the tab's settings were loaded in the constructor.
			tabAccount.CfgSelected();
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
			this.tabAccount = new NntpApp.nntp.config.ConfigTabServer();
			this.linkCreateAccount = new System.Windows.Forms.LinkLabel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(12, 12);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(604, 32);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.Text = "Please enter your account.";
			// 
			// tabAccount
			// 
			this.tabAccount.Location = new System.Drawing.Point(4, 48);
			this.tabAccount.Name = "tabAccount";
			this.tabAccount.Size = new System.Drawing.Size(628, 364);
			this.tabAccount.TabIndex = 1;
			// 
			// linkCreateAccount
			// 
			this.linkCreateAccount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkCreateAccount.Location = new System.Drawing.Point(12, 424);
			this.linkCreateAccount.Name = "linkCreateAccount";
			this.linkCreateAccount.Size = new System.Drawing.Size(300, 23);
			this.linkCreateAccount.TabIndex = 2;
			this.linkCreateAccount.TabStop = true;
			this.linkCreateAccount.Text = "Create an account";
			this.linkCreateAccount.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkCreateAccount_LinkClicked);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(464, 424);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(79, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(546, 424);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(79, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			// 
			// AccountWizardForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(634, 456);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.linkCreateAccount);
			this.Controls.Add(this.tabAccount);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AccountWizardForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Account";
			this.Load += new System.EventHandler(this.AccountWizardForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
