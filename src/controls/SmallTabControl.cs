using System.Drawing;
using System.Windows.Forms;

namespace NntpApp.controls
{
	/// <summary>
	/// A tab control with low, tightly padded tabs, for the sub-pages of a panel.
	/// </summary>
	public class SmallTabControl : TabControl
	{
		public SmallTabControl()
		{
			Padding = new Point(4, 1);
		}
	}
}
