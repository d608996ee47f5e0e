/*
 * Holds branding and account settings that a derived class can supply through protected fields and
 * change through virtual getters. InitPartner publishes one instance in the static Instance field.
 * Several getters prefer a non-blank AppConfig value, then fall back to the field, and some then
 * to a fixed default.
 */
namespace NntpApp.nntp.server
{
	using NntpApp.util;

	/// <summary>
	/// Verschiedene Funktionen die von der Partnersoftware überschrieben werden.
	/// </summary>
	public class Partner
	{
		/// <summary>
		/// Null until InitPartner runs. A later call simply replaces the instance.
		/// </summary>
		public static Partner Instance;

		protected string windowTitle;
		protected string icon;
		protected string linkTitle;
		protected string linkURL;
		protected string rewriteDisclaimer;
		protected bool showHybridLogo;

		protected string appName;
        protected string appNameLink;
		protected string testAccountURL;
        protected string createAccountURL;
        protected string createAccountExternalURL;
		protected int controllerPort;
		protected string version;
		protected string splashScreen;

		/// <summary>
		/// Leaves every field at its default. In this class only the three Set methods below assign
		/// fields, so the rest stay null, false or 0 unless a subclass sets them.
		/// </summary>
		public Partner()
		{
		}

		public void SetTestAccountURL(string url)
		{
			this.testAccountURL = url;
		}

        public void SetCreateAccountURL(string url)
        {
            this.createAccountURL = url;
        }

        public void SetCreateAccountExternalURL(string url)
        {
            this.createAccountExternalURL = url;
        }

		public virtual string GetWindowTitle()
		{
			string ret = AppConfig.Instance.GetPartnerWindowTitle();
			if (StringUtil.IsNotEmpty(ret))
				return ret;
			return this.windowTitle;
		}

		public virtual string GetIcon()
		{
			return this.icon;
		}

		public virtual string GetLinkTitle()
		{
			string ret = AppConfig.Instance.GetPartnerLinkTitle();
			if (StringUtil.IsNotEmpty(ret))
				return ret;
			if (StringUtil.IsNotEmpty(linkTitle))
				return linkTitle;
			// Returns an empty string rather than null when neither config nor field has text.
			// GetWindowTitle, by contrast, can return null.
			return "";
		}

		public virtual string GetLinkURL()
		{
			string ret = AppConfig.Instance.GetPartnerLinkURL();
			if (StringUtil.IsNotEmpty(ret))
				return ret;
			if (StringUtil.IsNotEmpty(linkURL))
				return linkURL;
			return ""; 
		}

		public virtual string GetCreateAccountURL()
		{
			return this.createAccountURL;
		}

        public virtual string GetCreateAccountExternalURL()
        {
            // Falls back to createAccountURL when no external URL is set, so both getters can
            // return the same value.
            if (StringUtil.IsNotEmpty(createAccountExternalURL))
                return createAccountExternalURL;
            return this.createAccountURL;
        }

		public virtual string GetRewriteDisclaimer()
		{
			if (StringUtil.IsNotEmpty(rewriteDisclaimer))
				return rewriteDisclaimer;
			return null;
		}

		public virtual bool GetShowHybridLogo()
		{
			return showHybridLogo;
		}

		public virtual string GetAppName()
		{
			return this.appName;
		}

        public virtual string GetAppNameLink()
        {
            // Only null falls back to the app name; an empty appNameLink is returned as it is.
            if (appNameLink == null)
                return GetAppName();
            return appNameLink;
        }

		public virtual string GetTestAccountURL()
 		{
			return this.testAccountURL;
		}
	
		public virtual int GetControllerPort()
		{
			// Any zero or negative value, including an unset field, yields 42399.
			if (controllerPort <= 0)
				return 42399;
			return controllerPort;
		}

		public virtual string GetVersion()
		{
			return this.version;
		}

		/// <summary>
		/// Returns str unchanged here and ignores removeName.
		/// </summary>
		public virtual string TranslateAppName(string str, bool removeName)
		{
			return str;
		}

		public virtual bool IsCustomSplashscreen()
		{
			// Any non-null value counts as a custom splash screen, even an empty one.
			return splashScreen != null;
		}

		public virtual string GetCustomSplashscreen()
		{
			return splashScreen;
		}

		public static void InitPartner(Partner partner)
		{
			Partner.Instance = partner;
		}
	}
}
