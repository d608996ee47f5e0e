/*
 * Tool window that lists every code from WebSmiley.Instance.GetCodes as a flat button. Each button
 * shows the image found through Smiley.Instance and keeps its code in Tag. A click raises
 * SmileySelected with that code, then closes. Escape, caught through KeyPreview, closes without
 * raising the event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// Shows every smiley as a button; a click hands its code to SmileySelected and closes the form.
	/// </summary>
	public class SmileySelectForm : Form
	{
		private static XResource resources = new XResource("Chat: Smileys");

		public delegate void SmileySelectedDlg(string code);
		public event SmileySelectedDlg SmileySelected;

		private FlowLayoutPanel panelSmileys;
		private System.ComponentModel.Container components = null;

		public SmileySelectForm()
		{
			InitializeComponent();

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			foreach (string code in WebSmiley.Instance.GetCodes())
			{
				int start, len;
				Button button = new Button();
				button.FlatStyle = FlatStyle.Flat;
				button.Size = new Size(28, 28);
				// The start and len outputs are discarded. When no image is found, FindSmiley
				// returns null and the button stays blank but still inserts its code.
				button.Image = Smiley.Instance.FindSmiley(code, out start, out len);
				button.Tag = code;
				button.Click += new EventHandler(button_Click);
				panelSmileys.Controls.Add(button);
			}
			WinUtil.InitColors(this);
		}

		private void button_Click(object sender, EventArgs e)
		{
			if (SmileySelected != null)
				SmileySelected((string)((Button)sender).Tag);
			Close();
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
			this.panelSmileys = new System.Windows.Forms.FlowLayoutPanel();
			this.SuspendLayout();
			// 
			// panelSmileys
			// 
			this.panelSmileys.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelSmileys.Name = "panelSmileys";
			this.panelSmileys.Padding = new System.Windows.Forms.Padding(4);
			this.panelSmileys.TabIndex = 0;
			// 
			// SmileySelectForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(200, 146);
			this.Controls.Add(this.panelSmileys);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.KeyPreview = true;
			this.Name = "SmileySelectForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Smileys";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) Close(); });
			this.ResumeLayout(false);
		}
		#endregion
	}
}
