/*
 * Dialog that edits a bookmark's name in place. The constructor fills the box from the bookmark.
 * OK trims the text, writes it back into the bookmark and closes with DialogResult.OK. Cancel
 * closes without touching the bookmark.
 */
using System;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.bookmark
{
	/// <summary>
	/// Asks for the name of a bookmark that is added or renamed. OK writes the name into the
	/// bookmark; the caller stores it.
	/// </summary>
	public class BookmarkAddForm : Form
	{
		private static XResource resources = new XResource("Bookmark Add");

		private Bookmark bookmark;
		private Label labelName;
		private TextBox textBoxName;
		private Button buttonOK;
		private Button buttonCancel;

		public BookmarkAddForm(Bookmark bookmark, bool rename)
		{
			this.bookmark = bookmark;
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			// The rename flag only picks the title; the form behaves the same for adding and
			// renaming.
			this.Text = resources[rename ? "title_rename" : "title_add"];
			this.labelName.Text = resources["name"];
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			this.textBoxName.Text = bookmark.Name;
			WinUtil.InitColors(this);
		}

		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(8, 12);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(80, 16);
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(96, 10);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(280, 20);
			this.textBoxName.TabIndex = 0;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(216, 44);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(300, 44);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			// 
			// BookmarkAddForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(384, 76);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BookmarkAddForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void textBoxName_TextChanged(object sender, EventArgs e)
		{
			// Runs on every edit and disables OK while the name is empty or only spaces.
			buttonOK.Enabled = textBoxName.Text.Trim().Length > 0;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			bookmark.Name = textBoxName.Text.Trim();
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
