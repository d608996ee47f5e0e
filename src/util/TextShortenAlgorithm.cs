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
		/// <summary>Cut at the start, marked with "..", so the end stays visible.</summary>
		FromStart,
		/// <summary>Dotted name (newsgroup, path): leading components shrink to one letter.</summary>
		Newsgroup,
		Path,
		PathSpace,
		/// <summary>Newsgroup name, with alt.binaries. written as a.b.</summary>
		ShortenTop
	}
}
