/*
 * Each image is a shared ImageObject, so its file is read from the resources only on first use and
 * then kept. The implicit conversion lets any of these fields be passed wherever an Image is
 * expected.
 */
namespace NntpApp.util
{
	/// <summary>
	/// The images the controls of this part draw with (tab strip, panel close box, arrows).
	/// </summary>
	public static class ImagesControls
	{
		/// <summary>
		/// Each tab state has a left, middle and right piece. If a resource is missing, the size in
		/// its name sets the blank bitmap used instead, e.g. 3 by 24 pixels here.
		/// </summary>
		public static readonly ImageObject TabSelLeft = new ImageObject("tab_sel_left_3x24.png");
		public static readonly ImageObject TabSelMiddle = new ImageObject("tab_sel_middle_8x24.png");
		public static readonly ImageObject TabSelRight = new ImageObject("tab_sel_right_3x24.png");
		public static readonly ImageObject TabOverLeft = new ImageObject("tab_over_left_3x24.png");
		public static readonly ImageObject TabOverMiddle = new ImageObject("tab_over_middle_8x24.png");
		public static readonly ImageObject TabOverRight = new ImageObject("tab_over_right_3x24.png");
		public static readonly ImageObject TabLeft = new ImageObject("tab_left_3x24.png");
		public static readonly ImageObject TabMiddle = new ImageObject("tab_middle_8x24.png");
		public static readonly ImageObject TabRight = new ImageObject("tab_right_3x24.png");
		/// <summary>
		/// These names hold no size, so a missing close image becomes a 16x16 blank.
		/// </summary>
		public static readonly ImageObject TabNormClose = new ImageObject("tab_close.png");
		public static readonly ImageObject TabOverClose = new ImageObject("tab_close_over.png");
		public static readonly ImageObject TabSelClose = new ImageObject("tab_close_sel.png");
		public static readonly ImageObject TabBackground = new ImageObject("tab_background_8x4.png");
		public static readonly ImageObject IconClosePanel = new ImageObject("close_panel.png");
		public static readonly ImageObject ArrowLeftGreen = new ImageObject("arrow_left_green.png");
		public static readonly ImageObject ArrowRightGreen = new ImageObject("arrow_right_green.png");
	}
}
