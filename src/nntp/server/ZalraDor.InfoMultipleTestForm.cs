/*
 * Shows a fixed dialog whose message comes from the localized "linkLabel" resource. In that
 * message each '$' becomes a line break, and the first {…} span becomes a clickable link that
 * opens the partner's account-creation URL. OK closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.forms;

namespace NntpApp.nntp.server
{
    public class InfoMultipleTestAccountForm : System.Windows.Forms.Form
    {
        private static XResource resources = new XResource("Multiple Trial Accounts");

        private System.Windows.Forms.LinkLabel linkLabel;
        private System.Windows.Forms.Button buttonOK;

        private System.ComponentModel.Container components;

        public InfoMultipleTestAccountForm()
        {
            InitializeComponent();
            Icon = ZalraDor.AppIcon;
            this.Text = resources.Title;
            buttonOK.Text = resources.OK;
            // Line breaks are substituted before TranslateAppName, so EnableLink sees the final
            // text.
            linkLabel.Text = resources.TranslateAppName(resources["linkLabel"].Replace("$", "\r\n"), false);
            EnableLink();
            WinUtil.InitColors(this);
        }

        private void EnableLink()
        {
            string t = linkLabel.Text;
            int pos1 = t.IndexOf('{');
            // Without a brace pair the text stays as it is, and the designer's LinkArea(0, 0)
            // leaves no link.
            if (pos1 == -1)
                return;
            int pos2 = t.IndexOf('}', pos1);
            if (pos2 == -1)
                return;
            // For "Go {here} now", pos1=3 and pos2=8. The text becomes "Go here now" and
            // LinkArea(3, 4) covers "here", because removing '{' shifts the span one place left.
            linkLabel.Text = t.Substring(0, pos1) + t.Substring(pos1 + 1, pos2 - (pos1 + 1)) + t.Substring(pos2 + 1);
            linkLabel.LinkArea = new LinkArea(pos1, pos2 - pos1 - 1);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
               if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoMultipleTestAccountForm));
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // linkLabel
            // 
            this.linkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.linkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.linkLabel.LinkColor = System.Drawing.Color.DarkBlue;
            this.linkLabel.Location = new System.Drawing.Point(16, 16);
            this.linkLabel.Name = "linkLabel";
            this.linkLabel.Size = new System.Drawing.Size(386, 96);
            this.linkLabel.TabIndex = 0;
            this.linkLabel.Text = resources.GetString("linkLabel.Text");
            this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonOK.Location = new System.Drawing.Point(336, 128);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // InfoMultipleTestAccountForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(418, 160);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.linkLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoMultipleTestAccountForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Kostenloser Testzugang";
            this.Activated += new System.EventHandler(this.InfoMultipleTestAccountForm_Activated);
            this.Load += new System.EventHandler(this.InfoMultipleTestAccountForm_Load);
            this.ResumeLayout(false);
        }
        #endregion

		private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
            WinUtil.OpenURL(Partner.Instance.GetCreateAccountExternalURL());
		}

        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InfoMultipleTestAccountForm_Activated(object sender, System.EventArgs e)
        {
            // OK gets focus each time the dialog is activated.
            this.buttonOK.Focus();
        }
        
        private void InfoMultipleTestAccountForm_Load(object sender, System.EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixOKCancel(this, buttonOK, null);
                WinUtil.FixButtons(g, buttonOK);
            }
        }
    }
}
