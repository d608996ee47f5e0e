using System;
using System.Windows.Forms;
using System.Threading;
using NntpApp.nntp;

namespace NntpApp.util {
    public static class ThreadUtilWindows {

        /// <summary>
        /// Run delegate in the MAIN thread. The INVOKING thread
        /// will RESUME after the delegate has been executed.
        /// </summary>
        public static void RunInMainThreadWait(ThreadStart run) {
            // The main window's control is the marshalling target, with the same null and disposed
            // handling as the Control overload.
            RunInMainThreadWait(WinUtil.MainWindow.GetControl(), run);
        }

        /// <summary>
        /// Run delegate in the MAIN thread.
        /// </summary>
        public static void RunInMainThreadNoWait(ThreadStart run) {
            RunInMainThreadNoWait(WinUtil.MainWindow.GetControl(), run);
        }

        /// <summary>
        /// Run delegate in the MAIN thread. The INVOKING thread
        /// will RESUME after the delegate has been executed.
        /// </summary>
        public static void RunInMainThreadWait(Control form, ThreadStart run) {
            try {
                // A missing or disposed target skips the delegate silently, so callers cannot
                // assume it ran.
                if (form == null || form.IsDisposed)
                    return;
                // On the owning thread the delegate runs inline and stays synchronous.
                if (form.InvokeRequired) {
                    form.Invoke(ThreadUtil.WrapThread(run));
                } else {
                    run(); 
                }
            } catch (Exception e) {
                AppLog.Log(e);
            }
        }

        /// <summary>
        /// Run delegate in the MAIN thread.
        /// </summary>
        public static void RunInMainThreadNoWait(Control form, ThreadStart run) {
            try {
                if (form == null || form.IsDisposed)
                    return;
                // Called from the UI thread, this runs inline and waits anyway. Only from other
                // threads does it return at once.
                if (form.InvokeRequired) {
                    // Posts and returns; exceptions thrown later by run do not reach this catch.
                    form.BeginInvoke(ThreadUtil.WrapThread(run));
                } else {
                    run();
                }
            }
            catch (Exception e) {
                AppLog.Log(e);
            }
            
        }
    }
}
