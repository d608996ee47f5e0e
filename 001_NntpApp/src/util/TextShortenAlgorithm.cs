namespace NntpApp.util
{
	/// <summary>
	/// How a table cell shortens text that is wider than its column (XTextStyle.Shorten).
	/// None keeps the text and lets the cell clip it.
	/// </summary>
	public enum TextShortenAlgorithm
	{
		None = 0,
		/// <summary>Cut at the end, marked with "..".</summary>
		BeginningWithDots,
		/// <summary>Cut at the end without a mark.</summary>
		FromStart,
		/// <summary>Newsgroup name: leading components first shrink to one letter.</summary>
		Newsgroup,
		/// <summary>Path: the start is cut, so the file name stays visible.</summary>
		Path,
		/// <summary>Like Path, for text that ends in words rather than a file name.</summary>
		PathSpace,
		/// <summary>Newsgroup name, with alt.binaries. written as a.b.</summary>
		ShortenTop
	}
}
