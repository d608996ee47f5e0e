using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Renames a downloaded file in its folder. The Files tab drops the old name through the
	/// FileDeleted event.
	/// </summary>
	public class RenameFileForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Rename File");

		private string path;

		private Label labelName;
		private TextBox textBoxName;
		private Button buttonOK;
		private Button buttonCancel;

		private System.ComponentModel.Container components = null;

		public RenameFileForm(string path)
		{
			InitializeComponent();
			this.path = path;

			this.Text = resources.Title;
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			WinUtil.Translate(resources, labelName);
			WinUtil.InitColors(this);

			this.textBoxName.Text = FileNameUtil.GetFilenameWithoutFolder(path);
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
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(12, 16);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(400, 16);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "New file name:";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(12, 36);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(400, 20);
			this.textBoxName.TabIndex = 1;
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
			// RenameFileForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(424, 106);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RenameFileForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Rename";
			this.Load += new System.EventHandler(this.RenameFileForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The file keeps its folder; an empty, unchanged or taken name keeps the dialog open.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			string name = textBoxName.Text.Trim();
			if (name.Length == 0 || name == FileNameUtil.GetFilenameWithoutFolder(path))
			{
				Close();
				return;
			}
			string newPath = Path.Combine(FileNameUtil.GetFolder(path), name);
			try
			{
				if (File.Exists(newPath))
				{
					MessageBox.Show(this, resources["file_exists"], resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				File.Move(path, newPath);
				AppEvents.FireFileDeleted(path);
				DialogResult = DialogResult.OK;
				Close();
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
				MessageBox.Show(this, name + ": " + ex.Message, resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void RenameFileForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
			textBoxName.Focus();
			textBoxName.Select(0, FileNameUtil.GetFilenameWithoutExtension(textBoxName.Text).Length);
		}
	}
}
