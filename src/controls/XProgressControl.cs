/*
 * Draws a horizontal progress bar whose filled part follows Value, read as a percentage. Setting
 * Value repaints only when the number changes. The Paint handler, wired up in InitializeComponent,
 * clamps the value to 0..100. It then draws a light gradient background and a 3D frame, and
 * overlays a blue gradient sized to that share of the inner width.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using NntpApp.util;

namespace NntpApp.controls
{
    public class XProgressControl : System.Windows.Forms.UserControl
    {
        private static Color ColorProgressA = Color.FromArgb(49, 106, 197);
        private static Color ColorProgressB = Color.FromArgb(101, 151, 227);
        /// <summary>
        /// Stored unclamped, so any int is accepted here; clamping happens only when painting.
        /// </summary>
        private int value = 0;
        private IContainer components = null;

        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    this.Invalidate();
                }
            }
        }

        public XProgressControl()
        {
            InitializeComponent();
        }

        private void XProgressControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            PaintProgressBar(e.Graphics);
        }

        private void PaintProgressBar(Graphics g)
        {
            // Values below 0 draw as empty and values above 100 draw as full.
            int value = Math.Max(0, Math.Min(100, this.value));

            GraphicsUtil.Draw3DBarVerticalGradient(g, WinUtil.ColorControlLight, WinUtil.ColorControl, 0, 0, this.Width, this.Height);
            GraphicsUtil.Draw3DFrame(g, 0, 0, this.Width - 1, this.Height - 1);
            // The inner width excludes the frame. For example, with Width 150 and value 50, w = 50
            // * 146 / 100 = 73, while value 0 gives w = 0 and no fill is drawn.
            int w = value * (this.Width - 4) / 100;
            if (w > 0)
            {
                GraphicsUtil.Draw3DBarVerticalGradient(g, ColorProgressA, ColorProgressB, 1, 1, 3 + w, this.Height - 1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "XProgressControl";
            this.Size = new System.Drawing.Size(150, 43);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.XProgressControl_Paint);
            this.ResumeLayout(false);
        }
    }
}
