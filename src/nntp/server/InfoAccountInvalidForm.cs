/*
 * Dialog telling the user the account data is invalid. Its texts come from the "Account Invalid
 * Info" resource section. A link inside the label opens Partner's create-account URL, and the OK
 * button closes it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.nntp.server;
using NntpApp.forms;

namespace NntpApp.nntp.server
{
	public class InfoAccountInvalidForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.LinkLabel linkLabel;
        private System.Windows.Forms.Button buttonOK;

        private static XResource resources = new XResource("Account Invalid Info");
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Runs after InitializeComponent, so the resource texts replace the designer's default
        /// title and label.
        /// </summary>
        public InfoAccountInvalidForm()
		{
			InitializeComponent();
            Icon = ZalraDor.AppIcon;
		
			this.Text = resources.Title;
            // Each "$" in the resource text becomes a blank line.
            linkLabel.Text = resources.TranslateAppName(resources["linkLabel"].Replace("$", "\n\n"), false);
            // Each call that finds its text replaces LinkArea, so if both texts appear, the second
            // one is the link.
            EnableLink("www.zalrador.com");
            EnableLink("www.zalrador.de");
            buttonOK.Text = resources.OK;

            WinUtil.InitColors(this);
		}

        /// <summary>
        /// IndexOf finds the first occurrence. If the text is missing, LinkArea keeps the
        /// designer's (0, 0), which has no link.
        /// </summary>
        private void EnableLink(string link)
        {
            int pos = linkLabel.Text.IndexOf(link);
            if (pos == -1) return;
            linkLabel.LinkArea = new LinkArea(pos, link.Length);
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoAccountInvalidForm));
            this.linkLabel = new System.Windows.Forms.LinkLabel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // linkLabel
            // 
            this.linkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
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
            // InfoAccountInvalidForm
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
            this.Name = "InfoAccountInvalidForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zugangsdaten falsch";
            this.Activated += new System.EventHandler(this.InfoAccountInvalidForm_Activated);
            this.Load += new System.EventHandler(this.InfoAccountInvalidForm_Load);
            this.ResumeLayout(false);
        }


        /// <summary>
        /// Any link click opens Partner's URL, whatever text the link covers.
        /// </summary>
        private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            WinUtil.OpenURL(Partner.Instance.GetCreateAccountExternalURL());
        }
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            Close();
        }
        private void InfoAccountInvalidForm_Activated(object sender, System.EventArgs e)
        {
            buttonOK.Focus();
        }
        private void InfoAccountInvalidForm_Load(object sender, System.EventArgs e)
        {
            // The Graphics object is only needed while the buttons are adjusted, and is disposed
            // afterwards.
            using (Graphics gr = CreateGraphics())
            {
                WinUtil.FixOKCancel(this, buttonOK, null);
                WinUtil.FixButtons(gr, new Button[] { buttonOK });
            }
        }
    }
}
