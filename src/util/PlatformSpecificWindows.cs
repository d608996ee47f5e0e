/*
 * Windows implementation of the platform abstraction: fixed capability flags, URL scheme
 * registration, adapter address lookup through WMI, recycle-bin and file-type helpers, silent
 * setup launching and per-user string protection. DWrite encrypts UTF-8 bytes with DPAPI for the
 * current user and maps each byte to a character; DRead reverses both steps, so only the same
 * Windows account can read the result back.
 */
using System;
using System.IO;
using System.Data;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;

using Microsoft.Win32;

namespace NntpApp.util
{
	public class PlatformSpecificWindows : PlatformSpecific
	{
		public override bool IsWindows { get { return true; } }
		public override string Name { get { return "Windows"; } }

		public override bool IsRarSupport { get { return true; } }
		public override bool IsGUI { get { return true; } }

		public override nntp.update.ProgramVariant GetProgramVariant() { return nntp.update.ProgramVariant.Full; }

		/// <summary>
		/// Registers the "zalrador" URL scheme under HKEY_CLASSES_ROOT so such links start
		/// ZalraDor.exe with the link as %1. Any failure, such as no write access to the hive, is
		/// swallowed.
		/// </summary>
		public static void RegisterZalraDorProtocol()
		{
			try
			{
				RegistryKey key1 = null, key2 = null, key3 = null, key4 = null;
				try
				{
					key1 = Registry.ClassesRoot.CreateSubKey("zalrador");
					key1.SetValue(null, "URL:Zalrador Protocol");
					key1.SetValue("URL Protocol", "");
					key2 = key1.CreateSubKey("shell");
					key3 = key2.CreateSubKey("open");
					key4 = key3.CreateSubKey("command");
					key4.SetValue(null, Path.Combine(Program.AppPath, "ZalraDor.exe %1"));
				}
				finally
				{
					// Every key opened before a failure is closed here; keys never created stay
					// null and are skipped, and a failing Close does not stop the others.
					RegistryKey[] keys = { key1, key2, key3, key4 };
					foreach (RegistryKey k in keys)
					{
						if (k != null) try{ k.Close(); } catch {}
					}
				}
			}
			catch {}
		}

		public override string GetMacAddress()
		{
			try
			{
				using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapter"))
				{
					// Returns the first adapter whose MACAddress passes IsValidMacAddress; the
					// result is null if none does or WMI throws.
					foreach (ManagementObject m in mc.GetInstances())
					{
						string str = m["MACAddress"] as string;
						if (IsValidMacAddress(str))
							return str;
					}
				}
			}
			catch {}
			return null;
		}

		public override bool DeleteFileUsingRecycleBin(string filePath)
		{
			return WinUtil.DeleteFileUsingRecycleBin(filePath);
		}

		public override bool IsFileTypeRegistered(string extension)
		{
			return WinUtil.IsFileTypeRegistered(extension);
		}

		public override string GetSetupFileExtension() { return ".exe"; }

		public override void InstallSetup(string setupPath)
		{
			ThreadUtilWindows.RunInMainThreadWait(forms.ZalraDor.Instance, delegate
			{
				try
				{
					if (setupPath != null && FileUtil.ExistsFile(setupPath))
					{
						// Only the first two letters of the language go to the installer, so
						// "EN-US" becomes "en".
						string lang = nntp.Settings.Language.ToLower();
						if (lang.Length > 2)
							lang = lang.Substring(0, 2);
						string parm = "/SP- /SILENT /LANG=" + lang;
						if (StringUtil.IsNotEmpty(nntp.Settings.PartnerID))
							parm += " /pp_id=" + nntp.Settings.PartnerID;
						parm += " /pp_type=" + nntp.Settings.PartnerType;
						WinUtil.ShellExecute(WinUtil.GetWindowHandle(), "", setupPath, parm, null, 1);
						try
						{
							// Confirmation is turned off so closing the main window after the
							// installer starts does not prompt the user.
							forms.ZalraDor.Instance.CloseConfirmation = false;
							forms.ZalraDor.Instance.Close();
						}
						catch {}
					}
				}
				catch (Exception e)
				{
					nntp.AppLog.Log("InstallUpdate", e);
				}
			});
		}

		protected override string DWrite(string str)
		{
			byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(str), null, DataProtectionScope.CurrentUser);
			return Convert(data);
		}

		protected override string DRead(string str)
		{
			byte[] data = ProtectedData.Unprotect(Convert(str), null, DataProtectionScope.CurrentUser);
			return Encoding.UTF8.GetString(data);
		}

		private static byte[] Convert(string str)
		{
			int n = str.Length;
			byte[] data = new byte[n];
			for (int i=0 ; i<n ; i++)
				data[i] = (byte) (str[i] ^ 0xFF);
			return data;
		}

		private static string Convert(byte[] data)
		{
			int n = data.Length;
			char[] cc = new char[n];
			for (int i=0 ; i<n ; i++)
				cc[i] = (char) ((data[i] ^ 0xFF) & 0xFF);
			return new string(cc);
		}
	}
}
