using System;
using System.Windows.Forms;
using AxWMPLib;
using WMPLib;
using NntpApp.util;
using NntpApp.forms;

namespace NntpApp.nntp.audio {
	public static class MediaPlayerUtil {
		private static bool checkedInstalled = false;
		private static bool isInstalled=false;

		/// <summary>
		/// check whether media player is installed or working
		/// since requires also WMP SDK 1.1 DLL
		/// </summary>
		public static bool IsMediaPlayerInstalled() {
			// The result is computed once and cached, including a negative result, so a failed
			// check is never retried in this process.
			if (checkedInstalled)
				return isInstalled;

			// Marked as checked before the probe, so an exception below still counts as a finished
			// check with the result false.
			checkedInstalled = true;
			isInstalled = false;
			try {

				//Windows Media Player 11 might now work anymore
				//the player itself works, but the component does not work anymore

				//Windows Media Player 12 is also not working :-/
				//currently not supported by ActiveX controls

				//update: Windows Media Player 12 is not using WMP SDK 1.1 DLL, but new software
				//so any info related to the old player DLL has no relevance

				//there are several plugins except a new WMP 12, but it was not helping or could not be trusted

				//according to microsoft WMP 12 will not be supplied as component anymore
				if (!PlatformSpecific.Instance.IsWindows)
					return false;

				// The registry check runs first, so the form is only constructed when the
				// component appears to be registered.
				if (!MediaPlayerRegCheck.IsMediaPlayerInstalled())
					return false;
				//initializing the form might throw an exception, which is desirable in that case
				MediaPlayerForm f = new MediaPlayerForm();
				// Constructing the form is the real test of the ActiveX control; the instance is
				// only a probe and is disposed at once.
				f.Dispose();
				isInstalled = true;
			} catch (Exception) {
			}

			return isInstalled;
		}

		public static bool Play(string url, string title) {
			if (!IsMediaPlayerInstalled())
				return false;

			try {
				MediaPlayerForm f = OpenPlayerWindow(title);
				// Null means the main window is gone or the player window could not be opened.
				if (f == null)
					return false;

				f.Play(url, title);
				return true;

			} catch (Exception) {
			}
			return false;
		}

		private delegate MediaPlayerForm OpenPlayerWindowDlg(string title);

		private static MediaPlayerForm OpenPlayerWindow(string title) {
			try {
				// Invoking on a disposed main form would throw, so this bails out early.
				if (ZalraDor.Instance.IsDisposed)
					return null;
				// Forms must be created on the UI thread; Invoke marshals there and blocks until
				// the window exists.
				return (MediaPlayerForm)ZalraDor.Instance.Invoke(new OpenPlayerWindowDlg(_OpenPlayerWindow), title);
			} catch (Exception) {
				return null;
			}
		}

		private static MediaPlayerForm _OpenPlayerWindow(string title) {
			try {
				//open media player form
				//if already exists, will return existing one
				MediaPlayerForm f = MediaPlayerForm.Instance;
				// Only one player window is kept; an existing one is reused and just retitled.
				if (f == null) {
					f = new MediaPlayerForm();
					f.Show();
				}

				f.SetFileInfo(title);

				return f;

			} catch (Exception) {
				// A failure here disables later Play calls, because the cached check now reports
				// false.
				isInstalled = false;
			}
			return null;
		}
	}
}
