/*
 * Lists the parts of a split file through JoinFileUtil, disables Join when any part is missing,
 * and offers the base name as the destination. Clicking Join asks before overwriting, locks the
 * inputs and starts Join on a worker thread. The worker copies the parts in order into the
 * destination and posts progress to the main thread. The two threads coordinate through the
 * volatile cancel flag; on cancel the partial output is deleted. The worker closes the form when
 * it ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.rar {
	/// <summary>
	/// Joins split files ("name.001", "name.002", ...) into "name". The window shows itself; the
	/// join runs on its own thread and the window closes when it ends.
	/// </summary>
	public class JoinFilesForm : Form {
		private static XResource resources = new XResource("Join Files Form");

		private string path;
		private volatile bool cancel;

		private Label labelInfo;
		private TextBox textDest;
		private ProgressBar progressBar;
		private Button buttonJoin;
		private Button buttonCancel;

		public JoinFilesForm(string path) {
			InitializeComponent();
			this.path = path;
			Text = resources.Title;
			buttonCancel.Text = resources.Cancel;
			WinUtil.Translate(resources, buttonJoin);
			List<string> missing = JoinFileUtil.GetMissingFileNames(path);
			if (missing.Count > 0) {
				labelInfo.Text = resources["missing"] + " " + string.Join(", ", missing.ToArray());
			} else {
				labelInfo.Text = resources["parts", JoinFileUtil.GetAllFiles(path).Count];
			}
			// Joining cannot start until every part is present.
			buttonJoin.Enabled = missing.Count == 0;
			textDest.Text = JoinFileUtil.GetBaseName(path, true);
			WinUtil.InitColors(this);
			Show();
		}

		private void buttonJoin_Click(object sender, EventArgs e) {
			string dest = textDest.Text;
			if (File.Exists(dest) && MessageBox.Show(this, resources["overwrite"], Text, MessageBoxButtons.YesNo) != DialogResult.Yes) {
				return;
			}
			buttonJoin.Enabled = false;
			textDest.Enabled = false;
			// dest is read on the UI thread, so the worker never touches the text box.
			ThreadUtil.StartThread("JoinFiles", delegate { Join(dest); });
		}

		private void Join(string dest) {
			try {
				List<string> parts = JoinFileUtil.GetAllFiles(path);
				long total = 0;
				long done = 0;
				int lastPercent = 0;
				foreach (string part in parts) {
					// The total is measured first, so percentages refer to the whole output.
					total += new FileInfo(part).Length;
				}
				byte[] buf = new byte[1 << 16];
				using (Stream output = new FileStream(dest, FileMode.Create, FileAccess.Write)) {
					foreach (string part in parts) {
						using (Stream input = File.OpenRead(part)) {
							// cancel is checked before each read, so the copy stops within one 64
							// KiB block; the remaining parts are opened but not read.
							for (int n; !cancel && (n = input.Read(buf, 0, buf.Length)) > 0; ) {
								output.Write(buf, 0, n);
								done += n;
								// Math.Max keeps an all-empty set of parts from dividing by zero.
								// Example: 3,276,800 of 6,553,600 bytes gives 50.
								int percent = (int)(done * 100 / Math.Max(1, total));
								// Progress is posted only when the whole percent changes, which
								// keeps calls to the main thread to about a hundred.
								if (percent != lastPercent) {
									lastPercent = percent;
									ThreadUtilWindows.RunInMainThreadNoWait(this, delegate { progressBar.Value = percent; });
								}
							}
						}
					}
				}
				if (cancel) {
					File.Delete(dest);
				}
			} catch (Exception e) {
				AppLog.Log("Join files", e);
				ThreadUtilWindows.RunInMainThreadWait(this, delegate {
					MessageBox.Show(this, resources["error"] + "\n" + e.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				});
			}
			// The form is closed after success, cancel or error alike.
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate { Close(); });
		}

		private void buttonCancel_Click(object sender, EventArgs e) {
			cancel = true;
			// If both inputs are disabled, the join is running: only the flag is set, and the
			// worker closes the form. Otherwise the form closes here.
			if (buttonJoin.Enabled || textDest.Enabled) {
				Close();
			}
		}

		private void InitializeComponent() {
			this.labelInfo = new System.Windows.Forms.Label();
			this.textDest = new System.Windows.Forms.TextBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.buttonJoin = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(12, 12);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(396, 32);
			this.labelInfo.UseMnemonic = false;
			// 
			// textDest
			// 
			this.textDest.Location = new System.Drawing.Point(12, 48);
			this.textDest.Name = "textDest";
			this.textDest.Size = new System.Drawing.Size(396, 20);
			this.textDest.TabIndex = 0;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 76);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(396, 16);
			// 
			// buttonJoin
			// 
			this.buttonJoin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonJoin.Location = new System.Drawing.Point(252, 102);
			this.buttonJoin.Name = "buttonJoin";
			this.buttonJoin.Size = new System.Drawing.Size(76, 23);
			this.buttonJoin.TabIndex = 1;
			this.buttonJoin.Text = "Zusammenfügen";
			this.buttonJoin.Click += new System.EventHandler(this.buttonJoin_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(332, 102);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// JoinFilesForm
			// 
			this.AcceptButton = this.buttonJoin;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(420, 136);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.textDest);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.buttonJoin);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "JoinFilesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.JoinFilesForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void JoinFilesForm_Load(object sender, EventArgs e) {
			using (Graphics g = CreateGraphics()) {
				WinUtil.FixButtons(g, buttonJoin, buttonCancel);
			}
		}
	}
}
