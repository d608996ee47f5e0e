/*
 * Runs auto-download setup on its own background thread, which every constructor starts at once.
 * In article mode, it downloads one par or par2 article and registers it with AutoDownloadManager
 * as a task. In thread mode, it fetches a thread's articles, either given or by RPC. It downloads
 * the par and par2 files within a size budget and registers one task per distinct file hash, with
 * par2 tried before par. When one thread yields no task, it follows the FailedStartAction: a
 * notice dialog, opening the thread, or a plain queued download. UI work is always marshalled back
 * to the main thread.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.task;
using NntpApp.nntp.verify;
using NntpApp.par;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp.codec;

namespace NntpApp.nntp.autodl {
    public class AutoDownloadLoader {
        /// <summary>
        /// Mode flags set by the constructors; Run checks loadArticle before loadThread.
        /// </summary>
        bool loadThread;
        /// <summary>
        /// A thread passed in by the caller. When it already has articles, GetThreadArticles uses
        /// them and makes no RPC call.
        /// </summary>
        Filegroup thread;
        long threadID;
        /// <summary>
        /// Set only by the batch constructor; when not null, LoadThread works on every ID and skips
        /// the failure handling.
        /// </summary>
        long[] threadIDs;
        FailedStartAction failedStartAction;

        bool loadArticle;
        string newsgroup;
        string threadName;
        Article article;

        /// <summary>
        /// Each constructor sets its fields before StartThread, because Run reads them on the new
        /// thread; the caller does not wait for the result.
        /// </summary>
        public AutoDownloadLoader(string newsgroup, string threadName, Article article) {
            this.loadArticle = true;
            this.newsgroup = newsgroup;
            this.threadName = threadName;
            this.article = article;
            StartThread();
        }

        public AutoDownloadLoader(long threadID, FailedStartAction failedStartAction) {
            this.loadThread = true;
            this.threadID = threadID;
            this.thread = null;
            this.failedStartAction = failedStartAction;
            StartThread();
        }

        public AutoDownloadLoader(long[] threadIDs, FailedStartAction failedStartAction) {
            this.loadThread = true;
            this.threadIDs = threadIDs;
            this.thread = null;
            this.failedStartAction = failedStartAction;
            StartThread();
        }

        public AutoDownloadLoader(Filegroup thread, FailedStartAction failedStartAction) {
            this.loadThread = true;
            this.threadID = thread.FilegroupID;
            this.thread = thread;
            this.failedStartAction = failedStartAction;
            StartThread();
        }

        void StartThread() {
            ThreadUtil.StartThread("AutoDownloadLoader", new ThreadStart(this.Run));
        }

        /// <summary>
        /// Any exception is swallowed, and the finally block always clears the busy state that was
        /// set at the start.
        /// </summary>
        void Run() {
            try {
                Program.SetLanguage();
                WinUtil.SetBusy(true);

                if (this.loadArticle) {
                    this.LoadArticle();
                } else if (this.loadThread) {
                    this.LoadThread();
                }
            } catch (Exception) {
            } finally {
                WinUtil.SetBusy(false);
            }
        }

        /// <summary>
        /// The task is added only if the file really exists on disk after DoDownload. A plain
        /// Article, unlike a ServerArticle, is registered with thread ID 0.
        /// </summary>
        void LoadArticle() {
            this.DoDownload(article, newsgroup);
            string parFile = article.DownloadFile;
            if (!FileUtil.ExistsFile(parFile))
                return;

            long threadID = 0;
            if (this.article is ServerArticle)
                threadID = ((ServerArticle)this.article).ThreadID;
            bool isUploadFile = article.IsUploadFile;

            bool start = AutoDownloadManager.Instance.AddTask(parFile, threadID, GetTaskName(this.threadName, parFile), isUploadFile);
            if (start)
                OpenTab();
        }

        static void OpenTab() {
            ThreadUtilWindows.RunInMainThreadWait(delegate {
                AppCommandsWindows.Instance.OpenAutoDownloadTab();
            });
        }

        /// <summary>
        /// Errors are swallowed here, so callers decide success by checking afterwards whether
        /// article.DownloadFile exists.
        /// </summary>
        void DoDownload(Article article, string newsgroup) {
            try {
                if (FileUtil.ExistsFile(article.DownloadFile))
                    return;
                // erst mal den content-type checken
                ArticleDecoder decoder = new ArticleDecoder();
                // normalerweise wird der Filegroup-Key aus der Datenbank mitgeliefert, sonst brauchen wir hier nen Hack
                if (StringUtil.IsNotEmpty(article.Newsgroup))
                    newsgroup = article.Newsgroup;
                // With no newsgroup from either the article or the caller, there is nowhere to
                // fetch from, so nothing is downloaded.
                if (StringUtil.IsEmpty(newsgroup))
                    return;
                // The first decode has no save path and is only used to learn whether the article
                // holds a file and what its name is. The second decode writes it to the path built
                // from that name.
                decoder.Decode(newsgroup, article, NntpClient.Priority.Low, null);
                if (!decoder.IsFile)
                    return;

                string savePath = NntpUtil.GetDownloadPath(article, newsgroup, decoder.FileName, threadName); 
                decoder.Decode(newsgroup, article, NntpClient.Priority.Low, savePath);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// In batch mode the tab is opened before any work is done, and the method returns whatever
        /// the results are. Only the single-ID path reaches the failure handling below.
        /// </summary>
        void LoadThread() {
            if (this.threadIDs != null) {
                OpenTab();
                foreach (long threadID in this.threadIDs) {
                    LoadThread(threadID);
                }
                return;
            } else {
                bool start = LoadThread(this.threadID);
                if (start) {
                    OpenTab();
                    return;
                }
            }

            // AutoDownload am Analyse geplatzt
            // FailMode Dialog
            if (this.failedStartAction == FailedStartAction.AutoDownload_Dialog || this.failedStartAction == FailedStartAction.ForceDownload_Dialog) {
                // Shows the notice on the UI thread through Invoke, unless the user has chosen to
                // ignore it.
                if (!InfoNoParForm.IsIgnored())
                    ZalraDor.Instance.Invoke(new ThreadStart(InfoNoParForm.DoShow));
            }

            if (this.failedStartAction == FailedStartAction.ForceDownload_Dialog && this.thread != null)
                ZalraDorUtil.OpenFilegroup(ZalraDor.Instance, this.thread, false, false);

            // This needs a non-empty newsgroup, which is set only once the analysis gets past the
            // article check in LoadThread(long). It also needs a preloaded thread that has
            // articles.
            if (this.failedStartAction == FailedStartAction.ForceDownload_NoDialog && StringUtil.IsNotEmpty(this.newsgroup) && this.thread != null && this.thread.Articles != null && this.thread.Articles.Count > 0) {
                ZalraDor.Instance.Invoke(new StartDownloadDlg(this.DoStartDownload), new object[] { this.newsgroup, this.thread.MessageID, this.thread.Title, this.thread.Articles, false });
            }
        }

        /// <summary>
        /// The object[] passed to Invoke must match these parameters in order and type.
        /// </summary>
        delegate void StartDownloadDlg(string newsgroup, string threadID, string threadtitle, List<Article> articles, bool force);

        /// <summary>
        /// Runs on the UI thread through Invoke; a failure is reported through AppEvents.Error
        /// instead of being thrown to the loader thread.
        /// </summary>
        void DoStartDownload(string newsgroup, string threadID, string threadtitle, List<Article> articles, bool force) {
            try {
                TaskDownload task = new TaskDownload(newsgroup, threadID, threadtitle, articles, force);
                task.Run();
                AppCommandsWindows.Instance.OpenQueueTab();
            } catch (Exception exception) {
                AppEvents.Error(exception);
            }
        }

        /// <returns>true if the thread should be started</returns>
        bool LoadThread(long threadID) {
            // This overwrites threadName and newsgroup, so task names and later downloads use the
            // thread's own title and group.
            Filegroup filegroup = null;
            List<Article> articles = GetThreadArticles(threadID, out filegroup);
            if (articles == null || articles.Count == 0 || filegroup == null)
                return false;

            this.threadName = filegroup.Title;
            this.newsgroup = filegroup.Newsgroup;
            bool isUploadFile = filegroup.FlagUpload;

            // Article.SortSize order reversed, so that smaller par files are considered first.
            articles.Sort(new Article.SortSize());
            articles.Reverse();
            // Both budgets shrink by each accepted article's size, even when its download then
            // fails and it never joins parFiles. For example, a first article of 600000 that fails
            // leaves 900000, and the next article is still judged as the first.
            long maxTotalBytes = 500000;
            long maxFirstParBytes = 1500000;

            List<string> parFiles = new List<string>();
            Map<string, long> parThreadIDs = new Map<string, long>();
            foreach (Article article in articles) {
                if (!VerifyUtil.IsParOrPar2Article(article))
                    continue;
                // The first par file is rejected only if it exceeds both 1500000 and 3*1024*1024 =
                // 3145728. After that, each file must fit the remaining maxTotalBytes.
                // Example: a first file of 400000 leaves 100000, so a second file of 450000 ends
                // the loop. The loop stops there; every later file in the list is at least as
                // large, so none of them would fit either.
                if (article.Size > (parFiles.Count == 0 ? maxFirstParBytes : maxTotalBytes) && (parFiles.Count > 0 || article.Size > 3*1024*1024))
                    break;
                maxTotalBytes -= article.Size;
                maxFirstParBytes -= article.Size;

                DoDownload(article, this.newsgroup);
                string parFile = article.DownloadFile;
                if (parFile == null || !FileUtil.ExistsFile(parFile))
                    continue;
                // Defaults to the loader's threadID, which is not the parameter of this method; a
                // ServerArticle supplies its own ID instead.
                long articleThreadID = this.threadID;
                if (article is ServerArticle)
                    articleThreadID = ((ServerArticle) article).ThreadID;

                parFiles.Add(parFile);
                parThreadIDs[parFile] = articleThreadID;
            }
            // Sorting by path means that, among files with the same hash, the first one
            // alphabetically is the one registered.
            parFiles.Sort();
            Set<string> done = new Set<string>();
            bool par2Started = false;
            foreach (string par2File in parFiles) {
                if (!par2File.ToLower().EndsWith(".par2"))
                    continue;
                // Uses the file hash as the key, so a file whose hash is already in the set is
                // skipped. Only one task is created per distinct content.
                if (!done.Add(GetParHash(par2File)))
                    continue;
                par2Started = true;
                AutoDownloadManager.Instance.AddTask(par2File, parThreadIDs[par2File], GetTaskName(this.threadName, par2File), isUploadFile);
            }
            // A par2 task takes priority; plain .par files are tried only if no par2 task was
            // started.
            if (par2Started)
                return par2Started;
            
            // no par2 files found for repairing, try old-fashioned par files
            bool parStarted = false;
            foreach (string parFile in parFiles) {
                if (!parFile.ToLower().EndsWith(".par"))
                    continue;
                if (!done.Add(GetParHash(parFile)))
                    continue;
                parStarted = true;
                AutoDownloadManager.Instance.AddTask(parFile, parThreadIDs[parFile], GetTaskName(this.threadName, parFile), isUploadFile);
            }
            // At this point par2Started is always false, so the result equals parStarted.
            return par2Started || parStarted;
        }

        /// <summary>
        /// The given thread is used if it has at least one article. ID 0 gives null. Otherwise up
        /// to three RPC attempts are made, with exceptions ignored; after three failures an empty
        /// list and a null thread come back.
        /// </summary>
        List<Article> GetThreadArticles(long threadID, out Filegroup thread) {
            if (this.thread != null && this.thread.Articles != null && this.thread.Articles.Count >= 1) {
                thread = this.thread;
                return thread.Articles;
            }

            if (threadID == 0) {
                thread = null;
                return null;
            }

            thread = null;
            for (int i = 0; i < 3; i++) {
                try {
                    using (RpcClient rpc = new RpcClient(RpcClient.ServerType.AutoDownload)) {
                        return rpc.GetThreadFiles(threadID, out thread);
                    }
                } catch (Exception) {
                }
            }
            thread = null;
            return new List<Article>();
        }

        /// <summary>Create a task name based on thread and par file.</summary>
        string GetTaskName(string filegroupName, string parFileName) {
            if (StringUtil.IsEmpty(filegroupName))
                filegroupName = null;
            if (parFileName != null)
                parFileName = Par2Util.GetBasename(FileNameUtil.GetFilenameWithoutFolder(parFileName));
            if (StringUtil.IsEmpty(parFileName))
                parFileName = null;

            if (parFileName != null && filegroupName != null)
                return parFileName + " - " + filegroupName;
            if (filegroupName != null)
                return filegroupName;
            if (parFileName != null)
                return parFileName;
            return "unnamed";
        }

        /// <summary>
        /// The content hash serves as the key for removing duplicate par files in LoadThread.
        /// </summary>
        string GetParHash(string parFile) { return VerifyUtil.GetFileHash(parFile); }
    }
}
