/*
 * Streams one article's decoded file to an HTTP response while also saving it to disk, as a task
 * reported to the task manager. Run first fetches only the first part, with up to three attempts.
 * Its progress callback decodes what has arrived so far and sends the headers and bytes early. It
 * then runs an ArticleDecoder over the whole article. The decoder's output is replaced by a
 * TeeStream that writes to the file and to a buffered HTTP stream, skipping the bytes the client
 * already received. Cancel and pause requests are forwarded to the decoder, and the article's
 * previous state is restored unless the download finished.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.nntp.codec;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.task;
using NntpApp.util.httpd;

namespace NntpApp.nntp.audio
{
    public class FileStreamTask : Task     
    {
        /// <summary>
        /// We continue writing the file even if the http part fails (e.g. user stopped playing)
        /// But only minSecondsContinueWithoutHttp because the media player reopens the file.
        /// </summary>
        const int MinSecondsContinueWithoutHttp = 60;

        /// <summary>
        /// When left null, the first-part callback sets it from the MIME type of the detected file
        /// name.
        /// </summary>
        public string ContentType;
        string newsgroup;
        string threadName;
        string threadID;
        Article article;
        HttpResponse response;
        ArticleDecoder decoder;
        StreamBufferOutputStream httpStream;

        /// <summary>
        /// Headers are written only by the first callback call that recognizes the data.
        /// </summary>
        bool httpSentHeader;
        /// <summary>
        /// Decoded bytes already written to the response during the first-part phase; the TeeStream
        /// later skips this many.
        /// </summary>
        int httpSentBytes;
        string httpSentFilename;
        /// <summary>
        /// Set once a write to the response fails in the callback. After that, callback calls do
        /// nothing and ReceiveFirstPart returns false.
        /// </summary>
        bool httpError;

        public FileStreamTask(string newsgroup, string threadName, string threadID,
            Article article, HttpResponse response)
        {
            this.newsgroup = newsgroup;
            this.threadName = threadName;
            this.threadID = threadID;
            this.article = article;
            this.response = response;

            // Cancel and pause only reach the decoder once Run has created it; before that, the
            // handlers do nothing.
            OnCanceled += new System.Threading.ThreadStart(FileStreamTask_OnCanceled);
            OnPausedChanged += new System.Threading.ThreadStart(FileStreamTask_OnPausedChanged);

            CanBeCanceled = true;
            CanBePaused = true;
        }

        public void Run()
        {
            // Task properties are set before FireTaskCreated so listeners see them;
            // FireTaskFinished in the outer finally pairs with it on every path.
            Size = article.Size;
            this.Newsgroup = newsgroup;
            QueueText = article.Subject;
            Author = article.Author;
            TaskManager.Instance.FireTaskCreated(this);

            try
            {
                ViewState prevState = article.GetState();
                // The saved state lets the article be put back if streaming fails or stops early.
                article.SetState(ViewState.Requested);
                bool stateDownloaded = false;
                try
                {
                    string uploadFilename;
                    string[] firstPartLines;
                    if (ReceiveFirstPart(out uploadFilename, out firstPartLines))
                    {
                        // We must do it one time, since the name cannot change while streaming
                        // otherwise we would play the wrong name in MediaPlayer.
                        string filename = NntpUtil.GetDownloadPath(article,
                            newsgroup, uploadFilename, threadName);

                        decoder = new ArticleDecoder();
                        // The decoder is handed the first part already fetched.
                        decoder.FirstArticleLines = firstPartLines;

                        // Preloading is only enabled for articles of at least 30 MiB (31,457,280
                        // bytes).
                        decoder.EnableArticlePreloading = article.Size >= 30 * 1024 * 1024;
                        decoder.AlwaysFirstInQueue = true;
                        decoder.UseFlatrate = false;
                        decoder.UseStreaming = true;

                        decoder.Progress = DownloadProgress.GetEntry(threadID, newsgroup, true);
                        // WrapStream is where the HTTP output is attached to the decoder's file
                        // output.
                        decoder.StreamWrapper = WrapStream;
                        decoder.ProgressTask = this;

                        decoder.Decode(newsgroup, article, NntpClient.Priority.High, filename);

                        try
                        {
                            // Waits until the buffered HTTP writer has drained, then flushes.
                            // Errors are ignored because the client may already be gone.
                            if (httpStream != null) httpStream.WaitUntilFinishedWriting();
                            response.Stream.Flush();
                        }
                        catch
                        {
                        }

                        stateDownloaded = true;
                    }
                    else
                    {
                        // Reached when the first part could not be fetched, or when sending it to
                        // the response failed.
                        response.SetStatus(404, "Not found");
                    }
                }
                finally
                {
                    // The Download state is kept only when decoding completed and the article now
                    // reports Download. Any other outcome, including an exception, restores the
                    // saved state.
                    if (!(stateDownloaded && article.GetState() == ViewState.Download))
                    {
                        article.SetState(prevState);
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Log("Streaming", ex);
            }
            finally
            {
                TaskManager.Instance.FireTaskFinished(this);
            }
        }

        /// <summary>
        /// Returns true with the first part's lines and the file name detected in them. The name is
        /// null if no decoder recognized the lines. Returns false if there is no first part, all
        /// three attempts fail, or the response failed.
        /// </summary>
        private bool ReceiveFirstPart(out string outFilename, out string[] outArticleLines)
        {
            outFilename = null;
            outArticleLines = null;
            try
            {
                Article firstArticle = article.GetPart(1);
                if (firstArticle == null)
                {
                    AppLog.Log("Streaming: No first part for article found");
                    return false;
                }

                NntpClient nntp = new NntpClient(NntpClient.Priority.High);
                // Articles that are not server articles pass zero for both IDs.
                long fileID = 0, threadID = 0L;
                if (article is ServerArticle)
                {
                    fileID = ((ServerArticle)article).FileID;
                    threadID = ((ServerArticle)article).ThreadID;
                }

                string[] lines = null;
                // Each exception is logged and the fetch retried; the first success leaves the
                // loop.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        lines = nntp.GetArticleLines(newsgroup, firstArticle.MessageID,
                            article.IsUploadFile, firstArticle.Size,
                            new NntpProtocol.ProgressHandler(ReceiveFirstPartCallback),
                            true, fileID, threadID, false, true);
                        break;
                    }
                    catch (Exception ex)
                    {
                        AppLog.Log(ex);
                        // try again
                    }
                }
                if (lines == null) return false;

                // A final call with all lines sends whatever the progress calls left unsent, apart
                // from the 1024-byte tail that is always held back.
                ReceiveFirstPartCallback(new List<string>(lines), article.Size);   // just to be sure...
                if (httpError) return false;

                outFilename = httpSentFilename;
                outArticleLines = lines;
                return true;
            }
            catch (Exception ex)
            {
                AppLog.Log("Streaming", ex);
            }

            return false;
        }

        /// <summary>
        /// Called with the lines received so far. Each call decodes all of them again into memory
        /// and sends only the part not yet sent.
        /// </summary>
        private void ReceiveFirstPartCallback(List<string> lines, int bytesDone)
        {
            try
            {
                if (lines == null || httpError) return;
                DecoderFileInfo fileInfo = new DecoderFileInfo();
                Decoder decoder = Decoder.FindDecoder(lines.ToArray(), fileInfo);

                // Without a decoder or a file name yet, nothing is sent; a later call with more
                // lines tries again.
                if (decoder == null || fileInfo.FileName == null) return;

                // Content-Length is set only when the encoded data states a positive size.
                if (!httpSentHeader)
                {
                    httpSentHeader = true;
                    if (ContentType == null)
                    {
                        ContentType = MimeType.GetByFilename(fileInfo.FileName);
                    }
                    response.Header["Content-Type"] = ContentType;

                    if (fileInfo.FileSize > 0)
                    {
                        response.Header["Content-Length"] = fileInfo.FileSize.ToString();
                    }
                    httpSentFilename = fileInfo.FileName;
                }

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                try
                {
                    // Bytes written to ms before an exception are still used below.
                    decoder.Decode(fileInfo, ms);
                }
                catch
                {
                    // normal, since we cut the file
                }

                try
                {
                    int skipBytes = httpSentBytes;
                    // The last 1024 decoded bytes are held back, so only bytes followed by at
                    // least 1024 more are sent. Example: 50,000 bytes decoded with 20,000 already
                    // sent gives sendBytes 28,976, and httpSentBytes becomes 48,976.
                    int sendBytes = (int)ms.Length - skipBytes - 1024;
                    if (sendBytes > 0)
                    {
                        ms.Seek(skipBytes, System.IO.SeekOrigin.Begin);
                        StreamUtil.Copy(ms, response.Stream, sendBytes);
                        httpSentBytes += sendBytes;
                    }
                }
                catch
                {
                    // Any failure while writing to the response marks the HTTP side as failed.
                    httpError = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }
        }

        /// <summary>
        /// Called by the decoder with its file stream. The response gets a 10,000,000-byte buffer
        /// wrapped in NoCloseStream. The TeeStream is told to skip the httpSentBytes bytes the
        /// client already has.
        /// </summary>
        private System.IO.Stream WrapStream(System.IO.Stream fileStream)
        {
            httpStream = new StreamBufferOutputStream(
                new NoCloseStream(response.Stream), 10 * 1000 * 1000);
            return new TeeStream(this, fileStream, httpStream, httpSentBytes);
        }

        public override XImage GetIcon()
        {
            if (article == null) return XImage.None;
            return NntpUtil.GetArticleIcon(article, false, null);
        }

        void FileStreamTask_OnCanceled()
        {
            if (decoder != null) decoder.Cancel();
        }

        void FileStreamTask_OnPausedChanged()
        {
            if (decoder != null) decoder.SetPaused(Paused);
        }

        /// <summary>
        /// Called once by the TeeStream when it detaches the HTTP side; from then on the decoder
        /// only writes the file.
        /// </summary>
        void StreamingCanceled()
        {
            if (decoder != null) decoder.CheckDownloadsPaused = true;
        }

        /// <summary>
        /// Write-only stream that copies every byte to the file and, while HTTP is attached, also
        /// to the response, minus the first skipHttpBytes bytes. HTTP failures in the first 60
        /// seconds propagate and end decoding; later ones only detach HTTP so the file is still
        /// completed.
        /// </summary>
        class TeeStream : System.IO.Stream
        {
            FileStreamTask task;
            System.IO.Stream file;
            System.IO.Stream http;
            long length;
            DateTime started;
            int skipHttpBytes;

            public TeeStream(FileStreamTask task, System.IO.Stream file, System.IO.Stream http,
                int skipHttpBytes)
            {
                this.file = file;
                this.http = http;
                this.task = task;
                this.skipHttpBytes = skipHttpBytes;
                started = DateTime.Now;
            }

            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // The file gets the full buffer before the HTTP side is tried, so an HTTP failure
                // never costs file data.
                file.Write(buffer, offset, count);
                if (http != null)
                {
                    try
                    {
                        // Example: with 5,000 bytes left to skip, a 4,096-byte write sends nothing
                        // and leaves 904. The next 4,096-byte write skips 904 and sends 3,192.
                        if (skipHttpBytes > 0)
                        {
                            int c = Math.Min(count, skipHttpBytes);
                            if (c > 0)
                            {
                                offset += c;
                                count -= c;
                                skipHttpBytes -= c;
                            }
                        }
                        if (count > 0)
                        {
                            http.Write(buffer, offset, count);
                        }
                    }
                    catch
                    {
                        // Within 60 seconds of construction the error is rethrown; after that,
                        // HTTP is detached and writing goes on.
                        if (!ContinueWithoutHttp())
                        {
                            throw;
                        }
                        HttpStreamingCanceled();
                    }
                }
                length += count;
            }

            public override void WriteByte(byte value)
            {
                file.WriteByte(value);
                if (http != null)
                {
                    try
                    {
                        if (skipHttpBytes > 0)
                        {
                            --skipHttpBytes;
                        }
                        else
                        {
                            http.WriteByte(value);
                        }
                    }
                    catch
                    {
                        if (!ContinueWithoutHttp())
                        {
                            throw;
                        }
                        HttpStreamingCanceled();
                    }
                }

                ++length;
            }

            /// <summary>
            /// Closes the file first and keeps its error, then closes HTTP while ignoring errors,
            /// and finally rethrows the file error. This way both closes are always attempted.
            /// </summary>
            public override void Close()
            {
                Exception e = null;
                try
                {
                    if (file != null)
                    {
                        file.Close();
                        file = null;
                    }
                }
                catch (Exception ex)
                {
                    e = ex;
                }

                if (http != null)
                {
                    try
                    {
                        http.Close();
                    }
                    catch
                    {
                    }
                    http = null;
                }

                if (e != null) throw e;
            }

            public override void Flush()
            {
                if (file != null)
                {
                    file.Flush();
                }
                try
                {
                    // HTTP is flushed only once all skip bytes are used up, so nothing is pushed
                    // to the client early.
                    if (http != null && skipHttpBytes <= 0) http.Flush();
                }
                catch
                {
                    if (!ContinueWithoutHttp())
                    {
                        throw;
                    }
                    HttpStreamingCanceled();
                    // Failed later, ignore since we will cut the file anyhow
                }
            }

            /// <summary>
            /// Counted from the TeeStream's construction, which is when the decoder asked for its
            /// output stream.
            /// </summary>
            bool ContinueWithoutHttp()
            {
                int secs = (int)(DateTime.Now - started).TotalSeconds;
                return secs >= MinSecondsContinueWithoutHttp;
            }

            /// <summary>
            /// Notifies the task only once, because http is null afterwards and later writes go to
            /// the file only.
            /// </summary>
            void HttpStreamingCanceled()
            {
                if (http != null)
                {
                    task.StreamingCanceled();
                    http = null;
                }
            }

            public override long Length
            {
                get { return length; }
            }

            public override long Position
            {
                get
                {
                    return length;
                }
                set
                {
                    NotSupported();
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                NotSupported();
                return 0;
            }

            public override long Seek(long offset, System.IO.SeekOrigin origin)
            {
                NotSupported();
                return 0;
            }

            public override void SetLength(long value)
            {
                NotSupported();
            }

            void NotSupported()
            {
                throw new NotSupportedException();
            }
        }
    }
}
