/*
 * Picks a preview for one filegroup on a background thread and hands it to a viewer. Run loads the
 * group's articles over RPC, sorts them by subject and splits the non-text ones into archive,
 * audio, image and movie buckets. It previews the first kind whose bytes exceed half the group's
 * total, checked in the order images, audio, movies, archives; playlist filegroups go straight to
 * the audio player. Images and audio open on the main window's thread through Invoke. Movies and
 * archives are streamed or downloaded here and played in VLC, with RAR parts extracted first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;
using NntpApp.nntp.audio;
using NntpApp.nntp.rar;
using NntpApp.nntp.server;
using NntpApp.nntp.video;

namespace NntpApp.nntp {
    public class FilegroupPreview {
        private static readonly XResource resources = new XResource("Filegroup Preview");

        /// <summary>
        /// IDs of filegroups whose preview is in progress. Every access locks the set itself,
        /// because each preview runs on its own thread.
        /// </summary>
        private static Set<long> runningPreviews = new Set<long>();

        /// <summary>
        /// How many times LoadFiles tries the RPC call before giving up.
        /// </summary>
        private const int NumAttempts = 3;

        private long threadID;
        /// <summary>
        /// Size of the downloaded archive part. unrar_MissingVolume passes it to CopyZero, so zero
        /// detection starts only past this many bytes.
        /// </summary>
        private long extractMinSize;
        /// <summary>
        /// Where ExtractFileFromRar writes the first playable file from the archive.
        /// </summary>
        private string extractFileDst;
        /// <summary>
        /// Copy of a partial extraction made by unrar_MissingVolume; it is preferred over
        /// extractFileDst when both exist.
        /// </summary>
        private string extractFileDst2;

        /// <summary>
        /// Starts Run on a new thread, so the constructor returns at once and all work and error
        /// reporting happen asynchronously.
        /// </summary>
        public FilegroupPreview(long threadID) {
            this.threadID = threadID;
            ThreadUtil.StartThread("FilegroupPreview", new System.Threading.ThreadStart(Run));
        }

        private void Run() {
            lock (FilegroupPreview.runningPreviews) {
                // A second preview for the same ID returns here, before the try. Its finally block
                // therefore neither removes the ID still owned by the first run nor shows the
                // failure message.
                if (!FilegroupPreview.runningPreviews.Add(this.threadID)) {
                    return;
                }
            }

            // Set only on paths that handed the group to a viewer. The finally block shows the
            // failure message while this is false, including when no bucket qualifies below.
            bool success = false;

            try {
                WinUtil.SetBusy(ZalraDor.Instance, true);
                Program.SetLanguage();

                List<Article> articles;
                Filegroup thread;
                // A load that fails after all attempts, or an empty list, ends without a preview
                // and so shows the failure message.
                if (!LoadFiles(this.threadID, out articles, out thread)) {
                    return;
                }
                if (articles == null || articles.Count == 0) {
                    return;
                }

                // Playlist filegroups skip size classification and go to the audio player with all
                // articles.
                if (thread != null && thread.IsFilegroupType(Filegroup.NThreadTypeEnum.Playlist)) {
                    AudioPlayer.Instance.Play(AudioPlayerObject.FromFilegroup(thread, articles));
                    success = true;
                    return;
                }

                // Sorting first makes each bucket keep subject order, so the first movie article
                // and the first archive part picked later follow this order.
                Article.SortBySubject(articles);

                List<Article> archiveArticles = new List<Article>();
                List<Article> audioArticles = new List<Article>();
                List<Article> imageArticles = new List<Article>();
                List<Article> movieArticles = new List<Article>();

                // Buckets are exclusive and tested in this order, so an article matching the
                // archive rules is never counted as audio, image or movie. Likely text messages go
                // to no bucket but still count toward articlesSize.
                foreach (Article a in articles) {
                    if (!NntpUtil.IsMaybeTextMessage(a)) {
                        string subject = a.Subject.ToLower();
                        if (FileNameUtil.IsArchiveArticle(a) || this.IsFirstPartArchive(a)) {
                            archiveArticles.Add(a);

                        } else if (NntpUtil.IsAnyExtension(subject, NntpUtil.ExtensionAudio)) {
                            audioArticles.Add(a);

                        } else if (NntpUtil.IsAnyExtension(subject, NntpUtil.ExtensionImage)) {
                            imageArticles.Add(a);

                        } else if (NntpUtil.IsAnyExtension(subject, NntpUtil.ExtensionMovie)) {
                            movieArticles.Add(a);
                        }
                    }
                }

                // articlesSize includes text and unmatched articles, so a bucket must outweigh
                // everything else combined. Example: with 100 MB total, 60 MB of images in 3
                // articles passes (60 > 50), while exactly 50 MB does not.
                long articlesSize = this.GetArticlesBytes(articles);
                long archiveSize = this.GetArticlesBytes(archiveArticles);
                long audioSize = this.GetArticlesBytes(audioArticles);
                long imageSize = this.GetArticlesBytes(imageArticles);
                long movieSize = this.GetArticlesBytes(movieArticles);

                // Images need at least two articles and audio one. Invoke runs the viewer on the
                // main window's thread and blocks this thread until it returns.
                if (imageSize > articlesSize / 2 && imageArticles.Count > 1) {
                    ZalraDor.Instance.Invoke(new PreviewDlg(this.DoPreviewImage), new object[] { imageArticles, thread });
                    success = true;
                    return;
                }

                if (audioSize > articlesSize / 2 && audioArticles.Count >= 1) {
                    ZalraDor.Instance.Invoke(new PreviewDlg(this.DoPreviewAudio), new object[] { audioArticles, thread });
                    success = true;
                    return;
                }

                // Movies and archives run on this worker thread because they may download first.
                // Success follows the viewer's result.
                if (movieSize > articlesSize / 2) {
                    if (this.DoPreviewMovie(movieArticles, thread)) {
                        success = true;
                    }
                    return;
                }

                if (archiveSize > articlesSize / 2) {
                    // Groups made mostly of ratdvd-named parts get no preview and end with the
                    // failure message.
                    if (this.IsRatDVD(archiveArticles)) {
                        return;
                    }
                    if (this.DoPreviewArchive(archiveArticles, thread, movieArticles)) {
                        success = true;
                    }
                    return;
                }

            } catch (Exception ex) {
                // Errors are logged, not rethrown; the finally block still clears the busy state
                // and the running entry.
                AppLog.Log("FilegroupPreview", ex);
            } finally {
                WinUtil.SetBusy(ZalraDor.Instance, false);
                // Removing the ID lets a later request for the same filegroup start a new preview.
                lock (FilegroupPreview.runningPreviews) {
                    FilegroupPreview.runningPreviews.Remove(this.threadID);
                }
                if (!success) {
                    this.MsgPreviewFailed();
                }
            }
        }

        /// <summary>
        /// Compares the total size of articles whose lowercased subject contains "ratdvd" against
        /// all the others. 700 MB to 300 MB returns true, and a tie returns false.
        /// </summary>
        private bool IsRatDVD(List<Article> articles) {
            long ratdvd = 0;
            long rest = 0;
            foreach (Article a in articles) {
                if (a.Subject.ToLower().IndexOf("ratdvd") != -1) {
                    ratdvd += a.Size;
                } else {
                    rest += a.Size;
                }
            }

            return ratdvd > rest;
        }

        /// <summary>
        /// Runs on the main window's thread through Invoke. Errors are only logged here, and Run
        /// still counts the preview as started.
        /// </summary>
        private void DoPreviewImage(List<Article> articles, Filegroup thread) {
            try {
                ArticleCommands commands = new ArticleCommandsVirtual(articles, thread);
                commands.SlideshowAll();
            } catch (Exception ex) {
                AppLog.Log("FilegroupPreview", ex);
            }
        }

        /// <summary>
        /// Same pattern as DoPreviewImage, opening the articles as a playlist.
        /// </summary>
        private void DoPreviewAudio(List<Article> articles, Filegroup thread) {
            try {
                ArticleCommands commands = new ArticleCommandsVirtual(articles, thread);
                commands.OpenPlaylist();
            } catch (Exception ex) {
                AppLog.Log("FilegroupPreview", ex);
            }
        }

        private delegate void PlayVideoDlg(string file);

        private delegate void PreviewDlg(List<Article> articles, Filegroup thread);

        /// <summary>
        /// Previews only articles[0], the first movie by subject after Run's sort. With a fast
        /// connection and VLC installed, it streams that article. Otherwise it downloads it: null
        /// means failure, and an empty string counts as success without opening VLC.
        /// </summary>
        private bool DoPreviewMovie(List<Article> articles, Filegroup thread) {
            if (articles.Count == 0) {
                return false;
            }

            Article firstArticle = articles[0];

            /* Stream first part if connection speed is high (VLC Player installed) */
            if (this.IsHighspeedConnection() && PlayerWindows.VLCPlayerInstalled()) {
                return PlayerWindows.PlayStream(firstArticle, thread.Newsgroup, thread.Title,
                                                thread.FilegroupID.ToString(), null);
            }

            /* Cache file and open with VLC player */
            string file = this.DownloadArticle(firstArticle, thread);
            if (file == null) {
                return false;
            }
            if (file == "") {
                return true;
            }
            return this.OpenVLC(file);
        }

        /// <summary>
        /// Treats GetConnectionSpeed values of at least 3000000 / 8 = 375000 as fast, so 374999 is
        /// not fast.
        /// </summary>
        private bool IsHighspeedConnection() {
            int speed = AppConfig.Instance.GetConnectionSpeed();
            return speed >= 3000000 / 8;
        }

        /// <summary>
        /// Movie articles found beside the archive are tried first. Next, the first complete first
        /// part is downloaded. A file without a RAR header goes to VLC as is. For a RAR, its first
        /// VLC-playable entry is extracted, and failing that the archive itself is opened if it is
        /// reported to contain playable files.
        /// </summary>
        private bool DoPreviewArchive(List<Article> articles, Filegroup thread, List<Article> articlesMovie) {
            if (articlesMovie.Count > 0 && this.DoPreviewMovie(articlesMovie, thread)) {
                return true;
            }

            Article firstArticle = this.GetFirstArchivePart(articles);
            if (firstArticle == null) {
                return false;
            }

            string file = this.DownloadArticle(firstArticle, thread);
            if (file == null) {
                return false;
            }
            if (file == "") {
                return true;
            }

            if (!UnRarUtil.FileHasRarHeader(file)) {
                return OpenVLC(file);
            }

            string extractedFile = this.ExtractFileFromRar(file);
            if (extractedFile != null) {
                return OpenVLC(extractedFile);
            }

            if (RarExtracter.ContainsPlayableFiles(file, true)) {
                return OpenVLC(file);
            }
            return false;
        }

        /// <summary>
        /// An existing .preview.2.mpg or .preview.mpg beside the archive is reused without opening
        /// the archive again. Otherwise it walks the headers, skips directories and unsupported
        /// files, and extracts the first file VLC supports. Errors are logged, and the same
        /// existence checks then decide the result, so a file written before a failure is still
        /// returned.
        /// </summary>
        private string ExtractFileFromRar(string path) {
            // These fields must be set before Open, since the MissingVolume handler reads them
            // during extraction.
            this.extractMinSize = new FileInfo(path).Length;
            this.extractFileDst = path + ".preview.mpg";
            this.extractFileDst2 = path + ".preview.2.mpg";

            if (FileUtil.ExistsFile(this.extractFileDst2)) {
                return this.extractFileDst2;
            }
            if (FileUtil.ExistsFile(this.extractFileDst)) {
                return this.extractFileDst;
            }

            try {
                UnRarPassword password = new UnRarPassword(path, true);
                Unrar unrar = new Unrar();

                password.AddHandler(unrar);

                // When a later volume is missing, the handler saves what has been extracted so
                // far.
                unrar.MissingVolume += new MissingVolumeHandler(unrar_MissingVolume);

                unrar.Open(path, Unrar.OpenMode.Extract);

                try {
                    while (unrar.ReadHeader()) {
                        if (unrar.CurrentFile.IsDirectory) {
                            unrar.Skip();
                        } else {
                            if (Player.SupportedByVLCPlayer(unrar.CurrentFile.FileName, false)) {
                                FileUtil.Delete(this.extractFileDst);
                                FileUtil.Delete(this.extractFileDst2);
                                unrar.Extract(this.extractFileDst);
                                break;
                            } else {
                                unrar.Skip();
                            }
                        }
                    }
                } finally {
                    // Closing in finally releases the archive even when extraction throws.
                    unrar.Close();
                }

            } catch (Exception ex) {
                AppLog.Log("Preview", ex);
            }

            // The trimmed copy wins when a missing volume produced one; null means nothing was
            // written.
            if (FileUtil.ExistsFile(this.extractFileDst2)) {
                return this.extractFileDst2;
            }
            if (FileUtil.ExistsFile(this.extractFileDst)) {
                return this.extractFileDst;
            }

            return null;
        }

        /// <summary>
        /// Runs when unrar reports a missing volume. If extraction has begun, it copies the output
        /// to extractFileDst2 and cuts the copy at a long zero run past the size of the downloaded
        /// part.
        /// </summary>
        private void unrar_MissingVolume(object sender, MissingVolumeEventArgs e) {
            if (!FileUtil.ExistsFile(this.extractFileDst)) {
                return;
            }

            CopyZero(this.extractFileDst, this.extractFileDst2, this.extractMinSize);
        }

        /// <summary>
        /// Without VLC, this shows the install info form and returns that form's result instead of
        /// playing.
        /// </summary>
        private bool OpenVLC(string path) {
            if (!PlayerWindows.VLCPlayerInstalled()) {
                return InfoVLCForm.DoShow(false);
            }
            return PlayerWindows.PlayFileInVLC(path);
        }

        private string DownloadArticle(Article article, Filegroup thread) {
            FilegroupPreviewDownload download = new FilegroupPreviewDownload(article, thread);
            return download.Download();
        }

        /// <summary>
        /// Returns the first complete article, in subject order, whose subject marks it as a first
        /// part, or null when there is none.
        /// </summary>
        private Article GetFirstArchivePart(List<Article> articles) {
            foreach (Article a in articles) {
                if (a.IsComplete() && IsFirstPartArchive(a)) {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// Subjects are lowercased, so case does not matter, and any ".001" counts as a first part.
        /// Otherwise it finds the last ".rar" and the last ".part" before it, reads digits up to a
        /// non-digit and compares them to 1. Example: "film.part01.rar" gives 1, so true;
        /// "film.part2.rar" gives false; "film.rar" is true; no ".rar" is false.
        /// </summary>
        private bool IsFirstPartArchive(Article article) {
            string subject = article.Subject.ToLower();
            if (subject.IndexOf(".001") != -1) {
                return true;
            }

            int rar = subject.LastIndexOf(".rar");
            if (rar != -1) {
                // LastIndexOf with a start index searches backwards from the ".rar" position.
                int part = subject.LastIndexOf(".part", rar);
                if (part != -1) {
                    part += ".part".Length;
                    StringBuilder b = new StringBuilder();
                    string s = subject.Substring(part);
                    for (int i = 0; i < s.Length; i++) {
                        char c = s[i];
                        if (c < '0' || c > '9') {
                            break;
                        }
                        b.Append(c);
                    }
                    int partn = StringUtil.ToInt(b.ToString(), -1);
                    return partn == 1;
                } else {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sum of article sizes; an empty list gives 0.
        /// </summary>
        private long GetArticlesBytes(List<Article> articles) {
            long bytes = 0;
            foreach (Article a in articles) {
                bytes += a.Size;
            }
            return bytes;
        }

        /// <summary>
        /// Tries the RPC call up to NumAttempts times and sleeps one second between failures. True
        /// means a call returned, even if files is null; false means every attempt threw.
        /// </summary>
        private bool LoadFiles(long threadID, out List<Article> files, out Filegroup thread) {
            files = null;
            thread = null;

            for (int i = 0; i < NumAttempts; i++) {
                try {
                    using (RpcClient client = new RpcClient(RpcClient.ServerType.GuestReader)) {
                        files = client.GetThreadFiles(threadID, out thread);
                    }
                    return true;
                } catch {
                    if (i < NumAttempts - 1) {
                        System.Threading.Thread.Sleep(new TimeSpan(0, 0, 1));
                    } else {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies srcFile to dstFile in 64 KB reads, opening the source with FileShare.ReadWrite.
        /// Once more than minSize bytes are copied, reads that are entirely zero are counted and a
        /// nonzero read resets the count. Copying stops when the run exceeds 256 KB. Example with
        /// full reads: four zero reads reach 262144, which is not over the limit, and the fifth
        /// reaches 327680 and stops the copy. Zero bytes are written before the check.
        /// </summary>
        private static void CopyZero(string srcFile, string dstFile, long minSize) {
            Stream src = File.Open(srcFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try {
                Stream dst = File.OpenWrite(dstFile);
                try {
                    byte[] buffer = new byte[64 * 1024];
                    long bytes = 0;
                    long zeroBytes = 0;
                    while (true) {
                        int n = src.Read(buffer, 0, buffer.Length);
                        if (n <= 0) {
                            break;
                        }
                        dst.Write(buffer, 0, n);
                        bytes += n;

                        if (bytes > minSize) {
                            bool zero = true;
                            for (int i = 0; i < n; i++) {
                                if (buffer[i] != 0) {
                                    zero = false;
                                    break;
                                }
                            }
                            if (zero) {
                                zeroBytes += n;
                                if (zeroBytes > 256 * 1024) {
                                    /* 256 KB zero bytes detected */
                                    break;
                                }
                            } else {
                                zeroBytes = 0;
                            }
                        }
                    }
                } finally {
                    dst.Close();
                }
            } finally {
                src.Close();
            }
        }

        /// <summary>
        /// Shows the failure box on the main window's thread; any exception from Invoke is ignored.
        /// </summary>
        private void MsgPreviewFailed() {
            try {
                ZalraDor.Instance.Invoke(new System.Threading.ThreadStart(this._MsgPreviewFailed));
            } catch {
            }
        }

        private void _MsgPreviewFailed() {
            try {
                MessageBox.Show(ZalraDor.Instance, resources["error_msg"], resources["error_title"]);
            } catch {
            }
        }

    }
}
