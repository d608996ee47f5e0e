/*
 * Non-modal window, kept as a single static instance, for editing a copy of the scheduler actions
 * taken from SchedulerManager. Add, edit and delete change only that list, and each change is
 * followed by ShowActions, which re-sorts and redraws it. The list goes back to the manager only
 * through SetActions when OK is pressed; Cancel just closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.scheduler
{
	/**
	 * Lists the scheduler actions: add, edit (SchedulerEditForm), delete, and switch them on and
	 * off with a click on the first column. OK saves them for the SchedulerTimer.
	 */
	public class SchedulerForm : Form
	{
		private static XResource resources = new XResource("Scheduler");
		/// <summary>
		/// The open window, which ShowForm replaces once it has been closed and disposed.
		/// </summary>
		private static SchedulerForm instance;

		private List<SchedulerAction> actions;
		private TableSchedulerAction table;
		private Button buttonAdd;
		private Button buttonEdit;
		private Button buttonDelete;
		private Button buttonOK;
		private Button buttonCancel;

		/** shows the one scheduler window, creating it if needed */
		public static void ShowForm()
		{
			// A closed non-modal form is disposed, so IsDisposed tells when a new one is needed;
			// otherwise the existing window is only brought to the front.
			if (instance == null || instance.IsDisposed)
			{
				instance = new SchedulerForm();
				instance.Show();
			}
			instance.Activate();
		}

		private SchedulerForm()
		{
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			this.buttonAdd.Text = resources["add"];
			this.buttonEdit.Text = resources["edit"];
			this.buttonDelete.Text = resources.Delete;
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;

			// The column keys are the names the click handlers compare against. Sorting is off on
			// all three columns, so the rows keep the order ShowActions sets.
			Table<SchedulerAction>.Column col = table.AddColumn("enabled", "", 20);
			col.AddImage(delegate(SchedulerAction a) { return a.Enabled ? Images.CheckboxOn : Images.CheckboxOff; }, 20);
			col.CanSort = false;
			col = table.AddColumn("time", "Time", 60);
			col.AddText(delegate(SchedulerAction a) { return SchedulerUtil.FormatTime(a.Time); });
			col.CanSort = false;
			col = table.AddColumn("action", "Action", 250);
			col.AddText(delegate(SchedulerAction a) { return SchedulerAction.LocalizeAction(a.Action); });
			col.CanSort = false;
			table.Localize(resources);
			table.LoadConfig("SchedulerForm");

			// A new list from the manager, so adding and removing rows leaves the manager's list
			// unchanged until OK.
			actions = SchedulerManager.Instance.GetActions();
			ShowActions();
			WinUtil.InitColors(this);
		}

		private void InitializeComponent()
		{
			this.table = new NntpApp.controls.TableSchedulerAction();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.buttonEdit = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.table.Location = new System.Drawing.Point(8, 8);
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.table.Size = new System.Drawing.Size(344, 216);
			this.table.TabIndex = 0;
			this.table.ClickItem += new Table<SchedulerAction>.ClickItemHandler(this.table_ClickItem);
			this.table.DoubleClickItem += new Table<SchedulerAction>.ClickItemHandler(this.table_DoubleClickItem);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonAdd.Location = new System.Drawing.Point(360, 8);
			this.buttonAdd.TabIndex = 1;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// buttonEdit
			// 
			this.buttonEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonEdit.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonEdit.Location = new System.Drawing.Point(360, 40);
			this.buttonEdit.TabIndex = 2;
			this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
			// 
			// buttonDelete
			// 
			this.buttonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDelete.Location = new System.Drawing.Point(360, 72);
			this.buttonDelete.TabIndex = 3;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(360, 168);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(360, 200);
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// SchedulerForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(444, 232);
			this.Controls.Add(this.table);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.buttonEdit);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		private void ShowActions()
		{
			// Sorts in place with SchedulerAction's own ordering, so a new or edited action moves
			// from the end of the list to its place.
			actions.Sort();
			table.Items = actions;
			table.Refresh();
		}

		private SchedulerAction GetSelected()
		{
			List<SchedulerAction> list = table.GetSelectedItems();
			// With SelectionMode.One at most one row is selected; no selection gives null and the
			// buttons then do nothing.
			return list.Count == 1 ? list[0] : null;
		}

		/** edits an action (null adds one); the dialog returns a new action or null */
		private void Edit(SchedulerAction action)
		{
			using (SchedulerEditForm form = new SchedulerEditForm(action))
			{
				form.ShowDialog(this);
				// A null result leaves the list as it was. For an edit, the old action is removed
				// and the dialog's result is added in its place.
				if (form.Action == null)
					return;
				if (action != null)
					actions.Remove(action);
				actions.Add(form.Action);
			}
			ShowActions();
		}

		private void table_ClickItem(SchedulerAction action, int index, string column)
		{
			// The null check covers clicks that hit no action.
			if (action != null && column == "enabled")
			{
				action.Enabled = !action.Enabled;
				table.Refresh();
			}
		}

		private void table_DoubleClickItem(SchedulerAction action, int index, string column)
		{
			// Double clicks on the check box column do not open the editor.
			if (action != null && column != "enabled")
				Edit(action);
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			Edit(null);
		}

		private void buttonEdit_Click(object sender, EventArgs e)
		{
			SchedulerAction action = GetSelected();
			if (action != null)
				Edit(action);
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			SchedulerAction action = GetSelected();
			if (action != null)
			{
				actions.Remove(action);
				// Clears the selection so no removed action stays selected.
				table.SetNoSelection();
				ShowActions();
			}
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// The manager copies this list and numbers Sort from its order, so the order shown
			// here is the one saved.
			SchedulerManager.Instance.SetActions(actions);
			Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
