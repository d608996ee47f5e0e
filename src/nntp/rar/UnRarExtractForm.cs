/*
 * Lets the user choose a destination folder, starting from the one UnRarUtil suggests, and whether
 * to delete the RAR files afterwards. The caller reads GetDestFolder and GetDeleteRarFiles after
 * the dialog ends. OK sets DialogResult only once the folder text is non-empty. Cancel ends the
 * dialog through the button's DialogResult, and Esc does the same through CancelButton.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.rar {
	/// <summary>
	/// Asks where to extract an archive (suggested by UnRarUtil.SuggestFolder) and whether its
	/// volumes are deleted afterwards.
	/// </summary>
	public class UnRarExtractForm : Form {
		private static XResource resources = new XResource("Unrar Extract Form");

		private Label labelFolder;
		private TextBox textFolder;
		private Button buttonBrowse;
		private CheckBox checkDelete;
		private Button buttonOK;
		private Button buttonCancel;

		public UnRarExtractForm(string sourceFile, int numFiles) {
			InitializeComponent();
			Text = resources.Title;
			buttonOK.Text = resources.OK;
			buttonCancel.Text = resources.Cancel;
			WinUtil.Translate(resources, labelFolder, checkDelete);
			textFolder.Text = UnRarUtil.SuggestFolder(sourceFile, numFiles);
			WinUtil.InitColors(this);
		}

		/// <summary>
		/// Ends with a path separator.
		/// </summary>
		public string GetDestFolder() {
			// A separator is added when missing: "C:\Out" becomes "C:\Out\", while a folder that
			// already ends with one stays as it is.
			string folder = textFolder.Text.Trim();
			return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
		}

		public bool GetDeleteRarFiles() {
			return checkDelete.Checked;
		}

		/// <summary>
		/// An empty or blank folder gets JoinFilesForm's error for an empty path, and the form stays.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e) {
			if (StringUtil.IsEmpty(textFolder.Text)) {
				MessageBox.Show(this, resources["error"] + "\nPath is empty", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			// buttonOK has no DialogResult of its own, so the form stays open until this line
			// runs.
			DialogResult = DialogResult.OK;
		}

		private void buttonBrowse_Click(object sender, EventArgs e) {
			using (FolderBrowserDialog dialog = new FolderBrowserDialog()) {
				// The browser opens at the folder currently typed.
				dialog.SelectedPath = textFolder.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					textFolder.Text = dialog.SelectedPath;
				}
			}
		}

		private void InitializeComponent() {
			this.labelFolder = new System.Windows.Forms.Label();
			this.textFolder = new System.Windows.Forms.TextBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.checkDelete = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelFolder
			// 
			this.labelFolder.Location = new System.Drawing.Point(12, 12);
			this.labelFolder.Name = "labelFolder";
			this.labelFolder.Size = new System.Drawing.Size(396, 20);
			this.labelFolder.Text = "Entpacken nach:";
			// 
			// textFolder
			// 
			this.textFolder.Location = new System.Drawing.Point(12, 36);
			this.textFolder.Name = "textFolder";
			this.textFolder.Size = new System.Drawing.Size(360, 20);
			this.textFolder.TabIndex = 0;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonBrowse.Location = new System.Drawing.Point(378, 35);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(30, 22);
			this.buttonBrowse.TabIndex = 1;
			this.buttonBrowse.Text = "...";
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// checkDelete
			// 
			this.checkDelete.Location = new System.Drawing.Point(12, 64);
			this.checkDelete.Name = "checkDelete";
			this.checkDelete.Size = new System.Drawing.Size(396, 20);
			this.checkDelete.TabIndex = 2;
			this.checkDelete.Text = "RAR Dateien nach dem Entpacken löschen";
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(252, 96);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(332, 96);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 4;
			// 
			// UnRarExtractForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(420, 130);
			this.Controls.Add(this.labelFolder);
			this.Controls.Add(this.textFolder);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.checkDelete);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UnRarExtractForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.UnRarExtractForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The Graphics from CreateGraphics is used only for FixButtons and is disposed right
		/// after.
		/// </summary>
		private void UnRarExtractForm_Load(object sender, EventArgs e) {
			using (Graphics g = CreateGraphics()) {
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
		}
	}
}
