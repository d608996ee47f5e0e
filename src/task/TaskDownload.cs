/*
 * Two kinds of task share this class. A list task's Run only creates one single-article task per
 * downloadable article and hands them to the scheduler. A single-article task is run by the
 * scheduler on its own thread. Pause and cancel reach the running ArticleDecoder through the
 * handlers set in the single-article constructor, and Download applies any pause or cancel that
 * was set before the decoder existed. Download ends either in CancelQueued, which returns the
 * article to New, or with Error set, which makes the scheduler fire AppEvents.FailedDownload.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.nntp.codec;
using NntpApp.util;

namespace NntpApp.task
{
    /// <summary>
    /// Downloads files into the download folder. Built with a list of articles, Run queues one
    /// task per file in TaskDownloadScheduler (already requested or downloaded articles are
    /// skipped unless forced). Built with one article, Start queues it and Run downloads it:
    /// AppEvents.FileDownloaded on success; on failure Error is set and
    /// AppEvents.FailedDownload lets the queue show it for RetryDownload.
    /// </summary>
    public class TaskDownload : Task
    {
        private string group;
        private string threadID;
        private string title;
        /// <summary>
        /// Set only by the list constructor. The single-article constructor leaves it null and sets
        /// article instead, which is how Run tells the two kinds apart.
        /// </summary>
        private List<Article> articles;
        private bool force;
        private Article article;
        /// <summary>
        /// Exists only while Download runs. The cancel and pause handlers act on it when it is
        /// present, and the finally block of Download clears it.
        /// </summary>
        private ArticleDecoder decoder;

        /// <summary>
        /// Non-null only after a failure that was not a cancel. RunTask in the scheduler checks it
        /// to fire AppEvents.FailedDownload, and RetryDownload clears it.
        /// </summary>
        public string Error;

        public TaskDownload(string group, string threadID, string title, List<Article> articles, bool force)
        {
            this.group = group;
            this.threadID = threadID;
            this.title = title;
            this.articles = articles;
            this.force = force;
        }

        public TaskDownload(string group, string threadID, string title, Article article)
        {
            this.group = group;
            this.threadID = threadID;
            this.title = title;
            this.article = article;
            this.QueueText = article.Subject;
            this.Newsgroup = article.GetNewsgroup(group);
            this.Author = article.Author;
            this.Size = article.Size;
            this.Date = article.Date;
            this.CanBePaused = true;
            this.OnCanceled += delegate
            {
                // The field is copied first because Download sets it to null in its finally block
                // on another thread, so reading the field twice could find null between the check
                // and the call.
                ArticleDecoder d = decoder;
                if (d != null)
                    d.Cancel();
                // Wakes the scheduler loop so a canceled queued task leaves the queue now rather
                // than after the one-second wait.
                TaskDownloadScheduler.Instance.Notify();
            };
            this.OnPausedChanged += delegate
            {
                ArticleDecoder d = decoder;
                if (d != null)
                    d.SetPaused(Paused);
                // The scheduler passes over paused tasks, so after a resume the wake-up lets the
                // task start without waiting out the loop's timeout.
                TaskDownloadScheduler.Instance.Notify();
            };
        }

        public Article GetArticle()
        {
            return article;
        }

        /// <summary>
        /// Queues this single-file download.
        /// </summary>
        public void Start()
        {
            Status = StatusEnum.New;
            article.SetState(ViewState.Requested);
            DownloadProgress.GetEntry(threadID, Newsgroup, true).AddFile(article);
            TaskDownloadScheduler.Instance.Add(new List<TaskDownload> { this });
            TaskManager.Instance.FireTaskCreated(this);
        }

        public void RetryDownload()
        {
            // Both are cleared before requeuing. A task still marked canceled would be taken out
            // of the queue by the scheduler, and a kept Error would raise FailedDownload again
            // even after a successful retry.
            Error = null;
            Canceled = false;
            Start();
        }

        public override void Run()
        {
            if (article == null)
                QueueFiles();
            else
                Download();
        }

        private void QueueFiles()
        {
            List<TaskDownload> tasks = new List<TaskDownload>();
            foreach (Article a in articles)
            {
                if (force || NntpUtil.CanDownload(a))
                {
                    TaskDownload task = new TaskDownload(group, threadID, title, a);
                    task.DownloadTask = DownloadTask;
                    // Articles are marked requested and added to the progress entry when they are
                    // queued, not when their download starts.
                    a.SetState(ViewState.Requested);
                    DownloadProgress.GetEntry(threadID, task.Newsgroup, true).AddFile(a);
                    tasks.Add(task);
                }
            }
            // With nothing to download, no task reaches the scheduler and no creation event fires.
            if (tasks.Count == 0)
                return;
            TaskDownloadScheduler.Instance.Add(tasks);
            TaskManager.Instance.FireTaskCreatedList(new List<Task>(tasks));
        }

        /// <summary>
        /// Called by the scheduler on its worker thread.
        /// </summary>
        private void Download()
        {
            DateStarted = DateTime.Now;
            SetActiveConnections(1);
            try
            {
                decoder = new ArticleDecoder();
                decoder.Progress = DownloadProgress.GetEntry(threadID, Newsgroup, true);
                decoder.ProgressTask = this;
                // A pause or cancel that came before the decoder was created found no decoder in
                // the handlers, so the current flags are applied here.
                decoder.SetPaused(Paused);
                if (Canceled)
                    decoder.Cancel();
                // This first decode gets no path and is used to learn decoder.FileName. The second
                // decode, given the path built from that name, writes the file.
                decoder.Decode(Newsgroup, article, NntpClient.Priority.Normal, null);
                string name = decoder.FileName;
                if (name == null)
                {
                    // a text post is saved as text
                    name = NntpUtil.GetFilenameFromSubject(article.Subject);
                    // A name with no extension gets ".txt", so "readme" becomes "readme.txt".
                    if (FileNameUtil.GetExtension(name).Length == 0)
                        name += ".txt";
                }
                decoder.Decode(Newsgroup, article, NntpClient.Priority.Normal, NntpUtil.GetDownloadPath(article, Newsgroup, name, title));
                lock (this)
                {
                    SetFinished();
                }
                AppEvents.FireFileDownloaded(decoder.GetDownloadPath());
            }
            catch (Exception e)
            {
                // The Canceled flag is checked as well as the exception type, because a cancel can
                // surface as another kind of exception. Error stays null here, so the scheduler
                // fires no failure event.
                if (Canceled || e is OperationCanceledException)
                {
                    CancelQueued();
                }
                else
                {
                    AppLog.Log("Download " + article.Subject, e);
                    SetFinished();
                    Error = e.Message;
                    article.SetState(ViewState.Error);
                    // The file leaves the progress entry, but the article keeps its error state.
                    DownloadProgress.GetEntry(threadID, Newsgroup, true).RemoveFile(article);
                }
            }
            finally
            {
                SetActiveConnections(0);
                decoder = null;
            }
        }

        /// <summary>
        /// A canceled download is finished without error; its article is no longer requested.
        /// </summary>
        internal void CancelQueued()
        {
            // Used by the scheduler loop for tasks canceled while still queued, and by Download.
            // The article is reset only while it is still Requested, so a state set elsewhere in
            // the meantime is kept.
            SetFinished();
            Canceled = true;
            if (article.GetState() == ViewState.Requested)
                article.SetState(ViewState.New);
            DownloadProgress.GetEntry(threadID, Newsgroup, true).RemoveFile(article);
        }

        public override XImage GetIcon()
        {
            // The list task has no article of its own, so it shows no icon.
            return article == null ? XImage.None : NntpUtil.GetArticleIcon(article, false, null);
        }
    }
}
