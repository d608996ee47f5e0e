/*
 * Loads the given file on a background thread named "ImportNZB" and passes its file list to
 * NewzbinUtil.ImportNewzbinFiles, with the busy indicator on throughout. Load or import errors are
 * caught on that worker thread.
 */
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.newzbin {
	public static class NewzbinUtilWindows {
		static XResource resources = new XResource("NZB File");
		public static void ImportNewzbinFile(string path) {
			ThreadUtil.StartThread("ImportNZB", delegate {
				try {
					WinUtil.SetBusy(true);
					try {
						var file = new NewzbinFile();
						file.Load(path);
						NewzbinUtil.ImportNewzbinFiles(file.Files, path);
					} finally {
						WinUtil.SetBusy(false);
					}
				} catch (System.Exception err) {
					// The error box is shown on the main thread, and this thread waits until it is
					// done.
					ThreadUtilWindows.RunInMainThreadWait(delegate {
						MessageBox.Show(forms.ZalraDor.Instance, resources.GetString("err_import") + "\n" + err.Message);
					});
				}
			});
		}
	}
}
