/*
 * Fixed set of two web themes identified by numeric ID, with display names read from the "Config:
 * Web" resource. Current is delegated to WebConfig, and GetByID searches AllThemes.
 */
namespace NntpApp.web
{
	/// <summary>
	/// Web theme.
	/// </summary>
	public class WebTheme
	{
		public static WebTheme Current {
			get { return WebConfig.GetTheme(); }
		}
		/// <summary>
		/// Declared before the theme fields because static initializers run in textual order and
		/// the constructor calls resources.Get.
		/// </summary>
		private static NntpApp.util.XResource resources = new NntpApp.util.XResource("Config: Web");

		public static readonly WebTheme ThemeVista = new WebTheme(1, "Vista");
		public static readonly WebTheme ThemeMac = new WebTheme(2, "Mac");

		public static readonly WebTheme[] AllThemes = new WebTheme[] { ThemeVista, ThemeMac };

		public int ID;
		public string Name;
		public string TranslatedName;

		public WebTheme(int ID, string name)
		{
			this.ID = ID;
			this.Name = name;
			// The key is built from the name, giving "theme_Vista" for ThemeVista.
			this.TranslatedName = resources.Get("theme_" + this.Name);
		}

		public static WebTheme GetByID(int ID)
		{
			foreach (WebTheme th in AllThemes) {
				if (th.ID == ID) {
					return th;
				}
			}
			// An unknown ID returns null.
			return null;
		}

		public override string ToString()
		{
			return this.TranslatedName;
		}
	}
}
