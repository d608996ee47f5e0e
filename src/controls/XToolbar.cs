/*
 * Draws a row of clickable items (image, text or link) and acts as a toolbar. Every paint lays the
 * visible items out left to right and stores each item's Bounds. The mouse handlers hit-test
 * against those Bounds to track the hovered item and the pressed item. Pressing left or middle on
 * an enabled item marks it as pressed. Releasing without having moved off it runs its OnClick.
 * GetPreferredWidth repeats the width arithmetic without drawing, so a host can size the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.controls
{
	public class XToolbar : UserControl, PreferredWidthControl
	{
		private Container components;

		private int marginLeft = 10;
		private int marginRight = 10;
		private int marginTop = 5;
		private int marginBottom = 5;
		private int itemSpacing = 10;
		private int boundsSpacing = 2;
		
		private List<XToolbarItem> items = new List<XToolbarItem>();

		private Image backgroundImage = null;

		/// <summary>
		/// Highlight colours for non-Config items; colorClick passes the same blue through
		/// GraphicsUtil.ColorDarken with 0.9.
		/// </summary>
		private Color colorMouseOver = Color.FromArgb(193, 210, 238); // #C1 #D2 #EE
		private Color colorChecked = Color.FromArgb(193, 210, 238);   // #C1 #D2 #EE
		private Color colorBorder = Color.FromArgb(49, 106, 197);     // #31 #6A #C5
		private Color colorClick = GraphicsUtil.ColorDarken(Color.FromArgb(193, 210, 238), 0.9);

		/// <summary>
		/// Fill colours used only by Config-style items, which highlight as a flat block.
		/// </summary>
		private Color colorCfgChecked = Color.FromArgb(193, 210, 238); // #C1 #D2 #EE
		private Color colorCfgMouseOver = Color.FromArgb(224, 232, 246); // #E0 #E8 #F6

		/// <summary>
		/// Enabled item under the pointer, or null; set by MouseMove and read by the painting code.
		/// </summary>
		private XToolbarItem mouseOverItem = null;
		/// <summary>
		/// Item pressed with the left or middle button; cleared when the pointer moves off it, on
		/// release, and on enter or leave.
		/// </summary>
		private XToolbarItem clickItem = null;
		/// <summary>
		/// Created on first use by GetFontUnderline and disposed with the control.
		/// </summary>
		private Font fontUnderline = null;
		/// <summary>
		/// Time of the last click that was delivered; releases within 0.3 seconds of it are
		/// dropped.
		/// </summary>
		private DateTime lastClicked = DateTime.Now;
		
		/// <summary>
		/// Copied into each item by AddItem; changing it does not restyle items already added.
		/// </summary>
		private XToolbarStyle defaultStyle = XToolbarStyle.ImageLeft;

		public XToolbar()
		{
			InitializeComponent();

			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		/// <summary>
		/// The margin and spacing setters do not repaint; new values take effect at the next paint.
		/// </summary>
		public int MarginLeft
		{
			get { return marginLeft; }
			set { marginLeft = value; }
		}

		public int MarginRight
		{
			get { return marginRight; }
			set { marginRight = value; }
		}

		public int MarginTop
		{
			get { return marginTop; }
			set { marginTop = value; }
		}

		public int MarginBottom
		{
			get { return marginBottom; }
			set { marginBottom = value; }
		}
		
		/// <summary>
		/// The live list; items added directly bypass the default style, and no repaint happens
		/// until the next invalidation.
		/// </summary>
		public List<XToolbarItem> Items
		{
			get { return this.items; }
		}

		/// <summary>
		/// When set, it is drawn stretched over the client area instead of the BackColor clear.
		/// </summary>
		public Image BackgroundImage
		{
			get { return backgroundImage; }
			set { backgroundImage = value; }
		}

		public int ItemSpacing
		{
			get { return itemSpacing; }
			set { itemSpacing = value; }
		}
		
		public int BoundsSpacing
		{
			get { return boundsSpacing; }
			set { boundsSpacing = value; }
		}
		
		/// <summary>
		/// Appends the item at the end of the layout order; no repaint is requested.
		/// </summary>
		public XToolbarItem AddItem(string text, Image image, EventHandler onClick)
		{
			XToolbarItem item = new XToolbarItem();
			item.Text = text;
			item.Image = image;
			item.OnClick = onClick;
			
			item.Style = defaultStyle;
			
			this.items.Add(item);
			return item;
		}
		
		public void SetDefaultStyle(XToolbarStyle style)
		{
			this.defaultStyle = style;
		}
		
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (fontUnderline != null)
				{
					// Errors from disposing the cached font are swallowed so the base class still
					// disposes.
					try{ fontUnderline.Dispose(); }catch{}
					fontUnderline = null;
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// XToolbar
			// 
			this.BackColor = SystemColors.Control;
			this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte)(0)));
			this.Name = "XToolbar";
			this.Size = new Size(424, 40);
			this.MouseDown += new MouseEventHandler(XToolbar_MouseDown);
			this.MouseMove += new MouseEventHandler(XToolbar_MouseMove);
			this.Resize += new EventHandler(XToolbar_Resize);
			this.MouseEnter += new EventHandler(XToolbar_MouseEnter);
			this.Paint += new PaintEventHandler(XToolbar_Paint);
			this.MouseLeave += new EventHandler(XToolbar_MouseLeave);
			this.MouseUp += new MouseEventHandler(XToolbar_MouseUp);
			this.ResumeLayout(false);
		}
		#endregion

		private void XToolbar_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			
			// At design time, the designer gets only a grey box with a black frame.
			if (this.DesignMode)
			{
				g.Clear(SystemColors.Control);
				g.DrawRectangle(Pens.Black, 0, 0, this.Width - 1, this.Height - 1);
				return;
			}
			
			if (backgroundImage != null)
			{
				g.DrawImage(backgroundImage, this.ClientRectangle);
			}
			else if (this.BackColor != Color.Transparent)
			{
				g.Clear(this.BackColor);
			}

			// Taken over every item with an image, visible or not; left/right and link items use
			// it to align images of different heights.
			int imageMaxHeight = 0;
			foreach (XToolbarItem item in this.items)
			{
				if (item.Image != null)
				{
					imageMaxHeight = Math.Max(imageMaxHeight, item.Image.Height);
				}
			}

			// Layout cursor. Each paint helper advances x by its content width plus itemSpacing,
			// through ref.
			int x = this.MarginLeft;
			int y = this.MarginTop;

			foreach (XToolbarItem item in this.items)
			{
				if (!item.Visible)
				{
					// Hidden items get empty bounds so GetItemAt never matches them.
					item.Bounds = Rectangle.Empty;
					continue;
				}
				
				if (item.BeginGroup)
				{
					// The group separator takes one itemSpacing before the item.
					g.DrawLine(Pens.LightGray, x, this.MarginTop, x, this.Height - this.MarginBottom);
					x = x + this.itemSpacing;
				}

				bool isImage = (item.Image != null);
				bool isText = StringUtil.IsNotEmpty(item.Text);

				int imageWidth = isImage ? item.Image.Width : 0;
				int textWidth = isText ? GraphicsUtil.MeasureString(g, this.Font, item.Text) : 0;

				if (item.Style == XToolbarStyle.ImageTop || item.Style == XToolbarStyle.Config)
				{
					// Painting stops at the first item that does not fit; that item gets empty
					// bounds.
					if (!PaintImageTop(g, item, isImage, isText, imageWidth, textWidth, imageMaxHeight, ref x, y))
						break;
					continue;
				}

				if (item.Style == XToolbarStyle.ImageLeft || item.Style == XToolbarStyle.ImageRight)
				{
					if (!PaintImageLeftRight(g, item, isImage, isText, imageWidth, textWidth, imageMaxHeight, ref x, y))
						break;
					continue;
				}

				// An item whose Style matches none of these branches is not drawn and does not
				// move x.
				if (item.Style == XToolbarStyle.Link)
				{
					if (!PaintImageLink(g, item, isImage, isText, imageWidth, textWidth, imageMaxHeight, ref x, y))
						break;
					continue;
				}
			}
		}
		
		/// <summary>
		/// Adds both margins, and for each visible item one itemSpacing (two for BeginGroup) plus
		/// its content width. For example, margins 10+10 and one ImageLeft item with a 16px image
		/// and 40px text give 20+10+56=86.
		/// </summary>
		public int GetPreferredWidth()
		{
			int width = 0;

			// CreateGraphics is used so text is measured as it would be painted on this control.
			using(Graphics g = this.CreateGraphics())
			{
				width = width + this.MarginLeft + this.MarginRight;
				
				foreach (XToolbarItem item in this.items)
				{
					if (!item.Visible)
					{
						continue;
					}

					width = width + this.itemSpacing;

					if (item.BeginGroup)
					{
						width = width + this.itemSpacing;
					}

					bool isImage = (item.Image != null);
					bool isText = StringUtil.IsNotEmpty(item.Text);

					int imageWidth = isImage ? item.Image.Width : 0;
					int textWidth = isText ? GraphicsUtil.MeasureString(g, this.Font, item.Text) : 0;

					if (item.Style == XToolbarStyle.ImageTop || item.Style == XToolbarStyle.Config)
					{
						width = width + Math.Max(imageWidth, textWidth);
					}
					else if (item.Style == XToolbarStyle.ImageLeft || item.Style == XToolbarStyle.ImageRight)
					{
						width = width + imageWidth + textWidth;
					}
					else if (item.Style == XToolbarStyle.Link)
					{
						// Links without text add only their spacing, matching the zero-width
						// layout in PaintImageLink.
						if (isText) width = width + item.OffsetX + imageWidth + textWidth;
					}
				}
			}
			return width;
		}
				
		/// <summary>
		/// Stacks the text at the bottom and the image above it, both centred in the wider of the
		/// two widths.
		/// </summary>
		private bool PaintImageTop(
			Graphics g, XToolbarItem item, 
			bool isImage, bool isText, 
			int imageWidth, int textWidth, int imageMaxHeight,
			ref int x, int y)
		{
			int w = Math.Max(imageWidth, textWidth);
			int h = 0;
			if (isImage) h = h + item.Image.Height;
			if (isText ) h = h + this.Font.Height;
			
			// The fit test here does not include marginRight.
			if (x + w > this.Width)
			{
				item.Bounds = Rectangle.Empty;
				return false; // too long
			}

			if (item.Style == XToolbarStyle.Config)
			{
				// Config items highlight the full height of the toolbar.
				item.Bounds = new Rectangle(x - this.boundsSpacing, 0, w + this.boundsSpacing * 2, this.Height);
			}
			else
			{
				// Other items' bounds hug the stack, anchored marginBottom above the bottom edge
				// and padded by boundsSpacing on each side.
				item.Bounds = new Rectangle(x - this.boundsSpacing, this.Height - this.marginBottom - h - this.boundsSpacing, w + this.boundsSpacing * 2, h + this.boundsSpacing * 2);
			}
			DrawBounds(g, item);

			// Centring offsets: with a 32px image and 50px text, dx=9 moves the image right and dt
			// stays 0.
			int dx = imageWidth < textWidth ? (textWidth - imageWidth)/2 : 0;
			int dt = imageWidth > textWidth ? (imageWidth - textWidth)/2 : 0;

			int y1 = this.Height - this.marginBottom;
			if (isText)
			{
				y1 = y1 - this.Font.Height;
				DrawText(g, item, x + dt, y1);
			}

			if (isImage)
			{
				y1 = y1 - item.Image.Height;
				DrawImage(g, item, x + dx, y1);
			}

			x = x + w + this.itemSpacing;
			
			return true; // ok
		}
		
		/// <summary>
		/// Places the image and text side by side, in an order set by ImageLeft or ImageRight,
		/// top-aligned at MarginTop.
		/// </summary>
		private bool PaintImageLeftRight(
			Graphics g, XToolbarItem item,
			bool isImage, bool isText, 
			int imageWidth, int textWidth, int imageMaxHeight,
			ref int x, int y)
		{
			int w = imageWidth + textWidth;
			int h = 0;
			int margin = 0;
			if (isImage)
			{
				// Padding up to the tallest image in the toolbar; with tallest 24 and this 16,
				// margin=8, h=24 and the image is drawn 4px lower, centring it on the row.
				margin = imageMaxHeight - item.Image.Height;
				h = Math.Max(h, item.Image.Height + margin);
			}
			if (isText)
			{
				h = Math.Max(h, this.Font.Height);
			}

			if (x + w + this.marginRight > this.Width)
			{
				item.Bounds = Rectangle.Empty;
				return false; // too long
			}

			item.Bounds = new Rectangle(x - this.boundsSpacing, y - this.boundsSpacing, w + this.boundsSpacing * 2, h + this.boundsSpacing * 2);
			DrawBounds(g, item);

			if (item.Style == XToolbarStyle.ImageLeft)
			{
				if (isImage)
				{
					DrawImage(g, item, x, y + margin/2);
					x = x + imageWidth;
				}
				
				if (isText)
				{
					// Text is centred vertically within h.
					DrawText(g, item, x, y + (h - this.Font.Height)/2);
					x = x + textWidth;
				}
			}
			else
			{
				if (isText)
				{
					DrawText(g, item, x, y + (h - this.Font.Height)/2);
					x = x + textWidth;
				}

				if (isImage)
				{
					DrawImage(g, item, x, y + margin/2);
					x = x + imageWidth;
				}
			}

			x = x + this.itemSpacing;
			
			return true; // ok
		}

		/// <summary>
		/// Draws a text link that underlines on hover, anchored to the bottom and shifted by
		/// OffsetX and OffsetY. It gets no highlight box.
		/// </summary>
		private bool PaintImageLink(
			Graphics g, XToolbarItem item, 
			bool isImage, bool isText, 
			int imageWidth, int textWidth, int imageMaxHeight,
			ref int x, int y)
		{
			// Links without text take no space and get empty bounds.
			if (!isText)
			{
				// Returns true so layout continues without moving x.
				item.Bounds = Rectangle.Empty;
				return true; // ok
			}

			// The offset is applied before the fit test, so it counts toward overflow.
			x = x + item.OffsetX;

			int w = textWidth;
			int h = this.Font.Height;
			
			if (x + w + imageWidth + this.marginRight > this.Width)
			{
				item.Bounds = Rectangle.Empty;
				return false; // too long
			}

			y = this.Height - this.MarginBottom - h - this.boundsSpacing + item.OffsetY;
			int y2 = y;
			// The image is offset by half the difference between the font height and the tallest
			// toolbar image, not this item's image.
			if (isImage) y2 = y2 + (h - imageMaxHeight)/2;
			// The bounds span both image and text so the whole link is clickable.
			item.Bounds = new Rectangle(x - this.boundsSpacing, y - this.boundsSpacing, w + imageWidth + this.boundsSpacing * 2, h + this.boundsSpacing * 2);
			
			Color color = item.Color != Color.Transparent ? item.Color : Color.Black;
			Font font = this.Font;
			// Precedence: disabled grey, then pressed (dark red and underlined), then hovered
			// (underlined).
			if (!item.Enabled)
			{
				color = Color.DarkGray;
			}
			else if (this.clickItem == item)
			{
				font = this.GetFontUnderline();
				color = Color.DarkRed;
			}
			else if (this.mouseOverItem == item)
			{
				font = this.GetFontUnderline();
			}
			
			if (isImage)
			{
				DrawImage(g, item, x, y2);
				x = x + imageWidth;
			}

			using(Brush brush = new SolidBrush(color))
			{
				g.DrawString(item.Text, font, brush, x, y);
			}

			x = x + w + this.itemSpacing;
			
			return true;
		}

		/// <summary>
		/// Built from Font on the first call and reused afterwards.
		/// </summary>
		private Font GetFontUnderline()
		{
			if (fontUnderline == null)
			{
				fontUnderline = new Font(this.Font, FontStyle.Underline);
			}
			return fontUnderline;
		}
		
		private void DrawImage(Graphics g, XToolbarItem item, int x, int y)
		{
			if (item.Image == null)
			{
				return;
			}

			Image image = item.Image;

			if (!item.Enabled)
			{
				// The grayscale copy is made once and stored on the item for later paints.
				image = item.DisabledImage;
				if (image == null)
				{
					image = item.DisabledImage = GraphicsUtil.CreateGrayscaleImageCached(item.Image);
				}
			}

			// Drawn at the original image's size, whichever image is used.
			g.DrawImage(image, x, y, item.Image.Width, item.Image.Height);
		}
		
		private void DrawText(Graphics g, XToolbarItem item, int x, int y)
		{
			if (StringUtil.IsEmpty(item.Text))
			{
				return;
			}

			// A Transparent item colour means the default black.
			Color color = item.Color != Color.Transparent ? item.Color : Color.Black;
			if (!item.Enabled)
			{
				color = Color.DarkGray;
			}
			
			using(Brush brush = new SolidBrush(color))
			{
				g.DrawString(item.Text, this.Font, brush, x, y);
			}
		}

		private void XToolbar_Resize(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		private void DrawBounds(Graphics g, XToolbarItem item)
		{
			// For Config items, Checked takes precedence over hover.
			if (item.Style == XToolbarStyle.Config)
			{
				if (item.Checked)
				{
					using(Brush b1 = new SolidBrush(colorCfgChecked))
					{
						g.FillRectangle(b1, item.Bounds);
					}
				}
				else if (this.mouseOverItem == item)
				{
					using(Brush b2 = new SolidBrush(colorCfgMouseOver))
					{
						g.FillRectangle(b2, item.Bounds);
					}
				}
			}
			else
			{
				bool visible = false;
				Color colorBegin = Color.Transparent;
				Color colorEnd = Color.Transparent;
				
				// For other items, pressed takes precedence over hovered, which takes precedence
				// over checked. Each case fills a vertical gradient, then frames the bounds in
				// colorBorder.
				if (this.clickItem == item)
				{
					visible = true;
					colorBegin = colorClick;
					colorEnd = colorBorder;
				}
				else if (this.mouseOverItem == item)
				{
					visible = true;
					colorBegin = colorMouseOver;
					colorEnd = colorBorder;
				}
				else if (item.Checked)
				{
					visible = true;
					colorBegin = colorChecked;
					colorEnd = colorBorder;
				}

				if (visible)
				{
					Color colorMiddle = GraphicsUtil.MixColors(colorBegin, Color.White, 30);
					GraphicsUtil.DrawBarVerticalGradient(
						g, 
						colorBegin, colorMiddle, 
						item.Bounds.Left, item.Bounds.Top, item.Bounds.Right, item.Bounds.Bottom);
					
					using(Pen penBorder = new Pen(colorEnd))
					{
						g.DrawRectangle(penBorder, item.Bounds);
					}
				}
			}
		}

		private void XToolbar_MouseMove(object sender, MouseEventArgs e)
		{
			XToolbarItem item = this.GetItemAt(e.X, e.Y);
			// Disabled items never count as hovered.
			if (item != null && !item.Enabled)
			{
				item = null;
			}
			if (item != this.mouseOverItem)
			{
				this.mouseOverItem = item;
				this.Invalidate();
			}

			// Moving off the pressed item cancels the press, so releasing elsewhere runs nothing.
			if (this.clickItem != null && item != this.clickItem)
			{
				this.clickItem = null;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Returns the first item in list order whose bounds contain the point; empty bounds never
		/// match.
		/// </summary>
		private XToolbarItem GetItemAt(int x, int y)
		{
			foreach (XToolbarItem item in this.items)
			{
				if (item.Bounds.Contains(x, y))
				{
					return item;
				}
			}
			return null;
		}

		private void XToolbar_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
			{
				XToolbarItem item = this.GetItemAt(e.X, e.Y);
				// A press on empty space or a disabled item clears any pending press.
				if (item == null || !item.Enabled)
				{
					this.clickItem = null;
					this.Invalidate();
					return;
				}

				this.clickItem = item;
				this.Invalidate();
			}
		}

		private void XToolbar_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
			{
				if (this.clickItem != null)
				{
					double difference = (DateTime.Now - lastClicked).TotalSeconds;
					// Debounce: a release at 0.2s after a delivered click is dropped. lastClicked
					// is not updated then, so one at 0.4s fires. A negative difference is not
					// dropped.
					if( difference>= 0 && difference <=0.3)
					{
						this.clickItem = null;
						this.Invalidate();
						return;
					}
					lastClicked=System.DateTime.Now;
					if (this.clickItem.OnClick != null)
					{
						try
						{
							// Handler exceptions are logged and not propagated, so the toolbar
							// state is still reset below.
							this.clickItem.OnClick(this.clickItem, new EventArgs());
						}
						catch (Exception exception)
						{
							AppLog.Log(exception);
						}
					}
					this.clickItem = null;
				}
			}
			this.Invalidate();
		}

		private void XToolbar_MouseEnter(object sender, EventArgs e)
		{
			// Clears hover and press on both enter and leave, so no stale highlight survives the
			// pointer leaving mid-press.
			ResetActiveItems();
		}

		private void XToolbar_MouseLeave(object sender, EventArgs e)
		{
			ResetActiveItems();
		}

		private void ResetActiveItems()
		{
			if (this.mouseOverItem != null)
			{
				this.mouseOverItem = null;
				this.Invalidate();
			}

			if (this.clickItem != null)
			{
				this.clickItem = null;
				this.Invalidate();
			}
		}

		public void InheritBackColor(Control parent)
		{
			if (parent != null)
			{
				// Each call adds one more subscription that copies the parent's colour whenever it
				// changes.
				parent.BackColorChanged += delegate { this.BackColor = parent.BackColor; };
				this.BackColor = parent.BackColor;
			}
		}
	}
}
