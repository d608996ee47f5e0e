using System;

namespace NntpApp.util
{
	/// <summary>
	/// Loads the sections of the language file "lang/&lt;two-letter language&gt;.txt" of
	/// Settings.Language through XResourceFile, once per language; a language without a file
	/// uses "lang/en.txt". What no file holds XResource shows as its key.
	/// </summary>
	public class XResourceLoader
	{
		public static readonly XResourceLoader Instance = new XResourceLoader();

		private string language;
		private Map<string, Map<string, string>> sections;

		private XResourceLoader()
		{
		}

		/// <summary>
		/// Section "" is the global table. Null when the section does not exist.
		/// </summary>
		public Map<string, string> Get(string section)
		{
			lock (this)
			{
				string lang = nntp.Settings.LanguageShort.ToLower();
				if (sections == null || lang != language)
				{
					string file = "lang/" + lang + ".txt";
					if (ResourceData.Instance.GetData(file) == null)
						file = "lang/en.txt";
					language = lang;
					sections = ResourceData.Instance.GetData(file) != null ? XResourceFile.Load(file) : new Map<string, Map<string, string>>();
				}
				return sections[section];
			}
		}
	}
}
