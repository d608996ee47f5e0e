/*
 * Runs the context-menu commands of an article list view: opening, downloading, previewing,
 * slideshows, playlists, replies, NZB export and server-side deletion. The base class has no view
 * of its own. Subclasses override GetArticles, GetAllArticles, GetThread, SelectArticles and
 * Refresh to expose the selection, the whole list and the thread. Every command reads those hooks
 * afresh on each call and hands the work to forms, players or tasks queued on TaskManager. Most
 * commands call CheckAccountConfigured first and stop if it fails, but several skip that check
 * when the articles are upload files. NZB export goes from a background thread to a dialog on the
 * main thread and then to a second background thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp.audio;
using NntpApp.nntp.newzbin;
using NntpApp.nntp.server;
using NntpApp.nntp.verify;
using NntpApp.task;
using NntpApp.util;
using System.IO;
using System.Threading;
#nullable enable
namespace NntpApp.nntp
{

	/// <summary>
	/// Base for list views that offer article commands. Its default hooks return empty lists and a
	/// null thread, so on the base class the commands either do nothing or fall back to the
	/// whole-list or group-name paths.
	/// </summary>
	public class ArticleCommands
	{
		/// <summary>
		/// Shared by every instance; DeleteFiles reads the "deleted", "deleted_title",
		/// "delete_failed" and "delete_failed_title" texts from it.
		/// </summary>
		private static XResource resources = new XResource("Article Commands");

        /** @return articles where commands must work on
          */
        public virtual List<Article> GetArticles()
        {
            // Default selection is a new empty list, so commands such as Reply, OpenArticle and
            // DownloadArticles see no articles unless a subclass overrides this.
            return new List<Article>();
        }

        /** @return all articles of listview where select contextmenu was called
          */
        public virtual List<Article> GetAllArticles()
        {
            // Default full list is a new empty list, so slideshow, series, playlist and discussion
            // commands have nothing to work on without an override.
            return new List<Article>();
        }

        /**
         * @return newsgroup of first selected article
         */
        public virtual string GetGroupName()
        {
            // Selected articles are searched first and the whole list second; the first Newsgroup
            // that is not null wins. Only null is skipped here, so an empty string is returned as
            // found, unlike the private GetArticleNewsgroup overload.
            foreach (Article article in GetArticles())
            {
                var res = article.Newsgroup;
                if (res != null)
                {
                    return res;
                }
            }

            foreach (Article article in GetAllArticles())
            {
                var res = article.Newsgroup;
                if (res != null)
                {
                    return res;
                }
            }
            return null;
        }

        /** @return thread where all articles belong to
          */
        public virtual Filegroup GetThread()
        {
            // With the default null thread, DownloadArticle, DownloadArticles, DownloadAllArticles
            // and DownloadWizard do nothing, while MP3Preview and CreatePlaylist fall back to
            // empty subject and message ID strings.
            return null;
        }

        /** select curerent article where command was executed
         */
        public virtual void SelectArticles(List<Article> articles)
        {
        }

        /** resort view, e.g. because of changed downloaded state
          */
        protected virtual void Refresh()
        {
        }

        /** get one article
         */
        public virtual Article? GetArticle()
        {
            List<Article> articles = GetArticles();
            // The first selected article, or null when nothing is selected; the single-article
            // commands all go through this.
            return (articles.Count > 0) ? articles[0] : null;
        }

        private bool NoArticles()
        {
            return GetArticles().Count == 0;
        }

        public bool IsMp3PreviewEnabled()
        {
            var articles = GetArticles();
            // One selected article enables preview only if it is an audio file or the player can
            // stream it. Two or more always enable it, because MP3Preview then opens a playlist.
            // None disables it.
            if (articles.Count == 1)
            {
                Article article = articles[0];
                return AudioPlayerUtil.IsAudioFile(article) || Player.CanStreamArticle(article);
            }
            else if (articles.Count > 1)
            {
                return true;
            }
            return false;
        }

        public bool IsAutoDowloadEnabled()
        {
            var articles = GetArticles();
            // Enabled only for exactly one selected article, and only if that article is a PAR or
            // PAR2 file.
            if (articles.Count != 1)
            {
                return false;
            }
            var articleFirst = articles[0];
            return VerifyUtil.IsParOrPar2Article(articleFirst);
        }

        public bool IsCreateNzbEnabled()
        {
            // Needs at least one selected article as well as the server's permission to create NZB
            // files.
            return (GetArticles().Count >= 1)
                && ServerPermission.CreateNzbAllowed;
        }

        public bool IsSlideshowEnabled()
        {
            // One possible image anywhere in the selection is enough to enable the command.
            foreach (Article article in GetArticles())
            {
                if (NntpUtil.IsMaybeImageMessage(article))
                {
                    return true;
                }
            }
            return false;
        }

        public void Slideshow()
        {
            if (!AppCommandsWindows.Instance.CheckAccountConfigured())
            {
                return;
            }

            var articles = GetArticles();
            // Two or more selected articles start the slideshow on the selection alone. With zero
            // or one selected it runs over every article in the list, so a single selected image
            // still gives a slideshow of the whole list.
            if (articles.Count >= 2)
            {
                SlideshowSelected();
            }
            else
            {
                SlideshowAll();
            }
        }

        public void SlideshowAll()
        {
            Slideshow(GetAllArticles());
        }

        public void SlideshowSelected()
        {
            Slideshow(GetArticles());
        }

        private void Slideshow(List<Article> articles)
        {
            // An empty list opens no viewer at all.
            if (articles.Count == 0)
            {
                return;
            }

            ImageViewer viewer = new ImageViewer();
            // The group name is set on the image list before the articles are added.
            viewer.ImageList.Newsgroup = GetGroupName();
            viewer.ImageList.AddArticles(articles);
            viewer.StartSlideshow();
        }

        public bool CanSelectSeries()
        {
            Article? article = GetArticle();
            if (article == null)
            {
                return false;
            }
            // A new SeriesFinder is built on every query, so enabling the menu item runs a full
            // search over all articles each time.
            SeriesFinder finder = new SeriesFinder();
            return finder.Find(GetAllArticles(), article, true);
        }

        public void SelectSeries()
        {
            SelectSeries(true);
        }

        public void SelectSeries(bool showMissingInfo)
        {
            Article? article = GetArticle();
            if (article == null)
            {
                return;
            }

            SeriesFinder finder = new SeriesFinder();
            // On success the result is read from the finder's FoundArticles and MissingInfo
            // properties, which Find fills in.
            bool res = finder.Find(GetAllArticles(), article, false);
            if (!res)
            {
                return;
            }

            List<Article> found = finder.FoundArticles;
            SelectArticles(found);
            // The missing-parts form is shown only when the caller asks for it and the finder
            // reported gaps.
            if (showMissingInfo && (finder.MissingInfo.Count > 0))
            {
                SeriesMissingForm form = new SeriesMissingForm(finder.MissingInfo);
                form.Show();
            }
        }

        public void MP3Preview()
        {
            List<Article> articles = GetArticles();

            // The account check is skipped only when NntpUtil.OnlyUploadArticles holds for the
            // whole selection.
            if (!NntpUtil.OnlyUploadArticles(articles))
            {
                if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                {
                    return;
                }
            }

            if (articles.Count == 1)
            {
                Article articleFirst = articles[0];

                string subject = "";
                string messageID = "";
                // Subject and message ID stay empty strings when the view has no thread; they are
                // passed along to the stream player.
                Filegroup thread = GetThread();
                if (thread != null)
                {
                    subject = thread.Title;
                    messageID = thread.MessageID;
                }

                string newsgroup = GetArticleNewsgroup(articleFirst);

                // Audio files go to the internal AudioPlayer, which also gets the whole list.
                // Other files are streamed, and if streaming fails while the VLC info form is
                // marked as ignored, the selection is opened as a playlist instead.
                if (AudioPlayerUtil.IsAudioFile(articleFirst))
                {
                    AudioPlayer.Instance.Play(AudioPlayerObject.FromArticle(articleFirst, GetAllArticles()));
                    return;
                }
                bool res = PlayerWindows.PlayStream(articleFirst, newsgroup, subject, messageID, null);
                if (!res && InfoVLCForm.IsIgnored())
                {
                    OpenPlaylist();
                }
            }
            else if (articles.Count > 1)
            {
                OpenPlaylist();
            }
        }

        public void CancelDownload()
        {
            var articles = GetArticles();
            // A set, so each message ID is looked up once even if several selected articles share
            // it.
            Set<string> articleIDs = new Set<string>();
            foreach (Article article in articles)
            {
                articleIDs.Add(article.MessageID);
            }

            List<Task> tasks = TaskDownloadScheduler.Instance.FindAllTasksByMessageIDs(articleIDs);
            foreach (Task task in tasks)
            {
                // Each matching task is marked canceled while its lock is held.
                lock(task) // wait for task to finish
                {
                    task.Canceled = true;
                }
            }

            // Only articles still in the DOWNLOADING_FILES state are reset to NOT_DOWNLOADED;
            // articles in any other state keep it.
            foreach (Article article in articles)
            {
                var state = article.GetState();
                if (state == ViewState.DOWNLOADING_FILES)
                {
                    article.SetState(ViewState.NOT_DOWNLOADED);
                }
            }
        }

        public void OpenOrDownload(Article article)
        {
            var articles = GetArticles();
            // With exactly one article selected, the article passed in is opened rather than the
            // selected one. In every other case, including an empty selection, the selection goes
            // to DownloadArticles, which finds nothing to do when the selection is empty.
            if (articles.Count == 1)
            {
                OpenArticle(article);
            }
            else
            {
                DownloadArticles(false);
            }
        }

        public void OpenOrDownload()
        {
            var articles = GetArticles();
            // Unlike the overload above, an empty selection does nothing here.
            if (articles.Count == 1)
            {
                OpenArticle();
            }
            else if (articles.Count > 1)
            {
                DownloadArticles(false);
            }
        }

        public void OpenArticle()
        {
            OpenArticle(GetArticle());
        }

        public void OpenArticle(Article? article)
        {
            if (article == null)
            {
                return;
            }

            // A file already on disk is opened before the account check, so opening it never needs
            // a configured account.
            if (OpenFile(article))
            {
                return;
            }

            if (!article.IsUploadFile)
            {
                if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                {
                    return;
                }
            }

            // Audio articles play in the internal player instead of being downloaded by a task.
            if (AudioPlayerUtil.IsAudioFile(article))
            {
                AudioPlayer.Instance.Play(AudioPlayerObject.FromArticle(article, GetAllArticles()));
                return;
            }

            // Everything else is queued as a download-and-open task for the group and thread of
            // this view.
            TaskDownloadOpen task = new TaskDownloadOpen(GetGroupName(),
                GetThread(), article);
            TaskManager.Instance.AddTask(task);
        }

        /// <summary>
        /// Same order of steps as OpenArticle, but with no audio branch, and the task is told not
        /// to use the flatrate.
        /// </summary>
        public void OpenArticleNoFlatrate(Article? article)
        {
            if (article == null)
            {
                return;
            }

            if (OpenFile(article))
            {
                return;
            }

            if (!article.IsUploadFile)
            {
                if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                {
                    return;
                }
            }

            TaskDownloadOpen task = new TaskDownloadOpen(GetGroupName(), GetThread(), article);
            task.UseFlatrate = false;
            TaskManager.Instance.AddTask(task);
        }

        /**
         * Opens downloaded file for article, if it exists
         * @returns true, if file has been opened
         */
        private bool OpenFile(Article article)
        {
            // Any exception, for example while checking the path or opening the file, turns into
            // false, so the caller falls through to downloading the article.
            try
            {
                if (!article.IsDownloaded)
                {
                    return false;
                }

                var downloadFile = article.DownloadFile;
                if (downloadFile == null)
                {
                    return false;
                }

                if (!File.Exists(downloadFile))
                {
                    return false;
                }

                List<string>? downloadedFiles = null;
                // For images the paths of all downloaded files in the list are passed on as well;
                // for other files the list stays null.
                if (FileNameUtil.IsImageFile(downloadFile))
                {
                    downloadedFiles = GetAllDownloadedFiles();
                }

                AppCommands.Instance.OpenFile(downloadFile, false, downloadedFiles, GetAllArticles());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Collects every download path that is not null, whether or not the file still exists on
        /// disk.
        /// </summary>
        private List<string> GetAllDownloadedFiles()
        {
            List<string> files = new List<string>();
            foreach (Article article in GetAllArticles())
            {
                var file = article.DownloadFile;
                if (file != null)
                {
                    files.Add(file);
                }
            }
            return files;
        }

        public void GoogleSearch()
        {
            Article? article = GetArticle();
            if (article != null)
            {
                // The search form opens with keywords taken from the first selected article's
                // subject; nothing happens when no article is selected.
                string search = SubjectToKeywords.Convert(article.Subject);
                GoogleSearchForm form = new GoogleSearchForm(search);
                form.Show();
            }
        }

        public void Reply()
        {
            if (!AppCommandsWindows.Instance.CheckAccountConfigured())
            {
                return;
            }

            // Subject and References both come from the first selected article and stay null when
            // nothing is selected.
            string? subject = null;
            var articles = GetArticles();
            if (articles.Count > 0)
            {
                subject = articles[0].Subject;
            }
            if (subject != null)
            {
                // The prefix test ignores case. "Re: Foo" is kept as it is, while "Foo" becomes
                // "re: Foo".
                if (!subject.ToLower().StartsWith("re:"))
                {
                    subject = "re: " + subject;
                }
            }
            string? references = null;
            if (articles.Count > 0)
            {
                references = articles[0].MessageID;
            }
            WriteMessageForm form = new WriteMessageForm(GetGroupName(), subject, references);
            form.Show();
        }

        /// <summary>
        /// pathPlaylist is both input and output. OpenPlaylist passes null and SavePlaylist passes
        /// the file the user chose; either way it is replaced by the path
        /// ArticleDragAndDrop.CreatePlaylist returns. Errors are reported through AppEvents.Error
        /// and give false.
        /// </summary>
        private bool CreatePlaylist(ref string pathPlaylist)
        {
            List<Article> articles = GetArticles();

            if (articles.Count == 0)
            {
                return false;
            }

            try
            {
                string subject = "";
                string messageID = "";
                Filegroup thread = GetThread();
                if (thread != null)
                {
                    subject = thread.Title;
                    messageID = thread.MessageID;
                }
                pathPlaylist = ArticleDragAndDrop.CreatePlaylist(articles, GetGroupName(),
                    subject, messageID, pathPlaylist);
                return true;
            }
            catch (Exception e)
            {
                AppEvents.Error(e);
                return false;
            }
        }

        public void OpenPlaylist()
        {
            if (!AppCommandsWindows.Instance.CheckAccountConfigured())
            {
                return;
            }

            // Starts as null and is filled in by CreatePlaylist; the player opens only if the
            // playlist was created.
            string pathPlaylist = null;
            if (!CreatePlaylist(ref pathPlaylist))
            {
                return;
            }

            AppCommandsWindows.Instance.OpenPlaylist(pathPlaylist);
        }

        public void SavePlaylist()
        {
            if (!AppCommandsWindows.Instance.CheckAccountConfigured())
            {
                return;
            }

            // The save dialog belongs to the main window and is reused; it opens in the download
            // folder configured for this group.
            var dialog = ZalraDor.Instance.savePlaylist;
            dialog.InitialDirectory = AppConfig.Instance.GetDownloadFolder(GetGroupName());
            DialogResult res = dialog.ShowDialog(ZalraDor.Instance);
            if (res != DialogResult.OK)
            {
                return;
            }
            string pathPlaylist = dialog.FileName;
            // The result is not checked, because CreatePlaylist already reports its own errors.
            CreatePlaylist(ref pathPlaylist);
        }

        public void ShowDiscussion()
        {
            if (!AppCommandsWindows.Instance.CheckAccountConfigured())
            {
                return;
            }

            // The discussion task works on every article in the list, and it is queued only if
            // there are text messages to show.
            TaskViewDiscussion task = new TaskViewDiscussion(GetGroupName(), GetAllArticles());
            if (task.ExistTextMessages())
            {
                TaskManager.Instance.AddTask(task);
            }
        }

        public void DownloadArticle(Article? article)
        {
            // Articles that NntpUtil.CanDownload rejects are skipped before the account check.
            if ((article == null) || !NntpUtil.CanDownload(article))
            {
                return;
            }

            if (!article.IsUploadFile)
            {
                if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                {
                    return;
                }
            }

            // The download is started only when the view has a thread, because the task needs the
            // thread's message ID and title.
            Filegroup? thread = GetThread();
            if (thread != null)
            {
                TaskDownload task = new TaskDownload(GetGroupName(), thread.MessageID,
                    thread.Title, article);
                task.Start();
            }
        }

        public void DownloadArticles(bool force)
        {
            List<Article> articlesToDownload = new List<Article>();
            foreach (Article article in GetArticles())
            {
                // With force set, articles that CanDownload rejects are downloaded as well.
                if (force || NntpUtil.CanDownload(article))
                {
                    articlesToDownload.Add(article);
                }
            }
            // The account check runs only if something is left to download, and it is skipped when
            // only upload articles remain.
            if (articlesToDownload.Count > 0)
            {
                if (!NntpUtil.OnlyUploadArticles(articlesToDownload))
                {
                    if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                    {
                        return;
                    }
                }

                // Articles are sorted into transfer-queue order before being handed to the task.
                articlesToDownload.Sort(new Article.SortTransferQueue());
                Filegroup? thread = GetThread();
                if (thread != null)
                {
                    TaskDownload task = new TaskDownload(GetGroupName(),
                       thread.MessageID, thread.Title, articlesToDownload, force);
                    task.Run();
                }
            }
        }

        public void DownloadArticlesAskIncompletes()
        {
            DownloadArticles(false);
        }

        private bool ContainsIncompletes(List<Article> articles)
        {
            foreach (Article article in articles)
            {
                if (!article.IsComplete())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing for an empty selection. The helper object starts its own thread in its
        /// constructor, so no reference to it is kept here.
        /// </summary>
        public void CreateNZBFile()
        {
            List<Article> articles = GetArticles();
            if (articles.Count == 0)
            {
                return;
            }
            new CreateNZBFileThread(articles, GetThread(), GetGroupName());
        }

        /// <summary>
        /// Runs NZB export in three steps: Fetch on a background thread, AskSave on the main
        /// thread, then CreateFile on a second background thread. fileList and path are written by
        /// AskSave and read by CreateFile, which is safe only because the CreateFile thread is
        /// started at the end of AskSave.
        /// </summary>
        private class CreateNZBFileThread
        {
            List<Article> articles;
            Filegroup? thread;
            string? newsgroup;
            List<NewzbinFile.NFile> fileList;
            string path;

            public CreateNZBFileThread(List<Article> articles, Filegroup? thread, string? newsgroup)
            {
                this.articles = articles;
                this.thread = thread;
                this.newsgroup = newsgroup;
                // All fields are set before the thread starts, so Fetch sees them.
                ThreadUtil.StartThread("CreateNZB", new ThreadStart(Fetch));
            }

            private void Fetch()
            {
                try
                {
                    // The busy flag is cleared in the finally block even if prefetching the
                    // message IDs fails.
                    WinUtil.SetBusy(true);
                    try
                    {
                        Program.SetLanguage();
                        Article.PrefetchMessageIDs(articles);
                    }
                    finally
                    {
                        WinUtil.SetBusy(false);
                    }
                    // The save dialog must run on the UI thread, so this background thread waits
                    // for AskSave there. Exceptions from either step are logged and nothing else
                    // happens.
                    ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance,
                        delegate { AskSave(); });
                }
                catch (Exception e)
                {
                    AppLog.Log(e);
                }
            }

            private void AskSave()
            {
                fileList = new List<NewzbinFile.NFile>();
                foreach (Article article in articles)
                {
                    // An article with no newsgroup of its own takes the group name captured when
                    // the export began.
                    string group = article.Newsgroup;
                    if (StringUtil.IsEmpty(group))
                    {
                        group = newsgroup;
                    }
                    fileList.Add(NewzbinUtil.Convert(article, group));
                }

                SaveFileDialog dialog = ZalraDor.Instance.saveNzb;
                string folder = FileNameUtil.GetFolder(dialog.FileName);
                if (StringUtil.IsEmpty(folder))
                {
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                // The suggested name is the cleaned thread title (or first article subject when
                // there is no thread) cut to 50 characters, with ".nzb" added. It is saved in the
                // folder used last time, or in the Personal folder when there is none.
                string title = (thread != null) ? thread.Title : articles[0].Subject;
                // A 72-character cleaned title keeps its first 50 characters, giving a
                // 54-character file name once ".nzb" is added.
                string filename = StringUtil.Left(FileNameUtil.FixDownloadFilename(title), 50);
                string pathSuggest = Path.Combine(folder, filename + ".nzb");
                dialog.FileName = pathSuggest;
                if (dialog.ShowDialog(ZalraDor.Instance) != DialogResult.OK)
                {
                    // If the user cancels, nothing is written and the converted file list is
                    // dropped.
                    return;
                }
                path = dialog.FileName;
                ThreadUtil.StartThread("SaveNZB", new ThreadStart(CreateFile));
            }

            private void CreateFile()
            {
                // Each new background thread calls SetLanguage before doing any work, as Fetch
                // also does.
                Program.SetLanguage();
                WinUtil.SetBusy(true);
                try
                {
                    // Any existing file at the chosen path is deleted first, then the list is
                    // exported. Failures are logged, and the busy flag is cleared in every case.
                    FileUtil.Delete(path);
                    NewzbinFileCreate createFile = new NewzbinFileCreate();
                    createFile.Export(fileList, path);
                }
                catch (Exception e)
                {
                    AppLog.Log(e);
                }
                finally
                {
                    WinUtil.SetBusy(false);
                }
            }
        }

        public void ViewSource()
        {
            Article? article = GetArticle();
            if (article == null)
            {
                return;
            }
            // Full source view, with no account check; the header view below passes true and does
            // check the account.
            Task task = new TaskViewSource(GetGroupName(), article, false);
            TaskManager.Instance.AddTask(task);
        }

        public void ViewHeader()
        {
            Article? article = GetArticle();
            if (article == null)
            {
                return;
            }

            // Checked only for articles that are not upload files.
            if (!article.IsUploadFile)
            {
                if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                {
                    return;
                }
            }

            Task task = new TaskViewSource(GetGroupName(), article, true);
            TaskManager.Instance.AddTask(task);
        }

        public void SelectAll()
        {
            SelectAll(true);
        }

        public void SelectAll(bool toggle)
        {
            var selectedArticles = GetArticles();
            var allArticles = GetAllArticles();
            // Only the counts are compared, not the articles themselves. With 5 of 5 selected and
            // toggle set, the selection is cleared; without toggle all 5 are selected again.
            if (selectedArticles.Count == allArticles.Count)
            {
                if (toggle)
                {
                    SelectNone();
                    return;
                }
            }
            SelectArticles(allArticles);
        }

        public void SelectNone()
        {
            SelectArticles(new List<Article>());
        }

        public void DownloadAllArticles()
        {
            List<Article> articlesToDownload = new List<Article>();
            // Works on the whole list rather than the selection, with no account check, no sorting
            // and no forced downloads.
            foreach (Article article in GetAllArticles())
            {
                if (NntpUtil.CanDownload(article))
                {
                    articlesToDownload.Add(article);
                }
            }
            if (articlesToDownload.Count > 0)
            {
                Filegroup? thread = GetThread();
                if (thread != null)
                {
                    TaskDownload task = new TaskDownload(GetGroupName(),
                        thread.MessageID, thread.Title, articlesToDownload, false);
                    task.Run();
                }
            }
        }

        public string? GetArticleNewsgroup()
        {
            Article? article = GetArticle();
            if (article == null)
            {
                return null;
            }

            // Only null counts as missing here; the private overload below also treats an empty
            // name as missing.
            var newsgroup = article.Newsgroup;
            if (newsgroup != null)
            {
                return newsgroup;
            }

            return GetGroupName();
        }

        public List<ServerArticle> DeleteFiles()
        {
            List<ServerArticle> articles = new List<ServerArticle>();
            List<long> fileIDs = new List<long>();
            // Only ServerArticle instances can be deleted; any other kind of article in the
            // selection is ignored.
            foreach (Article article in GetArticles())
            {
                ServerArticle? serverArticle = article as ServerArticle;
                if (serverArticle != null)
                {
                    articles.Add(serverArticle);
                    fileIDs.Add(serverArticle.FileID);
                }
            }
            if (fileIDs.Count == 0)
            {
                return new List<ServerArticle>();
            }
            try
            {
                // IDs go to the admin server in batches made by ListUtil.Split with size 100, each
                // batch on its own RpcClient, and each batch is marked deleted locally once its
                // call returns. If a later batch throws, earlier batches are already deleted and
                // marked, yet the method shows the failure message and returns an empty list.
                foreach (List<long> listFileIDs in ListUtil.Split(fileIDs, 100))
                {
                    using (RpcClient client = new RpcClient(RpcClient.ServerType.ADMIN))
                    {
                        client.DeleteFiles(listFileIDs);
                    }
                    foreach (long fileID in listFileIDs)
                    {
                        AdminDeleteFileStatus.Instance.SetFileDeleted(fileID);
                    }
                }
                // The message shows the total number of file IDs sent.
                MessageBox.Show(ZalraDor.Instance, resources["deleted", fileIDs.Count],
                    resources["deleted_title"]);
                return articles;
            }
            catch (Exception e)
            {
                MessageBox.Show(ZalraDor.Instance, resources.GetString("delete_failed") + "\n" + e.Message,
                    resources.GetString("delete_failed_title"));
                return new List<ServerArticle>();
            }
        }

        public void CopyFileLink()
        {
            ZalradorLinkUtil.CopyFileLink(GetArticles());
        }

        public void CopyThreadLink()
        {
            ZalradorLinkUtil.CopyThreadLink(GetThread());
        }

        public void OpenNewsgroup()
        {
            // Uses the private overload, so an empty article newsgroup falls back to the view's
            // group name.
            string? newsgroup = GetArticleNewsgroup(GetArticle());
            if (newsgroup != null)
            {
                AppCommandsWindows.Instance.OpenNewsgroup(newsgroup);
            }
        }

        public void OpenThread()
        {
            OpenFilegroup(FilegroupView.ARTICLES);
        }

        public void OpenFilegroup(FilegroupView view)
        {
            // Only server articles with a positive ThreadID can open a thread. The Filegroup is
            // built from that ID alone: ThreadID 42 gives MessageID "42", FilegroupID 42 and an
            // empty title.
            ServerArticle? article = GetArticle() as ServerArticle;
            if ((article == null) || (article.ThreadID <= 0))
            {
                return;
            }
            Filegroup thread = new Filegroup();
            thread.Title = "";
            thread.MessageID = article.ThreadID.ToString();
            thread.Newsgroup = GetArticleNewsgroup(article);
            thread.FilegroupID = article.ThreadID;
            ZalraDorUtil.OpenFilegroup(ZalraDor.Instance, thread, view);
        }

        /// <summary>
        /// Returns the article's newsgroup if it is not empty, otherwise the view's group name if
        /// that is not empty, and null in every other case, never an empty string.
        /// </summary>
        private string? GetArticleNewsgroup(Article? article)
        {
            if (article == null)
            {
                return null;
            }

            string? newsgroup = article.Newsgroup;
            if (StringUtil.IsNotEmpty(newsgroup))
            {
                return newsgroup;
            }

            newsgroup = GetGroupName();
            if (StringUtil.IsNotEmpty(newsgroup))
            {
                return newsgroup;
            }

            return null;
        }

        public void OpenThumbnailThread()
        {
            OpenFilegroup(FilegroupView.THUMBNAIL_ARTICLES);
        }

        public void FindParFiles()
        {
            // A null query means no search is possible, and nothing opens. Otherwise a file search
            // over "ALL" is opened with the query.
            string? query = ArticleCommandsUtil.GetFindParFilesQuery(
                GetArticle(), GetAllArticles());
            if (query != null)
            {
                ZalradorLinkUtil.OpenLink(ZalraDor.Instance,
                    ZalraDorLink.NewSearchFileLink(query, "ALL").ToString(),
                    false);
            }
        }

        public void DownloadWizard()
        {
            Filegroup? thread = GetThread();
            if (thread != null)
            {
                // Threads flagged as uploads open the wizard without the account check.
                if (!thread.FlagUpload)
                {
                    if (!AppCommandsWindows.Instance.CheckAccountConfigured())
                    {
                        return;
                    }
                }

                ZalraDorUtil.OpenFilegroup(ZalraDor.Instance, thread, FilegroupView.WIZARD);
            }
        }
    }
}
