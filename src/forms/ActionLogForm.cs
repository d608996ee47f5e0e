/*
 * Shows ActionLog entries in a three-column read-only table. Columns are defined once in the
 * constructor, each with a delegate that pulls one value from an entry. On each activation Items
 * is replaced with a fresh list, so entries added while the window was in the background appear
 * when it comes to the front.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Admin ▸ Action Log: the admin actions run in the background and their results, newest
	/// first. The list is read again each time the window is activated.
	/// </summary>
	public class ActionLogForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Action Log");

		private TableActionLog table;

		private System.ComponentModel.Container components = null;

		public ActionLogForm()
		{
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;

			Table<ActionLog>.Column col;
			col = table.AddColumn("date", "Date", 120);
			// The date is written year first on a 24-hour clock.
			col.AddText(delegate(ActionLog a) { return a.Date.ToString("yyyy-MM-dd HH:mm:ss"); });
			col = table.AddColumn("action", "Action", 120);
			col.AddText(delegate(ActionLog a) { return a.Action; });
			col = table.AddColumn("text", "Text", 500);
			// Error entries are drawn in dark red and all others in black.
			col.AddTextStyle(delegate(ActionLog a) { return new XTextStyle(a.Text, a.IsError ? XColor.DarkRed : XColor.Black); });
			table.Localize(resources);
			WinUtil.InitColors(this);
		}

		private void ActionLogForm_Activated(object sender, EventArgs e)
		{
			table.Items = ActionLog.GetList();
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
			this.table = new NntpApp.controls.TableActionLog();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Dock = System.Windows.Forms.DockStyle.Fill;
			this.table.Location = new System.Drawing.Point(0, 0);
			this.table.Name = "table";
			this.table.Size = new System.Drawing.Size(760, 400);
			this.table.TabIndex = 0;
			// 
			// ActionLogForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(760, 400);
			this.Controls.Add(this.table);
			this.Name = "ActionLogForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Action Log";
			this.Activated += new System.EventHandler(this.ActionLogForm_Activated);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
