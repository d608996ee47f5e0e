/*
 * A borderless topmost window sized to the start-up image. It closes on a click or when its
 * 3-second timer fires, whichever comes first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// The start-up picture (the partner's own where it has one), with the program's name and
	/// version. It closes itself after a few seconds or on a click.
	/// </summary>
	public class Splashscreen : Form
	{
		private const int ShowMillis = 3000;

		private Timer timer = new Timer();

		public Splashscreen()
		{
			string imageName = Partner.Instance.IsCustomSplashscreen() ? Partner.Instance.GetCustomSplashscreen() : "splashscreen_400x250.png";
			Image image = new ImageObject(imageName);
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			TopMost = true;
			BackColor = SystemColors.Control;
			BackgroundImage = image;
			// The window takes the image's size, so a custom image also sets the size of the
			// splash window.
			ClientSize = image.Size;
			Click += delegate { Close(); };
			timer.Interval = ShowMillis;
			timer.Tick += delegate { Close(); };
			timer.Start();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			string text = Partner.Instance.GetAppName() + " " + Partner.Instance.GetVersion();
			using (Font font = new Font(Font.FontFamily, 14, FontStyle.Bold))
			{
				SizeF size = e.Graphics.MeasureString(text, font);
				// The name and version are centered horizontally, with their bottom edge 20 pixels
				// above the bottom of the window. In a 400x250 window, a text measuring 180x22 is
				// drawn at x 110, y 208.
				e.Graphics.DrawString(text, font, SystemBrushes.ControlText, (ClientSize.Width - size.Width) / 2, ClientSize.Height - size.Height - 20);
			}
			// Subtracting 1 from the width and height keeps the one-pixel frame inside the client
			// area.
			e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// The timer is not in a components container, so it is disposed here.
			timer.Dispose();
			base.OnFormClosed(e);
		}
	}
}
