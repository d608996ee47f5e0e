using System.Threading;
using NntpApp.task;

namespace NntpApp.nntp {
    /// <summary>
    /// Downloads one article of a file group for its preview through the download queue and waits
    /// for it. Download returns the file, "" when the user cancelled it, or null when it failed.
    /// </summary>
    public class FilegroupPreviewDownload {
        private Article article;
        private Filegroup thread;

        public FilegroupPreviewDownload(Article article, Filegroup thread) {
            this.article = article;
            this.thread = thread;
        }

        public string Download() {
            string path = article.DownloadFile;
            if (path != null) {
                return path;
            }

            TaskDownload task = new TaskDownload(thread.Newsgroup, thread.MessageID, thread.Title, article);
            task.Start();
            while (task.Status != Task.StatusEnum.Finished && !task.Canceled) {
                Thread.Sleep(500);
            }

            if (task.Canceled) {
                return "";
            }
            return task.Error == null ? article.DownloadFile : null;
        }
    }
}
