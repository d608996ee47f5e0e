/*
 * Decides whether the splash screen shows: a stored setting, on by default, which the partner
 * brand can override.
 */
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp {
    public static class ZalraDorConfig {

        private const string ShowSplashscreen = "ShowSplashscreen";

        public static bool GetShowSplashscreen() {
            if (IsSplashscreenDisabled())
                return false;
            return AppConfig.Instance.GetBool(ShowSplashscreen, true);
        }

        /// <summary>
        /// True only for a brand with a non-empty app name other than ZalraDor and no splash screen
        /// of its own, so such brands never show one whatever the stored setting says.
        /// </summary>
        public static bool IsSplashscreenDisabled() {
            if (Partner.Instance.IsCustomSplashscreen())
                return false;
            string appName = Partner.Instance != null ? Partner.Instance.GetAppName() : null;
            if (StringUtil.IsEmpty(appName) || appName == "ZalraDor")
                return false;

            return true;
        }

        public static void SetShowSplashscreen(bool val) {
            AppConfig.Instance.SetBool(ShowSplashscreen, val);
        }
    }
}
