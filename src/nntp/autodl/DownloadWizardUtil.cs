/*
 * Maps a download task to the status text and colour shown for it. The pause flag is checked
 * before the state, so a paused task reads as paused whatever its state. Each state with its own
 * wording and colour has its own branch; any other state falls through to a key built from its
 * name.
 */
using NntpApp.util;

namespace NntpApp.nntp.autodl
{
	public static class DownloadWizardUtil
	{
		private static XResource resources = new XResource("Download Wizard");

		/// <summary>
		/// Status text and colour of a task for the tab, the wizard panel and the web GUI.
		/// </summary>
		public static void GetDownloadTaskStatus(DownloadTask task, out string text, out XColor color)
		{
			DownloadState state = task.State;
			color = XColor.Black;
			if (task.Pause)
			{
				text = resources["status_paused"];
				color = XColor.DarkGray;
			}
			else if (state == DownloadState.READY)
			{
				// READY tells the user when the next search is due, formatted from SearchNextTime.
				text = resources["status_READY", NntpUtil.FormatDate(task.SearchNextTime)];
				color = XColor.DarkRed;
			}
			else if (state == DownloadState.RUNNING)
			{
				text = resources["status_RUNNING", task.CompletePercent];
				color = XColor.DarkBlue;
			}
			else if (state == DownloadState.ABORTED)
			{
				text = resources["status_ABORTED"];
				color = XColor.DarkRed;
			}
			else if (state == DownloadState.FINISHED)
			{
				text = resources["status_FINISHED"];
				color = XColor.DarkGreen;
			}
			else
			{
				// The remaining states keep the black set above and take their text from the
				// resource key formed from the state's name.
				text = resources["status_" + state];
			}
		}
	}
}
