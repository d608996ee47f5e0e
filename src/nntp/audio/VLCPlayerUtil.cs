using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace NntpApp.nntp.audio {
	/// <summary>
	/// Finds and starts the VLC media player.
	/// </summary>
	public static class VLCPlayerUtil {
		/// <summary>
		/// The path the VLC setup registers, else a vlc program on the PATH; null without VLC.
		/// </summary>
		public static string GetVLCPath() {
			try {
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VideoLAN\VLC")) {
					string path = key == null ? null : key.GetValue(null) as string;
					if (path != null && File.Exists(path))
						return path;
				}
			} catch (Exception) {
			}
			foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator)) {
				foreach (string name in new string[] { "vlc.exe", "vlc" }) {
					try {
						string path = Path.Combine(dir, name);
						if (File.Exists(path))
							return path;
					} catch (Exception) {
					}
				}
			}
			return null;
		}

		public static bool IsVLCInstalled() {
			return GetVLCPath() != null;
		}

		/// <summary>
		/// A stream URL gets the extension appended so that VLC knows the format. onExit runs when
		/// VLC ends, on the thread of the control it belongs to.
		/// </summary>
		public static void LaunchVLCPlayer(string url, ThreadStart onExit, string extension, string title = null) {
			string vlc = GetVLCPath();
			if (vlc == null)
				throw new FileNotFoundException("VLC media player not found");
			if (extension != null && url.StartsWith("http://"))
				url += extension;
			Process p = new Process();
			p.StartInfo.FileName = vlc;
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.Arguments = (title != null ? "\"--meta-title=" + title.Replace("\"", "") + "\" " : "") + "\"" + url + "\"";
			if (onExit != null) {
				p.EnableRaisingEvents = true;
				p.SynchronizingObject = onExit.Target as ISynchronizeInvoke;
				p.Exited += delegate { onExit(); };
			}
			p.Start();
		}
	}
}
