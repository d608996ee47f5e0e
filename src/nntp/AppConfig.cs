/*
 * Keeps every application setting in one in-memory map of keys to values, locked on the map, and
 * persists it as a single file through SerializeObject. Init must run first: it creates the
 * delayed save task, loads the map (or starts empty without a config folder) and copies the proxy
 * keys into a ProxyConfig. Setters only change the map; callers then call Save, which fires
 * ConfigChanged and schedules the write. Typed getters return their default when the stored value
 * is missing or of another type, and per-item settings build keys by appending a category, name or
 * nickname to a prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NntpApp.nntp.autodl;
using NntpApp.nntp.proxy;
using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// The settings, kept as key/value pairs in "config.cfg" in the config folder (Program.CfgPath).
	/// Save fires ConfigChanged and writes the file after the delay of DelayedSaveFile.ConfigFile;
	/// while the app closes it writes at once. The account's mode, trial and flatrate flags are
	/// only read here ("Account.Mode", "Account.Trial", "Account.Flatrate"): what sets them is the
	/// server's answer.
	/// </summary>
	public class AppConfig : SerializeObject
	{
		/// <summary>
		/// The only instance; the constructor is private.
		/// </summary>
		public static readonly AppConfig Instance = new AppConfig();

		/// <summary>
		/// Replaced as a whole by Deserialize and SerializeClear.
		/// </summary>
		private Map<string, object> values = new Map<string, object>();
		/// <summary>
		/// Kept apart from the map lock, so a disk write holds this lock while Serialize takes the
		/// map lock.
		/// </summary>
		private readonly object syncSave = new object();
		/// <summary>
		/// Null until Init; Save then writes at once.
		/// </summary>
		private DelayedTask saveDelayed;
		/// <summary>
		/// Edits to this object reach the map only through SaveProxyConfig.
		/// </summary>
		private ProxyConfig proxyConfig = new ProxyConfig();

		private AppConfig()
		{
		}

		private string FilePath
		{
			get { return Path.Combine(Program.CfgPath, "config.cfg"); }
		}

		/// <summary>
		/// Reads the file of the config folder; the settings of an earlier Init are dropped.
		/// </summary>
		public void Init()
		{
			// The wait comes from the platform layer, or 15000 ms when that is not set up.
			saveDelayed = new DelayedTask(PlatformSpecific.Instance != null ? PlatformSpecific.Instance.GetDelayedSaveWait(DelayedSaveFile.ConfigFile) : 15000, new ThreadStart(SaveNow));
			// Without a config folder nothing is read and the map starts empty.
			if (Program.CfgPath != null)
				SerializeUtil.Load(this, FilePath, false);
			else
				SerializeClear();
			// A new object at each Init, so a ProxyConfig fetched before Init is no longer the one
			// saved; absent keys give type 0 and port 1080.
			proxyConfig = new ProxyConfig();
			proxyConfig.ProxyType = (ProxyType)GetInt("Proxy.Type", 0);
			proxyConfig.ProxyServer = GetString("Proxy.Server", "");
			proxyConfig.ProxyPort = GetInt("Proxy.Port", 1080);
			proxyConfig.ProxyLogin = GetString("Proxy.Login", "");
			proxyConfig.ProxyPassword = GetString("Proxy.Password", "");
		}

		public void Save()
		{
			// Listeners are told before the file is written, on either path.
			AppEvents.FireConfigChanged();
			// While the app closes, and when Save comes before Init, the file is written on this
			// thread.
			if (AppEvents.ClosingApp || saveDelayed == null)
				SaveNow();
			else
				saveDelayed.Run();
		}

		private void SaveNow()
		{
			// Without a config folder settings live only in memory.
			if (Program.CfgPath == null)
				return;
			// Serializes writes from the delayed task and from a direct Save while closing.
			lock (syncSave)
			{
				SerializeUtil.Save(this, FilePath, true);
			}
		}

		#region SerializeObject

		public int SerializeVersion()
		{
			// Passed back to Deserialize as version when the file is read.
			return Settings.ConfigFileVersion;
		}

		public void Serialize(BinaryWriter w)
		{
			lock (values)
			{
				SerializeUtil.WriteMap(w, values);
			}
		}

		public void Deserialize(BinaryReader r, int version)
		{
			// The map is read outside the lock; only the swap is guarded.
			Map<string, object> map = SerializeUtil.ReadMap(r);
			lock (values)
			{
				values = map;
			}
		}

		public void SerializeClear()
		{
			lock (values)
			{
				values = new Map<string, object>();
			}
		}

		#endregion

		#region Generic values

		private object Get(string key)
		{
			lock (values)
			{
				return values[key];
			}
		}

		/// <summary>
		/// Values are int, long, bool, string, DateTime or lists of them; null removes the key.
		/// </summary>
		public void Set(string key, object value)
		{
			lock (values)
			{
				// Storing null removes the key, so the getters return their default afterwards.
				if (value == null)
					values.Remove(key);
				else
					values[key] = value;
			}
		}

		public bool GetBool(string key, bool def)
		{
			object v = Get(key);
			// Any other type, or no value, gives def; an int under a bool key is not converted.
			return v is bool ? (bool)v : def;
		}

		public void SetBool(string key, bool value)
		{
			Set(key, value);
		}

		public int GetInt(string key, int def)
		{
			object v = Get(key);
			// Only an int counts; a long under the same key gives def.
			return v is int ? (int)v : def;
		}

		public string GetString(string key)
		{
			return GetString(key, null);
		}

		public string GetString(string key, string def)
		{
			// A non-string value counts as missing.
			return Get(key) as string ?? def;
		}

		#endregion

		#region Account

		public string GetLogin() { return GetString("Login"); }
		public void SetLogin(string login) { Set("Login", login); }

		/// <summary>
		/// A login and a password (PlatformSpecific.GetUser) are stored.
		/// </summary>
		public bool IsAccountConfigured()
		{
			// Needs both the login from this map and the user from PlatformSpecific.
			return StringUtil.IsNotEmpty(GetLogin()) && StringUtil.IsNotEmpty(PlatformSpecific.Instance.GetUser());
		}

		public string GetMode() { return GetString("Account.Mode"); }
		public bool IsTrialAccount() { return GetBool("Account.Trial", false); }

		/// <summary>
		/// A trial account that the server reports disabled or expired.
		/// </summary>
		public bool IsTrialExpired()
		{
			// Combines the stored trial flag with the live state from AccountStatusUpdater.
			return IsTrialAccount() && AccountStatusUpdater.Instance.IsAccountDisabled;
		}

		public bool GetFlatrateEnabled() { return GetBool("Account.Flatrate", false); }
		public bool GetFlatrateActivated() { return GetBool("Flatrate.Activated", false); }
		public void SetFlatrateActivated(bool on) { SetBool("Flatrate.Activated", on); }
		public bool GetFlatrateOptional() { return GetBool("Flatrate.Optional", false); }
		public void SetFlatrateOptional(bool on) { SetBool("Flatrate.Optional", on); }

		public void SetServerList(string servers) { Set("ServerList", servers); }

		public string GetPartnerWindowTitle() { return GetString("Partner.WindowTitle"); }
		public string GetPartnerLinkTitle() { return GetString("Partner.LinkTitle"); }
		public string GetPartnerLinkURL() { return GetString("Partner.LinkURL"); }

		#endregion

		#region Connection and speed

		public int GetNntpConnections() { return GetInt("NntpConnections", 4); }
		public void SetNntpConnections(int connections) { Set("NntpConnections", connections); }
		public int GetNntpPort() { return GetInt("NntpPort", 119); }
		public void SetNntpPort(int port) { Set("NntpPort", port); }
		public bool GetEnableSSL() { return GetBool("EnableSSL", false); }
		public void SetEnableSSL(bool ssl) { SetBool("EnableSSL", ssl); }
		public int GetConnectionSpeed() { return GetInt("ConnectionSpeed", 0); }
		public void SetConnectionSpeed(int bytePerSecond) { Set("ConnectionSpeed", bytePerSecond); }

		public bool GetSpeedLimitEnabled() { return GetBool("SpeedLimit.Enabled", false); }
		public int GetSpeedLimitValue() { return GetInt("SpeedLimit.Value", 0); }
		public int GetSpeedLimitUnit() { return GetInt("SpeedLimit.Unit", 0); }

		/// <summary>
		/// Applies the stored connection count; the speed limit is read where it is applied.
		/// </summary>
		public void InitDownloadSpeed()
		{
			// Copies into Settings.MaxConnections; with nothing stored that is 4.
			Settings.MaxConnections = GetNntpConnections();
		}

		public ProxyConfig ProxyConfig
		{
			get { return proxyConfig; }
		}

		public void SaveProxyConfig()
		{
			// Writes each proxy field back under the keys Init reads, then saves.
			Set("Proxy.Type", (int)proxyConfig.ProxyType);
			Set("Proxy.Server", proxyConfig.ProxyServer);
			Set("Proxy.Port", proxyConfig.ProxyPort);
			Set("Proxy.Login", proxyConfig.ProxyLogin);
			Set("Proxy.Password", proxyConfig.ProxyPassword);
			Save();
		}

		#endregion

		#region Download folders

		public string GetDownloadFolder()
		{
			// The default is a Downloads folder inside the user's Personal (documents) folder.
			return GetString("DownloadFolder", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Downloads"));
		}

		public void SetDownloadFolder(string folder)
		{
			// The comparison uses the effective folder, default included, so an equal folder is
			// neither stored nor announced and DownloadFolderChanged fires only on a change.
			if (folder == GetDownloadFolder())
				return;
			Set("DownloadFolder", folder);
			AppEvents.FireDownloadFolderChanged();
		}

		/// <summary>
		/// The folder of the newsgroup's category if one is set, else the download folder; plus a
		/// folder named after the newsgroup where chosen.
		/// </summary>
		public string GetDownloadFolder(string groupName)
		{
			// An empty group name has no category and gets no group folder.
			string type = StringUtil.IsEmpty(groupName) ? null : NntpUtil.GetNewsgroup(groupName).NewsgroupType;
			// For group G of category T, the base is the folder stored under "DownloadFolder:" +
			// T, else the download folder F. With the newsgroup option on, globally or for T, the
			// result is F plus G made safe by FixDownloadFilename.
			string folder = GetDownloadFolderType(type) ?? GetDownloadFolder();
			if (StringUtil.IsNotEmpty(groupName) && (GetDownloadFolderNewsgroup() || GetDownloadFolderNewsgroupType(type)))
				folder = Path.Combine(folder, FileNameUtil.FixDownloadFilename(groupName));
			return folder;
		}

		/// <summary>
		/// As GetDownloadFolder(groupName), plus a folder named after the filegroup where chosen.
		/// </summary>
		public string GetDownloadFolder(Article article, string groupName, string threadName)
		{
			string folder = GetDownloadFolder(groupName);
			string type = StringUtil.IsEmpty(groupName) ? null : NntpUtil.GetNewsgroup(groupName).NewsgroupType;
			// DownloadFolder.Filegroup defaults to true, so by default a thread name N under
			// folder F gives F plus N.
			if (StringUtil.IsNotEmpty(threadName) && (GetDownloadFolderFilegroup() || GetDownloadFolderFilegroupType(type)))
				folder = Path.Combine(folder, FileNameUtil.FixDownloadFilename(threadName));
			return folder;
		}

		public bool GetDownloadFolderNewsgroup() { return GetBool("DownloadFolder.Newsgroup", false); }
		public void SetDownloadFolderNewsgroup(bool on) { SetBool("DownloadFolder.Newsgroup", on); }
		public bool GetDownloadFolderFilegroup() { return GetBool("DownloadFolder.Filegroup", true); }
		public void SetDownloadFolderFilegroup(bool on) { SetBool("DownloadFolder.Filegroup", on); }

		/// <summary>
		/// The category follows a colon in the key, giving one entry per category.
		/// </summary>
		public string GetDownloadFolderType(string type) { return GetString("DownloadFolder:" + type); }
		public void SetDownloadFolderType(string type, string folder) { Set("DownloadFolder:" + type, folder); }
		public bool GetDownloadFolderNewsgroupType(string type) { return GetBool("DownloadFolder.Newsgroup:" + type, false); }
		public void SetDownloadFolderNewsgroupType(string type, bool on) { SetBool("DownloadFolder.Newsgroup:" + type, on); }
		public bool GetDownloadFolderFilegroupType(string type) { return GetBool("DownloadFolder.Filegroup:" + type, false); }
		public void SetDownloadFolderFilegroupType(string type, bool on) { SetBool("DownloadFolder.Filegroup:" + type, on); }

		/// <summary>
		/// The folders the download wizard offers, stored as a list of name/path maps.
		/// </summary>
		public List<FolderTarget> GetFolderTargets()
		{
			List<FolderTarget> list = new List<FolderTarget>();
			// Anything other than a list of objects under this key gives an empty list.
			List<object> stored = Get("FolderTargets") as List<object>;
			if (stored != null)
			{
				// Each element must be a map with Name and Path strings, as SetFolderTargets
				// writes them.
				foreach (Map<string, object> m in stored)
					list.Add(new FolderTarget { Name = (string)m["Name"], Path = (string)m["Path"] });
			}
			return list;
		}

		public void SetFolderTargets(List<FolderTarget> targets)
		{
			List<object> stored = new List<object>();
			foreach (FolderTarget t in targets)
			{
				Map<string, object> m = new Map<string, object>();
				m["Name"] = t.Name;
				m["Path"] = t.Path;
				stored.Add(m);
			}
			// The whole list is replaced; an empty list is stored, not removed.
			Set("FolderTargets", stored);
		}

		public bool GetAutoDLUnrar() { return GetBool("AutoDLUnrar", true); }
		public void SetAutoDLUnrar(bool on) { SetBool("AutoDLUnrar", on); }
		public bool GetUseRecycleBin() { return GetBool("UseRecycleBin", true); }
		public void SetUseRecycleBin(bool on) { SetBool("UseRecycleBin", on); }

		#endregion

		#region Application

		public string GetLanguage() { return GetString("Language"); }
		public void SetLanguage(string language) { Set("Language", language); }
		public bool GetWindowMaximized() { return GetBool("window.maximized", false); }
		public void SetWindowMaximized(bool on) { SetBool("window.maximized", on); }
		public bool GetMinimizeTray() { return GetBool("MinimizeTray", false); }
		public void SetMinimizeTray(bool on) { SetBool("MinimizeTray", on); }
		public bool GetConfirmExit() { return GetBool("ConfirmExit", true); }
		public void SetConfirmExit(bool on) { SetBool("ConfirmExit", on); }
		public bool GetNewsgroupWizardSeen() { return GetBool("NewsgroupWizardSeen", false); }
		public void SetNewsgroupWizardSeen(bool on) { SetBool("NewsgroupWizardSeen", on); }
		public bool GetInstallBetaVersions() { return GetBool("InstallBetaVersions", false); }
		public void SetInstallBetaVersions(bool on) { SetBool("InstallBetaVersions", on); }
		/// <summary>
		/// Stored as int, with ShutdownMode.Shutdown as the default.
		/// </summary>
		public ShutdownMode GetShutdownMode() { return (ShutdownMode)GetInt("ShutdownMode", (int)ShutdownMode.Shutdown); }

		public DateTime GetLastBookmarkCheck()
		{
			object v = Get("LastBookmarkCheck");
			// DateTime.MinValue means no check has been recorded.
			return v is DateTime ? (DateTime)v : DateTime.MinValue;
		}

		/// <summary>
		/// Stores the current local time.
		/// </summary>
		public void SetLastBookmarkCheck() { Set("LastBookmarkCheck", DateTime.Now); }

		public bool GetFilterErotic() { return GetBool("FilterErotic", true); }
		public void SetFilterErotic(bool on) { SetBool("FilterErotic", on); }
		public void SetFilterInfoSeen(bool seen) { SetBool("FilterInfo.Seen", seen); }
		public bool GetShowVisitedFilegroups() { return GetBool("ShowVisitedFilegroups", true); }
		public void SetShowVisitedFilegroups(bool on) { SetBool("ShowVisitedFilegroups", on); }
		public bool GetShowThumbnailSizeInfo() { return GetBool("ShowThumbnailSizeInfo", true); }
		public void SetShowThumbnailSizeInfo(bool on) { SetBool("ShowThumbnailSizeInfo", on); }
		public bool GetShowCommentsInOtherLanguages() { return GetBool("ShowCommentsInOtherLanguages", false); }
		public void SetShowCommentsInOtherLanguages(bool on) { SetBool("ShowCommentsInOtherLanguages", on); }

		public int GetThumbnailsPerPage() { return GetInt("ThumbnailsPerPage", 20); }
		/// <summary>
		/// The web view uses the same count as the desktop view.
		/// </summary>
		public int GetThumbnailsPerPageWeb() { return GetThumbnailsPerPage(); }
		public void SetThumbnailsPerPage(int count) { Set("ThumbnailsPerPage", count); }
		public int GetSlideshowWaitTime() { return GetInt("SlideshowWaitTime", 5000); }
		public void SetSlideshowWaitTime(int millis) { Set("SlideshowWaitTime", millis); }
		public bool GetImageFullscreen() { return GetBool("ImageFullscreen", false); }
		public void SetImageFullscreen(bool on) { SetBool("ImageFullscreen", on); }
		public int GetAudioPlayerVolume() { return GetInt("AudioPlayer.Volume", 80); }
		public void SetAudioPlayerVolume(int volume) { Set("AudioPlayer.Volume", volume); }

		#endregion

		#region Web server

		public bool GetWebserverEnabled() { return GetBool("Webserver.Enabled", false); }
		public void SetWebserverEnabled(bool on) { SetBool("Webserver.Enabled", on); }
		public bool GetWebserverNetwork() { return GetBool("Webserver.Network", false); }
		public void SetWebserverNetwork(bool on) { SetBool("Webserver.Network", on); }
		public int GetWebserverPort() { return GetInt("Webserver.Port", 8080); }
		public void SetWebserverPort(int port) { Set("Webserver.Port", port); }
		/// <summary>
		/// One key per newsgroup name.
		/// </summary>
		public string GetWebNewsgroupView(Newsgroup ng) { return GetString("WebView:" + ng.Name); }
		public void SetWebNewsgroupView(Newsgroup ng, string view) { Set("WebView:" + ng.Name, view); }

		#endregion

		#region Chat

		/// <summary>
		/// Stored as an int through XColor's chat colour encoding; an unset key decodes 0.
		/// </summary>
		public XColor GetChatColor() { return XColor.DecodeChatColor(GetInt("Chat.Color", 0)); }
		public void SetChatColor(XColor color) { Set("Chat.Color", XColor.EncodeChatColor(color)); }
		public bool GetUseChatColors() { return GetBool("Chat.UseColors", true); }
		public void SetUseChatColors(bool on) { SetBool("Chat.UseColors", on); }
		public bool GetChatComments() { return GetBool("Chat.Comments", true); }
		public void SetChatComments(bool on) { SetBool("Chat.Comments", on); }
		public bool GetChatShowEnterLeaves() { return GetBool("Chat.ShowEnterLeaves", true); }
		public void SetChatShowEnterLeaves(bool on) { SetBool("Chat.ShowEnterLeaves", on); }
		public bool GetChatShowRenameFilegroup() { return GetBool("Chat.ShowRenameFilegroup", true); }
		public void SetChatShowRenameFilegroup(bool on) { SetBool("Chat.ShowRenameFilegroup", on); }
		public bool GetChatTimestamp() { return GetBool("Chat.Timestamp", false); }
		public void SetChatTimestamp(bool on) { SetBool("Chat.Timestamp", on); }
		public bool GetChatRegisterNickname() { return GetBool("Chat.RegisterNickname", false); }
		public void SetChatRegisterNickname(bool on) { SetBool("Chat.RegisterNickname", on); }
		public bool GetChatAdminInvisible() { return GetBool("Chat.AdminInvisible", false); }
		public void SetChatAdminInvisible(bool on) { SetBool("Chat.AdminInvisible", on); }
		public bool GetPrivateMessageSound() { return GetBool("Chat.PrivateMessageSound", true); }
		public void SetPrivateMessageSound(bool on) { SetBool("Chat.PrivateMessageSound", on); }
		public bool GetPrivateMsgMimimized() { return GetBool("Chat.PrivateMsgMinimized", false); }
		public void SetPrivateMsgMinimized(bool on) { SetBool("Chat.PrivateMsgMinimized", on); }
		/// <summary>
		/// Nicknames are lowercased, so the check ignores case.
		/// </summary>
		public bool IsChatKnownUser(string nickname) { return GetBool("Chat.Known:" + nickname.ToLower(), false); }
		/// <summary>
		/// Unmarking stores null, which removes the key instead of keeping false.
		/// </summary>
		public void SetChatKnownUser(string nickname, bool known) { Set("Chat.Known:" + nickname.ToLower(), known ? (object)true : null); }

		#endregion
	}
}
