/*
 * Downloads an article with high priority and then opens the file, skipping the download when
 * article.DownloadFile already names a saved file. During the download the article is marked
 * Requested. Its earlier state is restored when the post turns out not to be a file or when the
 * download throws.
 */
using System;
using NntpApp.nntp;
using NntpApp.nntp.codec;
using NntpApp.util;

namespace NntpApp.task
{
    /// <summary>
    /// Downloads one file (unless it is there already) and opens it.
    /// </summary>
    public class TaskDownloadOpen : Task
    {
        private string group;
        private Filegroup filegroup;
        private Article article;
        private ArticleDecoder decoder;

        public bool UseFlatrate = true;

        public TaskDownloadOpen(string group, Filegroup filegroup, Article article)
        {
            this.group = group;
            this.filegroup = filegroup;
            this.article = article;
            this.QueueText = article.Subject;
            this.Newsgroup = article.GetNewsgroup(group);
            this.Author = article.Author;
            this.Size = article.Size;
            this.Date = article.Date;
            this.OnCanceled += delegate
            {
                ArticleDecoder d = decoder;
                if (d != null)
                    d.Cancel();
            };
        }

        public override void Run()
        {
            // A known path skips both the download and the FileDownloaded event and goes straight
            // to opening.
            string path = article.DownloadFile;
            if (path == null)
            {
                ViewState state = article.GetState();
                article.SetState(ViewState.Requested);
                try
                {
                    decoder = new ArticleDecoder();
                    decoder.UseFlatrate = UseFlatrate;
                    decoder.ProgressTask = this;
                    decoder.Decode(Newsgroup, article, NntpClient.Priority.High, null);
                    // A text post is neither saved nor opened.
                    if (!decoder.IsFile)
                    {
                        article.SetState(state);
                        return;
                    }
                    string title = filegroup != null ? filegroup.NiceTitle : null;
                    decoder.Decode(Newsgroup, article, NntpClient.Priority.High,
                        NntpUtil.GetDownloadPath(article, Newsgroup, decoder.FileName, title));
                    path = decoder.GetDownloadPath();
                }
                catch (Exception)
                {
                    // The exception is rethrown after the state is restored, so the caller still
                    // sees the failure.
                    article.SetState(state);
                    throw;
                }
                AppEvents.FireFileDownloaded(path);
            }
            AppCommands.Instance.OpenFile(path, false, null, null);
        }
    }
}
