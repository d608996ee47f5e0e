using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// File > Open link: a pasted zalrador: link is opened as if it had been clicked.
	/// </summary>
	public class OpenZalradorLinkForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Open Link");

		private Label labelLink;
		private TextBox textBoxLink;
		private Button buttonOK;
		private Button buttonCancel;

		private System.ComponentModel.Container components = null;

		public OpenZalradorLinkForm()
		{
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			WinUtil.Translate(resources, labelLink);
			WinUtil.InitColors(this);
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
			this.labelLink = new System.Windows.Forms.Label();
			this.textBoxLink = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelLink
			// 
			this.labelLink.Location = new System.Drawing.Point(12, 16);
			this.labelLink.Name = "labelLink";
			this.labelLink.Size = new System.Drawing.Size(400, 16);
			this.labelLink.TabIndex = 0;
			this.labelLink.Text = "Link:";
			// 
			// textBoxLink
			// 
			this.textBoxLink.Location = new System.Drawing.Point(12, 36);
			this.textBoxLink.Name = "textBoxLink";
			this.textBoxLink.Size = new System.Drawing.Size(400, 20);
			this.textBoxLink.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(256, 72);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(336, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// OpenZalradorLinkForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(424, 106);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxLink);
			this.Controls.Add(this.labelLink);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OpenZalradorLinkForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Open link";
			this.Load += new System.EventHandler(this.OpenZalradorLinkForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// An invalid link keeps the dialog open; a valid one closes it and is then opened.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			string link = textBoxLink.Text.Trim();
			if (!ZalradorLinkUtil.IsValidLink(link))
			{
				MessageBox.Show(this, resources["invalid_link"], resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				textBoxLink.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
			ZalradorLinkUtil.OpenLink(ZalraDor.Instance, link, true);
		}

		private void OpenZalradorLinkForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
		}
	}
}
