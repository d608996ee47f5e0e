namespace NntpApp.forms
{
	/// <summary>
	/// Shows the text of an NFO file in a fixed-width font.
	/// </summary>
	public class NfoViewer : ViewSourceForm
	{
		public NfoViewer(string title, string nfo) : base(nfo)
		{
			this.Name = "NfoViewer";
			this.Text = title;
		}
	}
}
