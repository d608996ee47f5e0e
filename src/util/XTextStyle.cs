/*
 * Bundles a text with its color, sort index, progress, alignment and shortening algorithm.
 * Progress and Align start at -1, and Alignment.Center gives the value 1 for Align.
 */
namespace NntpApp.util
{
	public class XTextStyle
	{
		public string Text;
		public XColor Color = XColor.Black;
		public int SortIndex;
		public int Progress = -1;
		public int Align = -1;
		public TextShortenAlgorithm Shorten;
		public static class Alignment
		{
			public const int Center = 1;
		}
		public XTextStyle()
		{
		}
		public XTextStyle(string text)
		{
			this.Text = text;
		}
		public XTextStyle(string text, XColor color)
		{
			this.Text = text;
			this.Color = color;
		}
	}
}
