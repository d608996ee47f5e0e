namespace NntpApp.controls
{
	/// <summary>
	/// Names the handler a splitter between two panels calls with the pixels it was moved by.
	/// </summary>
	public static class SplitterComponent
	{
		public delegate void MoveSplitterHandler(int delta);
	}
}
