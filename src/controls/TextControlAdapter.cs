using System;
using System.Windows.Forms;

namespace NntpApp.controls
{
	/// <summary>
	/// A text field that a Table hands the keys typed into it (Table.RedirectInputToTextbox).
	/// </summary>
	public class TextControlAdapter
	{
		private Control control;
		private Func<int> getSelectionStart;
		private Action<int> setSelectionStart;

		private TextControlAdapter(Control control, Func<int> get, Action<int> set)
		{
			this.control = control;
			this.getSelectionStart = get;
			this.setSelectionStart = set;
		}

		public static TextControlAdapter New(TextBox textBox)
		{
			return new TextControlAdapter(textBox, () => textBox.SelectionStart, i => textBox.SelectionStart = i);
		}

		public static TextControlAdapter New(ComboBox comboBox)
		{
			return new TextControlAdapter(comboBox, () => comboBox.SelectionStart, i => comboBox.SelectionStart = i);
		}

		public static TextControlAdapter New(SearchTextControl search)
		{
			return new TextControlAdapter(search, () => search.SelectionStart, i => search.SelectionStart = i);
		}

		/// <summary>
		/// Types the character at the caret (backspace deletes before it) and focuses the field.
		/// </summary>
		public void Type(char ch)
		{
			string text = control.Text;
			int pos = Math.Max(0, Math.Min(getSelectionStart(), text.Length));
			if (ch == '\b')
			{
				if (pos == 0)
					return;
				text = text.Remove(pos - 1, 1);
				pos--;
			}
			else
			{
				text = text.Insert(pos, ch.ToString());
				pos++;
			}
			control.Text = text;
			control.Focus();
			setSelectionStart(pos);
		}
	}
}
