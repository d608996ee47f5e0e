/*
 * Base class for platform-dependent behavior; the active subclass is held in the static Instance.
 * Subclasses override the platform flags and hooks, while this class supplies defaults, chooses a
 * Par2Calc implementation lazily, and detects Linux or macOS from marker files. It also stores the
 * user name in the config: an integer under "v" records the format, and the encoded text sits
 * under "u". GetUser and SetUser share a cache, so after the first read or write the config isn't
 * read again.
 */
using NntpApp.nntp;
using NntpApp.nntp.rar.cmdline;
using NntpApp.nntp.server;
using NntpApp.nntp.update;
using NntpApp.par;
using System;
using System.IO;

namespace NntpApp.util
{
	public abstract class PlatformSpecific
	{
		/// <summary>
		/// Nothing in this class assigns it.
		/// </summary>
		public static PlatformSpecific Instance;
		private Par2Calc par2Calc;
		/// <summary>
		/// A separate flag lets a cached null be told apart from a value that hasn't been read yet.
		/// </summary>
		private bool isUsedCached;
		private string userCached;
		public abstract string Name { get; }
		public abstract ProgramVariant GetProgramVariant();
		public abstract string GetSetupFileExtension();
		public abstract void InstallSetup(string setupPath);
		protected PlatformSpecific()
		{
		}
		/// <summary>
		/// A file named linux in the application folder marks the platform. Errors are logged and
		/// count as false.
		/// </summary>
		public static bool DetectLinux()
		{
			try
			{
				if (System.IO.File.Exists(Path.Combine(Program.AppPath, "linux")))
				{
					return true;
				}
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			return false;
		}
		public static bool DetectMacOS()
		{
			try
			{
				if (File.Exists(Path.Combine(Program.AppPath, "macos")))
				{
					return true;
				}
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			// Used when no marker file is found. Errors in either step are logged and swallowed,
			// falling through to false.
			try
			{
				PlatformID platform = Environment.OSVersion.Platform;
				if (platform == PlatformID.Unix || (int)platform == 128)
				{
					return true;
				}
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			return false;
		}
		public Par2Calc GetPar2CalcImplementation()
		{
			Par2Calc result;
			lock (this)
			{
				// Created once under the lock. The checks run Windows, Mac, Unix, and each
				// successful constructor overwrites the one before, so the last matching flag
				// wins. For example, a platform reporting both IsMac and IsUnix ends up with the
				// Linux implementation. A constructor that throws is logged and skipped, and the
				// .NET implementation is the fallback.
				if (this.par2Calc == null)
				{
					if (this.IsWindows)
					{
						try
						{
							this.par2Calc = new Par2CalcImplWindows();
						}
						catch (Exception e)
						{
							AppLog.Log(e);
						}
					}
					if (this.IsMac)
					{
						try
						{
							this.par2Calc = new Par2CalcImplMacOSX();
						}
						catch (Exception e)
						{
							AppLog.Log(e);
						}
					}
					if (this.IsUnix)
					{
						try
						{
							this.par2Calc = new Par2CalcImplLinux();
						}
						catch (Exception e)
						{
							AppLog.Log(e);
						}
					}
					if (this.par2Calc == null)
					{
						this.par2Calc = new Par2CalcImplDotNet();
					}
				}
				result = this.par2Calc;
			}
			return result;
		}
		public virtual string GetMacAddress()
		{
			return null;
		}
		public virtual bool IsRarSupport
		{
			get
			{
				return UnRarCmdUtil.IsUnrarInstalled();
			}
		}
		/// <summary>
		/// The base version deletes permanently and returns true. Exceptions from File.Delete reach
		/// the caller.
		/// </summary>
		public virtual bool DeleteFileUsingRecycleBin(string filePath)
		{
			System.IO.File.Delete(filePath);
			return true;
		}
		public virtual bool IsWindows
		{
			get
			{
				return false;
			}
		}
		public virtual bool IsUnix
		{
			get
			{
				return false;
			}
		}
		public virtual bool IsMac
		{
			get
			{
				return false;
			}
		}
		public virtual bool IsLinux
		{
			get
			{
				return false;
			}
		}
		public bool IsNotWindows
		{
			get
			{
				return !this.IsWindows;
			}
		}
		public bool IsMacOrUnix
		{
			get
			{
				return this.IsMac || this.IsUnix;
			}
		}
		public virtual bool IsWindowsGUI
		{
			get
			{
				return this.IsWindows && this.IsGUI;
			}
		}
		/// <summary>
		/// Rejects empty strings and four fixed addresses.
		/// </summary>
		protected bool IsValidMacAddress(string address)
		{
			return StringUtil.IsNotEmpty(address) && !(address == "50:50:54:50:30:30") && !(address == "00:00:00:00:00:00") && !(address == "33:50:6F:45:30:30") && !(address == "20:41:53:59:4E:FF");
		}
		public virtual bool IsFileTypeRegistered(string extension)
		{
			return false;
		}
		public virtual bool IsGUI
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Delays are in milliseconds: 15 s for the config, 120 s for article status, and 30 s for
		/// everything else.
		/// </summary>
		public virtual int GetDelayedSaveWait(DelayedSaveFile file)
		{
			if (file == DelayedSaveFile.AutoDownloadList)
			{
				return 30000;
			}
			if (file == DelayedSaveFile.NewsgroupList)
			{
				return 30000;
			}
			if (file == DelayedSaveFile.ConfigFile)
			{
				return 15000;
			}
			if (file == DelayedSaveFile.ArticleStatus)
			{
				return 120000;
			}
			return 30000;
		}
		public virtual string GetProgramVersion()
		{
			return Partner.Instance.GetVersion();
		}
		public static string GetProgramVariantDescription(ProgramVariant variant)
		{
			switch (variant)
			{
			case ProgramVariant.Windows:
			{
				return "Windows";
			}
			case ProgramVariant.OSX_Universal:
			{
				return "Mac OS X";
			}
			case ProgramVariant.OSX_i386:
			{
				return "Mac OS X (386)";
			}
			case ProgramVariant.OSX_PPC:
			{
				return "Mac OS X (PPC)";
			}
			case ProgramVariant.Linux:
			{
				return "Linux";
			}
			default:
			{
				return "Unknown";
			}
			}
		}
		/// <summary>
		/// The result is cached even when it is null or empty.
		/// </summary>
		public virtual string GetUser()
		{
			if (this.isUsedCached)
			{
				return this.userCached;
			}
			string user = this._GetUser();
			this.userCached = user;
			this.isUsedCached = true;
			return user;
		}
		/// <summary>
		/// Branches on the integer under "v". 0 moves a legacy entry into the current format. 1
		/// means no user (null) and 2 means an empty user. 3 and 4 undo SetUser's two encodings.
		/// Any other value gives null.
		/// </summary>
		private string _GetUser()
		{
			int storeVersion = AppConfig.Instance.GetInt("v", 0);
			string text = AppConfig.Instance.GetString("u");
			if (storeVersion == 0)
			{
				// The legacy key name is computed with Encode. When no legacy entry exists, "v" is
				// set to 1, so later calls return null without looking again.
				string name = Encode("qxe");
				string legacyUser = AppConfig.Instance.GetString(name);
				if (legacyUser == null)
				{
					AppConfig.Instance.Set("v", 1);
					return null;
				}
				AppConfig.Instance.Set(name, null);
				legacyUser = Decode(legacyUser);
				// SetUser rewrites the name in the current format and clears the legacy key's
				// effect; Save then makes the migration permanent.
				SetUser(legacyUser);
				AppConfig.Instance.Save();
				return legacyUser;
			}
			if (storeVersion == 1)
			{
				return null;
			}
			if (storeVersion == 2)
			{
				return "";
			}
			if (storeVersion == 3)
			{
				if (text != null)
				{
					// Because XOR depends on position, the steps must run in the reverse order of
					// SetUser. SetUser reverses and then XORs, so this XORs and then reverses.
					text = StringUtil.Reverse(PlatformSpecific.XOR(text, 204));
				}
				return text;
			}
			if (storeVersion == 4)
			{
				if (text != null)
				{
					// Any failure in the platform read is treated as no user.
					try
					{
						text = this.DRead(text);
						if (text != null)
						{
							text = StringUtil.Reverse(PlatformSpecific.XOR(text, 187));
						}
					}
					catch
					{
						text = null;
					}
				}
				return text;
			}
			return null;
		}
		/// <summary>
		/// Null and empty strings come back unchanged. Since + binds tighter than ^, each char is
		/// XORed with value + i. For example, with 204, index 0 uses 204 and index 1 uses 205, so
		/// applying it twice to the same positions restores the input.
		/// </summary>
		private static string XOR(string str, int value)
		{
			if (str == null || str.Length == 0)
			{
				return str;
			}
			int num = str.Length;
			char[] array = new char[num];
			for (int i = 0; i < num; i++)
			{
				array[i] = (char)((int)str[i] ^ value + i);
			}
			return new string(array);
		}
		/// <summary>
		/// Shifts every char down by one; it is used only to build the legacy key name.
		/// </summary>
		private static string Encode(string str)
		{
			char[] array = new char[str.Length];
			for (int i = 0; i < str.Length; i++)
			{
				array[i] = (char)((int)str[i] - 1);
			}
			return new string(array);
		}
		/// <summary>
		/// Each output char is the input char minus a running key. The key starts at 42 and grows
		/// by each decoded char, and the result wraps to 16 bits.
		/// </summary>
		private static string Decode(string str)
		{
			char[] array = new char[str.Length];
			int num = 42;
			for (int i = 0; i < str.Length; i++)
			{
				char c = (char)((ushort)(str[i] - num));
				array[i] = c;
				num += c;
			}
			return new string(array);
		}
		/// <summary>
		/// The cache is updated first, so GetUser returns this value even before the config is
		/// saved. Null is stored as 1 and empty as 2. Other values are reversed and XORed with 187,
		/// then passed to DWrite for format 4. Nothing is saved here: the caller persists the
		/// config.
		/// </summary>
		public virtual void SetUser(string user)
		{
			this.userCached = user;
			this.isUsedCached = true;
			string text = null;
			int num = 0;
			if (user == null)
			{
				num = 1;
				text = null;
			}
			else
			{
				if (user.Length == 0)
				{
					num = 2;
					text = "";
				}
				else
				{
					// If DWrite throws or returns null, as the base version does, format 3 is
					// stored instead, using XOR 204 without the platform step.
					try
					{
						num = 4;
						text = this.DWrite(PlatformSpecific.XOR(StringUtil.Reverse(user), 187));
					}
					catch
					{
						text = null;
					}
					if (text == null)
					{
						num = 3;
						text = PlatformSpecific.XOR(StringUtil.Reverse(user), 204);
					}
				}
			}
			AppConfig.Instance.Set("v", num);
			AppConfig.Instance.Set("u", text);
		}
		/// <summary>
		/// Returning null sends SetUser to format 3, and a null from DRead makes format 4 read back
		/// as no user.
		/// </summary>
		protected virtual string DWrite(string str)
		{
			return null;
		}
		protected virtual string DRead(string str)
		{
			return null;
		}
	}
}
