/*
 * Draws a thin horizontal track with a knob and turns left-button drags into a Value kept within
 * Minimum..Maximum. Painting and mouse handling share one mapping, in which values run between
 * half a knob width from each edge, so the knob is always drawn fully inside the control. Mouse
 * down starts a drag, each move while dragging sets Value again, and mouse up ends it. All writes
 * go through the Value setter, which clamps and raises ValueChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.util;

namespace NntpApp.controls
{
	/// <summary>
	/// A slim slider from Minimum to Maximum. The part up to AvailableValue (what is loaded) is
	/// drawn darker, and the user can only drag within it. ValueChanged fires on every change of
	/// Value, also when it is set by code.
	/// </summary>
	public class XTrackBar : UserControl
	{
		public delegate void ValueChangedHandler();

		public event ValueChangedHandler ValueChanged;

		private const int KnobWidth = 8;

		private int minimum = 0;
		private int maximum = 100;
		private int value = 0;
		private int availableValue = 100;
		private bool dragging;

		public XTrackBar()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
			Size = new Size(100, 24);
		}

		public int Minimum
		{
			get { return minimum; }
			set { minimum = value; Invalidate(); }
		}

		public int Maximum
		{
			get { return maximum; }
			set { maximum = value; Invalidate(); }
		}

		public int AvailableValue
		{
			get { return availableValue; }
			set { availableValue = value; Invalidate(); }
		}

		public int Value
		{
			get { return value; }
			set
			{
				// Clamping happens before the comparison, so an out-of-range value that clamps to
				// the current one raises no event. Changing Minimum or Maximum later leaves the
				// stored value as it is; only this setter clamps.
				int v = Math.Max(minimum, Math.Min(maximum, value));
				if (v == this.value)
					return;
				this.value = v;
				Invalidate();
				if (ValueChanged != null)
					ValueChanged();
			}
		}

		private int ToX(int v)
		{
			// The range is at least 1, so equal Minimum and Maximum cannot divide by zero, and the
			// long product keeps large ranges from overflowing. Example: Width 108, range 0..100,
			// v 50 gives 4 + 50 * 100 / 100 = 54.
			int range = Math.Max(1, maximum - minimum);
			return KnobWidth / 2 + (int)((long)(v - minimum) * (Width - KnobWidth) / range);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			int y = Height / 2 - 2;
			int left = KnobWidth / 2, right = Width - KnobWidth / 2;
			GraphicsUtil.Draw3DBarVerticalGradient(g, WinUtil.ColorControlLight, WinUtil.ColorControl, left, y, right, y + 4);
			// The loaded part is capped at Maximum, so an AvailableValue above it never draws past
			// the right end of the track.
			GraphicsUtil.DrawBarVerticalGradient(g, Color.FromArgb(101, 151, 227), Color.FromArgb(49, 106, 197), left, y, ToX(Math.Min(availableValue, maximum)), y + 4);
			GraphicsUtil.Draw3DFrame(g, left, y, right, y + 4);
			int x = ToX(value);
			Rectangle knob = new Rectangle(x - KnobWidth / 2, 2, KnobWidth, Height - 5);
			g.FillRectangle(SystemBrushes.Control, knob);
			g.DrawRectangle(SystemPens.ControlDark, knob);
		}

		private void SetFromMouse(int x)
		{
			int range = maximum - minimum;
			// This is the inverse of ToX, rounded to the nearest value: with Width 108 and range
			// 0..100, x 54 gives (54 - 4) * 100 / 100 = 50. The result is then capped at
			// AvailableValue, or at Minimum if that is higher.
			int v = minimum + (int)Math.Round((double)(x - KnobWidth / 2) * range / Math.Max(1, Width - KnobWidth));
			Value = Math.Min(v, Math.Max(minimum, availableValue));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
			{
				dragging = true;
				SetFromMouse(e.X);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (dragging)
				SetFromMouse(e.X);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Releasing any button ends the drag.
			dragging = false;
		}
	}
}
