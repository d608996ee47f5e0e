/*
 * Checks on a background thread whether a newer program version exists, and only does so on
 * Windows. Run starts at most one check at a time, using a lock and the isRunning flag, which the
 * worker clears in its finally block. The worker skips the check when no account is configured,
 * asks the update server through RpcClient, and marshals the result to the UI thread through
 * ZalraDor.Instance.Invoke. A newer version opens a form; "no update" is reported only for manual
 * or debug checks. Errors are logged, not rethrown.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.nntp.update {

	/// <summary>
	/// Update Check
	/// </summary>
	public class UpdateCheck {
		public static readonly UpdateCheck Instance = new UpdateCheck();

		private bool isRunning;
    /// <summary>
    /// Written by Run before the thread starts; read by the worker and again by
    /// ShowUpdateAvailableForm.
    /// </summary>
    private UpdateCheckMode mode;

		private UpdateCheck() {
    }

    public void Run(UpdateCheckMode mode) {
      if (!PlatformSpecific.Instance.IsWindows) {
        return;
      }

			// While a check is running, further Run calls are ignored entirely, including the mode
			// they pass.
			lock (this) {
				if (!isRunning) {
					isRunning = true;
          this.mode = mode;
					ThreadUtil.StartThread("UpdateCheck", new ThreadStart(CheckForNewVersion));
				}
			}
		}

    private delegate void ShowUpdateAvailableFormDlg(UpdateVersionInfo info);

    private void CheckForNewVersion() {
      try {
        try {
          // Returning here still reaches the outer finally, so isRunning is reset and later checks
          // can run.
          if (!AppConfig.Instance.IsAccountConfigured()) { // nntp not configured yet. Don't check for updates.
            return;
          }

          UpdateVersionInfo info = GetNewVersionInfo(mode);
          if (info == null) { // no update
            // An automatic check stays silent when nothing newer is found; the IsDisposed test
            // keeps Invoke off a disposed window.
            if ((mode == UpdateCheckMode.ManuallyByUser || mode == UpdateCheckMode.DebugAutoCheck) && !ZalraDor.Instance.IsDisposed) {
              ZalraDor.Instance.Invoke(new ThreadStart(ShowNoUpdateForm));
            }
          } else { // new version available
            if (!ZalraDor.Instance.IsDisposed) {
              ZalraDor.Instance.Invoke(new ShowUpdateAvailableFormDlg(ShowUpdateAvailableForm), info);
            }
          }
        } catch (Exception x) {
					AppLog.Log("Update check", x);
        }
			}
      finally {
        // Cleared on every exit path, including exceptions, so a failed check never blocks later
        // ones.
        this.isRunning = false;
      }
    }

    private void ShowUpdateAvailableForm(UpdateVersionInfo info) {
      try {
        NewVersionForm f = new NewVersionForm(info, mode);
        ZalraDor.Instance.AddOwnedForm(f);
        f.Show();
      } catch (Exception x) {
        AppLog.Log("ShowUpdateInfoForm", x);
      }
    }

    private void ShowNoUpdateForm() {
      try {
        DownloadUpdateForm.ShowMsgNoUpdate();
      } catch (Exception x) {
        AppLog.Log("ShowNoUpdateForm", x);
      }
    }

    /// <summary>
    /// The busy indicator is shown only for non-automatic checks, and the finally block always
    /// turns it off again.
    /// </summary>
    private UpdateVersionInfo GetNewVersionInfo(UpdateCheckMode mode) {
      if (mode != UpdateCheckMode.AutoCheck) {
        WinUtil.SetBusy(true);
      }
			try {
        using (RpcClient client = new RpcClient(RpcClient.ServerType.Update)) {
          UpdateVersionInfo info = client.UpdateCheck(mode);
          // A reply that is not newer than the running version is treated the same as no reply, so
          // callers only have to test for null.
          if (info != null && !info.IsNewerThanCurrentVersion) {
            info = null;
          }
          return info;
        }
      } finally {
        if (mode != UpdateCheckMode.AutoCheck) {
          WinUtil.SetBusy(false);
        }
      }
    }
	}
}
