/*
 * Shows a modal notice that the download limit has been reached. DoShow is the entry point and
 * does nothing unless the platform reports a Windows GUI. It starts a thread named "DownloadLimit"
 * that hands the dialog to ThreadUtilWindows.RunInMainThreadWait, with the main window as owner.
 * Trial accounts get InfoTestAccountLimitForm and all other accounts get this form; each is
 * disposed once its dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	public class DownloadLimitForm : System.Windows.Forms.Form
	{
        static XResource resources = new XResource("Download Limit Info");

        private Label label1;
		private System.Windows.Forms.Button buttonOK;

		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Private, so only DoShow creates the form. Translation runs after InitializeComponent so
        /// that it overwrites the designer's German texts.
        /// </summary>
        private DownloadLimitForm()
        {
            InitializeComponent();

            this.Text = resources.Title;
            this.buttonOK.Text = resources.OK;

            WinUtil.Translate(resources, label1, linkLabel);
            WinUtil.InitColors (this);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung - 
		/// der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadLimitForm));
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(20, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(392, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Downloadlimit wurde erreicht! ";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonOK.Location = new System.Drawing.Point(348, 108);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(76, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // linkLabel
            // 
            this.linkLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.linkLabel.LinkArea = new System.Windows.Forms.LinkArea(49, 11);
            this.linkLabel.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabel.Location = new System.Drawing.Point(20, 60);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(368, 36);
            this.linkLabel.TabIndex = 4;
            this.linkLabel.TabStop = true;
            this.linkLabel.Text = "Sie können Ihr Datenvolumen im Kundenbereich von {ZalraDor.de} wieder aufladen.";
            this.linkLabel.UseCompatibleTextRendering = true;
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // DownloadLimitForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(434, 140);
            this.ControlBox = false;
            this.Controls.Add(this.linkLabel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadLimitForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Downloadlimit";
            this.Load += new System.EventHandler(this.DownloadLimitForm_Load);
            this.ResumeLayout(false);
		}
		#endregion

        private LinkLabel linkLabel;



        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            AppCommandsWindows.Instance.OpenHomepage();
        }


		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		public static void DoShow()
		{
			try {
				if (PlatformSpecific.Instance.IsWindowsGUI) {
					// The dialog is not shown on the calling thread; this thread passes it to the
					// main-window thread.
					ThreadUtil.StartThread ("DownloadLimit", delegate {
						ThreadUtilWindows.RunInMainThreadWait (ZalraDor.Instance, delegate {
							// The account type is checked only when the dialog is about to be
							// shown, not when DoShow is called.
							if(AppConfig.Instance.IsTrialAccount ())
							{
								using (nntp.server.InfoTestAccountLimitForm f = new nntp.server.InfoTestAccountLimitForm ())
								{
									f.ShowDialog (ZalraDor.Instance);
								}
							}
							else
							{
								using (DownloadLimitForm f = new DownloadLimitForm())
								{
									f.ShowDialog(ZalraDor.Instance);
								}
							}
						});
					});
				}
			} catch (Exception e) {
				// Exceptions thrown here are logged, not rethrown, so callers of DoShow never see
				// them.
				AppLog.Log ("Download limit", e);
			}
		}

        /// <summary>
        /// Buttons are resized once the form exists, using a Graphics from this form that is
        /// released right after.
        /// </summary>
        private void DownloadLimitForm_Load(object sender, EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixOKCancel(this, buttonOK, null);
                WinUtil.FixButtons(g, buttonOK);
            }
        }
    }
}
