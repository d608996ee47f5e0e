/*
 * Shows the wizard's folder targets in a two-column table of name and path, backed by a list read
 * from AppConfig when the form opens. Add and Delete change that list in memory and hand it to the
 * table again so the rows redraw. Only the OK handler writes the list back with SetFolderTargets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	/// <summary>
	/// Edits the output folders the download wizard offers (AppConfig folder targets). OK saves
	/// the list; Cancel leaves it as it was.
	/// </summary>
	public class ConfigFoldersForm : Form
	{
		private static XResource resources = new XResource("Config Folders");

		private List<FolderTarget> folders;
		private TableFolderTarget table;
		private Button buttonAdd;
		private Button buttonDelete;
		private Button buttonOK;
		private Button buttonCancel;
		private FolderBrowserDialog folderBrowserDialog;

		public ConfigFoldersForm()
		{
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.buttonAdd.Text = resources["add"];
			this.buttonDelete.Text = resources.Delete;
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;

			// Each column gets a delegate that reads its text from the row's FolderTarget.
			Table<FolderTarget>.Column col = table.AddColumn("name", "Name", 150);
			col.AddText(delegate(FolderTarget f) { return f.Name; });
			col = table.AddColumn("path", "Folder", 300);
			col.AddText(delegate(FolderTarget f) { return f.Path; });
			table.Localize(resources);
			table.LoadConfig("ConfigFoldersForm");

			folders = AppConfig.Instance.GetFolderTargets();
			table.Items = folders;
			WinUtil.InitColors(this);
		}

		private void InitializeComponent()
		{
			this.table = new NntpApp.controls.TableFolderTarget();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.table.Location = new System.Drawing.Point(8, 8);
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.table.Size = new System.Drawing.Size(376, 200);
			this.table.TabIndex = 0;
			// 
			// buttonAdd
			// 
			this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(392, 8);
			this.buttonAdd.TabIndex = 1;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonDelete
			// 
			this.buttonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDelete.Location = new System.Drawing.Point(392, 40);
			this.buttonDelete.TabIndex = 2;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(392, 152);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(392, 184);
			this.buttonCancel.TabIndex = 4;
			// 
			// ConfigFoldersForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(476, 216);
			this.Controls.Add(this.table);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			if (folderBrowserDialog.ShowDialog(this) != DialogResult.OK)
				return;
			FolderTarget target = new FolderTarget();
			target.Path = folderBrowserDialog.SelectedPath;
			// The folder's own name is the name shown in the wizard.
			target.Name = Path.GetFileName(target.Path.TrimEnd('\\', '/'));
			// A drive root has no folder name: "D:\" trims to "D:", GetFileName gives an empty
			// string, and the full path becomes the name.
			if (StringUtil.IsEmpty(target.Name))
				target.Name = target.Path;
			// Duplicates are judged by FolderTarget's equality; an equal target is not added
			// again.
			if (!folders.Contains(target))
				folders.Add(target);
			table.Items = folders;
			table.Refresh();
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			foreach (FolderTarget target in table.GetSelectedItems())
				folders.Remove(target);
			// Clears the selection, since the selected rows have just been taken out of the list.
			table.SetNoSelection();
			table.Items = folders;
			table.Refresh();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			AppConfig.Instance.SetFolderTargets(folders);
		}
	}
}
