/*
 * Paints a panel as a rounded rectangle filled with a vertical gradient from ForeColorA to
 * ForeColorB and outlined in BorderColor. Each appearance property repaints when set. ResizeRedraw
 * makes the shape follow size changes. A transparent BackColor skips the clear so the parent shows
 * through the corners.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace NntpApp.controls
{
	public class XFrameControl : Panel
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Diameter of each corner arc; the visible corner radius is half of this.
		/// </summary>
		private int cornerSize = 7;
		private Color borderColor = Color.Silver;

		private Color foreColorA = Color.White;
		private Color foreColorB = Color.WhiteSmoke;

		public XFrameControl()
		{
			InitializeComponent();

			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public Color BorderColor
		{
			get {return this.borderColor;}
			set
			{
				this.borderColor = value;
				this.Invalidate();
			}
		}

		public Color ForeColorA
		{
			get {return foreColorA;}
			set
			{
				this.foreColorA = value;
				this.Invalidate();
			}
		}

		public Color ForeColorB
		{
			get {return foreColorB;}
			set
			{
				this.foreColorB = value;
				this.Invalidate();
			}
		}

		public int CornerSize
		{
			get {return this.cornerSize;}
			set
			{
				this.cornerSize = value;
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Clearing with a transparent colour would hide the parent, so the clear is skipped
			// and only the rounded shape is painted.
			if (this.BackColor != Color.Transparent)
			{
				e.Graphics.Clear(this.BackColor);
			}
			
			using (GraphicsPath path = this.GetBorderPath())
			{
				// The gradient covers the whole client rectangle, but only the rounded path is
				// filled with it.
				using(Brush brush = new LinearGradientBrush(this.ClientRectangle, this.foreColorA, this.foreColorB, LinearGradientMode.Vertical))
				{
					e.Graphics.FillPath(brush, path);
				}
				
				using(Pen pen = new Pen(this.BorderColor))
				{
					e.Graphics.DrawPath(pen, path);
				}
			}
		}

		/// <summary>
		/// Builds the outline clockwise from four corner arcs; CloseFigure then joins them with
		/// straight edges.
		/// </summary>
		private GraphicsPath GetBorderPath()
		{
			GraphicsPath path = new GraphicsPath();

			// The top-left corner arc sweeps from 180 to 270 degrees.
			Rectangle rect = new Rectangle(0, 0, this.cornerSize, this.cornerSize);
			path.AddArc(rect, 180, 90);
			
			Rectangle rc = this.ClientRectangle;
			// The -1 keeps the right edge inside the client area; at width 520 and cornerSize 7,
			// the box starts at x=512 and ends at x=519.
			rect.X = rc.Width - rect.Width - 1;
			path.AddArc(rect, 270, 90);

			// The same -1 applies to the bottom; at height 240 the box starts at y=232.
			rect.Y = this.ClientRectangle.Height - rect.Height - 1;
			path.AddArc(rect, 0, 90);
			
			rect.X = 0;
			path.AddArc(rect, 90, 90);
			
			path.CloseFigure();

			return path;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// XFrameControl
			// 
			this.ForeColor = System.Drawing.SystemColors.ControlLight;
			this.Name = "XFrameControl";
			this.Size = new System.Drawing.Size(520, 240);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
