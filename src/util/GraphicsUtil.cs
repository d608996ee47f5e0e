using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using NntpApp.controls;

namespace NntpApp.util
{
	/// <summary>
	/// Drawing helpers shared by the owner-drawn controls.
	/// </summary>
	public static class GraphicsUtil
	{
		private static Dictionary<Image, Image> grayscaleCache = new Dictionary<Image, Image>();

		/// <summary>
		/// Each channel times factor, e.g. 0.9 gives a colour 10% darker.
		/// </summary>
		public static Color ColorDarken(Color c, double factor)
		{
			return Color.FromArgb(c.A, Clamp(c.R * factor), Clamp(c.G * factor), Clamp(c.B * factor));
		}

		/// <summary>
		/// Blends percent of b into a: 0 gives a, 100 gives b.
		/// </summary>
		public static Color MixColors(Color a, Color b, int percent)
		{
			double p = percent / 100.0;
			return Color.FromArgb(
				Clamp(a.A + (b.A - a.A) * p),
				Clamp(a.R + (b.R - a.R) * p),
				Clamp(a.G + (b.G - a.G) * p),
				Clamp(a.B + (b.B - a.B) * p));
		}

		private static int Clamp(double v)
		{
			return Math.Max(0, Math.Min(255, (int)Math.Round(v)));
		}

		/// <summary>
		/// Width in pixels of the text drawn with the font, rounded up.
		/// </summary>
		public static int MeasureString(Graphics g, Font font, string text)
		{
			if (StringUtil.IsEmpty(text))
			{
				return 0;
			}
			return (int)Math.Ceiling(g.MeasureString(text, font).Width);
		}

		/// <summary>
		/// Shortens text to fit width, marked with dots: at the end when cutEnd is set
		/// ("Long tex.."), else at the start ("..ext end").
		/// </summary>
		public static string ShortenText(Graphics g, Font font, int width, string text, string dots, bool cutEnd)
		{
			if (text == null || MeasureString(g, font, text) <= width)
			{
				return text;
			}
			// Binary search for the longest part that fits together with the dots.
			int lo = 0;
			int hi = text.Length;
			while (lo < hi)
			{
				int mid = (lo + hi + 1) / 2;
				if (MeasureString(g, font, Cut(text, dots, mid, cutEnd)) <= width)
					lo = mid;
				else
					hi = mid - 1;
			}
			return Cut(text, dots, lo, cutEnd);
		}

		private static string Cut(string text, string dots, int keep, bool cutEnd)
		{
			return cutEnd ? text.Substring(0, keep) + dots : dots + text.Substring(text.Length - keep);
		}

		/// <summary>
		/// A new image: the overlay drawn over the base image at its top left.
		/// </summary>
		public static Image CombineImages(Image image, Image overlay)
		{
			if (image == null)
			{
				return overlay;
			}
			Bitmap result = new Bitmap(image.Width, image.Height);
			using (Graphics g = Graphics.FromImage(result))
			{
				g.DrawImage(image, 0, 0, image.Width, image.Height);
				if (overlay != null)
				{
					g.DrawImage(overlay, 0, 0, overlay.Width, overlay.Height);
				}
			}
			return result;
		}

		/// <summary>
		/// A grey copy of the image, made once per image.
		/// </summary>
		public static Image CreateGrayscaleImageCached(Image image)
		{
			if (image == null)
			{
				return null;
			}
			lock (grayscaleCache)
			{
				Image gray;
				if (!grayscaleCache.TryGetValue(image, out gray))
				{
					gray = CreateGrayscaleImage(image);
					grayscaleCache[image] = gray;
				}
				return gray;
			}
		}

		private static Image CreateGrayscaleImage(Image image)
		{
			Bitmap result = new Bitmap(image.Width, image.Height);
			ColorMatrix matrix = new ColorMatrix(new float[][] {
				new float[] { 0.3f, 0.3f, 0.3f, 0, 0 },
				new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
				new float[] { 0.11f, 0.11f, 0.11f, 0, 0 },
				new float[] { 0, 0, 0, 0.5f, 0 },
				new float[] { 0, 0, 0, 0, 1 } });
			using (ImageAttributes attributes = new ImageAttributes())
			using (Graphics g = Graphics.FromImage(result))
			{
				attributes.SetColorMatrix(matrix);
				g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height),
					0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
			}
			return result;
		}

		/// <summary>
		/// Fills left..right, top..bottom with a gradient from c1 at the top to c2 at the bottom.
		/// </summary>
		public static void DrawBarVerticalGradient(Graphics g, Color c1, Color c2, int left, int top, int right, int bottom)
		{
			if (right <= left || bottom <= top)
			{
				return;
			}
			Rectangle rect = new Rectangle(left, top, right - left, bottom - top);
			// The brush rectangle is one pixel taller, so GDI+ does not repeat c1 in the last row.
			using (LinearGradientBrush brush = new LinearGradientBrush(
				new Rectangle(left, top - 1, right - left, bottom - top + 1), c1, c2, LinearGradientMode.Vertical))
			{
				g.FillRectangle(brush, rect);
			}
		}

		/// <summary>
		/// A raised bar: c1 in the middle, shading to c2 towards the top and the bottom edge.
		/// </summary>
		public static void Draw3DBarVerticalGradient(Graphics g, Color c1, Color c2, int left, int top, int right, int bottom)
		{
			int middle = top + (bottom - top) / 2;
			DrawBarVerticalGradient(g, c2, c1, left, top, right, middle);
			DrawBarVerticalGradient(g, c1, c2, left, middle, right, bottom);
		}

		/// <summary>
		/// A sunken frame: dark top and left edges, light bottom and right edges.
		/// </summary>
		public static void Draw3DFrame(Graphics g, int left, int top, int right, int bottom)
		{
			g.DrawLine(SystemPens.ControlDark, left, top, right, top);
			g.DrawLine(SystemPens.ControlDark, left, top, left, bottom);
			g.DrawLine(SystemPens.ControlLightLight, left, bottom, right, bottom);
			g.DrawLine(SystemPens.ControlLightLight, right, top, right, bottom);
		}

		/// <summary>
		/// The image stretched to width w and repeated downwards until h is filled.
		/// </summary>
		public static void TileVertically(Graphics g, Image image, int x, int y, int w, int h)
		{
			if (image == null || image.Height <= 0)
			{
				return;
			}
			for (int top = y; top < y + h; top += image.Height)
			{
				g.DrawImage(image, x, top, w, image.Height);
			}
		}

		/// <summary>
		/// The look of the panels' toolbars, applied once their items are added.
		/// </summary>
		public static void InitDefaultToolbar(XToolbar toolbar)
		{
			toolbar.BackgroundImage = Images.Background1;
			toolbar.Invalidate();
		}
	}
}
