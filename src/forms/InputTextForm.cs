/*
 * A fixed single-line input dialog. The caller supplies the title, the label, the start text and
 * an action that decides whether OK closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Asks for one line of text. OK hands it to the action, and the dialog closes when the action
	/// accepts it.
	/// </summary>
	public class InputTextForm : System.Windows.Forms.Form
	{
		static XResource resources = new XResource("Input Text");

		private Func<string, bool> action;

		private Label labelText;
		private TextBox textBoxText;
		private Button buttonOK;
		private Button buttonCancel;

		private System.ComponentModel.Container components = null;

		public InputTextForm(string title, string label, string text, Func<string, bool> action)
		{
			InitializeComponent();
			this.action = action;

			this.Icon = ZalraDor.AppIcon;
			this.Text = title;
			this.labelText.Text = label;
			this.textBoxText.Text = text;
			this.buttonOK.Text = resources.OK;
			this.buttonCancel.Text = resources.Cancel;
			WinUtil.InitColors(this);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Leading and trailing blanks are dropped, so "  abc " reaches the action as "abc".
			// Blank input does nothing and the action is not called. If the action returns false,
			// the dialog stays open with the text, so the action must report any problem itself.
			string text = textBoxText.Text.Trim();
			if (text.Length > 0 && action(text))
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void InputTextForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
				WinUtil.FixButtons(g, buttonOK, buttonCancel);
			}
			// The start text is selected so that typing replaces it instead of appending to it.
			textBoxText.SelectAll();
			textBoxText.Focus();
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
			this.labelText = new System.Windows.Forms.Label();
			this.textBoxText = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelText
			// 
			this.labelText.Location = new System.Drawing.Point(12, 16);
			this.labelText.Name = "labelText";
			this.labelText.Size = new System.Drawing.Size(460, 16);
			this.labelText.TabIndex = 0;
			this.labelText.UseMnemonic = false;
			// 
			// textBoxText
			// 
			this.textBoxText.Location = new System.Drawing.Point(12, 36);
			this.textBoxText.Name = "textBoxText";
			this.textBoxText.Size = new System.Drawing.Size(460, 20);
			this.textBoxText.TabIndex = 1;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(316, 72);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(76, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonCancel.Location = new System.Drawing.Point(396, 72);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(76, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(delegate { Close(); });
			// 
			// InputTextForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(484, 106);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.textBoxText);
			this.Controls.Add(this.labelText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputTextForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.InputTextForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
