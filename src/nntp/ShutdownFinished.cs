/*
 * Waits for running downloads to finish and then runs the configured shutdown action. SetEnabled
 * asks the user to confirm and starts a single background polling thread; the volatile flags
 * enabled and threadRunning are shared between the UI thread and that thread. The poller checks
 * every five seconds. After three idle checks in a row it clears enabled and marshals to the UI
 * thread, which shows a countdown dialog. If the user goes ahead, it either closes the main window
 * or asks Windows to power off, suspend, hibernate or shut down, depending on the configured mode.
 */
using System.Windows.Forms;
using System;
using System.Threading;

using NntpApp.forms;

using NntpApp.task;
using NntpApp.nntp.autodl;
using NntpApp.util;

using NntpApp.nntp;

namespace NntpApp.nntp {

	public class ShutdownFinished {

		private volatile bool enabled = false;
		private volatile bool threadRunning = false;
        private static XResource resources = new XResource("Shutdown Finished");

		private ShutdownFinished() {}

		public static ShutdownFinished Instance = new ShutdownFinished();

		public bool Enabled {
			get {return enabled;}
		}

		/// <summary>
		/// Passing false only clears the flag, and the polling thread keeps idling. Passing true
		/// with no download running shows an info box and leaves the flag as it was. Returns the
		/// resulting flag.
		/// </summary>
		public bool SetEnabled(bool setEnabled)
        {
            if (!setEnabled) {
				enabled = false;
            }
			if (setEnabled) {
			    if (!IsDownloadRunning()) {
                    ShowInfoNotRunning();
                } else {
                    using (ShutdownStartForm frmShutdown = new ShutdownStartForm()) {
						enabled = frmShutdown.ShowDialog(ZalraDor.Instance) == DialogResult.OK;
					}
                }
			}

    		// The lock and threadRunning together allow at most one polling thread. Only an
    		// exception inside the thread resets threadRunning.
    		lock(this) {
				if (enabled && !threadRunning) {
					threadRunning = true;
					ThreadUtil.StartThread("ShutdownPC", new ThreadStart(this.CheckShutdown)); 
				}
			}

			return enabled;
		}

		public bool IsDownloadRunning() {
            if (!TaskDownloadScheduler.Instance.NoTasksRunning()) {
				return true;
            }
            if (AutoDownloadManager.Instance.IsRunning()) {
				return true;
            }
            return false;
		}

		void ShowInfoNotRunning() {
			MessageBox.Show(ZalraDor.Instance, 
				resources["nodl_msg"], resources["nodl_title"], 
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Each check while enabled waits 5 s. Example: idle at 5, 10 and 15 s brings sleepTime to
		/// 3 and triggers shutdown. A running download at 10 s would reset the count to 0.
		/// </summary>
		private void CheckShutdown() {
			try {
				Program.SetLanguage();
				int sleepTime = 0;
				while (true) {
					if (!enabled) {
						sleepTime = 0;
						Thread.Sleep(15000);
						continue;
					}

					Thread.Sleep(5000);
					if (IsDownloadRunning()) {
						sleepTime = 0;
					} else {
						sleepTime ++;
						if (sleepTime >= 3) {
							// Cleared first so the loop does not trigger again. A cancelled
							// countdown therefore requires enabling again.
							enabled = false;
                            DoShutdown();
						}
					}
				}
			} catch (Exception e) {	
                enabled = false;
				threadRunning = false;
				AppLog.Log("Shutdown", e);
			}
		}

		private void DoShutdown() {
			// Invoke runs the dialog on the UI thread and blocks this poller until it returns.
			ZalraDor.Instance.Invoke(new ThreadStart(this._DoShutdown2));
		}

		private void _DoShutdown2() {
			try {
                using (ShutdownCountDownForm frm = new ShutdownCountDownForm()) {
                    frm.ShowDialog(ZalraDor.Instance);
                    if (!frm.Shutdown) {
						return;
                    }
				}

				ShutdownMode mode = AppConfig.Instance.GetShutdownMode();
				if (mode == ShutdownMode.ExitApp) {
					ZalraDor.Instance.CloseConfirmation = false;
					ZalraDor.Instance.Close();
					return;
				} 
				// Any mode not mapped below keeps PowerOff.
				Org.Mentalis.Utilities.RestartOptions e_mode = Org.Mentalis.Utilities.RestartOptions.PowerOff;
				if (mode == ShutdownMode.Standby) {
					e_mode = Org.Mentalis.Utilities.RestartOptions.Suspend;
				} else if (mode == ShutdownMode.Hibernate) {
					e_mode = Org.Mentalis.Utilities.RestartOptions.Hibernate;
				} else if (mode == ShutdownMode.ForceShutdown) {
					e_mode = Org.Mentalis.Utilities.RestartOptions.ShutDown;
				}

				if (mode == ShutdownMode.ForceShutdown) 
				{
					// Only a forced shutdown suppresses the main window's close confirmation. The
					// force argument passed to ExitWindows is false in every mode.
					ZalraDor.Instance.CloseConfirmation = false;
				}
				bool force = false;
				Org.Mentalis.Utilities.WindowsController.ExitWindows(e_mode, force);
			} catch(Exception e) {
				AppLog.Log("Shutdown2", e);
			}
		}
	}
}
