namespace NntpApp.web
{
	/// <summary>
	/// The navigation item a page marks as selected; None marks none (the start page).
	/// </summary>
	public enum SelectedTabEnum
	{
		None, Newsgroups, Search, Transferlist, Wizard, Settings, Chat
	}
}
