/*
 * Shows a list of strings in a one-column table and lets the user copy them to the clipboard, one
 * per line, through the form's context menu (Ctrl+C). The constructor builds the controls and
 * stores the list. It then fills the table, where each row shows its string unchanged, and sets
 * the texts from the static "Series Finder" resource set. On Load the OK button is laid out. The
 * Closed handler disposes the form.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

using NntpApp.controls;

using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Summary description for SeriesMissingForm.
	/// </summary>
	public class SeriesMissingForm : Form
	{
		private List<string> missingParts;
		private Button buttonOK;
		private TableString table;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.MenuItem miCopyClipboard;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SeriesMissingForm(List<string> missingParts)
		{
			InitializeComponent();

			this.Icon = ZalraDor.AppIcon;

			// Only the reference is stored, so GetAsText reads the list as it is when the menu
			// item is clicked, not as it was at construction.
			this.missingParts = missingParts;

			// Must run after missingParts is set, because InitTable hands that field to
			// table.Items; resources is static and is already initialized here.
			InitTable();

			this.Text = resources.Title;
			WinUtil.Translate(resources, label1);
			WinUtil.Translate(resources, miCopyClipboard, "miCopyClipboard");

			buttonOK.Text = resources.OK;

			WinUtil.InitColors(this);
		}

		private void InitTable()
		{
			// The header text given here is passed through table.Localize a few lines below, so
			// the visible caption can differ from this literal.
			Table<string>.Column column = table.AddColumn("parts", "Missing Parts", 100);

			column.AddText(new Table<string>.GetText(GetPart));

			table.Items = missingParts;

			table.Localize(resources);
			table.LoadConfig("SeriesMissingForm");
		}
		/// <summary>
		/// Identity text getter: the table shows each part string exactly as given.
		/// </summary>
		private string GetPart(string part)
		{
			return part;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonOK = new System.Windows.Forms.Button();
			this.table = new NntpApp.controls.TableString();
			this.label1 = new System.Windows.Forms.Label();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.miCopyClipboard = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right))));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.buttonOK.Location = new System.Drawing.Point(208, 188);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(72, 24);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.CanChangeSelection = true;
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(4, 32);
			this.table.Name = "table";
			this.table.ScrollBarAlwaysVisible = false;
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.None;
			this.table.Size = new System.Drawing.Size(276, 152);
			this.table.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(4, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(276, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "Die ausgewählte Serie ist unvollständig.";
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
														this.miCopyClipboard});
			this.contextMenu.RightToLeft = RightToLeft.No;
			// 
			// miCopyClipboard
			// 
			this.miCopyClipboard.Index = 0;
			this.miCopyClipboard.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.miCopyClipboard.Text = "In Zwischenablage kopieren";
			this.miCopyClipboard.Click += new System.EventHandler(this.miCopyClipboard_Click);
			// 
			// SeriesMissingForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(286, 220);
			this.ContextMenu = this.contextMenu;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.table);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SeriesMissingForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Unvollständige Serie";
			this.Load += new System.EventHandler(this.SeriesMissingForm_Load);
			this.Closed += new System.EventHandler(this.SeriesMissingForm_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void SeriesMissingForm_Closed(object sender, System.EventArgs e)
		{
			// Disposing from the Closed handler lets callers show the form without disposing it
			// themselves.
			Dispose(true);
		}
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}


		private static XResource resources = new XResource("Series Finder");

		private void miCopyClipboard_Click(object sender, System.EventArgs e)
		{
			WinUtil.SetClipboard(GetAsText());
		}

		/// <summary>
		/// Appends a CRLF after every part, including the last: ["a", "b"] gives "a\r\nb\r\n", and
		/// an empty list gives an empty string.
		/// </summary>
		private string GetAsText()
		{
			StringBuilder buffer = new StringBuilder();

			foreach(string part in missingParts)
			{
				buffer.Append(part);
				buffer.Append("\r\n");
			}

			return buffer.ToString();
		}

		private void SeriesMissingForm_Load(object sender, System.EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{				
				// No separate cancel button exists; buttonOK is both AcceptButton and CancelButton
				// and returns DialogResult.Cancel.
				WinUtil.FixOKCancel(this, this.buttonOK, null);
				WinUtil.FixButtons(g, this.buttonOK);
			}
		}
	}
}
