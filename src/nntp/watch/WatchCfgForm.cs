/*
 * Edits the account's watch list in a dialog. The constructor loads the list over an RpcClient and
 * shows it in a table, and the fields below edit whichever single watch is selected. Field edits
 * are written straight into that Watch object, so the table shows them at once and nothing is kept
 * for Cancel. OK sends the whole list back with WatchSetList and closes only if that succeeds. If
 * loading fails, the error is shown and the form disposes itself before Instance is set, so a
 * newly built form may already be disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.watch
{
	/// <summary>
	/// Edits the account's watches (saved searches the server checks for new file groups). The
	/// list is read from the server when the window opens and written back on OK. A window that
	/// cannot read the list disposes itself in the constructor.
	/// </summary>
	public class WatchCfgForm : Form
	{
		/// <summary>
		/// Set only after the list has loaded, and cleared in Dispose while it still points here;
		/// NewWatch is reached through it on an open window.
		/// </summary>
		public static WatchCfgForm Instance = null;
		private static XResource resources = new XResource("Notification Config");

		private List<Watch> watches;
		private Watch current;
		/// <summary>
		/// Turned off while ShowWatch fills the fields, so the change events those assignments
		/// raise do not write half-filled values back into the watch.
		/// </summary>
		private bool listenEvents;
		private TableWatch table;
		private CheckBox checkBoxEnabled;
		private Label labelName;
		private TextBox textBoxName;
		private Label labelQuery;
		private TextBox textBoxQuery;
		private Label labelCategory;
		private ComboBox comboBoxCategory;
		private Label labelMax;
		private NumericUpDown numericMax;
		private Label labelValid;
		private DateTimePicker dateValid;
		private Button buttonDelete;
		private Button buttonOK;
		private Button buttonCancel;

		public WatchCfgForm()
		{
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			this.Text = resources.Title;
			WinUtil.Translate(resources, checkBoxEnabled, labelName, labelQuery, labelCategory, labelMax, labelValid);
			buttonDelete.Text = resources.Delete;
			buttonOK.Text = resources.OK;
			buttonCancel.Text = resources.Cancel;
			foreach (ServerCategory category in ServerCategory.ListSearch)
				comboBoxCategory.Items.Add(category);

			// Every column reads the Watch objects through delegates, so table.Refresh is enough
			// to show edits made to those objects.
			Table<Watch>.Column col = table.AddColumn("enabled", "", 20);
			col.AddImage(delegate(Watch w) { return w.Enabled ? Images.CheckboxOn : Images.CheckboxOff; }, 20);
			col = table.AddColumn("name", "Name", 150);
			col.AddText(delegate(Watch w) { return w.Name; });
			col = table.AddColumn("query", "Search", 150);
			col.AddText(delegate(Watch w) { return w.QueryStr; });
			col = table.AddColumn("valid", "Valid until", 80);
			col.AddText(delegate(Watch w) { return NntpUtil.FormatDateShort(w.ValidUntil); });
			table.Localize(resources);
			table.LoadConfig("WatchCfgForm");

			try
			{
				using (RpcClient client = new RpcClient())
				{
					watches = client.WatchGetList();
				}
			}
			catch (Exception e)
			{
				ZalraDorUtil.Error(ZalraDor.Instance, e);
				Dispose();
				return;
			}
			// Reached only after a successful load, so a form whose list failed to load is never
			// registered.
			Instance = this;
			table.Items = watches;
			ShowWatch(null);
			WinUtil.InitColors(this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Instance == this)
				Instance = null;
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.table = new NntpApp.controls.TableWatch();
			this.checkBoxEnabled = new System.Windows.Forms.CheckBox();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelQuery = new System.Windows.Forms.Label();
			this.textBoxQuery = new System.Windows.Forms.TextBox();
			this.labelCategory = new System.Windows.Forms.Label();
			this.comboBoxCategory = new System.Windows.Forms.ComboBox();
			this.labelMax = new System.Windows.Forms.Label();
			this.numericMax = new System.Windows.Forms.NumericUpDown();
			this.labelValid = new System.Windows.Forms.Label();
			this.dateValid = new System.Windows.Forms.DateTimePicker();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.Location = new System.Drawing.Point(8, 8);
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.table.Size = new System.Drawing.Size(420, 160);
			this.table.TabIndex = 0;
			this.table.SelectionChanged += new Table<Watch>.SelectionChangedHandler(this.table_SelectionChanged);
			// 
			// checkBoxEnabled
			// 
			this.checkBoxEnabled.Location = new System.Drawing.Point(8, 176);
			this.checkBoxEnabled.Name = "checkBoxEnabled";
			this.checkBoxEnabled.Size = new System.Drawing.Size(200, 20);
			this.checkBoxEnabled.TabIndex = 1;
			this.checkBoxEnabled.CheckedChanged += new System.EventHandler(this.Field_Changed);
			// 
			// labelName, textBoxName
			// 
			this.labelName.Location = new System.Drawing.Point(8, 204);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(100, 16);
			this.textBoxName.Location = new System.Drawing.Point(112, 202);
			this.textBoxName.Size = new System.Drawing.Size(316, 20);
			this.textBoxName.TabIndex = 2;
			this.textBoxName.TextChanged += new System.EventHandler(this.Field_Changed);
			// 
			// labelQuery, textBoxQuery
			// 
			this.labelQuery.Location = new System.Drawing.Point(8, 232);
			this.labelQuery.Name = "labelQuery";
			this.labelQuery.Size = new System.Drawing.Size(100, 16);
			this.textBoxQuery.Location = new System.Drawing.Point(112, 230);
			this.textBoxQuery.Size = new System.Drawing.Size(316, 20);
			this.textBoxQuery.TabIndex = 3;
			this.textBoxQuery.TextChanged += new System.EventHandler(this.Field_Changed);
			// 
			// labelCategory, comboBoxCategory
			// 
			this.labelCategory.Location = new System.Drawing.Point(8, 260);
			this.labelCategory.Name = "labelCategory";
			this.labelCategory.Size = new System.Drawing.Size(100, 16);
			this.comboBoxCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxCategory.Location = new System.Drawing.Point(112, 258);
			this.comboBoxCategory.Size = new System.Drawing.Size(150, 21);
			this.comboBoxCategory.TabIndex = 4;
			this.comboBoxCategory.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
			// 
			// labelMax, numericMax
			// 
			this.labelMax.Location = new System.Drawing.Point(8, 288);
			this.labelMax.Name = "labelMax";
			this.labelMax.Size = new System.Drawing.Size(100, 16);
			this.numericMax.Location = new System.Drawing.Point(112, 286);
			this.numericMax.Minimum = new decimal(1);
			this.numericMax.Maximum = new decimal(1000);
			this.numericMax.Size = new System.Drawing.Size(80, 20);
			this.numericMax.TabIndex = 5;
			this.numericMax.ValueChanged += new System.EventHandler(this.Field_Changed);
			// 
			// labelValid, dateValid
			// 
			this.labelValid.Location = new System.Drawing.Point(8, 316);
			this.labelValid.Name = "labelValid";
			this.labelValid.Size = new System.Drawing.Size(100, 16);
			this.dateValid.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dateValid.Location = new System.Drawing.Point(112, 314);
			this.dateValid.Size = new System.Drawing.Size(150, 20);
			this.dateValid.TabIndex = 6;
			this.dateValid.ValueChanged += new System.EventHandler(this.Field_Changed);
			// 
			// buttonDelete
			// 
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDelete.Location = new System.Drawing.Point(8, 348);
			this.buttonDelete.TabIndex = 7;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(272, 348);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(354, 348);
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// WatchCfgForm
			// 
			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(436, 380);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.table, this.checkBoxEnabled, this.labelName, this.textBoxName, this.labelQuery, this.textBoxQuery,
				this.labelCategory, this.comboBoxCategory, this.labelMax, this.numericMax, this.labelValid, this.dateValid,
				this.buttonDelete, this.buttonOK, this.buttonCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Adds a watch prepared elsewhere (the search's "notify me") and selects it for editing.
		/// </summary>
		public void NewWatch(Watch watch)
		{
			// This needs watches to be non-null, which holds only when the constructor loaded the
			// list. Items is reassigned so the table picks up the added entry.
			watches.Add(watch);
			table.Items = watches;
			table.SetSelection(new List<Watch>(new Watch[] { watch }));
			table.Refresh();
			ShowWatch(watch);
		}

		/// <summary>
		/// Shows a watch in the fields below the table; null empties and disables them.
		/// </summary>
		private void ShowWatch(Watch watch)
		{
			listenEvents = false;
			current = watch;
			// All editing controls, Delete included, are enabled exactly when a watch is shown.
			foreach (Control c in new Control[] { checkBoxEnabled, textBoxName, textBoxQuery, comboBoxCategory, numericMax, dateValid, buttonDelete })
				c.Enabled = watch != null;
			if (watch != null)
			{
				checkBoxEnabled.Checked = watch.Enabled;
				textBoxName.Text = watch.Name;
				textBoxQuery.Text = watch.QueryStr;
				comboBoxCategory.SelectedItem = ServerCategory.ListSearch.Find(delegate(ServerCategory c) { return c.Code == watch.Category; });
				// MaxResults is clamped into the spinner's 1..1000 range, since a Value outside it
				// would throw; for example, 0 shows as 1 and 5000 as 1000. The clamped value
				// reaches the watch only when some field is edited, because Field_Changed then
				// copies every field back.
				numericMax.Value = Math.Max(numericMax.Minimum, Math.Min(numericMax.Maximum, watch.MaxResults));
				// A ValidUntil outside the picker's range, such as DateTime.MinValue, is shown as
				// 30 days from now. Like the clamp above, it is stored only after an edit.
				dateValid.Value = watch.ValidUntil < dateValid.MinDate || watch.ValidUntil > dateValid.MaxDate ? DateTime.Now.AddDays(30) : watch.ValidUntil;
			}
			listenEvents = true;
		}

		private void Field_Changed(object sender, EventArgs e)
		{
			// Every editing control shares this handler, and it copies all fields back at once,
			// not just the one that changed.
			if (!listenEvents || current == null)
				return;
			current.Enabled = checkBoxEnabled.Checked;
			current.Name = textBoxName.Text;
			current.QueryStr = textBoxQuery.Text;
			ServerCategory category = comboBoxCategory.SelectedItem as ServerCategory;
			// If no category is selected, the watch is stored with "ALL".
			current.Category = category != null ? category.Code : "ALL";
			current.MaxResults = (int)numericMax.Value;
			current.ValidUntil = dateValid.Value;
			table.Refresh();
		}

		private void table_SelectionChanged(List<Watch> selected)
		{
			// Anything other than exactly one selected watch clears and disables the fields.
			ShowWatch(selected.Count == 1 ? selected[0] : null);
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			if (current == null)
				return;
			// The watch is removed only from the local list; the server sees the deletion when OK
			// sends the whole list.
			watches.Remove(current);
			table.SetNoSelection();
			table.Items = watches;
			table.Refresh();
			ShowWatch(null);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			try
			{
				using (RpcClient client = new RpcClient())
				{
					client.WatchSetList(watches);
				}
				// Close is skipped when the send throws, so the edits stay open for another try.
				Close();
			}
			catch (Exception x)
			{
				ZalraDorUtil.Error(this, x);
			}
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
			// Cancel only closes. Edits already written into the Watch objects are not undone, but
			// they are not sent to the server.
			Close();
		}
	}
}
