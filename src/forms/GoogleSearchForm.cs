using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Lets the user edit the keywords taken from a subject before they are searched on the web.
	/// </summary>
	public class GoogleSearchForm : InputTextForm
	{
		static XResource resources = new XResource("Google Search");

		public GoogleSearchForm(string search)
			: base(resources.Title, resources["label"], search,
				delegate(string text) { AppCommandsWindows.Instance.SearchGoogle(text); return true; })
		{
			this.Name = "GoogleSearchForm";
		}
	}
}
