/*
 * Windows entry point that runs startup as a fixed sequence of steps, most wrapped in Try so that
 * a failing step is logged and the next one still runs. It reads the command-line parameter, loads
 * the setup config, sets the app and config paths, picks the platform, loads the main config, sets
 * the language and initialises events. Before the instance check, it acts on the parameter (link,
 * .nzb file, start or pause). It then starts the server, takes the mutex and runs the WinForms
 * window or the web GUI; a finally block shuts everything down in order.
 */
using System;
using NntpApp.nntp;
using controller = NntpApp.nntp.ZalraDorController;
using NntpApp.nntp.server;
using NntpApp.util;
using util = NntpApp.util;
using System.Windows.Forms;
using NntpApp.forms;
using System.IO;
using nntp = NntpApp.nntp;
using System.Threading;

namespace NntpApp
{
    public static class ProgramWindows
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Stays empty if reading the parameter throws, so later steps still receive a string
            // instead of null.
            var cmdline = "";

            // ---

            Try(() => { cmdline = Program.GetCommandLineParam(args); });
            // Registered before the remaining steps, so exceptions raised later on the UI thread
            // or on other threads reach Program's handlers.
            Try(() => { Application.ThreadException += Program.Application_ThreadException; AppDomain.CurrentDomain.UnhandledException += Program.CurrentDomain_UnhandledException; });
            Try(() => { AppEventsWindows.InitSetupConfig(cmdline); });
            Try(() =>
            {
                Program.AppPath = Application.StartupPath;
                // The config folder sits under the user's application-data folder, named by
                // Partner's app name; FullName gives the absolute path.
                Program.CfgPath = new DirectoryInfo(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), Partner.Instance.GetAppNameLink())).FullName;
            });
            // A "linux" marker file beside the program runs the web GUI alone.
            Try(() => { PlatformSpecific.Instance = PlatformSpecific.DetectLinux() ? (PlatformSpecific)new NntpApp.util.PlatformSpecificLinux() : new NntpApp.util.PlatformSpecificWindows(); });

            // ---

            Try(() => { AppEventsWindows.InitMainConfig(cmdline); });
            Try(() => { Program.SetLanguage(); });
            Try(() => { AppEventsWindows.Init(); });

            // see if Zalrador is already running, if so exit
            try
            {
                // The parameter is handled before the instance check, so it is acted on even when
                // this process then exits; an exception here skips StartServer, but startup
                // continues.
                ProcessCommandLineParameter(cmdline);
                // Returning here leaves Main before the cleanup finally below, which belongs to a
                // later try.
                if (ZalraDorController.Instance.IsOtherInstanceRunning())
                    return;
                ZalraDorController.Instance.StartServer();
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }

            Try(() => { Program.SetAdminPermissions(AppConfig.Instance.GetMode()); });

            // ---

            try
            {
                // A false result ends Main without running the GUI or the cleanup block.
                if (!Program.CreateMutex())
                    return;
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }

            try
            {
                // run app
                if (PlatformSpecific.Instance.IsWindowsGUI)
                {
                    // A failure to enable visual styles is ignored without logging.
                    try { Application.EnableVisualStyles(); } catch { }
                    // Application.Run blocks until the main window closes; the finally block runs
                    // afterwards.
                    Application.Run(new ZalraDor());
                }
                else
                {
                    // The web GUI calls AppCommands.Instance, which the main window creates otherwise.
                    AppCommandsWindows.Init();
                    Program.RunWebGUI();
                }
            }
            catch (Exception ex)
            {
                AppLog.Log("Init", ex);
            }
            finally
            {
                AppLog.Log("Exit");
                // Shutdown order: app events, then mutex, then worker threads, then the WinForms
                // message loop; each step is wrapped so that a failure does not skip the rest.
                Try(() => { AppEventsWindows.Exit(); });
                Try(() => { Program.ReleaseMutex(); });
                Try(() => { ThreadUtil.StopAllThreads(); });
                Try(() =>
                {
                    if (PlatformSpecific.Instance.IsWindowsGUI)
                        Application.Exit();
                });
            }
        }

        /// <summary>
        /// Runs the delegates in order; an exception is logged and the next delegate still runs.
        /// ThreadStart serves only as a parameterless void delegate.
        /// </summary>
        private static void Try(params System.Threading.ThreadStart[] fns)
        {
            foreach (var t in fns)
                try { t(); } catch (Exception ex) { NntpApp.nntp.AppLog.Log(ex); }
        }

        /// <summary>
        /// Only the first matching form acts: a link prefix, an existing .nzb file, "start" or
        /// "pause"; any other value is ignored. For example, "pause" calls Pause(true) and returns.
        /// </summary>
        private static void ProcessCommandLineParameter(string param)
        {
            if (StringUtil.IsEmpty(param)) return;
            if (param.StartsWith("zalrador:"))
            {
                controller.Instance.OpenZalradorLink(param);
                return;
            }
            if (FileNameUtil.IsExtension(param, ".nzb") && FileUtil.ExistsFile(param))
            {
                // The controller gets the path of the temp copy, not the original file.
                var copiedNzbFile = CopyNZBFile(param);
                controller.Instance.OpenNZBFile(copiedNzbFile);
                return;
            }
            if (param == "start")
            {
                controller.Instance.Pause(false);
                return;
            }
            if (param == "pause")
            {
                controller.Instance.Pause(true);
                return;
            }
        }

        /// <summary>
        /// Copies the file into the temp folder under a name made unique there, overwriting if
        /// needed. On any failure, it logs and returns the source path, so the file is still opened
        /// from where it lies.
        /// </summary>
        private static string CopyNZBFile(string srcFile)
        {
            try
            {
                string dst = FileNameUtil.MakeUnique(Path.GetTempPath(), FileNameUtil.GetFilenameWithoutFolder(srcFile));
                File.Copy(srcFile, dst, true);
                return dst;
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
                return srcFile;
            }
        }

    }
}
// usage: zalrador.exe zalradorlink
// usage: zalrador.exe file.nzb
