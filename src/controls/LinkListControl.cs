/*
 * Holds an ordered list of plain texts and clickable links and lays them out left to right while
 * painting. Mouse moves and clicks are hit-tested against the bounds that painting stored.
 * SetupPages fills the list with a window of page numbers, marking links visited from
 * VisitedLinks. A left click on a link calls its handler with its parameter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.controls
{
	/// <summary>
	/// A row of texts and links, HSpace pixels apart; used for page numbers. Links are drawn in
	/// Font, texts in FontText.
	/// </summary>
	public class LinkListControl : UserControl
	{
		public delegate void LinkClickedHandler(object param);

		private class Entry
		{
			public string Text;
			public bool IsLink;
			public bool Visited;
			public LinkClickedHandler Handler;
			public object Param;
			public Rectangle Bounds;
		}

		private List<Entry> entries = new List<Entry>();
		private Entry mouseOver;

		public Color ColorNormal = Color.Blue;
		public Color ColorMouseOver = Color.Red;
		public Color ColorText = Color.Black;
		public Color ColorVisited = Color.Purple;
		public Font FontText;
		public int HSpace = 5;

		public LinkListControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.SupportsTransparentBackColor, true);
			// FontText is copied only once here, so a later change of Font leaves the text font as
			// it was.
			FontText = Font;
		}

		public void Clear()
		{
			entries.Clear();
			mouseOver = null;
			Invalidate();
		}

		public void AddText(string text)
		{
			Entry e = new Entry();
			e.Text = text;
			entries.Add(e);
			Invalidate();
		}

		public void AddLink(string text, bool visited, LinkClickedHandler handler, object param)
		{
			Entry e = new Entry();
			e.Text = text;
			e.IsLink = true;
			e.Visited = visited;
			e.Handler = handler;
			e.Param = param;
			entries.Add(e);
			Invalidate();
		}

		/// <summary>
		/// Page numbers around the current page (shown as text), at most maxLinks of them, with the
		/// first and last page behind "...". A page link counts as visited where VisitedLinks holds
		/// visitedPrefix + page; the handler gets the page number.
		/// </summary>
		public void SetupPages(int currentPage, int numPages, int maxLinks, LinkClickedHandler handler, string visitedPrefix)
		{
			Clear();
			// The window is centred on the current page and then pulled back where it hits an end.
			// Example with maxLinks 5 and 20 pages: page 10 gives 8..12, shown as 1 ... 8 9 10 11
			// 12 ... 20. Page 19 first gives 17..20, and the next line moves p1 to 16 so that five
			// pages stay shown.
			int p1 = Math.Max(1, currentPage - maxLinks / 2);
			int p2 = Math.Min(numPages, p1 + maxLinks - 1);
			p1 = Math.Max(1, Math.Min(p1, p2 - maxLinks + 1));
			if (p1 > 1)
			{
				AddPage(1, currentPage, handler, visitedPrefix);
				AddText("...");
			}
			for (int page = p1; page <= p2; page++)
			{
				AddPage(page, currentPage, handler, visitedPrefix);
			}
			if (p2 < numPages)
			{
				AddText("...");
				AddPage(numPages, currentPage, handler, visitedPrefix);
			}
		}

		private void AddPage(int page, int currentPage, LinkClickedHandler handler, string visitedPrefix)
		{
			if (page == currentPage)
			{
				AddText(page.ToString());
				return;
			}
			// With a null prefix, a page link is never marked visited.
			bool visited = visitedPrefix != null && VisitedLinks.Instance.Contains(visitedPrefix + page);
			AddLink(page.ToString(), visited, handler, page);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int x = 0;
			foreach (Entry entry in entries)
			{
				Font font = entry.IsLink ? Font : FontText;
				int width = GraphicsUtil.MeasureString(g, font, entry.Text);
				// Bounds are set only here, so GetLinkAt finds nothing before the first paint and
				// always tests against the layout of the last one. Each entry is centred
				// vertically in the control.
				entry.Bounds = new Rectangle(x, (Height - font.Height) / 2, width, font.Height);
				// Texts keep ColorText. For links, ColorMouseOver for the hovered link takes
				// precedence over ColorVisited, which takes precedence over ColorNormal.
				Color color = !entry.IsLink ? ColorText : entry == mouseOver ? ColorMouseOver : entry.Visited ? ColorVisited : ColorNormal;
				using (Brush brush = new SolidBrush(color))
				{
					g.DrawString(entry.Text, font, brush, entry.Bounds.X, entry.Bounds.Y);
				}
				x += width + HSpace;
			}
		}

		private Entry GetLinkAt(Point p)
		{
			foreach (Entry entry in entries)
			{
				if (entry.IsLink && entry.Bounds.Contains(p))
					return entry;
			}
			return null;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Entry over = GetLinkAt(e.Location);
			Cursor = over != null ? Cursors.Hand : Cursors.Default;
			// Repaints only when the hovered link changes, not on every mouse move.
			if (over != mouseOver)
			{
				mouseOver = over;
				Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mouseOver = null;
			Invalidate();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			Entry link = GetLinkAt(e.Location);
			if (e.Button == MouseButtons.Left && link != null && link.Handler != null)
				link.Handler(link.Param);
		}
	}
}
