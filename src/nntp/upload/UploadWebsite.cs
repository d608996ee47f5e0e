using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// A website whose links may be uploaded. LinkMatch holds space separated URL patterns; a
	/// leading '!' excludes (see UploadUtil.DoesLinkMatchWebsite).
	/// </summary>
	public class UploadWebsite
	{
		public long ID;
		public string Name;
		public string Link;
		public string LinkMatch;
		public string Category;
		public string Language;

		public string CategoryLocalized
		{
			get { return XResource.Section("Newsgroup Category").Get(Category, Category); }
		}

		/// <summary>
		/// Keeps the websites for every language and those in the program's language.
		/// </summary>
		public static List<UploadWebsite> FilterLanguage(List<UploadWebsite> list)
		{
			return list.FindAll(w => StringUtil.IsEmpty(w.Language) || w.Language == Settings.LanguageShort);
		}
	}
}
