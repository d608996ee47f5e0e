/*
 * Draws a thin separator bar: two embossed horizontal lines across most of the width, with a close
 * icon at the top-right corner. Paint works out where the close icon goes and stores it in
 * rectClose. MouseMove uses that rectangle to track whether the pointer is over the icon, and
 * MouseDown raises ClickClose from that tracked state, so the hit area always matches the last
 * paint.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.util;
using ImagesControls=NntpApp.util.ImagesControls;

namespace NntpApp.controls
{
	public class PanelSeperatorControl : UserControl
	{
		/// <summary>
		/// When false, Paint draws nothing and rectClose keeps its last value.
		/// </summary>
		private bool doPaint = true;
		/// <summary>
		/// Empty until the first painted frame, so until then MouseMove never detects the pointer
		/// over the close icon.
		/// </summary>
		private Rectangle rectClose = new Rectangle();

		/// <summary>
		/// Set by MouseMove; MouseDown reads it instead of hit-testing again.
		/// </summary>
		private bool over_close = false;
		/// <summary>
		/// The cursor in effect before the hand cursor was shown; it is restored when the pointer
		/// leaves the icon.
		/// </summary>
		private Cursor overCloseOldCursor = Cursors.Default;
		
		public event EventHandler ClickClose;

		private System.ComponentModel.Container components;

		public PanelSeperatorControl()
		{
			InitializeComponent();
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
		}

		public bool DoPaint
		{
			get { return this.doPaint; }
			// Only a real change triggers a repaint.
			set
			{
				if (value != this.doPaint)
				{
					this.doPaint = value;
					this.Invalidate();
				}
			}
		}
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// PanelSeperatorControl
			// 
			this.Name = "PanelSeperatorControl";
			this.Size = new System.Drawing.Size(456, 40);
			this.Resize += new EventHandler(PanelSeperatorControl_Resize);
			this.Paint += new PaintEventHandler(PanelSeperatorControl_Paint);
			this.MouseMove += new MouseEventHandler(PanelSeperatorControl_MouseMove);
			this.MouseDown += new MouseEventHandler(PanelSeperatorControl_MouseDown);
			this.ResumeLayout(false);
		}
		#endregion

		private void PanelSeperatorControl_Paint(object sender, PaintEventArgs e)
		{
			if (DoPaint)
			{
				Graphics g = e.Graphics;

				int margin = 5;

				Color colorLight = Color.FromArgb(255,255,255);
				Color colorDark = Color.FromArgb(160,160,160);
				// The lines stop 14 pixels short of the right edge to leave room for the icon; at
				// width 456 they run from x=5 to x=442.
				Rectangle rect1 = new Rectangle(margin, 2, this.Width - margin - 14, 2);
				
				Draw3dRect(g, rect1, colorLight, colorDark);
				
				// The second line sits 4 pixels below the first, giving a double rule.
				Rectangle rect0 = new Rectangle(margin, 6, this.Width - margin - 14, 2);
				
				Draw3dRect(g, rect0, colorLight, colorDark);

				// A 10x10 box 1 pixel in from the right edge; at width 456 it starts at x=445.
				rectClose = new Rectangle(this.Width - 11, 0, 10, 10);

				Image imageClose = ImagesControls.IconClosePanel.Image;
				if (imageClose != null)
				{
					g.DrawImageUnscaled(imageClose, rectClose.Left, rectClose.Top);
				}
			}
		}

		/// <summary>
		/// Light pen on the top and left edges and dark pen on the bottom and right edges, so the
		/// rectangle looks raised.
		/// </summary>
		private void Draw3dRect(Graphics g, Rectangle rect, Color colA, Color colB)
		{
			using (Pen penA = new Pen(colA))
			{
				using (Pen penB = new Pen(colB))
				{
					g.DrawLine(penA, rect.Left, rect.Top, rect.Right, rect.Top);
					g.DrawLine(penA, rect.Left, rect.Top, rect.Left, rect.Bottom);
					g.DrawLine(penB, rect.Left+1, rect.Bottom, rect.Right, rect.Bottom);
					g.DrawLine(penB, rect.Right, rect.Top, rect.Right, rect.Bottom);
				}
			}
		}

		private void PanelSeperatorControl_Resize(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		private void PanelSeperatorControl_MouseMove(object sender, MouseEventArgs e)
		{
			bool isOverClose = rectClose.Contains(e.X, e.Y);
			if (isOverClose != this.over_close)
			{
				this.over_close = isOverClose;
				if (this.over_close)
				{
					// The current cursor is saved only on the transition into the icon, so
					// repeated moves inside it do not overwrite the saved cursor with Hand.
					overCloseOldCursor = this.Cursor;
					this.Cursor = Cursors.Hand;
				}
				else
				{
					this.Cursor = overCloseOldCursor;
				}
			}
		}

		private void PanelSeperatorControl_MouseDown(object sender, MouseEventArgs e)
		{
			// Fires only for the left button, only while the pointer was last seen over the icon,
			// and only when a handler is attached.
			if (e.Button == MouseButtons.Left && over_close && ClickClose != null)
			{
				ClickClose(this, e);
			}
		}
	}
}
