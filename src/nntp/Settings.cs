/*
 * Holds application-wide settings as static members: the UI language and its numeric ID, the
 * connection limit, region, partner and chat values, and the start time. InitLanguage maps a
 * language code to one of the LanguageID constants and copies that ID into ChatRoomID. The Url
 * properties read link strings from a "Links" resource that is loaded on first use.
 */
using System;
using NntpApp.util;

namespace NntpApp.nntp
{
    public class Settings
    {
        public static bool LogToConsole = false;

        public static bool Started = false;

        public const bool TestShowAllInfoMsg = false;

        public const int ConfigFileVersion = 102;

        public static string Language = "en-US";

        public static int LanguageID = LanguageID_English;

		public const int LanguageID_German = 0;
		public const int LanguageID_English = 1;
		public const int LanguageID_French = 2;
		public const int LanguageID_Spanish = 3;
		public const int LanguageID_Dutch = 4;
		public const int LanguageID_Portugese = 5;
		public const int LanguageID_Romanian = 6;
		public const int LanguageID_Turkish = 7;
		public const int LanguageID_Italian = 8;
		public const int LanguageID_Chinese = 9;

        public static int MaxConnections = 4;

        public static long ChatRoomID = 0;
        public static int RegionID = 1;
        public static bool FreezoneEnabled = true;

        public static volatile bool EnablePipelining = true;

        public static string PartnerID = "";
        public static char PartnerType = 'u';

        public static DateTime DateStarted = DateTime.Now;

        /// <summary>
        /// The private constructor means the class is never instantiated; every member is static.
        /// </summary>
        private Settings()
        {
        }

        public static string LanguageShort
        {
            get
            {
            	// Codes shorter than two characters fall back to "en"; otherwise the first two
            	// characters are returned unchanged, for example "de-DE" gives "de".
            	if (Language.Length < 2)
            		return "en";
                return Language.Substring(0, 2);
            }
        }

		public static string UrlManual { get {	return GetResources()["url_manual"]; } }
        public static string UrlFaq { get { return GetResources()["url_faq"]; } }
        public static string UrlHomepage { get { return GetResources()["url_homepage"]; } }
        public static string UrlVLCPlayer { get { return GetResources()["url_vlc"]; } }
        public static string UrlWinAmp { get { return GetResources()["url_winamp"]; } }
        public static string UrlArticleSearch { get { return GetResources()["url_article_search"]; } }
        public static string UrlSupport { get { return GetResources()["url_support"]; } }

		/// <summary>
		/// These checks read the Language string directly, ignore case and are false when it is
		/// null, independently of LanguageID.
		/// </summary>
		public static bool IsLanguageGerman { get { return (Language != null) && (Language.ToLower().StartsWith("de")); } }
		public static bool IsLanguageEnglish { get { return (Language != null) && (Language.ToLower().StartsWith("en")); } }

        /// <summary>
        /// Only LanguageID and ChatRoomID are set here; the Language string is left as it was. For
        /// "fr-FR" both become 2.
        /// </summary>
        public static void InitLanguage(string language)
        {
            LanguageID = GetLanguageID(language);
            ChatRoomID = LanguageID;
        }

        private static int GetLanguageID(string language)
        {
            // Null or one-character input, and any prefix not listed below, yields English.
            if (language == null || language.Length < 2)
                return LanguageID_English;

            // Only the first two letters count and case is ignored, so "PT-br" maps to 5.
            switch (language.Substring(0, 2).ToLower())
            {
                case "de":	return LanguageID_German;
                case "en":	return LanguageID_English;
                case "fr":	return LanguageID_French;
                case "es":	return LanguageID_Spanish;
                case "nl":	return LanguageID_Dutch;
                case "pt":	return LanguageID_Portugese;
                case "ro":	return LanguageID_Romanian;
                case "tr":	return LanguageID_Turkish;
                case "it":	return LanguageID_Italian;
                case "zh":	return LanguageID_Chinese;
                default:	return LanguageID_English;
            }
        }

        private static XResource _resources = null;

        /// <summary>
        /// The resource object is created on the first Url lookup and the same instance is reused
        /// afterwards.
        /// </summary>
        private static XResource GetResources()
        {
            if (_resources == null)
            {
                _resources = new XResource("Links");
            }
            return _resources;
        }
    }
}
