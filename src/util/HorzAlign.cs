namespace NntpApp.util
{
	/// <summary>
	/// Value for XTextStyle.Align: the table centres the cell's text (0 left, 1 centre, 2 right).
	/// </summary>
	public static class HorzAlign
	{
		public const int Center = 1;
	}
}
