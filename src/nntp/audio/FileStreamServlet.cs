/*
 * Serves article files to a local media player over HTTP. CreateURL registers an article under a
 * random hex key and returns a localhost URL that ends in a sanitized file name. Run later finds
 * that key in the request path. If a finished download exists on disk it sends that file;
 * otherwise it asks the server for message IDs of sibling files, waits until no other request is
 * playing the same entry, and runs a FileStreamTask that decodes and streams. The key maps are
 * guarded by locking the servlet instance, the prefetch set by locking itself, and each entry's
 * playing flag by locking the entry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NntpApp.nntp.server;
using NntpApp.util.httpd;
using NntpApp.util;
using System.IO;

namespace NntpApp.nntp.audio
{
    public class FileStreamServlet : HttpServlet
    {
        public static FileStreamServlet Instance = new FileStreamServlet();
        private FileStreamServlet() { }

        /// <summary>
        /// File IDs already queued for prefetching, kept for the life of the process so each file
        /// is taken into a prefetch batch at most once.
        /// </summary>
        private static Set<long> prefetchIgnoreIDs = new Set<long>();

        Map<string, FileEntry> KeyToEntry = new Map<string, FileEntry>();
        /// <summary>
        /// Reverse lookup so that CreateURL returns the same key, and so the same entry, every time
        /// it is asked for the same message ID.
        /// </summary>
        Map<string, string> MessageIDToKey = new Map<string, string>();
        static Random rnd = new Random();

        public override void Run(HttpRequest req, HttpResponse res)
        {
            try
            {
                // Requests other than GET get no body from this servlet.
                if (req.Method != "GET") return;

                FileEntry entry = GetEntryForRequest(req);
                if (entry == null) return;

                // A file already saved on disk is sent as is, and no decoding task is started.
                if (SendDownloadedFile(entry, res)) return;

                PrefetchFileParts(entry);
                // StartPlaying may block until a parallel request for the same entry has finished.
                StartPlaying(entry);
                try
                {
                    FileStreamTask task = new FileStreamTask(entry.newsgroup,
                        entry.threadName, entry.threadID, entry.article, res);
                    task.Run();
                }
                finally
                {
                    // This runs in finally, so a failing task cannot leave the entry marked as
                    // playing and hold up later requests for it.
                    StopPlaying(entry);
                }
            }
            catch (IOException)
            {
                // normal
            }
            catch (Exception ex)
            {
                // IOExceptions are dropped silently by the catch above; only other exceptions
                // reach the log.
                AppLog.Log(ex);
            }
        }

        private void PrefetchFileParts(FileEntry entry)
        {
            try
            {
                if (entry == null || entry.article == null || entry.allArticles == null) return;
                if (!ArticleNeedsPrefetching(entry.article)) return;

                // To let the server download/cache the complete file at once
                // (message IDs for all parts).
                // This makes playback more stable and allows stopping the playback without losing the
                // already fetched message IDs. 
                List<Article> pparts = new List<Article>();
                // Sum of TotalParts over the files taken so far; collecting stops as soon as it
                // reaches 175.
                int partCount = 0;
                lock (prefetchIgnoreIDs)
                {
                    foreach (Article a in entry.allArticles)
                    {
                        ServerArticle serverArticle = a as ServerArticle;
                        if (serverArticle == null) continue;
                        if (!ArticleNeedsPrefetching(serverArticle)) continue;

                        // Set.Add doubles as the test, so only file IDs not recorded before are
                        // taken. IDs are recorded here even when the thresholds below are not met.
                        if (prefetchIgnoreIDs.Add(serverArticle.FileID))
                        {
                            pparts.Add(a);
                            partCount += serverArticle.TotalParts;
                            if (partCount >= 175) break;
                        }
                    }
                }
                // Prefetching needs at least 30 parts spread over at least two files. Example:
                // three new files of 20 parts give partCount 60 with three entries, so they are
                // prefetched. A single file of 200 parts stops the loop at 200 but has one entry,
                // so nothing is sent.
                if (partCount >= 30 && pparts.Count >= 2)
                {
                    Article.PrefetchMessageIDs(pparts);
                }
            }
            catch (Exception ex)
            {
                AppLog.Log("PrefetchFileParts", ex);
            }
        }

        /// <summary>
        /// True only for a ServerArticle with a positive FileID for which NeedsMessageIDs reports
        /// that IDs are still needed.
        /// </summary>
        private bool ArticleNeedsPrefetching(Article article)
        {
            if (article == null || !(article is ServerArticle)) return false;
            return ((ServerArticle)article).NeedsMessageIDs() && ((ServerArticle)article).FileID > 0;
        }

        /// <summary>
        /// Returns false when the article has no download file, the file is absent, or the lookup
        /// throws, so Run falls back to streaming. Once the file exists it returns true even if the
        /// copy fails, because those errors are swallowed.
        /// </summary>
        private bool SendDownloadedFile(FileEntry entry, HttpResponse res)
        {
            string filename;
            try
            {
                filename = entry.article.DownloadFile;
                if (filename == null || !File.Exists(filename)) return false;
            }
            catch (Exception)
            {
                return false;
            }

            // Enter and Leave bracket the whole transfer; Leave sits in finally, so it runs on
            // every path.
            PreviewingFiles.Instance.Enter();
            try
            {
                res.Header["Content-Type"] = MimeType.GetByFilename(FileNameUtil.GetFilenameWithoutFolder(filename));
                // Content-Length is taken from the file size on disk before the copy starts.
                res.Header["Content-Length"] = new FileInfo(filename).Length.ToString();

                Stream file;
                file = File.OpenRead(filename);
                try
                {
                    StreamUtil.Copy(file, res.Stream);
                }
                finally
                {
                    file.Close();
                }
                res.Stream.Flush();
            }
            catch (Exception) { }
            finally
            {
                PreviewingFiles.Instance.Leave();
            }
            return true;
        }

        /// <summary>
        /// State for one registered article. The playing flag is read and written only under a lock
        /// on the entry itself.
        /// </summary>
        class FileEntry
        {
            public Article article;
            public string newsgroup;
            public string threadName;
            public string threadID;
            public bool playing;
            public long preloadBytes;
            public List<Article> allArticles;
        }

        /// <summary>
        /// Only the first call for a message ID stores the newsgroup, thread and article list.
        /// Later calls reuse that entry, and only the file name part of the URL can differ.
        /// </summary>
        public string CreateURL(Article article, string newsgroup, string thread_name, string threadID,
            int server_port, string filename, List<Article> allArticles)
        {
            lock (this)
            {
                // A null result is treated as meaning no key is registered yet.
                string key = MessageIDToKey[article.MessageID];
                if (key == null)
                {
                    // generate new key
                    DateTime now = DateTime.Now;
                    // The key is the current ticks truncated to int, XORed with the message ID
                    // hash, plus a random number, then made non-negative and written as lowercase
                    // hex.
                    int id = (int)now.Ticks;
                    id ^= article.MessageID.GetHashCode();
                    id += rnd.Next();
                    id = Math.Abs(id);
                    key = Convert.ToString(id, 16);
                    MessageIDToKey[article.MessageID] = key;

                    FileEntry entry = new FileEntry();
                    entry.article = article;
                    entry.newsgroup = newsgroup;
                    entry.threadName = thread_name;
                    entry.threadID = threadID;
                    entry.allArticles = allArticles;
                    KeyToEntry[key] = entry;
                }

                // The media player looks for the filename, extracts the extension
                // and then deduces the file type from that.  :-( Sigh.
                // Even with direct streaming enabled it wants
                // to download the complete file. Hence a URL like:
                //  http://localhost:port/files/<key>/Track_1.mp3

                string url = "http://localhost:" + server_port + "/files/"
                    + key + "/" + GetFilename(article, filename);

                return url;
            }
        }

        /// <summary>
        /// The path "/files/1a2b/Track.mp3" splits into "", "files", "1a2b" and "Track.mp3", so
        /// tokens[2] is the key. Neither the "files" segment nor the trailing name is checked. An
        /// unknown key yields null, and Run returns without a body.
        /// </summary>
        private FileEntry GetEntryForRequest(HttpRequest req)
        {
            string[] tokens = req.Path.Split('/');
            if (tokens.Length < 3) return null;

            lock (this)
            {
                return KeyToEntry[tokens[2]];
            }
        }

        private static string GetFilename(Article article, string filename)
        {
            // A leading "*" marks an exact name, which is returned without the "*" and without
            // sanitizing.
            if (filename != null && filename.StartsWith("*"))
            {
                // Art track mit genauem vollem Filename 
                return filename.Substring(1);
            }

            StringBuilder sb = new StringBuilder();
            string subject = article.Subject;
            // A supplied name longer than 12 characters is used in place of the article subject.
            if (StringUtil.IsNotEmpty(filename) && filename.Length > 12)    // hinreichend gro√ü?
            {
                // Use the known filename of ffmpeg (usually better)
                subject = filename;
            }

            // Letters, digits, "_" and "." are kept; every other character becomes a space, and
            // spaces later become underscores. Example: "Track_01-Intro.mp3" becomes "Track_01
            // Intro.mp3" and then "Track_01_Intro.mp3".
            foreach (char c in subject)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')
                    || "_.".IndexOf(c) != -1)
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append(' ');
                }
            }
            string str = sb.ToString();
            str = StringUtil.CondenseSpaces(str);
            str = str.Replace(" ", "_");

            // Keeps the name part of the URL to at most 120 characters.
            int MAXLEN = 120;
            str = StringUtil.Left(str, MAXLEN);
            return str;
        }

        /// <summary>
        /// Serializes requests per entry: a caller waits while another request has the entry marked
        /// as playing. The 30-second timeout only wakes it to check again; it goes on waiting until
        /// the flag is clear.
        /// </summary>
        void StartPlaying(FileEntry entry)
        {
            lock (entry)
            {
                while (entry.playing)
                {
                    // MediaPlayer often calls us multiple times in parallel.
                    // We therefore wait until the previous request is over.
                    System.Threading.Monitor.Wait(entry, new TimeSpan(0, 0, 30));
                }
                entry.playing = true;
            }
        }

        /// <summary>
        /// Clears the flag and wakes all waiters. Each waiter rechecks under the lock, so only one
        /// of them claims the entry next.
        /// </summary>
        void StopPlaying(FileEntry entry)
        {
            lock (entry)
            {
                entry.playing = false;
                System.Threading.Monitor.PulseAll(entry);
            }
        }
    }
}
