/*
 * Displays a given text read-only in a fixed-width, unwrapped text box filling a 700 by 500 window
 * centred on the screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Shows the raw source or header of an article; the caller sets the title.
	/// </summary>
	public class ViewSourceForm : System.Windows.Forms.Form
	{
		private TextBox textBoxSource;

		private System.ComponentModel.Container components = null;

		public ViewSourceForm(string content)
		{
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;
			this.textBoxSource.Text = content;
			// Caret at the start with nothing selected, so the text does not appear highlighted.
			this.textBoxSource.Select(0, 0);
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
			this.textBoxSource = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBoxSource
			// 
			this.textBoxSource.BackColor = System.Drawing.SystemColors.Window;
			this.textBoxSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxSource.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBoxSource.Location = new System.Drawing.Point(0, 0);
			this.textBoxSource.MaxLength = 0;
			this.textBoxSource.Multiline = true;
			this.textBoxSource.Name = "textBoxSource";
			this.textBoxSource.ReadOnly = true;
			this.textBoxSource.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxSource.Size = new System.Drawing.Size(700, 500);
			this.textBoxSource.TabIndex = 0;
			this.textBoxSource.WordWrap = false;
			// 
			// ViewSourceForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(700, 500);
			this.Controls.Add(this.textBoxSource);
			this.Name = "ViewSourceForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Source";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
