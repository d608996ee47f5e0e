using System;
using System.IO;
using System.Threading;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util.httpd;
using NntpApp.util;

namespace NntpApp
{
    public static class Program
    {
        private static string appPath = "";
        private static string cfgPath = null;

        /// <summary>
        /// Path to the .exe file, with backslash. (Absolute, potentially C: and UNC form).
        /// Do not use ParentDirectory since mshta.exe may randomly change its working directory.
        /// This may contain file: URLs, too.
        /// </summary>
        public static string AppPath
        {
            get { return Program.appPath; }
            set { Program.appPath = value; }
        }

        /// <summary>
        /// Path to folder with .cfg-file and .scipts-folder, empty or with backslash.
        /// Use AppConfig.Instance.ConfigPath to modify!
        /// Configure before any of the controls it loaded.
        /// </summary>
        public static string CfgPath
        {
            get { return Program.cfgPath; }
            set { Program.cfgPath = value; }
        }

        public static bool RenameAllowed
        {
            // Admins always have the right, whatever the stored flag says.
            get { return renameAllowed || IsAdmin; }
            set { renameAllowed = value; }
        }
        public static bool UploadAllowed
        {
            get { return uploadAllowed || IsAdmin || IsFreezoneAdmin; }
            set { uploadAllowed = value; }
        }

        /// <summary>
        /// Set to true if the application is closing (e.g. OnFinished).
        /// </summary>
        private static volatile bool doExit = false;
        private static object syncExit = new object();
        private static bool renameAllowed = false;
        private static bool uploadAllowed = true;

        private static Mutex mutex = null;
        public static bool IsAdmin = false;
        public static bool IsChatAdmin = false;
        public static bool IsFreezoneAdmin = false;

        /// <summary>
        /// Main message loop for WebGui mode.
        /// </summary>
        public static void RunWebGUI()
        {
            // Checks doExit under the lock and waits at most one second at a time, so a missed
            // pulse still leads to exit within about a second.
            while (true)
            {
                lock (syncExit)
                {
                    if (doExit) break;
                    Monitor.Wait(syncExit, 1000);
                }
            }
        }

        /// <summary>
        /// Unfortunately the Java command line uses double quoting like \" and confuses Windows.
        /// So we have to get the original Windows command line, which is very cumbersome, to passs 
        /// a file with "\" in the file name which was shared by double-quotes.
        /// </summary>
        public static string GetCommandLineParam(string[] arg)
        {
            if (arg == null || arg.Length == 0) return "";
            // A single argument is returned as it is. Only with several arguments is the raw
            // Windows command line parsed again.
            if (arg.Length == 1) return arg[0];

            string commandLine = Environment.CommandLine;

            // Folks put ' ' around the command line. Java messes the order up.
            // Bypass normal application wrapper "app.exe" and return the rest
            // Everything after the first ".exe" is taken as the parameter, with one leading quote
            // dropped. If there is no ".exe", the arguments are joined with spaces.
            int i = commandLine.ToLower().IndexOf(".exe");
            if (i != -1)
            {
                commandLine = commandLine.Substring(i + ".exe".Length);
                if (commandLine.StartsWith("\"")) commandLine = commandLine.Substring(1);
                return commandLine.Trim();
            }

            return StringUtil.Join(arg, " ");
        }

        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                AppLog.Log("Unhandled exception", e.Exception);
            }
            catch { }
        }

        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                if (e.ExceptionObject is Exception)
                {
                    AppLog.Log("Unhandled exception", (Exception)e.ExceptionObject);
                }
                else
                {
                    AppLog.Log("Unhandled exception: " + e);
                }
            }
            catch { }
        }

        public static void SetLanguage()
        {
            SetLanguage(Thread.CurrentThread);
        }

        public static void SetLanguage(Thread thread)
        {
            try
            {
                System.Globalization.CultureInfo lang = new System.Globalization.CultureInfo(Settings.Language);
                thread.CurrentUICulture = lang;
                thread.CurrentCulture = lang;
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }
        }

        public static void SetAdminPermissions(string mode)
        {
            bool configured = AppConfig.Instance.IsAccountConfigured();

            // No role counts until an account is configured. "admin" implies both the chat and the
            // freezone roles.
            IsAdmin = configured && mode == "admin";
            IsChatAdmin = configured && (mode == "admin" || mode == "chat_admin");
            IsFreezoneAdmin = configured && (mode == "admin" || mode == "freezone_admin");
        }

        public static void DoExit()
        {
            lock (syncExit)
            {
                doExit = true;
                Monitor.PulseAll(syncExit);
            }
        }

        /// <summary>
        /// This limits us to one running instance on Windows.
        /// </summary>
        public static bool CreateMutex()
        {
            try
            {
                // Outside Windows, and when the platform is not known, every start is allowed.
                if (PlatformSpecific.Instance == null || !PlatformSpecific.Instance.IsWindows) return true;

                bool createdNew;
                mutex = new Mutex(true, Partner.Instance.GetAppNameLink(), out createdNew);
                return createdNew;
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
                // If the mutex cannot be created, the application still starts rather than being
                // blocked.
                return true;    // go ahead
            }
        }

        public static void ReleaseMutex()
        {
            try
            {
                if (PlatformSpecific.Instance == null || !PlatformSpecific.Instance.IsWindows) return;

                if (mutex != null)
                {
                    try
                    {
                        mutex.ReleaseMutex();
                    }
                    catch (Exception ex)
                    {
                        AppLog.Log(ex);
                    }
                    mutex = null;
                }
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }
        }
    }
}
