/*
 * Turns the trimmed text of its field into a search link and hands it to
 * ZalradorLinkUtil.OpenLink. The search runs either from the button or from Enter in the field,
 * and the link is built with the argument "ALL".
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.controls
{
	/// <summary>
	/// A search field with a button: opens a file group search for the text in a search tab.
	/// </summary>
	public class SearchBoxControl : UserControl
	{
		private static XResource resources = new XResource("Toolbar");

		private TextBox textBox;
		private Button buttonSearch;

		public SearchBoxControl()
		{
			textBox = new TextBox();
			buttonSearch = new Button();
			SuspendLayout();
			textBox.SetBounds(0, 12, 160, 21);
			// The anchors let the field stretch with the control while the button stays at the
			// right edge.
			textBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			textBox.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter)
				{
					// Marking Enter handled and suppressing its key press keeps the text box from
					// acting on it, such as beeping, before the search runs.
					e.Handled = e.SuppressKeyPress = true;
					DoSearch();
				}
			};
			buttonSearch.SetBounds(165, 11, 75, 23);
			buttonSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			buttonSearch.Text = resources["bSearch"];
			buttonSearch.Click += delegate { DoSearch(); };
			Controls.Add(textBox);
			Controls.Add(buttonSearch);
			Size = new Size(240, 46);
			ResumeLayout(false);
		}

		private void DoSearch()
		{
			string text = textBox.Text.Trim();
			// Empty or whitespace-only input opens nothing.
			if (text.Length > 0)
				ZalradorLinkUtil.OpenLink(this, ZalraDorLink.NewSearchThreadLink(text, "ALL").ToString(), true);
		}
	}
}
