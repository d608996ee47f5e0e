using System;
using NntpApp.nntp.video;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.audio {
	/// <summary>
	/// Hands files and streamed articles to an external player: VLC, else Windows Media Player or
	/// the program registered for the file type.
	/// </summary>
	public static class PlayerWindows {
		public static bool VLCPlayerInstalled() {
			return VLCPlayerUtil.IsVLCInstalled();
		}

		public static void PlayFile(string path) {
			if (VLCPlayerInstalled() && Player.SupportedByVLCPlayer(path, false) && PlayFileInVLC(path))
				return;
			WinUtil.OpenFile(path);
		}

		public static bool PlayFileInVLC(string path) {
			return OpenVLCPlayer(path, FileNameUtil.GetFilenameWithoutFolder(path));
		}

		public static bool OpenVLCPlayer(string path, string title) {
			try {
				VLCPlayerUtil.LaunchVLCPlayer(path, null, null, title);
				return true;
			} catch (Exception ex) {
				AppLog.Log(ex);
				return false;
			}
		}

		/// <summary>
		/// Plays the article while it downloads, through the local stream server. Without a player
		/// the VLC hint is shown and false returned.
		/// </summary>
		public static bool PlayStream(Article article, string newsgroup, string subject, string messageID, string filename) {
			bool started = false;
			for (int k = 0; k < 3 && !started; k++)
				started = VideoServer.Instance.Start();
			if (!started)
				return false;
			string url = FileStreamServlet.Instance.CreateURL(article, newsgroup, subject, messageID,
				VideoServer.Instance.GetPort(), filename, null);

			if (VLCPlayerInstalled())
				return OpenVLCPlayer(url, subject);
			string type = filename ?? Player.FindTypeForArticle(article);
			if (type != null && Player.SupportedByMediaPlayer(type, true) && MediaPlayerUtil.Play(url, subject))
				return true;
			InfoVLCForm.DoShow();
			return false;
		}
	}
}
