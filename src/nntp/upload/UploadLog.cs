/*
 * Shows one upload's log read-only in a window titled with the upload's title; KeyPreview lets
 * Escape close it from inside the text box.
 */
using System;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// Shows the server's log of one upload.
	/// </summary>
	public class UploadLog : Form
	{
		private static XResource resources = new XResource("Upload Log");

		private TextBox textBoxLog;
		private System.ComponentModel.Container components = null;

		public UploadLog(Upload upload, string log)
		{
			InitializeComponent();

			Icon = ZalraDor.AppIcon;
			Text = resources.Title + ": " + upload.Title;
			// CRLF is first turned into LF so the second step doesn't double it. Then every LF
			// becomes CRLF, which the multiline TextBox needs: "a\r\nb\nc" becomes "a\r\nb\r\nc".
			textBoxLog.Text = log != null ? log.Replace("\r\n", "\n").Replace("\n", "\r\n") : "";
			// Puts the caret at the start with nothing selected.
			textBoxLog.Select(0, 0);
			WinUtil.InitColors(this);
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
			this.textBoxLog = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBoxLog
			// 
			this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxLog.Font = new System.Drawing.Font("Courier New", 8.25F);
			this.textBoxLog.Multiline = true;
			this.textBoxLog.Name = "textBoxLog";
			this.textBoxLog.ReadOnly = true;
			this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxLog.TabIndex = 0;
			this.textBoxLog.WordWrap = false;
			// 
			// UploadLog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(600, 400);
			this.Controls.Add(this.textBoxLog);
			this.KeyPreview = true;
			this.Name = "UploadLog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) Close(); });
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
