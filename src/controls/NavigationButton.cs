/*
 * Two arrow buttons that raise PreviousClicked and NextClicked, greyed out while disabled through
 * SetPreviousEnabled or SetNextEnabled. The arrows and the mouse side buttons both go through
 * Previous and Next, so a disabled direction raises nothing either way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.util;

namespace NntpApp.controls
{
	/// <summary>
	/// Previous and next arrows for paging. The mouse's back and forward buttons over the
	/// controls handed to AddHandler page as well.
	/// </summary>
	public class NavigationButton : UserControl
	{
		private ImageButton buttonPrevious;
		private ImageButton buttonNext;

		public event EventHandler PreviousClicked;
		public event EventHandler NextClicked;

		public NavigationButton()
		{
			buttonPrevious = CreateButton(ImagesControls.ArrowLeftGreen);
			buttonNext = CreateButton(ImagesControls.ArrowRightGreen);
			buttonPrevious.ButtonClicked += delegate { Previous(); };
			buttonNext.ButtonClicked += delegate { Next(); };
			// The next arrow sits 4 pixels right of the previous one, and the control is then
			// sized to enclose both.
			buttonNext.Left = buttonPrevious.Right + 4;
			Controls.Add(buttonPrevious);
			Controls.Add(buttonNext);
			Size = new Size(buttonNext.Right, buttonNext.Height);
			BackColor = Color.Transparent;
		}

		private static ImageButton CreateButton(ImageObject image)
		{
			ImageButton button = new ImageButton();
			button.ImageNormal = image;
			button.ImageMouseOver = image;
			button.ImageClick = image;
			// The grey copy of the arrow is shown while IsEnabled is false.
			button.ImageDisabled = GraphicsUtil.CreateGrayscaleImageCached(image);
			button.OffsetClick = new Point(1, 1);
			button.Size = image.Image.Size;
			button.Cursor = Cursors.Hand;
			return button;
		}

		public void SetPreviousEnabled(bool enabled)
		{
			buttonPrevious.IsEnabled = enabled;
		}

		public void SetNextEnabled(bool enabled)
		{
			buttonNext.IsEnabled = enabled;
		}

		public void AddHandler(Control control)
		{
			// XButton1 pages back and XButton2 pages forward. The handler is an anonymous
			// delegate, so it cannot be unsubscribed later.
			control.MouseDown += delegate(object sender, MouseEventArgs e)
			{
				if (e.Button == MouseButtons.XButton1)
					Previous();
				else if (e.Button == MouseButtons.XButton2)
					Next();
			};
		}

		private void Previous()
		{
			if (buttonPrevious.IsEnabled && PreviousClicked != null)
				PreviousClicked(this, EventArgs.Empty);
		}

		private void Next()
		{
			if (buttonNext.IsEnabled && NextClicked != null)
				NextClicked(this, EventArgs.Empty);
		}
	}
}
