/*
 * Implements the application's command set for Windows as a single object that other code reaches
 * through AppCommands.Instance; it opens tabs, forms, files, archives, bookmarks, watches, uploads
 * and scheduled system actions. Init creates the object and must run before anything reads
 * Instance. Many commands hand work to the UI thread through ThreadUtilWindows, and read values
 * set inside the delegate right after the call returns, so they depend on the Wait variant
 * finishing first. Downloads run on a separate worker thread. Several tab contents are cached in
 * fields and reused, so reopening a view selects the existing content in
 * ZalraDor.Instance.tabControl instead of building it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using Org.Mentalis.Utilities;

using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.newzbin;
using NntpApp.nntp.rar;
using NntpApp.nntp.server;
using NntpApp.nntp.verify;
using NntpApp.nntp.watch;
using NntpApp.nntp.config;
using NntpApp.nntp.bookmark;
using NntpApp.par;
using NntpApp.task;
using NntpApp.nntp.chat;
using NntpApp.nntp.autodl;
using NntpApp.nntp.scheduler;
using NntpApp.nntp.upload;
using NntpApp.util;
using NntpApp.nntp.audio;
using NntpApp.nntp.video;
using NntpApp.nntp.update;

namespace NntpApp.nntp
{
    /// <summary>
    /// Central application event dispatcher. Groups many application commands to
    /// make it easier to find things. Some actions are dispatched to static classes,
    /// and some go to another thread so the actions won't block GUI or network communication.
    /// </summary>
    public class AppCommandsWindows : AppCommands
    {
        /// <summary>
        /// Set only by Init and null until then; it holds the same object as AppCommands.Instance,
        /// typed as the Windows class so Windows-only commands can be called on it.
        /// </summary>
        public static AppCommandsWindows Instance;

        /// <summary>
        /// Created on the first OpenGroupListTab call and kept from then on; unlike the other
        /// cached tabs, it is never checked for disposal.
        /// </summary>
        private GroupListPanel groupListPanel = null;
        /// <summary>
        /// This panel and transferList are built once in the constructor and reused by every
        /// OpenDownloadHistoryTab and OpenQueueTab call.
        /// </summary>
        private DownloadHistoryPanel downloadHistory = null;
        private TransferListPanel transferList = null;
        /// <summary>
        /// The chat, image viewer, auto-download and comment-history fields are created when first
        /// needed and rebuilt whenever the cached instance IsDisposed.
        /// </summary>
        private ChatTab chatTab = null;
        private ImageViewer imageViewer = null;
        private AutoDownloadTab autoDownloadTab = null;
        private CommentHistoryTab commentHistoryTab = null;

        /// <summary>
        /// Private, so Init is the only way to create the object. If building either panel throws,
        /// the error is logged and the field that was not yet assigned stays null.
        /// </summary>
        private AppCommandsWindows()
        {
            try
            {
                downloadHistory = new DownloadHistoryPanel();
                transferList = new TransferListPanel();
            }
            catch (Exception x)
            {
                AppLog.Log(x);
            }
        }

        public static void Init()
        {
            // Both statics are assigned in one expression, so code typed against the base class
            // and code typed against this class share the same cached tabs. Calling Init a second
            // time would replace the object and drop those cached panels.
            AppCommands.Instance = Instance = new AppCommandsWindows();
            // Started here, not with the other services, because its first check runs the
            // actions of the current minute through AppCommands.Instance.
            SchedulerTimer.Instance.Init();
        }

        #region Provider Info Form

        public override void ShowProviderInfo()
        {
            // The form is created on the UI thread, and the caller waits for that step, but the
            // form is shown modeless, so the call returns while the form stays open.
            ThreadUtilWindows.RunInMainThreadWait(delegate { new ProviderInfoForm().Show(); });
        }

        #endregion

        #region Flatrate Info Form

        public override void ShowFlatrateInfo()
        {
            FlatrateInfo.Show();
        }

        public override void ShowFlatrateNotAvailable()
        {
            FlatrateInfo.ShowNotAvailable();
        }

        #endregion

        #region Download Limit Info Form

        public override void ShowDownloadLimitInfo()
        {
            DownloadLimitForm.DoShow();
        }

        #endregion


        #region ShowFilegroupFiles

        /// <summary>
        /// Override of the base command. It discards the isNew flag that ShowThreadFiles reports,
        /// because the base signature returns nothing.
        /// </summary>
        public override void ShowFilegroupFiles(string groupName, Filegroup thread, string title, FilegroupView view)
        {
            bool isNew;
            Instance.ShowThreadFiles(groupName, thread, title, view, out isNew);
        }

        #endregion

        #region ShowAccountInvalidInfo

        public override void ShowAccountInvalidInfo()
        {
            // Modal with no owner window; the using block disposes the form once the dialog
            // closes.
            using (InfoAccountInvalidForm f = new InfoAccountInvalidForm())
            { f.ShowDialog(); }
        }
        #endregion

        #region Check for updates on the server

        public override void RunUpdateCheck()
        {
            UpdateCheck.Instance.Run(UpdateCheckMode.AFTER_LOGIN);
        }

        #endregion

        #region OpenFile

        /// <summary>
        /// Thread-safe entry point. It runs _OpenFile on the UI thread, waits for it, and copies
        /// the result out through the captured success local. Exceptions raised while marshalling
        /// are logged and reported as false.
        /// </summary>
        public override bool OpenFile(string path, bool inExternalApp, List<string> allFiles, List<Article> articles)
        {
            try
            {
                bool success = false;
                ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate
                {
                    success = _OpenFile(path, inExternalApp, allFiles, articles);
                });
                return success;
            }
            catch (Exception x)
            {
                AppLog.Log("Open file", x);
                return false;
            }
        }


        /// <summary>
        /// Sends a path to the first handler that accepts it, in a fixed order: image viewer, .nzb
        /// import, archive, .nfo, par/verify repair, then the dangerous-type prompt, audio player
        /// and shell. The order matters because a file can match more than one test. With
        /// inExternalApp set, every built-in handler is skipped. Returns true when some handler
        /// took the file, and false on a missing file, a declined prompt, an unregistered type or
        /// any exception.
        /// </summary>
        private bool _OpenFile(string path, bool inExternalApp, List<string> allFiles, List<Article> articles)
        {
            try
            {
                string filename = FileNameUtil.GetFilenameWithoutFolder(path);
                string extension = FileNameUtil.GetExtension(path);

                // When an external program was requested but none is registered for the extension,
                // the built-in handlers are tried instead. A null extension leaves the flag as it
                // is.
                if (inExternalApp && extension != null && !WinUtil.IsFileTypeRegistered(extension))
                {
                    inExternalApp = false;
                }

                // A missing file fails before any handler or dialog runs.
                if (!File.Exists(path))
                {
                    return false;
                }
                else if (!inExternalApp && FileNameUtil.IsImageFile(filename))
                {
                    // The viewer window is reused unless it was never created or has been closed.
                    // createMainWindow records a fresh window, which Show alone brings up. An
                    // existing window also needs to be restored and brought forward further down.
                    bool createMainWindow = false;
                    if (imageViewer == null || imageViewer.IsDisposed)
                    {
                        createMainWindow = true;
                        imageViewer = new ImageViewer();
                    }

                    // The viewer instance serves as the lock, so filling its image list, opening
                    // the image and showing the window happen as one step for anyone else who
                    // locks on the same viewer.
                    lock (imageViewer)
                    {
                        // Open image
                        if (articles != null && articles.Count > 0)
                        {
                            // Article context takes priority over a plain file list. With neither,
                            // the viewer holds just this file. Only the allFiles branch sets the
                            // window title to the file name.
                            imageViewer.ImageList.AddArticles(articles);
                            imageViewer.ImageList.SetSelectedFile(path);
                            imageViewer.UpdatePreviousNextEnabled();
                        }
                        else if (allFiles != null && allFiles.Count > 0)
                        {
                            imageViewer.ImageList.AddFiles(allFiles);
                            imageViewer.ImageList.SetSelectedFile(path);
                            imageViewer.UpdatePreviousNextEnabled();
                            imageViewer.Text = filename;
                        }
                        else
                        {
                            imageViewer.ImageList.AddFile(path);
                            imageViewer.UpdatePreviousNextEnabled();
                        }

                        // The image is opened after the list is filled and the selection set, so
                        // previous/next navigation starts from this file.
                        imageViewer.OpenImage(path, null);
                        imageViewer.Show();

                        // A viewer that already existed may be minimised or behind other windows,
                        // so it is restored and raised. A new window is already shown by the Show
                        // call above.
                        if (!createMainWindow)
                        {
                            if (imageViewer.WindowState == FormWindowState.Minimized)
                            {
                                imageViewer.WindowState = FormWindowState.Normal;
                            }
                            imageViewer.BringToFront();
                        }
                    }
                    return true;
                }
                else if (!inExternalApp && filename.ToLower().EndsWith(".nzb"))
                {
                    // openFile could be an .nzb exported from newzbin
                    Instance.ImportNewzbinFile(path);
                    return true;
                }
                else if (PlatformSpecific.Instance.IsRarSupport && !inExternalApp && FileNameUtil.IsArchiveFile(filename))
                {
                    Instance.OpenArchive(path);
                    return true;
                }
                else if (!inExternalApp && ServerNfo.IsNfoFile(path))
                {
                    ServerNfoWindows.OpenNfoFile(path);
                    return true;
                }
                else if (!inExternalApp && (Par2Util.IsParFile(path) || VerifyUtil.IsVerifyFile(path)) &&
                    Par2RepairManager.Instance.Open(path, articles))
                {
                    return true;
                }
                else if (FileNameUtil.IsDangerousType(extension))
                {
                    string message =
                        resources.GetString("exe_file1") + " " +
                        resources.GetString("exe_file2") + "\r\n" +
                        resources.GetString("exe_file3") + " " + filename;
                    string title = resources.GetString("exe_file_title");
                    DialogResult result = MessageBox.Show(ZalraDor.Instance, message, title,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result != DialogResult.Yes)
                    {
                        return false;
                    }
                }

                // Audio goes to the built-in player with allFiles as its playlist context.
                // Everything else is opened by the shell. When no program is registered for the
                // extension, the file-type info is shown instead and false is returned.
                if (!inExternalApp && AudioPlayerUtil.IsAudioFile(path))
                {
                    AudioPlayer.Instance.Play(AudioPlayerObject.FromFile(path, allFiles));
                }
                else if (!WinUtil.IsFileTypeRegistered(extension))
                {
                    FiletypeInfo.ShowFileTypeInfo(extension);
                    return false;
                }
                else
                {
                    WinUtil.OpenFile(path);
                }
                return true;
            }
            catch (Exception x)
            {
                AppLog.Log(x);
                return false;
            }
        }
        #endregion

        #region InstallSetup

        public override void InstallSetup(string setupPath)
        {
            PlatformSpecific.Instance.InstallSetup(setupPath);
        }

        #endregion

        #region Password prompt for RAR archives
        /// <summary>
        /// Anonymous methods cannot use out parameters, so the answer is collected in temporary
        /// locals inside the UI-thread delegate and copied to the out parameter once the wait
        /// returns. allowSubmitPassword is set first because an out parameter must be assigned on
        /// every path.
        /// </summary>
        override public string AskRarArchivePassword(out bool allowSubmitPassword)
        {
            allowSubmitPassword = false;
            string password = null;
            bool tmpAllowSubmitPassword = false;
            ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate
            {
                password = UnRarPasswordForm.AskPassword(out tmpAllowSubmitPassword);
            });
            allowSubmitPassword = tmpAllowSubmitPassword;
            return password;
        }
        #endregion 

        #region OpenNewsgroup
        /// <summary>
        /// Posted to the UI thread without waiting, so the method returns before the tab exists. An
        /// open NewsgroupTab whose GetNewsgroup() compares == to group is selected; otherwise a new
        /// tab is created with the group's icon and a shortening rule for long names. The return
        /// inside the loop exits only the delegate.
        /// </summary>
        public void OpenNewsgroup(Newsgroup group)
        {
            ThreadUtilWindows.RunInMainThreadNoWait(ZalraDor.Instance, delegate
            {
                foreach (XTabControl.Tab tab in ZalraDor.Instance.tabControl.Tabs)
                {
                    if (tab.Content is NewsgroupTab &&
                        ((NewsgroupTab)tab.Content).GetNewsgroup() == group)
                    {
                        ZalraDor.Instance.tabControl.SelectTab(tab);
                        return;
                    }
                }

                NewsgroupTab ngTab = new NewsgroupTab();
                ngTab.Open(group);
                XTabControl.Tab tabGroup = ZalraDor.Instance.tabControl.AddTabAndSelect(group.Name, ngTab);
                tabGroup.Image = Images.Get(NntpUtil.GetNewsgroupIcon(group));
                tabGroup.TextShortenAlgorithm = GroupShortName.ShortenGroupNameInst;
                ZalraDor.Instance.tabControl.Refresh();
            });
        }

        /// <summary>
        /// Empty input does nothing. The name is trimmed and expanded, then looked up in the
        /// subscribed groups, then in all groups. If neither has it, a new Newsgroup carrying only
        /// the name with thumbnails on is opened. Example: " a.b.test " becomes "alt.binaries.test"
        /// before the lookup.
        /// </summary>
        public override void OpenNewsgroup(string groupname)
        {
            if (StringUtil.IsEmpty(groupname)) return;
            groupname = groupname.Trim();
            groupname = ExpandABToAltBinaries(groupname);
            Newsgroup group = NewsgroupList.Subscribed.Find(groupname);
            if (group == null)
            {
                group = NewsgroupList.AllGroups.Find(groupname);
            }
            if (group == null)
            {
                group = new Newsgroup();
                group.Name = groupname;
                group.Thumbnails = true;
            }
            OpenNewsgroup(group);
        }

        /// <summary>
        /// Only the exact lowercase prefix "a.b." is expanded: "a.b.x" becomes "alt.binaries.x",
        /// while "A.B.x" and "alt.b.x" come back unchanged.
        /// </summary>
        private string ExpandABToAltBinaries(string groupname)
        {
            if (groupname != null && groupname.StartsWith("a.b."))
            {
                groupname = "alt.binaries." + groupname.Substring("a.b.".Length);
            }
            return groupname;
        }
        #endregion

        #region Show thread files in tab
        /// <summary>
        /// Runs on the UI thread and waits, then reports the tab through result and _isNew, since
        /// out parameters cannot be used inside the delegate. A tab already showing the same
        /// FilegroupID is selected and refreshed; otherwise a new tab is added and isNew is true.
        /// thread must not be null, because it is read inside the delegate.
        /// </summary>
        public FilegroupTab ShowThreadFiles(string groupName, Filegroup thread, string title, FilegroupView view, out bool isNew)
        {
            bool _isNew = false;

            // Any title that StringUtil.IsEmpty accepts, null included, becomes "", so the tab
            // label is never null.
            if (StringUtil.IsEmpty(title)) title = "";

            FilegroupTab result = null;
            ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate
            {
                // select already open tab if filegroupID is the same. else use messageID
                result = SelectExistingFilegroupTab(thread.FilegroupID);

                if (result == null)
                {
                    FilegroupTab fgTab = new FilegroupTab(groupName, thread, view);
                    XTabControl.Tab tabGroup = ZalraDor.Instance.tabControl.AddTabAndSelect(title, fgTab);
                    tabGroup.Image = Images.Get(NntpUtil.GetThreadIcon(thread, false, true));
                    ZalraDor.Instance.tabControl.Refresh();
                    result = fgTab;
                    _isNew = true;
                }
                else
                {
                    // refresh when new comments are in database (not in another thread)
                    result.Refresh();
                }
            });
            isNew = _isNew;
            return result;
        }


        /// <summary>
        /// Select existing thread in tabbed view. Use filegroupID to test
        /// </summary>
        private FilegroupTab SelectExistingFilegroupTab(long filegroupID)
        {
            // IDs of zero or below never match, so every call for such a filegroup opens a new
            // tab. For example, two calls with FilegroupID 0 give two tabs.
            if (filegroupID <= 0) return null;

            // Tabs are scanned in order. The first FilegroupTab whose filegroup has the same ID is
            // selected and returned; tabs whose Filegroup is null are skipped.
            foreach (XTabControl.Tab tab in ZalraDor.Instance.tabControl.Tabs)
            {
                if (tab.Content is FilegroupTab)
                {
                    FilegroupTab fgTab = (FilegroupTab)tab.Content;
                    Filegroup fg = fgTab.Filegroup;
                    if (fg != null && fg.FilegroupID == filegroupID)
                    {
                        ZalraDor.Instance.tabControl.SelectTab(tab);
                        return fgTab;
                    }
                }
            }
            return null;
        }
        #endregion

        #region Open NZB
        // Open all *.nzb + *.gz from nzb folder
        public void OpenNZB()
        {
            // The dialog object belongs to the main form, so it keeps its settings between calls.
            // The saved NzbFolder is used as the starting directory only when it is non-empty and
            // exists, and any error while reading it is ignored.
            OpenFileDialog od = ZalraDor.Instance.openNZBFile;
            try
            {
                string folder = AppConfig.Instance.GetString("NzbFolder");
                if (StringUtil.IsNotEmpty(folder) && Directory.Exists(folder))
                {
                    od.InitialDirectory = folder;
                }
            }
            catch { }
            DialogResult result = od.ShowDialog(ZalraDor.Instance);
            // On OK the dialog's InitialDirectory is written back under NzbFolder, and every
            // selected file is imported in the order the dialog returns them. Cancelling changes
            // nothing.
            if (result == DialogResult.OK)
            {
                if (StringUtil.IsNotEmpty(od.InitialDirectory))
                {
                    AppConfig.Instance.Set("NzbFolder", od.InitialDirectory);
                }
                foreach (string filename in od.FileNames)
                {
                    Instance.ImportNewzbinFile(filename);
                }
            }
        }
        #endregion

        #region Group List
        //---------------------------------------------------------

        public void OpenGroupListTab()
        {
            if (groupListPanel == null)
            {
                groupListPanel = new GroupListPanel();
            }
            XTabControl.Tab tabGrouplist = ZalraDor.Instance.SelectTabOrCreate(groupListPanel, resources.GetString("tab_newsgroups"), false);
            tabGrouplist.Image = Images.Scroll;
        }
        #endregion

        #region SearchForm
        public SearchForm OpenSearchTab()
        {
            // A new search form is built on every call. Init runs after the tab has been created
            // or selected.
            SearchForm searchForm = new SearchForm();
            XTabControl.Tab tabSearch = ZalraDor.Instance.SelectTabOrCreate(searchForm, resources.GetString("tab_search"), true);
            tabSearch.Image = Images.Search;
            searchForm.Init();
            return searchForm;
        }
        #endregion

        #region Auto Download (The Wizard)
        //---------------------------------------------------------

        public void OpenAutoDownloadTab()
        {
            // Called first so that autoDownloadTab is non-null and not disposed when it is handed
            // to SelectTabOrCreate.
            GetAutoDownloadTab();
            XTabControl.Tab tabDlOptn = ZalraDor.Instance.SelectTabOrCreate(autoDownloadTab, resources.GetString("tab_wizard"), true);
            tabDlOptn.Image = Images.Wizard;
        }

        /// <summary>
        /// Never returns null; a missing or disposed tab is replaced with a new one, which is also
        /// stored in the field.
        /// </summary>
        public AutoDownloadTab GetAutoDownloadTab()
        {
            if (autoDownloadTab == null || autoDownloadTab.IsDisposed)
            {
                autoDownloadTab = new AutoDownloadTab();
            }
            return autoDownloadTab;
        }
        #endregion

        #region Queue
        //---------------------------------------------------------
        public void OpenQueueTab()
        {
            XTabControl.Tab tabQueue = ZalraDor.Instance.SelectTabOrCreate(transferList, resources.GetString("tab_transfer"), false);
            tabQueue.Image = Images.FolderInto;
        }
        #endregion

        #region Files
        public void OpenDownloadHistoryTab()
        {
            XTabControl.Tab tabDh = ZalraDor.Instance.SelectTabOrCreate(downloadHistory, resources.GetString("tab_files"), false);
            tabDh.Image = Images.Folder;
        }
        #endregion

        #region Chat
        public void OpenChatTab()
        {
            if (chatTab == null || chatTab.IsDisposed)
            {
                chatTab = new ChatTab();
            }
            XTabControl.Tab tabChat = ZalraDor.Instance.SelectTabOrCreate(chatTab, resources["tab_chat"], true);
            tabChat.Image = Images.QuestionAnswer;
        }
        #endregion

        #region Start/Pause queue
        //---------------------------------------------------------
        public void TogglePaused()
        {
            // Flips the state read at the time of the call: paused downloads resume, and running
            // ones pause.
            AppEvents.SetPauseDownloads(!AppEvents.IsPaused);
        }
        #endregion

        #region OpenArchive
        //---------------------------------------------------------
        public void OpenArchive(string filename)
        {
            // The default overload also runs the par-file check before extracting.
            OpenArchive(filename, true);
        }

        public void OpenArchive(string filename, bool findParFiles)
        {
            // A split file without a RAR header goes to the join dialog. Everything else,
            // including split names that do carry a RAR header, goes to RAR extraction.
            if (JoinFileUtil.IsSplitFile(filename) &&
                !UnRarUtil.FileHasRarHeader(filename))
            {
                new JoinFilesForm(filename);
            }
            else
            {
                OpenRar(filename, findParFiles);
            }
        }

        /// <summary>
        /// Steps run in order: find the first volume, verify with par files if asked, look the
        /// first volume up again, stop if any part is missing, then start extraction. Each failed
        /// step returns quietly, apart from the missing-parts message. Errors from creating the
        /// extraction form are logged.
        /// </summary>
        private void OpenRar(string filename, bool findParFiles)
        {
            string first_rar_part = UnRarUtil.FindFirstPart(filename);
            if (first_rar_part == null)
            {
                return;
            }

            if (findParFiles)
            {
                if (!CheckRarComplete.VerifyPARFilesForRar(filename))
                {
                    return;
                }
                first_rar_part = UnRarUtil.FindFirstPart(filename);
                if (first_rar_part == null)
                {
                    return;
                }
            }

            // All parts must be present before extraction starts; missing ones are reported and
            // nothing is extracted.
            List<string> missing_files = UnRarUtil.GetMissingParts(filename);
            if (missing_files.Count > 0)
            {
                ShowMissingRarInfo(missing_files);
                return;
            }

            try
            {
                new UnRarForm(first_rar_part);
            }
            catch (Exception x)
            {
                AppLog.Log(x);
            }
        }

        /// <summary>
        /// Lists at most the first ten names, each followed by a newline. For example, with 15
        /// missing parts the message shows ten names and does not mention the other five.
        /// </summary>
        private void ShowMissingRarInfo(List<string> missing_files)
        {
            string files = "";
            foreach (string file in ListUtil.First(10, missing_files))
            {
                files += file + "\n";
            }
            MessageBox.Show(ZalraDor.Instance,
                resources.GetString("rar_incomplete1") + " " +
                resources.GetString("rar_incomplete2") + "\n" +
                resources.GetString("rar_incomplete3") + "\n" + files,
                resources.GetString("rar_incomplete_title"));
        }
        #endregion

        #region Misc commands
        //---------------------------------------------------------

        #region ImportNewzbinFile

        public void ImportNewzbinFile(string path)
        {
            NewzbinUtilWindows.ImportNewzbinFile(path);
        }
        #endregion

        #region OpenZalradorLink

        public void OpenZalradorLink()
        {
            using (OpenZalradorLinkForm form = new OpenZalradorLinkForm())
            { form.ShowDialog(ZalraDor.Instance); }
        }
        #endregion

        #region ShowFAQ & URLs

        public void ShowFAQ()
        {
            WinUtil.OpenURL(Settings.UrlFaq);
        }

        public void DownloadVLCPlayer()
        {
            WinUtil.OpenURL(Settings.UrlVLCPlayer);
        }

        public void DownloadWinAmp()
        {
            WinUtil.OpenURL(Settings.UrlWinAmp);
        }
        #endregion

        #region CopyClipboardGroupLink

        public void CopyClipboardGroupLink(string groupname)
        {
            // "alt.test" puts "news:alt.test" on the clipboard; a null name puts an empty string
            // there.
            string link = (groupname != null) ? "news:" + groupname : "";
            WinUtil.SetClipboard(link);
        }
        #endregion
        #region Bookmarks

        /// <summary>
        /// The bookmark is added to the list only when the dialog returns OK.
        /// </summary>
        public void AddBookmark(Control parent, Bookmark bookmark)
        {
            if (BookmarkAddForm(parent, bookmark, false))
            {
                BookmarkList.Instance.AddBookmark(bookmark);
            }
        }

        /// <summary>
        /// Uses the same dialog in rename mode; the list is updated only when the dialog returns
        /// OK.
        /// </summary>
        public void RenameBookmark(Control parent, Bookmark bookmark)
        {
            if (BookmarkAddForm(parent, bookmark, true))
            {
                BookmarkList.Instance.UpdateBookmark(bookmark);
            }
        }

        /// <returns>True if OK</returns>
        private bool BookmarkAddForm(Control parent, Bookmark bookmark, bool rename)
        {
            if (bookmark == null)
            {
                return false;
            }

            using (BookmarkAddForm form = new BookmarkAddForm(bookmark, rename))
            {
                if (form.ShowDialog(parent) != DialogResult.OK)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps a single manager window: an open one, read from the form's static Instance, is
        /// restored and raised; otherwise a new one is shown.
        /// </summary>
        public void OpenBookmarkManager()
        {
            if (BookmarkManagerForm.Instance != null)
            {
                ToFront(BookmarkManagerForm.Instance);
            }
            else
            {
                BookmarkManagerForm form = new BookmarkManagerForm();
                form.Show();
            }
        }
        #endregion

        #region Watch
        public void OpenWatchConfig()
        {
            OpenWatchConfig(null);
        }

        /// <summary>
        /// Reuses the open config form or creates one. A new form is shown only if it was not
        /// disposed during construction. A given watch is passed on afterwards through BeginInvoke.
        /// </summary>
        public void OpenWatchConfig(Watch watch)
        {
            WatchCfgForm form = WatchCfgForm.Instance;
            if (form != null)
            {
                ToFront(form);
            }
            else
            {
                form = new WatchCfgForm();
                if (!form.IsDisposed)
                {
                    form.Show();
                }
            }

            if (watch != null)
            {
                // BeginInvoke queues NewWatch on the form's thread and returns at once, so the
                // watch is handled after the current message finishes, once the form is up.
                form.BeginInvoke(new NewWatchDlg(form.NewWatch), watch);
            }
        }

        /// <summary>
        /// Delegate type matching the signature of WatchCfgForm.NewWatch, needed because
        /// BeginInvoke takes a Delegate together with its arguments.
        /// </summary>
        private delegate void NewWatchDlg(Watch watch);


        /// <summary>
        /// A form is built only when none exists or the old one is disposed, and the code then
        /// reads WatchResultsForm.Instance, which it expects that construction to set. When a form
        /// already exists, results and onlyNew are not passed to it here. An existing results tab
        /// is only selected. flash applies only when a new tab is added.
        /// </summary>
        public void OpenWatchResults(List<WatchResult> results, bool onlyNew, bool flash)
        {
            if (WatchResultsForm.Instance == null || WatchResultsForm.Instance.IsDisposed)
            {
                new WatchResultsForm(results, onlyNew);
            }

            WatchResultsForm watchResultsForm = WatchResultsForm.Instance;
            if (watchResultsForm.IsDisposed)
            {
                return;
            }

            // Check. Should only be one watch results per application instance.
            foreach (XTabControl.Tab tab in ZalraDor.Instance.tabControl.Tabs)
            {
                if (tab.Content is WatchResultsForm)
                {
                    // activate this tab
                    ZalraDor.Instance.tabControl.SelectTab(tab);
                    return;
                }
            }
            {
                XTabControl.Tab tabNotification = ZalraDor.Instance.tabControl.AddTabAndSelect(resources.GetString("tab_notification"), watchResultsForm);
                tabNotification.Image = Images.Notification;
                ZalraDor.Instance.tabControl.Refresh();
                if (flash)
                {
                    WinUtil.FlashWindow(ZalraDor.Instance, false);
                }
            }
        }
        #endregion

        #region Misc

        /// <summary>
        /// A minimised window is restored before BringToFront, which on its own would leave it
        /// minimised.
        /// </summary>
        private static void ToFront(Form form)
        {
            if (form.WindowState == FormWindowState.Minimized)
            {
                form.WindowState = FormWindowState.Normal;
            }
            form.BringToFront();
        }

        #endregion

        #region PlayVideo
        /// <summary>
        /// A null path is ignored. RAR files open in the built-in video form only when VLC is
        /// installed, and otherwise the VLC info form is shown. Every other file goes to
        /// PlayerWindows.PlayFile.
        /// </summary>
        public void PlayVideo(string path)
        {
            if (path == null) return;

            if (UnRarUtil.IsRarFile(path))
            {
                // video disk images and unrar works well together
                if (PlayerWindows.VLCPlayerInstalled())
                {
                    new VideoForm(path);
                }
                else
                {
                    InfoVLCForm.DoShow();
                }
            }
            else
            {
                PlayerWindows.PlayFile(path);
            }
        }
        #endregion

        #region Manage Group Categories
        public void ManageGroupCategories(NewsgroupList.Category selectCategory)
        {
            GroupCategoriesForm.ShowForm(selectCategory);
        }
        #endregion

        #region Show ActionLog

        public void ShowActionLog()
        {
            // A new log window is created on every call; earlier ones are not reused.
            ActionLogForm f = new ActionLogForm();
            f.Show();
        }

        #endregion

        #region ShowManual & ShowHomepage

        public void OpenManual()
        {
            WinUtil.OpenURL(Settings.UrlManual);
        }

        public void OpenHomepage()
        {
            WinUtil.OpenURL(Settings.UrlHomepage);
        }
        #endregion
        #endregion

        #region Commands supporting the main UI elements
        //--------------------------------------------------
        public void DownloadAllFilesInThreads(List<Filegroup> filegroups)
        {
            // The groups are handled one after another on a single worker thread named
            // "DownloadFiles", with force always false. The list is enumerated on that thread, so
            // the caller must not change it while the thread is running.
            ThreadUtil.StartThread("DownloadFiles", delegate
            {
                bool force = false;
                foreach (Filegroup thread in filegroups)
                {
                    _Download(thread, force);
                }
            });
        }

        /// <summary>
        /// Uses the filegroup's own articles when it has any. Otherwise it fetches the files and
        /// title from the database server by FilegroupID, and does nothing when the ID is zero or
        /// below or nothing comes back. Every exception is swallowed, so one failed group does not
        /// stop the loop in DownloadAllFilesInThreads.
        /// </summary>
        private void _Download(Filegroup thread, bool force)
        {
            try
            {
                string newsgroup = thread.Newsgroup;
                if (thread.Articles != null && thread.Articles.Count > 0)
                {
                    // download from list of articles
                    TaskDownload task = new TaskDownload(newsgroup, thread.MessageID, thread.Title, thread.Articles, force);
                    task.Run();
                }
                else
                {
                    long filegroupId = thread.FilegroupID;
                    if (filegroupId > 0)
                    {
                        // resolve filegroup id
                        Filegroup fg;
                        List<Article> files;
                        // The RPC client is disposed right after the single GetThreadFiles call.
                        // fg is only trusted when the file list is non-empty.
                        using (RpcClient client = new RpcClient(RpcClient.ServerType.NGDATABASE))
                        {
                            files = client.GetThreadFiles(filegroupId, out fg);
                        }

                        if (files != null && files.Count > 0 && fg != null)
                        {
                            TaskDownload task = new TaskDownload(newsgroup, thread.MessageID, fg.Title, files, force);
                            task.Run();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public DownloadHistoryPanel GetDownloadHistoryPanel()
        {
            return downloadHistory;
        }
        #endregion

        #region CheckPlaylistAppInstalled & OpenPlaylist
        /// <summary>
        /// Three outcomes: .pls registered gives useVLC false; no registration but VLC installed
        /// gives useVLC true; neither shows the playlist info form and leaves useVLC false.
        /// </summary>
        public void CheckPlaylistAppInstalled(out bool useVLC)
        {
            useVLC = false;
            if (WinUtil.IsFileTypeRegistered(".pls"))
            {
                // ok, PLS file type is registered
                return;
            }
            if (VLCPlayerUtil.IsVLCInstalled())
            {
                // ok, VLC Player is installed
                useVLC = true;
                return;
            }
            // if ProcStart passes silently, even if no application is registered to take the PLS files, we will get no error message.
            // that's why we do some registry checks here
            InfoPlaylistForm.DoShow();
        }

        public void OpenPlaylist(string path)
        {
            bool useVLC;
            CheckPlaylistAppInstalled(out useVLC);
            // When neither a .pls handler nor VLC exists, the info form has already been shown and
            // the shell open is still attempted.
            if (useVLC)
            {
                PlayerWindows.OpenVLCPlayer(path, FileNameUtil.GetFilenameWithoutFolder(path));
            }
            else
            {
                WinUtil.OpenFile(path);
            }
        }
        #endregion

        #region Search for file, Search in Google
        public void SearchForFile(string filename)
        {
            // The name is wrapped in double quotes, so a.rar is searched as "a.rar", with the
            // "ALL" argument. The main window is brought forward before the link opens.
            string url = ZalraDorLink.NewSearchFileLink("\"" + filename + "\"", "ALL").ToString();
            ZalraDor.Instance.BringToFront();
            ZalradorLinkUtil.OpenLink(ZalraDor.Instance, url, false);
        }

        public void SearchGoogle(string searchText)
        {
            // The text is URL-encoded as UTF-8, and the ie/oe parameters set the input and output
            // encodings to match.
            string url = "http://www.google.com/search?q=" + HttpUtil.UrlEncode(searchText, Encoding.UTF8) +
                "&start=0&ie=utf-8&oe=utf-8";
            WinUtil.OpenURL(url);
        }
        #endregion

        #region Settings and Configuration
        //-------------------------------------
        public void ShowSettings()
        {
            // Defaults to OPTIONS. When the active tab implements IConfigTargetTab, that tab
            // chooses which settings page opens.
            ConfigTarget target = ConfigTarget.OPTIONS;
            // if activetab is settingsform, go to specific settings
            XTabControl.Tab currentTab = ZalraDor.Instance.GetCurrentTab();
            if (currentTab != null && currentTab.Content is IConfigTargetTab)
            {
                target = ((IConfigTargetTab)currentTab.Content).GetConfigTarget();
            }
            ConfigForm.DoShow(target);
        }

        public void ShowSettings(ConfigTarget target)
        {
            ConfigForm.DoShow(target);
        }
        #endregion

        #region Shutdown
        //------------------
        public void Shutdown()
        {
            try
            {
                // Any exception while closing is swallowed, so Shutdown never throws to its
                // caller.
                ZalraDor.Instance.CloseConfirmation = false;
                ZalraDor.Instance.Close();
            }
            catch { }
        }
        #endregion

        #region CheckOpenNewsgroupWizard & OpenNewsgroupWizard
        //------------------------------------
        public bool CheckOpenNewsgroupWizard()
        {
            // do not open newsgroup-wizard automatically if groups are imported
            if (AppConfig.Instance.GetBool("NGWizard.Imported", false))
            {
                return false;
            }

            // do not open newsgroup-wizard automatically if there are already subscribed groups
            if (NewsgroupList.Subscribed.Count > 0)
            {
                return false;
            }

            // only open wizard first time
            if (AppConfig.Instance.GetNewsgroupWizardSeen())
            {
                return false;
            }

            OpenNewsgroupWizard();
            AppConfig.Instance.SetNewsgroupWizardSeen(true);
            AppConfig.Instance.Save();
            return true;
        }
        public void OpenNewsgroupWizard()
        {
            // Modal on the UI thread, and the caller waits until the wizard is closed.
            ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate
            {
                using (NewsgroupWizardForm f = new NewsgroupWizardForm())
                {
                    f.ShowDialog(ZalraDor.Instance);
                }
            });
        }
        #endregion

        #region ShowTrialExpiredInfo
        public void ShowTrialExpiredInfo(bool showInfoDialog)
        {
            // Posted to the UI thread without waiting. OpenGroupListTab runs first because it
            // creates groupListPanel, which the next line dereferences. OpenStartpage may return
            // null, in which case no page is loaded.
            ThreadUtilWindows.RunInMainThreadNoWait(ZalraDor.Instance, delegate
            {
                Instance.OpenGroupListTab();
                ZalraDorInternetPanel internetPanel = groupListPanel.OpenStartpage();
                if (internetPanel != null)
                {
                    internetPanel.OpenDisabledAccountURL();
                }

                if (showInfoDialog)
                {
                    DownloadLimitForm.DoShow();
                }
            });
        }
        #endregion

        #region Check Account Configured
        //---------------------------------------------------------

        public bool CheckAccountConfigured()
        {
            // Returns true only when an account is configured and the trial has not expired. A
            // missing account shows the account wizard modally and checks again.
            // ShowTrialExpiredInfo does not wait, so the second trial check runs before its UI
            // steps have happened.
            if (!AppConfig.Instance.IsAccountConfigured())
            {
                // ask user to configure account
                ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate
                {
                    using (AccountWizardForm f = new AccountWizardForm())
                    {
                        f.ShowDialog(ZalraDor.Instance);
                    }
                });
                // check again
                if (!AppConfig.Instance.IsAccountConfigured())
                {
                    return false;
                }
            }

            // if active account has expired, open Import Subscription URL
            if (ServerPermission.TrialExpired)
            {
                ShowTrialExpiredInfo(true);
                // just be safe, check again (list still shows)
                if (ServerPermission.TrialExpired)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region OpenBuy
        public void OpenBuy()
        {
            // Opens the same start page as an expired trial, but without the download-limit
            // dialog.
            ShowTrialExpiredInfo(false);
        }
        #endregion

        #region AutoDownload (wizard)
        public void CancelDownloadTask(DownloadTask task)
        {
            if (task == null) return;
            // GetAutoDownloadTab creates the tab if needed, so cancellation always reaches a live
            // tab. A null task is ignored.
            AutoDownloadTab tab = GetAutoDownloadTab();
            if (tab != null) tab.CmdCancel(task);
        }
        #endregion

        #region FilegroupPreview
        public void DoFilegroupPreview(long threadID, string newsgroup)
        {
            // Only threadID is passed to the preview.
            new FilegroupPreview(threadID);
        }
        #endregion

        #region Open Comment History
        public void OpenCommentHistory()
        {
            if (commentHistoryTab == null || commentHistoryTab.IsDisposed)
            {
                commentHistoryTab = new CommentHistoryTab();
            }
            XTabControl.Tab tabCommentHistory = ZalraDor.Instance.SelectTabOrCreate(commentHistoryTab, resources.GetString("tab_commenthistory"), true);
            tabCommentHistory.Image = Images.Comments;
        }
        #endregion

        #region Open Errors window
        public void OpenErrorDiagnosis()
        {
            ErrorDiagnosisForm f = new ErrorDiagnosisForm();
            f.Show();
        }
        #endregion

        #region Scheduler
        public void OpenScheduler()
        {
            SchedulerForm.ShowForm();
        }
        #endregion

        #region Upload
        public void ShowAbout()
        {
            using (InfoAboutForm form = new InfoAboutForm())
            { form.ShowDialog(); }
        }

        /// <summary>
        /// Runs on the UI thread and waits. UploadTab's static Instance is reused unless it is null
        /// or disposed.
        /// </summary>
        public void OpenUploadTab()
        {
            ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, delegate
            {
                UploadTab uploadtab = UploadTab.Instance;
                if (uploadtab == null || uploadtab.IsDisposed)
                {
                    uploadtab = new UploadTab();
                }
                XTabControl.Tab tabUpload = ZalraDor.Instance.SelectTabOrCreate(uploadtab, UploadTab.Title, true);
                tabUpload.Image = Images.Upload;
            });
        }

        public void OpenNewUpload(string title, string url)
        {
            UploadUtilWindows.ShowNewUploadForm(null, title, url, false);
        }

        public void OpenEditUpload(Upload upload)
        {
            // The RSS flag is true only for a non-null upload whose IsRSS is set; a null upload
            // opens the form with no prefilled values.
            UploadUtilWindows.ShowNewUploadForm(upload, null, null, upload != null && upload.IsRSS);
        }
        #endregion

        #region ProviderSignup
        public void OpenConfigAccount(string user, string password)
        {
            // Opens the provider-account page with the given user and password filled in.
            ConfigForm.DoShow(ConfigTarget.PROVIDER_ACCOUNT, user, password);
        }
        #endregion

        /// <summary>
        /// Picks the view from the clicked column. "info" on an NFO filegroup opens the NFO, and
        /// "rating" with at least one comment opens the comments. Anything else opens the file
        /// list; for example, "rating" with NumComments 0 gives FILE_LIST. A null filegroup does
        /// nothing.
        /// </summary>
        public void FilegroupList_OnDoubleClick(Control control, Filegroup fg, string column)
        {
            if (fg != null)
            {
                FilegroupView view = FilegroupView.FILE_LIST;
                if (column == "info" && fg != null && fg.IsNfo)
                {
                    view = FilegroupView.NFO;
                }
                else if (column == "rating" && fg != null && fg.NumComments > 0)
                {
                    view = FilegroupView.COMMENTS;
                }
                ZalraDorUtil.OpenFilegroup(control, fg, view);
            }
        }

        #region RunScheduledAction
        //-----------------------------------------------------

        public override void RunSchedulerAction(SchedulerAction action)
        {
            if (action.Action == SchedulerAction.ActionExit)
            {
                ZalraDor.Instance.CloseConfirmation = false;
                ZalraDor.Instance.Close();
            }
            else if (action.Action == SchedulerAction.ActionOff)
            {
                if (ShutdownTimer())
                {
                    ZalraDor.Instance.CloseConfirmation = false;
                    WindowsController.ExitWindows(RestartOptions.PowerOff, false);
                }
            }
            else if (action.Action == SchedulerAction.ActionStandby)
            {
                if (ShutdownTimer())
                {
                    WindowsController.ExitWindows(RestartOptions.Suspend, false);
                }
            }
            else if (action.Action == SchedulerAction.ActionHibernate)
            {
                if (ShutdownTimer())
                {
                    WindowsController.ExitWindows(RestartOptions.Hibernate, false);
                }
            }
        }

        /// <summary>
        /// Returns true only when the countdown dialog closes with Shutdown set. A cancelled
        /// countdown returns false, and an exception is logged and also returns false.
        /// </summary>
        private bool ShutdownTimer()
        {
            try
            {
                using (ShutdownCountDownForm f = new ShutdownCountDownForm())
                { f.ShowDialog(ZalraDor.Instance); if (!f.Shutdown) return false; }
            }
            catch (Exception x)
            {
                AppLog.Log(x);
                return false;
            }
            return true;
        }
        #endregion

        #region UpdateGUI
        public override void UpdateGUI()
        {
            try
            {
                // Invalidate only asks the main window to repaint, and any exception is swallowed,
                // so callers on any thread get no error back.
                ZalraDor.Instance.Invalidate();
            }
            catch { }
        }
        #endregion

        #region ShowConfigForm

        public override void ShowConfigForm(ConfigTarget target)
        {
            ConfigForm.DoShow(target);
        }

        #endregion
    }
}
