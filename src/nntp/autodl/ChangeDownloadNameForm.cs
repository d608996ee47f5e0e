/*
 * Modal dialog with one text box preloaded with the current name; OK and Cancel close it through
 * their DialogResult, and the caller reads the trimmed text from Name after OK.
 */
using System;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	/// <summary>
	/// Asks for a new name of a download in the wizard. Name holds the text after OK.
	/// </summary>
	public class ChangeDownloadNameForm : Form
	{
		private static XResource resources = new XResource("Download Wizard Name");

		private Label labelName;
		private TextBox textBoxName;
		private Button buttonOK;
		private Button buttonCancel;

		public ChangeDownloadNameForm(string name)
		{
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.labelName.Text = resources["name"];
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			// Set after InitializeComponent has wired TextChanged, so a name of only blanks opens
			// with OK disabled.
			this.textBoxName.Text = name;
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// The name entered; it hides Control.Name, which the callers do not use.
		/// </summary>
		public new string Name
		{
			// Leading and trailing blanks are removed, so " Music " gives "Music".
			get { return textBoxName.Text.Trim(); }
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
			this.labelName.Size = new System.Drawing.Size(80, 16);
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(96, 10);
			this.textBoxName.Size = new System.Drawing.Size(320, 20);
			this.textBoxName.TabIndex = 0;
			this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(256, 44);
			this.buttonOK.TabIndex = 1;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(340, 44);
			this.buttonCancel.TabIndex = 2;
			// 
			// ChangeDownloadNameForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(424, 76);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void textBoxName_TextChanged(object sender, EventArgs e)
		{
			// The wizard shows the name as a folder name, so it may not be empty.
			buttonOK.Enabled = textBoxName.Text.Trim().Length > 0;
		}
	}
}
