/*
 * Reads the theme ID from AppConfig; when it is absent or matches no theme, it picks Mac or Vista
 * by platform and stores that choice for later calls.
 */
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.web
{
    public static class WebConfig
    {
        private const string CfgTheme = "Theme";

        public static WebTheme GetTheme()
        {
            var result = WebTheme.GetByID(AppConfig.Instance.GetInt(CfgTheme, -1));
            if (result == null)
            {
                result = PlatformSpecific.Instance.IsMac ? WebTheme.ThemeMac : WebTheme.ThemeVista;
                SetTheme(result);
            }
            return result;
        }

        public static void SetTheme(WebTheme theme)
        {
            if (theme != null)
                AppConfig.Instance.Set(CfgTheme, theme.ID);
        }
    }
}
