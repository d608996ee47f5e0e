/*
 * Draws an X that turns dark red while the mouse is over it and reports left clicks through
 * ButtonClicked. The enter and leave handlers set the hover flag and repaint, and OnPaint reads
 * that flag to pick the colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace NntpApp.controls
{
	/// <summary>
	/// A small "x" button; ButtonClicked fires on a left click.
	/// </summary>
	public class CloseButton : UserControl
	{
		private bool mouseOver;

		public event EventHandler ButtonClicked;

		public CloseButton()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			Size = new Size(16, 16);
			Cursor = Cursors.Hand;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The X is inset by a quarter of the smaller side. At 16x16, m is 4, so the strokes
			// run from (4,4) to (12,12) and from (12,4) to (4,12).
			int s = Math.Min(Width, Height);
			int m = s / 4;
			using (Pen pen = new Pen(mouseOver ? Color.DarkRed : Color.DimGray, 2))
			{
				e.Graphics.DrawLine(pen, m, m, s - m, s - m);
				e.Graphics.DrawLine(pen, s - m, m, m, s - m);
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			mouseOver = true;
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mouseOver = false;
			Invalidate();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (e.Button == MouseButtons.Left && ButtonClicked != null)
				ButtonClicked(this, EventArgs.Empty);
		}
	}
}
