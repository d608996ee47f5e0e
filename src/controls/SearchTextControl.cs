/*
 * Wraps a text box and a clear button. Text and SelectionStart pass straight through to the box.
 * Each TextChanged shows the clear button only while there is text, and forwards the event as
 * SearchTextChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NntpApp.controls
{
	/// <summary>
	/// A search box: a text field with a button that clears it. SearchTextChanged fires on every
	/// change of the text.
	/// </summary>
	public class SearchTextControl : UserControl
	{
		private TextBox textBox;
		private CloseButton clearButton;

		public event EventHandler SearchTextChanged;

		public SearchTextControl()
		{
			textBox = new TextBox();
			clearButton = new CloseButton();
			SuspendLayout();
			textBox.Dock = DockStyle.Fill;
			textBox.TextChanged += new EventHandler(textBox_TextChanged);
			clearButton.Dock = DockStyle.Right;
			clearButton.Width = 16;
			clearButton.Visible = false;
			// Emptying the text raises TextChanged, which hides this button and reports the empty
			// search to listeners.
			clearButton.ButtonClicked += delegate { textBox.Text = ""; textBox.Focus(); };
			Controls.Add(textBox);
			Controls.Add(clearButton);
			Size = new Size(120, 22);
			ResumeLayout(false);
		}

		public override string Text
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}

		public int SelectionStart
		{
			get { return textBox.SelectionStart; }
			set { textBox.SelectionStart = value; }
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus given to the wrapper is passed on, so typing lands in the text box.
			textBox.Focus();
		}

		private void textBox_TextChanged(object sender, EventArgs e)
		{
			clearButton.Visible = textBox.Text.Length > 0;
			if (SearchTextChanged != null)
				SearchTextChanged(this, e);
		}
	}
}
