/*
 * Shows a live server log in a window. Connect starts a LogThread that opens an RpcClient to the
 * typed host, shows the server version, and passes each streamed entry to AddLogEntry. AddLogEntry
 * stores the entry in a bounded queue and appends it to the list box on the UI thread. Checkbox
 * and search changes rebuild the list from that queue through UpdateResults, using the same
 * ShowLogEntry filter as live entries. Disconnect only sets a flag on the thread, and
 * ConnectionClosed resets the buttons once the thread's Run ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.nntp.server {
	public class ZalraDorLogForm : Form {
		/// <summary>
		/// The history keeps at most 100000 entries and drops the oldest first, while a filter
		/// rebuild shows only the newest 2000 matches.
		/// </summary>
		const int MaxHistoryEntries = 100000;
		const int MaxResultEntries = 2000;
		/// <summary>
		/// Filled by the log thread and read by UpdateResults on the UI thread, so every access
		/// locks this queue.
		/// </summary>
		Queue<RpcClient.LogEntry> logEntries = new Queue<RpcClient.LogEntry>();
		/// <summary>
		/// Replaced by each Connect; Disconnect closes only the thread stored here.
		/// </summary>
		LogThread thread;

		/// <summary>
		/// The starting values match the checkboxes: RPC is unchecked and Errors is checked in
		/// InitializeComponent.
		/// </summary>
		bool showRpc;
		private bool showErrors = true;
		private StringSearch search;
		private ListBox listBoxItems;
		private TextBox textBoxServer;
		private Button buttonConnect;
		private Button buttonClear;
		private Button buttonDisconnect;
		private CheckBox checkBoxRPC;
		private CheckBox checkBoxErrors;
		private TextBox textBoxVersion;
		private TextBox textBoxStatus;
		private Label label1;
		private TextBox textBoxSearch;
		private Container components;

		public ZalraDorLogForm() {
			InitializeComponent();
			WinUtil.InitColors(this);
			Icon = ZalraDor.Instance.Icon;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.listBoxItems = new System.Windows.Forms.ListBox();
			this.textBoxServer = new System.Windows.Forms.TextBox();
			this.buttonConnect = new System.Windows.Forms.Button();
			this.buttonClear = new System.Windows.Forms.Button();
			this.buttonDisconnect = new System.Windows.Forms.Button();
			this.checkBoxRPC = new System.Windows.Forms.CheckBox();
			this.checkBoxErrors = new System.Windows.Forms.CheckBox();
			this.textBoxVersion = new System.Windows.Forms.TextBox();
			this.textBoxStatus = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxSearch = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			//
			// listBoxItems
			//
			this.listBoxItems.Anchor = (System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.listBoxItems.HorizontalScrollbar = true;
			this.listBoxItems.IntegralHeight = false;
			this.listBoxItems.Location = new System.Drawing.Point(4, 118);
			this.listBoxItems.Name = "listBoxItems";
			this.listBoxItems.Size = new System.Drawing.Size(844, 450);
			this.listBoxItems.TabIndex = 0;
			this.listBoxItems.DoubleClick += new System.EventHandler(this.listBoxItems_DoubleClick);
			//
			// textBoxServer
			//
			this.textBoxServer.Location = new System.Drawing.Point(4, 8);
			this.textBoxServer.Name = "textBoxServer";
			this.textBoxServer.Size = new System.Drawing.Size(196, 20);
			this.textBoxServer.TabIndex = 1;
			this.textBoxServer.Text = ZalraDorSettings.GetHost("search.example");
			this.textBoxServer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxServer_KeyDown);
			//
			// buttonConnect
			//
			this.buttonConnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonConnect.Location = new System.Drawing.Point(204, 8);
			this.buttonConnect.Name = "buttonConnect";
			this.buttonConnect.Size = new System.Drawing.Size(64, 23);
			this.buttonConnect.TabIndex = 2;
			this.buttonConnect.Text = "Connect";
			this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
			//
			// buttonClear
			//
			this.buttonClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClear.Location = new System.Drawing.Point(368, 8);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(72, 23);
			this.buttonClear.TabIndex = 3;
			this.buttonClear.Text = "Clear Log";
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
			//
			// buttonDisconnect
			//
			this.buttonDisconnect.Enabled = false;
			this.buttonDisconnect.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDisconnect.Location = new System.Drawing.Point(272, 8);
			this.buttonDisconnect.Name = "buttonDisconnect";
			this.buttonDisconnect.Size = new System.Drawing.Size(80, 23);
			this.buttonDisconnect.TabIndex = 4;
			this.buttonDisconnect.Text = "Disconnect";
			this.buttonDisconnect.Click += new System.EventHandler(this.buttonDisconnect_Click);
			//
			// checkBoxRPC
			//
			this.checkBoxRPC.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxRPC.Location = new System.Drawing.Point(220, 41);
			this.checkBoxRPC.Name = "checkBoxRPC";
			this.checkBoxRPC.Size = new System.Drawing.Size(48, 24);
			this.checkBoxRPC.TabIndex = 5;
			this.checkBoxRPC.Text = "RPC";
			this.checkBoxRPC.CheckedChanged += new System.EventHandler(this.checkBoxRPC_CheckedChanged);
			//
			// checkBoxErrors
			//
			this.checkBoxErrors.Checked = true;
			this.checkBoxErrors.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxErrors.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxErrors.Location = new System.Drawing.Point(274, 41);
			this.checkBoxErrors.Name = "checkBoxErrors";
			this.checkBoxErrors.Size = new System.Drawing.Size(68, 24);
			this.checkBoxErrors.TabIndex = 6;
			this.checkBoxErrors.Text = "Errors";
			this.checkBoxErrors.CheckedChanged += new System.EventHandler(this.checkBoxErrors_CheckedChanged);
			//
			// textBoxVersion
			//
			this.textBoxVersion.Location = new System.Drawing.Point(4, 72);
			this.textBoxVersion.Name = "textBoxVersion";
			this.textBoxVersion.ReadOnly = true;
			this.textBoxVersion.Size = new System.Drawing.Size(196, 20);
			this.textBoxVersion.TabIndex = 7;
			//
			// textBoxStatus
			//
			this.textBoxStatus.Anchor = (System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right);
			this.textBoxStatus.Location = new System.Drawing.Point(4, 96);
			this.textBoxStatus.Name = "textBoxStatus";
			this.textBoxStatus.ReadOnly = true;
			this.textBoxStatus.Size = new System.Drawing.Size(844, 20);
			this.textBoxStatus.TabIndex = 8;
			//
			// label1
			//
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(1, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(44, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "Search:";
			//
			// textBoxSearch
			//
			this.textBoxSearch.Location = new System.Drawing.Point(51, 41);
			this.textBoxSearch.Name = "textBoxSearch";
			this.textBoxSearch.Size = new System.Drawing.Size(149, 20);
			this.textBoxSearch.TabIndex = 10;
			this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
			//
			// ZalraDorLogForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(852, 574);
			this.Controls.Add(this.textBoxSearch);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxStatus);
			this.Controls.Add(this.textBoxVersion);
			this.Controls.Add(this.checkBoxErrors);
			this.Controls.Add(this.textBoxServer);
			this.Controls.Add(this.checkBoxRPC);
			this.Controls.Add(this.buttonDisconnect);
			this.Controls.Add(this.buttonClear);
			this.Controls.Add(this.buttonConnect);
			this.Controls.Add(this.listBoxItems);
			this.Name = "ZalraDorLogForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Server Log";
			this.Closed += new System.EventHandler(this.ZalraDorLogForm_Closed);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Clears the stored history as well as the list, so a later filter change cannot bring the
		/// cleared lines back.
		/// </summary>
		private void buttonClear_Click(object sender, EventArgs e) {
			listBoxItems.Items.Clear();
			lock (logEntries) {
				logEntries.Clear();
			}
		}

		private void ZalraDorLogForm_Closed(object sender, EventArgs e) {
			// Disposes the form on close so that IsDisposed becomes true and AddLogEntry tells the
			// log thread to stop.
			base.Dispose();
		}
		#region ZalraDorLogForm Members

		private void buttonConnect_Click(object sender, EventArgs e) {
			// The buttons are switched before the thread starts, so pressing Return in the server
			// box cannot start a second connection, because textBoxServer_KeyDown checks
			// buttonConnect.Enabled.
			buttonConnect.Enabled = false;
			buttonDisconnect.Enabled = true;
			textBoxStatus.Text = "";
			lock (logEntries) {
				logEntries.Clear();
			}
			thread = new LogThread(this, textBoxServer.Text);
		}

		private void buttonDisconnect_Click(object sender, EventArgs e) {
			if (thread != null) thread.Close();
		}

		/// <summary>
		/// Runs on the log thread once for each entry the server sends.
		/// </summary>
		public bool AddLogEntry(RpcClient.LogEntry entry) {
			// Returning false ends the GetLog callback loop once the window is gone.
			if (IsDisposed) return false;

			lock (logEntries) {
				logEntries.Enqueue(entry);
				// Each call adds one entry, so at most one entry is dropped here: the 100001st
				// entry pushes out the oldest.
				while (logEntries.Count > MaxHistoryEntries) {
					logEntries.Dequeue();
				}
			}
			// The list box may only be touched on the UI thread, and waiting makes the reader
			// thread slow down to the pace of the UI.
			ThreadUtilWindows.RunInMainThreadWait(this, delegate {
				_AddLogEntry(entry, true);
			});

			return true;
		}

		bool ShowLogEntry(RpcClient.LogEntry entry) {
			// A null message never counts as an RPC line.
			if (!showRpc && entry.Message != null && entry.Message.StartsWith("RPC")) return false;
			if (!showErrors && entry.IsError) return false;

			// A null search means no text filter, so only the two checkboxes apply.
			if (search != null && !MatchesSearch(entry, search)) return false;

			return true;
		}

		/// <summary>
		/// For entries that are not errors only Message is searched; for errors the error message,
		/// stack trace and type are also tried, and null fields are skipped.
		/// </summary>
		bool MatchesSearch(RpcClient.LogEntry entry, StringSearch search) {
			if (search != null) {
				if (entry.Message != null && search.Search(entry.Message)) return true;
				if (entry.IsError) {
					if (
						(entry.ErrMessage != null && search.Search(entry.ErrMessage)) ||
						(entry.ErrStacktrace != null && search.Search(entry.ErrStacktrace)) ||
						(entry.ErrType != null && search.Search(entry.ErrType))
					) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns false only when the form is disposed or an exception is caught; an entry hidden
		/// by the filters still returns true.
		/// </summary>
		bool _AddLogEntry(RpcClient.LogEntry entry, bool useBeginUpdate) {
			try {
				if (IsDisposed) return false;
				// Memory lines always update the status box, even when the filters hide them from
				// the list.
				if (entry.Message != null && entry.Message.StartsWith("* Memory:"))
					textBoxStatus.Text = entry.Message;

				if (!ShowLogEntry(entry)) return true;

				int sel = listBoxItems.SelectedIndex;
				// The list follows new lines only when nothing or the last line is selected, so a
				// user reading an older line keeps their place.
				bool isLast = sel <= 0 || sel == listBoxItems.Items.Count-1;
				if (useBeginUpdate) listBoxItems.BeginUpdate();
				try {
				// A null or empty message adds no lines, so an error entry shows only its error
				// fields.
				if (StringUtil.IsNotEmpty(entry.Message)) {
					foreach (string s in StringUtil.SplitLines(entry.Message)) {
						listBoxItems.Items.Add(s);
					}
				}
				if (entry.IsError) {
					listBoxItems.Items.Add(entry.ErrMessage);
					listBoxItems.Items.Add(entry.ErrType);
					// The stack trace is split into lines because a list box item shows a single
					// line.
					foreach (string s in StringUtil.SplitLines(entry.ErrStacktrace)) {
						listBoxItems.Items.Add(s);
					}
				}
				if (isLast) {
					// Selecting the last item also scrolls it into view.
					listBoxItems.SelectedIndex = listBoxItems.Items.Count-1; 
				}
				} finally {
					if (useBeginUpdate) listBoxItems.EndUpdate();
				}

				return true;
			} catch (Exception err) {
				AppLog.Log("ViewLog", err);
				return false;
			}
		}

		/// <summary>
		/// Called from the log thread's finally block. BeginInvoke queues the button reset without
		/// waiting for it, and it is skipped once the form is disposed.
		/// </summary>
		public void ConnectionClosed() {
			SetServerVersion("");
			if (!IsDisposed) BeginInvoke(new ThreadStart(_ConnectionClosed));
		}


		private void _ConnectionClosed() {
			buttonConnect.Enabled = true;
			buttonDisconnect.Enabled = false;
		}

		#endregion

		private void textBoxServer_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Return && buttonConnect.Enabled) {
				// Passes null for the event arguments, which the click handler does not read.
				buttonConnect_Click(this, null);
			}
		}

		private void listBoxItems_DoubleClick(object sender, EventArgs e) {
			// Every item is a string, because only strings are ever added to the list.
			var line = (string)listBoxItems.SelectedItem;
			if (line == null) return;

			string category, searchText;
			// The prefixes are tried in order: threads, files, then images. Image searches take no
			// category.
			if (ParseSearch(line, "Search threads:", true, out category, out searchText)) {
				ZalradorLinkUtil.OpenLink(this, ZalraDorLink.NewSearchThreadLink(searchText, category).ToString(), false);
			} else if (ParseSearch(line, "Search files:", true, out category, out searchText)) {
				ZalradorLinkUtil.OpenLink(this, ZalraDorLink.NewSearchFileLink(searchText, category).ToString(), false);
			} else if (ParseSearch(line, "Search images:", false, out category, out searchText)) {
				ZalradorLinkUtil.OpenLink(this, ZalraDorLink.NewSearchImageLink(searchText).ToString(), false);
			}
		}

		/// <summary>
		/// For categories the text after the prefix must hold a "/"; for example "Search files: tv
		/// / foo" gives category "tv" and text "foo".
		/// </summary>
		private bool ParseSearch(string line, string prefix, bool isCategory, out string category, out string searchText) {
			category = null;
			searchText = null;
			// A line with the prefix but no "/", such as "Search threads: foo", makes the category
			// forms return false, so nothing opens.
			if (!line.StartsWith(prefix)) return false;
			line = line.Substring(prefix.Length).Trim();
			if (isCategory) {
				// Splits at the first "/", so "a / b / c" gives category "a" and text "b / c".
				var n = line.IndexOf('/');
				if (n == -1) return false;
				category = line.Substring(0, n).Trim();
				searchText = line.Substring(n + 1).Trim();
			} else {
				searchText = line;
			}
			return true;
		}

		private void checkBoxRPC_CheckedChanged(object sender, EventArgs e) {
			showRpc = checkBoxRPC.Checked;
			UpdateResults();
		}

		private void checkBoxErrors_CheckedChanged(object sender, EventArgs e) {
			showErrors = checkBoxErrors.Checked;
			UpdateResults();
		}

		/// <summary>
		/// Waits for the UI thread and swallows any exception, so the log thread's Run sees none
		/// from this call.
		/// </summary>
		void SetServerVersion(string version) {
			try {
				ThreadUtilWindows.RunInMainThreadWait(this, delegate {
					textBoxVersion.Text = version;
				});
			} catch {
			}
		}

		private void textBoxSearch_TextChanged(object sender, EventArgs e) {
			var input = textBoxSearch.Text;
			// Empty input clears the search, so that every entry matches again.
			search = StringUtil.IsNotEmpty(input) ? StringSearch.Parse(input) : null;
			UpdateResults();
		}

		void UpdateResults() {
			try {
				List<RpcClient.LogEntry> list;
				lock (logEntries) {
					// Copies the queue under the lock so that filtering does not hold up the log
					// thread.
					list = new List<RpcClient.LogEntry>(logEntries);
				}

				var arr = new List<RpcClient.LogEntry>();
				foreach (var entry in list) {
					if (ShowLogEntry(entry)) {
						arr.Add(entry);
					}
				}

				// Keeps the newest matches: 2500 matches give GetRange(500, 2000), which holds
				// indices 500 to 2499.
				if (arr.Count > MaxResultEntries) {
					arr = arr.GetRange(arr.Count - MaxResultEntries, MaxResultEntries);
				}

				listBoxItems.BeginUpdate();
				try {
					listBoxItems.Items.Clear();
					foreach (var entry in arr) {
						// Passes false because the surrounding BeginUpdate already covers the
						// whole rebuild.
						_AddLogEntry(entry, false);
					}
				} finally {
					listBoxItems.EndUpdate();
				}
			} catch (Exception err) {
				AppLog.Log(err);
			}
		}

		/// <summary>
		/// Reads the log on its own thread; Close only sets a flag that is checked on the next
		/// entry, so the thread ends only after the server sends something more.
		/// </summary>
		class LogThread {
			ZalraDorLogForm form;
			string server;
			/// <summary>
			/// Marked volatile because Close sets it on the UI thread and the log thread reads it.
			/// </summary>
			volatile bool close;

			public LogThread(ZalraDorLogForm form, string server) {
				this.form = form;
				this.server = server;
				// The thread starts inside the constructor, so form and server must be assigned
				// before this call.
				ThreadUtil.StartThread("Log", Run);
			}

			public void Close() {
				close = true;
			}
			bool AddLogEntry(RpcClient.LogEntry entry) {
				// Once closed, returning false ends the GetLog loop, and the using block then
				// disposes the client.
				if (close) return false;
				return form.AddLogEntry(entry);
			}
			void Run() {
				try {
					try {
						using (RpcClient client = new RpcClient(server)) {
							var version = client.GetServerVersion();
							form.SetServerVersion(version);
							// Blocks on this thread, calling AddLogEntry for each entry until one
							// call returns false.
							client.GetLog(AddLogEntry);
						}
					} catch {
						// ignore
					}
				} finally {
					// Always runs, even after a failed connect, so the Connect button is enabled
					// again.
					form.ConnectionClosed();
				}
			}
		}
	}
}
