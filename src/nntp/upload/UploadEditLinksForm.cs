/*
 * Edits an upload's links as multiline text, one link per line. The constructor joins the given
 * links with CRLF. OK trims each line, drops blank ones, stores the rest in Links and closes with
 * OK. Cancel closes without touching Links, which stays null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// Freezone admin: edits all links of an upload, one a line. Links stays null unless OK.
	/// </summary>
	public class UploadEditLinksForm : Form
	{
		private static XResource resources = new XResource("New Upload");

		public string[] Links;

		private TextBox textBoxLinks;
		private Button buttonOK;
		private Button buttonCancel;
		private System.ComponentModel.Container components = null;

		public UploadEditLinksForm(string[] links)
		{
			InitializeComponent();

			// Null links give an empty box.
			textBoxLinks.Text = links != null ? string.Join("\r\n", links) : "";
			buttonOK.Text = resources.OK;
			buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			List<string> links = new List<string>();
			foreach (string line in textBoxLinks.Lines)
			{
				// For example, the lines " a ", "" and "b" give {"a", "b"}; a box of blank lines
				// gives an empty array, not null.
				if (line.Trim().Length > 0)
					links.Add(line.Trim());
			}
			Links = links.ToArray();
			DialogResult = DialogResult.OK;
			Close();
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
			this.textBoxLinks = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBoxLinks
			// 
			this.textBoxLinks.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxLinks.Location = new System.Drawing.Point(0, 0);
			this.textBoxLinks.Multiline = true;
			this.textBoxLinks.Name = "textBoxLinks";
			this.textBoxLinks.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxLinks.Size = new System.Drawing.Size(400, 96);
			this.textBoxLinks.TabIndex = 0;
			this.textBoxLinks.WordWrap = false;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(244, 100);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(324, 100);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "Cancel";
			// 
			// UploadEditLinksForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(400, 126);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxLinks);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "UploadEditLinksForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
