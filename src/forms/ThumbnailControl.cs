/*
 * Draws a list of Thumbnail objects as a vertically scrolling grid of equal cells and keeps a set
 * of selected thumbnails that mouse and keys change. Cell size follows the largest thumbnail, so
 * layout, hit testing and scroll size all go through CellSize and GetCell. Images are decoded
 * lazily while painting, from each thumbnail's Content, and cached until ClearThumbnails disposes
 * them. The nested Commands class hands the selection and all thumbnails to ArticleCommands as
 * articles, and the context menu and double click go through it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.nntp.thumbnail;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// A scrolling grid of image thumbnails with their titles. Thumbnails are drawn once their
	/// content has been loaded (the loaders call Refresh). Clicks select, a double click opens the
	/// image; ArticleCommands works on the selected thumbnails' articles.
	/// </summary>
	public class ThumbnailControl : UserControl
	{
		private static XResource resources = new XResource("Thumbnails");

		/// <summary>
		/// The commands of the context menu and the image button bar; Filegroup is the thread the
		/// thumbnails belong to, where there is one.
		/// </summary>
		public class Commands : ArticleCommands
		{
			private ThumbnailControl control;
			/// <summary>
			/// Set by the owner; GetThread returns it as is, null when never set.
			/// </summary>
			public Filegroup Filegroup;

			public Commands(ThumbnailControl control)
			{
				this.control = control;
			}

			public override List<Article> GetArticles()
			{
				// Articles come back in display order, since GetSelection keeps the order of
				// thumbnails.
				return ToArticles(control.GetSelection());
			}

			public override List<Article> GetAllArticles()
			{
				return ToArticles(control.thumbnails);
			}

			public override Filegroup GetThread()
			{
				return Filegroup;
			}

			/// <summary>
			/// Replaces the selection with each thumbnail whose article is in the list; the
			/// Shift-click anchor is left as it was.
			/// </summary>
			public override void SelectArticles(List<Article> articles)
			{
				control.selection.Clear();
				foreach (Thumbnail t in control.thumbnails)
				{
					if (articles.Contains(t.GetArticle()))
						control.selection.Add(t);
				}
				control.Invalidate();
			}

			private static List<Article> ToArticles(List<Thumbnail> list)
			{
				return list.ConvertAll(t => t.GetArticle());
			}
		}

		private const int Spacing = 12;

		private List<Thumbnail> thumbnails = new List<Thumbnail>();
		/// <summary>
		/// Used for membership only; order always comes from thumbnails.
		/// </summary>
		private HashSet<Thumbnail> selection = new HashSet<Thumbnail>();
		/// <summary>
		/// Decoded images, owned by this control and disposed only in ClearThumbnails.
		/// </summary>
		private Dictionary<Thumbnail, Image> images = new Dictionary<Thumbnail, Image>();
		/// <summary>
		/// Index of the last plain or Ctrl click, where a Shift range starts; -1 after a clear.
		/// </summary>
		private int anchorIndex = -1;
		private Commands commands;

		private ContextMenuStrip ctxMenu = new ContextMenuStrip();
		public ToolStripMenuItem miOpenThread;
		public ToolStripMenuItem miOpenNewsgroup;

		public ThumbnailControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = SystemColors.Window;
			commands = new Commands(this);
			AddItem("miOpen", "Open", delegate { commands.OpenArticle(); });
			AddItem("miDownload", "Download", delegate { commands.DownloadArticles(false); });
			AddItem("miSlideshow", "Slideshow", delegate { commands.Slideshow(); });
			ctxMenu.Items.Add(new ToolStripSeparator());
			miOpenThread = AddItem("miOpenThread", "Open file group", delegate { commands.OpenThumbnailThread(); });
			miOpenNewsgroup = AddItem("miOpenNewsgroup", "Open newsgroup", delegate { commands.OpenNewsgroup(); });
			ContextMenuStrip = ctxMenu;
		}

		private ToolStripMenuItem AddItem(string key, string text, EventHandler onClick)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, null, onClick);
			WinUtil.Translate(resources, item, key);
			ctxMenu.Items.Add(item);
			return item;
		}

		public Commands ArticleCommands
		{
			get { return commands; }
		}

		/// <summary>
		/// A thumbnail larger than any before widens every cell, so the scroll size is recomputed.
		/// </summary>
		public void AddThumbnails(List<Thumbnail> list)
		{
			thumbnails.AddRange(list);
			UpdateScrollSize();
			Invalidate();
		}

		public void ClearThumbnails()
		{
			thumbnails.Clear();
			selection.Clear();
			foreach (Image image in images.Values)
				image.Dispose();
			images.Clear();
			anchorIndex = -1;
			// Scrolls back to the top so a new set starts at its first row.
			AutoScrollPosition = Point.Empty;
			UpdateScrollSize();
			Invalidate();
		}

		private List<Thumbnail> GetSelection()
		{
			return thumbnails.FindAll(t => selection.Contains(t));
		}

		#region Layout

		private Size CellSize
		{
			get
			{
				// The image area never gets smaller than 100 by 75. With a largest thumbnail of
				// 160 by 120 and a font height of 13, the cell is 172 by 158 (120 + 12 + 2 × 13).
				int w = 100, h = 75;
				foreach (Thumbnail t in thumbnails)
				{
					w = Math.Max(w, t.DisplayWidth);
					h = Math.Max(h, t.DisplayHeight);
				}
				return new Size(w + Spacing, h + Spacing + 2 * Font.Height);
			}
		}

		private int Columns
		{
			// A client width of 500 with 172-pixel cells gives 2 columns; a window narrower than
			// one cell still gets 1.
			get { return Math.Max(1, ClientSize.Width / CellSize.Width); }
		}

		private Rectangle GetCell(int index)
		{
			Size cell = CellSize;
			int columns = Columns;
			// AutoScrollPosition is negative once scrolled, so adding it moves cells up. Index 3
			// with 2 columns lands in column 1, row 1, at x 172 and y 158 before scrolling.
			return new Rectangle((index % columns) * cell.Width + AutoScrollPosition.X,
				(index / columns) * cell.Height + AutoScrollPosition.Y, cell.Width, cell.Height);
		}

		private int GetIndexAt(Point p)
		{
			for (int i = 0; i < thumbnails.Count; i++)
			{
				if (GetCell(i).Contains(p))
					return i;
			}
			return -1;
		}

		private void UpdateScrollSize()
		{
			// Rounds up: 5 thumbnails in 2 columns need 3 rows. Width stays 0, so only a vertical
			// scroll bar can appear.
			int rows = (thumbnails.Count + Columns - 1) / Columns;
			AutoScrollMinSize = new Size(0, rows * CellSize.Height);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The column count depends on the width, so the scroll height must follow a resize.
			UpdateScrollSize();
		}

		#endregion

		#region Painting

		private Image GetImage(Thumbnail t)
		{
			Image image;
			if (images.TryGetValue(t, out image))
				return image;
			// Content that is not loaded yet gives null and is not cached, so a paint after the
			// loader's Refresh decodes it.
			if (!t.IsContent)
				return null;
			try
			{
				image = Image.FromStream(new MemoryStream(t.Content));
			}
			catch (Exception e)
			{
				AppLog.Log(e);
				// Undecodable content is logged once and replaced by a cached blank bitmap of the
				// display size (at least 1 by 1), so later paints do not retry it.
				image = new Bitmap(Math.Max(1, t.DisplayWidth), Math.Max(1, t.DisplayHeight));
			}
			images[t] = image;
			return image;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			for (int i = 0; i < thumbnails.Count; i++)
			{
				Rectangle cell = GetCell(i);
				// Only cells touching the invalidated area are painted, so only their images get
				// decoded.
				if (cell.IntersectsWith(e.ClipRectangle))
					PaintThumbnail(g, thumbnails[i], cell);
			}
		}

		private void PaintThumbnail(Graphics g, Thumbnail t, Rectangle cell)
		{
			// The image area is the cell height less spacing and two text lines, and the frame
			// centres the thumbnail in it. For a 172 by 158 cell, a 100 by 80 thumbnail and font
			// height 13, the frame sits 36 pixels from the left and 26 from the top.
			int imageHeight = cell.Height - Spacing - 2 * Font.Height;
			Rectangle frame = new Rectangle(cell.Left + (cell.Width - t.DisplayWidth) / 2, cell.Top + Spacing / 2 + (imageHeight - t.DisplayHeight) / 2,
				t.DisplayWidth, t.DisplayHeight);
			if (selection.Contains(t))
			{
				Rectangle r = cell;
				r.Inflate(-2, -2);
				using (Brush brush = new SolidBrush(GraphicsUtil.MixColors(SystemColors.Highlight, BackColor, 60)))
					g.FillRectangle(brush, r);
			}
			Image image = GetImage(t);
			if (image != null)
				g.DrawImage(image, frame);
			// The outline is drawn even while the image is missing.
			g.DrawRectangle(SystemPens.ControlDark, frame);

			int textTop = cell.Bottom - Spacing / 2 - 2 * Font.Height;
			// The title falls back to the file name, then to empty, and is shortened with ".." to
			// the cell width less 4.
			string title = GraphicsUtil.ShortenText(g, Font, cell.Width - 4, t.Title ?? t.FileName ?? "", "..", true);
			DrawCentered(g, title, cell, textTop, SystemBrushes.WindowText);
			DrawCentered(g, NntpUtil.FormatSize(t.FileSize), cell, textTop + Font.Height, SystemBrushes.GrayText);
		}

		private void DrawCentered(Graphics g, string text, Rectangle cell, int top, Brush brush)
		{
			int width = GraphicsUtil.MeasureString(g, Font, text);
			g.DrawString(text, Font, brush, cell.Left + (cell.Width - width) / 2, top);
		}

		#endregion

		#region Mouse and keys

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Focus is taken so that Ctrl+A and Enter reach OnKeyDown.
			Focus();
			int index = GetIndexAt(e.Location);
			// A click outside every cell leaves the selection unchanged.
			if (index < 0)
				return;
			Thumbnail t = thumbnails[index];
			bool ctrl = (ModifierKeys & Keys.Control) != 0;
			bool shift = (ModifierKeys & Keys.Shift) != 0;
			if (e.Button == MouseButtons.Right)
			{
				// A right click on a selected thumbnail keeps a multiple selection for the context
				// menu; on an unselected one it selects just that one.
				if (!selection.Contains(t))
					SelectOnly(index);
			}
			else if (e.Button == MouseButtons.Left)
			{
				// Shift selects the range between anchor and click, both ends included, without
				// moving the anchor, so repeated Shift clicks pivot on the same thumbnail.
				if (shift && anchorIndex >= 0)
				{
					selection.Clear();
					for (int i = Math.Min(anchorIndex, index); i <= Math.Max(anchorIndex, index); i++)
						selection.Add(thumbnails[i]);
				}
				else if (ctrl)
				{
					// Ctrl toggles the clicked thumbnail and makes it the new anchor.
					if (!selection.Remove(t))
						selection.Add(t);
					anchorIndex = index;
				}
				else
				{
					SelectOnly(index);
				}
			}
			Invalidate();
		}

		private void SelectOnly(int index)
		{
			selection.Clear();
			selection.Add(thumbnails[index]);
			anchorIndex = index;
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			int index = GetIndexAt(e.Location);
			// Opens the clicked thumbnail's article, whatever the selection is.
			if (e.Button == MouseButtons.Left && index >= 0)
				commands.OpenArticle(thumbnails[index].GetArticle());
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Control && e.KeyCode == Keys.A)
			{
				// Selects all without changing the anchor.
				selection.UnionWith(thumbnails);
				Invalidate();
			}
			else if (e.KeyCode == Keys.Enter)
			{
				commands.OpenArticle();
			}
		}

		#endregion
	}
}
