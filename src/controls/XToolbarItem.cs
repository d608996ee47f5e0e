using System;
using System.Drawing;

namespace NntpApp.controls
{
	/// <summary>
	/// One entry of an XToolbar. XToolbar paints it and sets Bounds on every paint.
	/// </summary>
	public class XToolbarItem
	{
		public string Text;
		public Image Image;
		/// <summary>Grey copy shown while disabled; XToolbar builds it when it is null.</summary>
		public Image DisabledImage;
		public EventHandler OnClick;
		public XToolbarStyle Style;
		public bool Visible = true;
		public bool Enabled = true;
		public bool Checked;
		/// <summary>A separator line is drawn before the item.</summary>
		public bool BeginGroup;
		public Rectangle Bounds = Rectangle.Empty;
		/// <summary>Shift of a Link item; OffsetX also moves the items after it.</summary>
		public int OffsetX;
		public int OffsetY;
		/// <summary>Text colour; Transparent means black.</summary>
		public Color Color = Color.Transparent;
	}
}
