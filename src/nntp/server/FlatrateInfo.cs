/*
 * Shows localized information message boxes, only when running a Windows GUI. Show displays its
 * message once, tracked by a boolean config flag that is set right after the box closes;
 * ShowNotAvailable has no such flag and appears on every call.
 */
using System.Windows.Forms;

using NntpApp.forms;
using NntpApp.nntp.update;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp.nntp.server
{
	public class FlatrateInfo
	{
		private FlatrateInfo()
		{
		}

		private static XResource resources = new XResource("Flatrate Info");

		public static void Show()
		{
			if (PlatformSpecific.Instance.IsWindowsGUI)
			{
				if (!AlreadySeen())
				{
					MessageBox.Show(ZalraDor.Instance,
						resources["1"] + "\n\n" + resources.TranslateAppName(resources["2"], false),
						resources.Title,
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					SetSeen();
				}
			}
		}
		public static void ShowNotAvailable()
		{
			if (PlatformSpecific.Instance.IsWindowsGUI)
			{
				MessageBox.Show(ZalraDor.Instance,
					resources["notavailable_1"] + "\n\n" + resources[("notavailable_2")],
					resources.Title,
					MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private static bool AlreadySeen()
		{
			return AppConfig.Instance.GetBool("FlatrateInfo.Seen", false);
		}

		public static void SetSeen()
		{
			AppConfig.Instance.SetBool("FlatrateInfo.Seen", true);
		}
	}
}
