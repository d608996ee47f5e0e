/*
 * An RGBA color value with named constants, equality on all four channels, and packing to and from
 * an int for chat colors.
 */
namespace NntpApp.util {
	public struct XColor {
		private byte r;
		private byte g;
		private byte b;
		private byte a;

		public byte R { get { return r; } }
		public byte G { get { return g; } }
		public byte B { get { return b; } }
		public byte A { get { return a; } }

		
		/// <summary>
		/// The three-argument FromArgb sets alpha to 255, so every named color is opaque.
		/// </summary>
		public static readonly XColor Black = XColor.FromArgb(0, 0, 0);
		public static readonly XColor White = XColor.FromArgb(255, 255, 255);
		public static readonly XColor DarkBlue = XColor.FromArgb(0, 0, 139);
		public static readonly XColor DarkRed = XColor.FromArgb(139, 0, 0);
		public static readonly XColor DarkGray = XColor.FromArgb(169, 169, 169);
		public static readonly XColor DarkGreen = FromArgb(0, 100, 0);
		public static readonly XColor GreenGB = FromArgb(0x11, 0x80, 0x1d); // 17, 128, 29
		public static readonly XColor DimGray = FromArgb(0x69, 0x69, 0x69);	// 105, 105, 105
		public static readonly XColor DarkSlateBlue = FromArgb(0x48, 0x3d, 0x8b);	// 72, 61, 139
		public static readonly XColor Blue = FromArgb(0x00, 0x00, 0xff);	// 0, 0, 255


		/// <summary>
		/// Each value is cast to byte, so out-of-range ints wrap, for example 256 becomes 0.
		/// </summary>
		public static XColor FromArgb(int alpha, int red, int green, int blue) {
			XColor c = new XColor();
			c.r = (byte)red;
			c.g = (byte)green;
			c.b = (byte)blue;
			c.a = (byte)alpha;
			return c;
		}
		public static XColor FromArgb(int red, int green, int blue) {
			return XColor.FromArgb(255, red, green, blue);
		}
		
		public static bool operator !=(XColor a, XColor b) {
			return !InternalAreEqual(a, b);
		}
		public static bool operator ==(XColor a, XColor b) {
			return InternalAreEqual(a, b);
		}

		public override bool Equals(object obj) {
			if(!(obj is XColor))
				return false;
			return  InternalAreEqual(this, (XColor)obj);
		}
		public override int GetHashCode() {
			// Each channel sits in its own byte, red lowest and alpha highest, so distinct colors
			// get distinct codes.
			return r + (g << 8) + (b << 16) + (a << 24);
		}

		private static bool InternalAreEqual(XColor a, XColor b) {
			return	a.r == b.r &&
					a.g == b.g &&
					a.b == b.b &&
					a.a == b.a;
		}

		/// <summary>
		/// Reads red from the lowest byte, then green and blue, so 0x8000FF gives red 255, green 0
		/// and blue 128. The top byte is ignored and the result is always opaque.
		/// </summary>
		public static XColor DecodeChatColor(int intColor) {
			return FromArgb(
				(intColor & 0x000000FF),
				((intColor >> 8) & 0x000000FF),
				((intColor >> 16) & 0x000000FF)
				);
		}
		/// <summary>
		/// Inverse of DecodeChatColor for the three color channels; alpha is not stored.
		/// </summary>
		public static int EncodeChatColor(XColor color) {
			return
				(color.R & 0x000000ff) |
				((color.G & 0x000000ff) << 8) |
				((color.B & 0x000000ff) << 16);
		}
	}
}
