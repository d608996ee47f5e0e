/*
 * Turns NFO text into layout elements. After a vertical space and a margin, each line is split
 * into plain text runs and link elements wherever the regex finds a web address, and each line
 * ends with a new-line element. The control's old elements are then replaced in one step.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using NntpApp.util;
using NntpApp.util.layout;

namespace NntpApp.nntp.nfo
{
	/// <summary>
	/// Shows an NFO text in a LayoutControl line by line, with its web addresses as links.
	/// </summary>
	public static class NfoToLayoutControl
	{
		/// <summary>
		/// A match runs until whitespace, a quote or an angle bracket.
		/// </summary>
		private static readonly Regex url = new Regex(@"(https?://|www\.)[^\s""'<>]+", RegexOptions.IgnoreCase);

		public static void Convert(string nfo, LayoutControl control)
		{
			List<Element> els = new List<Element>();
			els.Add(new ElVSpace(5));
			els.Add(new ElMargin(5));
			foreach (string line in StringUtil.SplitLines(nfo ?? ""))
			{
				int pos = 0;
				foreach (Match m in url.Matches(line))
				{
					if (m.Index > pos)
						els.Add(new ElText(control.Font, line.Substring(pos, m.Index - pos)));
					ElLink link = new ElLink(control.Font, m.Value);
					link.LinkURL = m.Value.StartsWith("www.") ? "http://" + m.Value : m.Value;
					link.Param = link.LinkURL;
					link.Clicked += delegate(string text, object param) { WinUtil.OpenURL((string)param); };
					els.Add(link);
					// pos moves past the link, so the text between two matches is emitted once.
					pos = m.Index + m.Length;
				}
				if (pos < line.Length)
					els.Add(new ElText(control.Font, line.Substring(pos)));
				els.Add(new ElNewLine());
			}
			control.RemoveAllElements();
			control.AddElements(els);
		}
	}
}
