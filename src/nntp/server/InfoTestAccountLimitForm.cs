/*
 * Fixed dialog with a localized message and one clickable address that opens an account-creation
 * URL taken from the partner settings. The label text comes from the resource section, has the
 * application name substituted and each "$" turned into a blank line, so "A$B" becomes "A\n\nB".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using NntpApp.forms;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.nntp.server
{
	public class InfoTestAccountLimitForm : Form
	{
		private LinkLabel linkLabel;
		private Button buttonOK;
		private static XResource resources = new XResource("Trial Limit Info");
		private System.ComponentModel.Container components = null;

		public InfoTestAccountLimitForm()
		{
			InitializeComponent();
			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			linkLabel.Text = resources.TranslateAppName(resources["linkLabel"], false);
			buttonOK.Text = resources.OK;
			linkLabel.Text = linkLabel.Text.Replace("$", "\n\n");
			// Each EnableLink call replaces the single LinkArea, so when both addresses occur in
			// the text the second one becomes the active link; an absent address leaves it
			// unchanged.
			EnableLink("www.zalrador.com");
			EnableLink("www.zalrador.de");
			WinUtil.InitColors(this);
		}

		private void EnableLink(string link)
		{
			int idx = linkLabel.Text.IndexOf(link);
			if (idx == -1) return;
			linkLabel.LinkArea = new LinkArea(idx, link.Length);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) { components.Dispose(); }
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InfoTestAccountLimitForm));
			this.linkLabel = new System.Windows.Forms.LinkLabel();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// linkLabel
			// 
			this.linkLabel.Anchor = ((System.Windows.Forms.AnchorStyles.Top
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right);
			this.linkLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.linkLabel.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkLabel.Location = new System.Drawing.Point(16, 16);
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.Size = new System.Drawing.Size(386, 88);
			this.linkLabel.TabIndex = 0;
			this.linkLabel.Text = resources.GetString("linkLabel.Text");
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(336, 120);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// InfoTestAccountLimitForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(418, 152);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.linkLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InfoTestAccountLimitForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Downloadlimit erreicht";
			this.Activated += new System.EventHandler(this.InfoTestAccountLimitForm_Activated);
			this.Load += new System.EventHandler(this.InfoTestAccountLimitForm_Load);
			this.ResumeLayout(false);

		}

		private void linkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			WinUtil.OpenURL(Partner.Instance.GetCreateAccountExternalURL());
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void InfoTestAccountLimitForm_Activated(object sender, System.EventArgs e)
		{
			buttonOK.Focus();
		}

		private void InfoTestAccountLimitForm_Load(object sender, System.EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, null);
				WinUtil.FixButtons(g, buttonOK);
			}
		}
	}
}
