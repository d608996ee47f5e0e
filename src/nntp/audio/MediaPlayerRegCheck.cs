using System;
using Microsoft.Win32;

namespace NntpApp.nntp.audio {
	public static class MediaPlayerRegCheck {
		/// <summary>
		/// The Windows Media Player control is installed when its class id is registered.
		/// </summary>
		public static bool IsMediaPlayerInstalled() {
			try {
				using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"CLSID\{6BF52A52-394A-11d3-B153-00C04F79FAA6}\InprocServer32")) {
					return key != null;
				}
			} catch (Exception) {
				return false;
			}
		}
	}
}
