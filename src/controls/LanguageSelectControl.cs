/*
 * Puts one flag button per language in a row. A click adds that language's word to the text of the
 * attached comboBox, or removes it if it is already there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.util;

namespace NntpApp.controls
{
	/// <summary>
	/// Language flags beside a search field: a click adds the language's word to the search text
	/// of comboBox, or takes it out again.
	/// </summary>
	public class LanguageSelectControl : UserControl
	{
		public ComboBox comboBox;

		public LanguageSelectControl()
		{
			AddFlag(Images.FlagDE, "german");
			AddFlag(Images.FlagEN, "english");
			AddFlag(Images.FlagFR, "french");
			AddFlag(Images.FlagES, "spanish");
			// Each flag takes a 22-pixel slot, so the four flags make the control 88 pixels wide.
			Size = new Size(Controls.Count * 22, 24);
		}

		private void AddFlag(ImageObject image, string word)
		{
			ImageButton button = new ImageButton();
			button.ImageNormal = image;
			button.ImageMouseOver = image;
			button.ImageClick = image;
			button.OffsetClick = new Point(1, 1);
			// Controls.Count before the Add gives the slot index, so the buttons land at x = 0,
			// 22, 44 and 66.
			button.SetBounds(Controls.Count * 22, 4, 16, 16);
			button.Cursor = Cursors.Hand;
			button.ButtonClicked += delegate { ToggleWord(word); };
			Controls.Add(button);
		}

		private void ToggleWord(string word)
		{
			if (comboBox == null)
				return;
			// Splitting drops empty entries, so runs of spaces collapse to single spaces when the
			// words are joined again.
			List<string> words = new List<string>(comboBox.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			// Removes every case-insensitive match, and adds the word only when none was found.
			// Example: "Foo German" becomes "Foo", and a second click gives "Foo german".
			if (words.RemoveAll(w => string.Equals(w, word, StringComparison.OrdinalIgnoreCase)) == 0)
				words.Add(word);
			comboBox.Text = string.Join(" ", words.ToArray());
			comboBox.Focus();
			comboBox.SelectionStart = comboBox.Text.Length;
		}
	}
}
