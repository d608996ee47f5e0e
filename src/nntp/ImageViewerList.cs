/*
 * Keeps an ordered list of images and drives a viewer through it. Each image is either an existing
 * local image file or a news article that may decode to one. Callers add items and move the
 * selection with the Navigate methods. The viewer hears the outcome through OnOpen when the
 * selected item has a usable file, or through OnWait while it is still missing. PreloadingStart
 * launches one background loop that first prefetches message IDs. It then keeps starting per-image
 * download threads for the selection and its neighbours, at most MaxThreads at a time. All shared
 * state is guarded by locking this instance, and each change that may unblock the loop calls
 * Monitor.PulseAll on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using NntpApp.nntp;
using NntpApp.util;
using NntpApp.nntp.server;
using NntpApp.nntp.codec;

namespace NntpApp.nntp {
    public class ImageViewerList {
        /// <summary>
        /// path is null when nothing is left to show; idxCurrent is the 1-based position in the
        /// list, or -1 if the item is not in it; idxTotal is the list count.
        /// </summary>
        public delegate void OpenDlg(String path, int idxCurrent, int idxTotal);
        /// <summary>
        /// Raised instead of OnOpen when the selected item has no usable file yet; indices are
        /// computed as for OnOpen.
        /// </summary>
        public delegate void WaitDlg(int idxCurrent, int idxTotal);

        /// <summary>
        /// Upper bound on concurrent download threads, checked against runningThreads by the
        /// preloader before it starts each download.
        /// </summary>
        private const int MaxThreads = 2;
        /// <summary>
        /// Fallback group: AddArticles accepts articles without their own newsgroup only when this
        /// is set, and _DownloadImage passes it to GetNewsgroup.
        /// </summary>
        public string Newsgroup; // optional
        private OpenDlg openHandler;
        private WaitDlg waitHandler;
        /// <summary>
        /// Display order of the items; navigation indices and the positions reported to the
        /// handlers all refer to this list.
        /// </summary>
        private List<ImageItem> list = new List<ImageItem>();

        // image currently selected
        private ImageItem selected;

        // is task istarted (cancel, not cancel)
        private bool cancel, started;

        // is previous/next file possible
        private volatile bool isPrevious, isNext;

        // # threads downloading images
        private volatile int runningThreads;

        // images waiting for a download thread
        private Queue threadImages = new Queue();

        /// <summary>
        /// Accessors are synchronized on the instance so concurrent subscribe and unsubscribe calls
        /// do not lose handlers; Open and Wait read the delegate field without taking that lock for
        /// the read itself.
        /// </summary>
        public event OpenDlg OnOpen {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { openHandler = (OpenDlg)Delegate.Combine(openHandler, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { openHandler = (OpenDlg)Delegate.Remove(openHandler, value); }
        }

        public event WaitDlg OnWait {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { waitHandler = (WaitDlg)Delegate.Combine(waitHandler, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { waitHandler = (WaitDlg)Delegate.Remove(waitHandler, value); }

        }

        /// <summary>
        /// Holds either FilePath (a local or already downloaded image) or Article (still to be
        /// decoded). Requesting marks a started download so the preloader skips the item. Error
        /// marks a failed download, after which navigation waits instead of opening.
        /// </summary>
        private class ImageItem {
            public Article Article; // usual can be null
            public string FilePath; // usual can be null
            public bool Requesting;
            public bool Error;
        }

        /// <summary>
        /// A null or empty name is ignored; anything else goes through AddFiles, so the same image,
        /// existence and duplicate checks apply.
        /// </summary>
        public void AddFile(String file) {
            if (StringUtil.IsNotEmpty(file)) {
                List<string> files = new List<string>();
                files.Add(file);
                AddFiles(files);
            }
        }

        /// <summary>
        /// Appends, in the given order, only image files that exist and are not yet listed by path.
        /// A name repeated in the input is added once, because FindByPath already sees the earlier
        /// addition. The selection and the previous/next flags are left as they are. An exception
        /// is logged, and items added before it stay in the list. The final PulseAll wakes the
        /// preloader.
        /// </summary>
        public void AddFiles(List<String> files) {
            lock (this) {
                try {
                    foreach (String file in files) {
                        if (FileNameUtil.IsImageFile(file)
                            && FileUtil.ExistsFile(file)
                            && FindByPath(file) == null) {

                            ImageItem img = new ImageItem();
                            img.FilePath = file;
                            list.Add(img);
                        }
                    }
                    Monitor.PulseAll(this);
                } catch (Exception e) {
                    AppLog.Log("ImageViewerList", e);
                }
            }
        }

        /// <summary>
        /// A null article is ignored; otherwise it goes through AddArticles as a one-element list.
        /// </summary>
        public void AddArticle(Article article) {
            if (article != null) {
                List<Article> articles = new List<Article>();
                articles.Add(article);
                AddArticles(articles);
            }
        }

        /// <summary>
        /// If an article's DownloadFile already exists on disk, it becomes a file item when that
        /// name is an image. Otherwise the article itself is added, but only when a newsgroup is
        /// known (its own or this list's) and NntpUtil judges it a likely image. Unlike AddFiles,
        /// items go through _Add, so the first one added while nothing is selected becomes the
        /// selection. There is no duplicate check here.
        /// </summary>
        public void AddArticles(List<Article> articles) {
            lock (this) {
                try {
                    foreach (Article a in articles) {
                        String file = a.DownloadFile;
                        if (File.Exists(file)) {
                            // file : maybe image
                            if (FileNameUtil.IsImageFile(file)) {
                                _AddFile(file);
                            }
                        } else {
                            // article : maybe image
                            if ((StringUtil.IsNotEmpty(a.Newsgroup) 
                                || StringUtil.IsNotEmpty(this.Newsgroup))
                                && NntpUtil.IsMaybeImageMessage(a)) {

                                _AddArticle(a);
                            }
                        }
                    }
                    Monitor.PulseAll(this);
                } catch (Exception e) {
                    AppLog.Log("ImageViewerList", e);
                }
            }
        }

        /// <summary>
        /// An unlisted path is first added through AddFile; the nested lock succeeds because
        /// monitors are reentrant. If the path is not an existing image file, the second lookup
        /// still yields null and the selection is cleared. Only the flags are updated and the
        /// preloader is woken; no OnOpen or OnWait is raised.
        /// </summary>
        public void SetSelectedFile(String path) {
            lock (this) {
                ImageItem img = FindByPath(path);
                if (img == null) {
                    AddFile(path); // creates item
                    img = FindByPath(path);
                }
                selected = img;
                UpdatePreviousNext();
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Matches only items that have a file path; removing the selected item clears the
        /// selection without recomputing the previous/next flags.
        /// </summary>
        public void RemoveFile(String path) {
            lock (this) {
                ImageItem img = FindByPath(path);
                if (img != null) {
                    list.Remove(img);
                    if (selected == img) {
                        selected = null;
                    }
                    Monitor.PulseAll(this);
                }
            }
        }

        /// <summary>
        /// The started flag limits each instance to one preloader thread; later calls only wake the
        /// existing loop. Neither started nor cancel is ever reset, so after a cancel no preloading
        /// runs again on this instance.
        /// </summary>
        public void PreloadingStart() {
            lock (this) {
                if (!started) {
                    started = true;
                    ThreadUtil.StartThread("ImageViewerList", new ThreadStart(ImagePreloader));
                }
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Running downloads still finish and store their path, but they skip selection handling.
        /// From now on Open and Wait raise no events, and the preloader loop exits when it next
        /// wakes.
        /// </summary>
        public void PreloadingCancel() {
            lock (this) {
                cancel = true;
                Monitor.PulseAll(this);
            }
        }

        public void NavigateStart() {
            Navigate(NavAction.Start);
        }
        public void NavigateEnd() {
            Navigate(NavAction.End);
        }
        public void NavigatePrevious() {
            Navigate(NavAction.Previous);
        }
        public void NavigateNext() {
            Navigate(NavAction.Next);
        }
        public void NavigatePreviousSeries() {
            Navigate(NavAction.PreviousSeries);
        }
        public void NavigateNextSeries() {
            Navigate(NavAction.NextSeries);
        }
        public void OpenSelected() {
            Navigate(NavAction.Open);
        }

        /// <summary>
        /// Both flags are volatile and computed by UpdatePreviousNext, so they are read here
        /// without locking.
        /// </summary>
        public bool IsPrevious() {
            return isPrevious;
        }

        public bool IsNext() {
            return isNext;
        }

        /// <summary>
        /// Selects the first article item that has no file, has not failed and is not being
        /// downloaded. This raises no event and does not pulse the preloader. If no such item
        /// exists, the selection is unchanged.
        /// </summary>
        public void NavigateFirstMissingFile() {
            lock (this) {
                // select first missing image, if there is one ..
                ImageItem first = null;
                foreach (ImageItem img in list) {
                    if (img.FilePath == null && !img.Error && !img.Requesting) {
                        first = img;
                        break;
                    }
                }
                if (first != null) {
                    selected = first;
                    UpdatePreviousNext();
                }
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive string equality. Article items without a file never match,
        /// and a null path returns null.
        /// </summary>
        private ImageItem FindByPath(String path) {
            lock (this) {
                if (path != null) {
                    foreach (ImageItem img in list) {
                        if (img.FilePath != null && img.FilePath == path) {
                            return img;
                        }
                    }
                }
                return null;
            }
        }

        private enum NavAction { Previous, Next, Start, End, Open, PreviousSeries,
            NextSeries };
        /// <summary>
        /// Falls back to the first item when there is no selection or it is no longer listed.
        /// Previous and Next stop at the ends: at index 0, Previous leaves the selection as it is.
        /// An event is raised only when the selection changed or the action is Open. Example: with
        /// 5 items and index 4 selected, Next does nothing, while OpenSelected raises OnOpen with 5
        /// of 5 again.
        /// </summary>
        private void Navigate(NavAction action) {            
            // Captured before any change so the comparison below can tell whether the selection
            // moved.
            ImageItem old = selected;
            lock (this) {
                if (list.Count == 0) {
                    return;
                }
                ImageItem first = list[0];
                ImageItem last = list[list.Count - 1];
                if (selected == null) {
                    selected = first;
                }
                // idx is taken before the fallback, so for an unlisted selection it stays -1.
                // Previous then does nothing, and Next moves to list[0].
                int idx = list.IndexOf(selected);
                if (idx == -1) {
                    selected = first;
                }
                if (action == NavAction.Start) {
                    selected = first;
                } else if (action == NavAction.End) {
                    selected = last;
                } else if (action == NavAction.Previous && idx > 0) {
                    selected = list[idx - 1];
                } else if (action == NavAction.Next && idx < list.Count - 1) {
                    selected = list[idx + 1];
                } else if (action == NavAction.PreviousSeries) {
                    selected = FindNextSeries(idx, false);
                } else if (action == NavAction.NextSeries) {
                    selected = FindNextSeries(idx, true);
                }

                // A null here comes from FindNextSeries finding no start item; no event is raised
                // in that case.
                if (selected != null) {
                    if (selected != old || action == NavAction.Open) {
                        // Wakes the preloader so it re-prioritises downloads around the new
                        // selection.
                        Monitor.PulseAll(this);
                        if (selected.FilePath != null && !selected.Error) {
                            Open(selected);
                        } else {
                            Wait(selected);
                        }
                    }
                }
                UpdatePreviousNext();
            }
        }

        /// <summary>
        /// Walks from the item at idx, or idx-1 when moving backwards, until an item's file path,
        /// article download file or subject differs from the start item's in more than its digits.
        /// Moving forwards it returns that first differing item; backwards it returns the item just
        /// before it, which is the earliest of the preceding run. Reaching either end returns the
        /// end item. Example: x1,a1,a2,b1 with b1 at index 3 backwards starts at a2, passes a1,
        /// stops at x1 and returns a1. It returns null when there is no start item, such as
        /// PreviousSeries at index 0.
        /// </summary>
        private ImageItem FindNextSeries(int idx, bool moveForwards) {
            if (!moveForwards) {
                idx--;
            }
            if (idx >= list.Count || idx < 0) {
                return null;
            }
            ImageItem first = list[idx];
            ImageItem nav = first;
            ImageItem last = first;
            bool stop;
            do {                
                if (moveForwards) {
                    idx++;
                } else {
                    idx--;
                }
                if (idx >= list.Count || idx < 0) {
                    return nav;
                }
                
                last = nav;
                nav = list[idx];
                stop = false;

                // Compared only when both items carry a path; for article items the subject is
                // tested only if the download-file test did not already stop.
                if (StringUtil.IsNotEmpty(nav.FilePath)
                    && StringUtil.IsNotEmpty(first.FilePath)
                    && !StringUtil.EqualsIgnoringDigits(nav.FilePath, first.FilePath)) {

                    stop = true;
                }
                if (nav.Article != null && first.Article != null) {
                    if (StringUtil.IsNotEmpty(nav.Article.DownloadFile)
                        && StringUtil.IsNotEmpty(first.Article.DownloadFile)
                        && !StringUtil.EqualsIgnoringDigits(nav.Article.DownloadFile,
                            first.Article.DownloadFile)) {

                        stop = true;
                    } else if (StringUtil.IsNotEmpty(nav.Article.Subject)
                        && StringUtil.IsNotEmpty(first.Article.Subject)
                        && !StringUtil.EqualsIgnoringDigits(nav.Article.Subject,
                            first.Article.Subject)) {

                        stop = true;
                    }
                }
            } while (!stop);

            if (moveForwards) {
                return nav;
            } else {
                return last;
            }
        }
        
        /// <summary>
        /// Runs entirely under the instance lock except while waiting. Message IDs are prefetched
        /// first, then each pass builds a priority list of the selection and its neighbours in the
        /// order +1, -1, +2, -2, +3. Example: with index 5 of 10 selected, the candidates are 5, 6,
        /// 4, 7, 3, 8. Items farther away, or any items at all while nothing is selected, are not
        /// started by this loop.
        /// </summary>
        private void ImagePreloader() {
            try {
                // first prefetch all message IDs for articles
                // to avoid multiple connections competing for the same message IDs
                lock (this) {
                    if (cancel) {
                        return;
                    }
                    PrefetchMessageIDs();
                }

                while (true) {
                    lock (this) {
                        // kill thread if wanted
                        if (cancel) {
                            return;
                        }
                        // wait til thread free to start new thread
                        if (runningThreads >= MaxThreads) {
                            // Monitor.Wait releases the lock until a pulse arrives, for example
                            // from a finishing download thread or a list change.
                            Monitor.Wait(this);
                            continue;
                        }
                        List<ImageItem> prefetch = new List<ImageItem>();

                        // first priority : download the selected article
                        if (selected != null) {
                            prefetch.Add(selected);

                            int idx = list.IndexOf(selected);
                            if (idx != -1 && idx < list.Count - 1) {
                                prefetch.Add(list[idx + 1]);
                            }
                            if (idx != -1 && idx > 0) {
                                prefetch.Add(list[idx - 1]);
                            }
                            if (idx != -1 && idx < list.Count - 2) {
                                prefetch.Add(list[idx + 2]);
                            }
                            if (idx != -1 && idx > 1) {
                                prefetch.Add(list[idx - 2]);
                            }
                            if (idx != -1 && idx < list.Count - 3) {
                                prefetch.Add(list[idx + 3]);
                            }
                        }

                        // search article to download
                        bool downloaded = false;
                        // Only article items without a file that are not already requested
                        // qualify; Contains skips items removed since the priority list was built.
                        foreach (ImageItem img in prefetch) {
                            if (!img.Requesting && img.FilePath == null && img.Article != null
                                && list.Contains(img)) {

                                downloaded = true;
                                DownloadImage(img);
                                if (runningThreads >= MaxThreads) {
                                    break;
                                }
                            }
                        }
                        // Nothing was started, so the loop sleeps until a pulse instead of
                        // spinning.
                        if (!downloaded) {
                            Monitor.Wait(this);
                            continue;
                        }
                    }
                }
            } catch (Exception e) {
                AppLog.Log("ImagePreloader", e);
            }
        }

        /// <summary>
        /// Called by the preloader while it holds the lock. A failure is logged and ignored, so
        /// downloads still proceed afterwards.
        /// </summary>
        private void PrefetchMessageIDs() {
            try {
                List<Article> list = GetAllMissingArticles();
                if (list.Count < 1) {
                    return;
                }
                Article.PrefetchMessageIDs(list);
            } catch (Exception e) {
                AppLog.Log("Prefetch MsgIDs", e);
            }
        }

        /// <summary>
        /// Collects only ServerArticle items without a file whose article reports that it still
        /// needs message IDs.
        /// </summary>
        private List<Article> GetAllMissingArticles() {
            List<Article> articles = new List<Article>();
            lock (this) {
                foreach (ImageItem img in list) {
                    if (img.FilePath == null && img.Article != null 
                        && img.Article is ServerArticle
                        && ((ServerArticle)img.Article).NeedsMessageIDs()) {

                        articles.Add(img.Article);
                    }
                }
            }
            return articles;
        }

        /// <summary>
        /// Called with the lock held. Requesting is set and the thread is counted before the thread
        /// starts, so the preloader's limit check sees it at once. The item travels through
        /// threadImages because ThreadStart takes no argument.
        /// </summary>
        private void DownloadImage(ImageItem img) {
            img.Requesting = true;
            runningThreads++;

            threadImages.Enqueue(img);
            ThreadUtil.StartThread("DownloadImage", new ThreadStart(_DownloadImage));
        }

        /// <summary>
        /// Dequeues one item under the lock, downloads it without holding the lock, then stores the
        /// result under the lock again. On failure the item is removed. If it was selected, the
        /// selection moves back one and NavigateNext then steps to the item that followed it.
        /// Example: with A,B,C and B failing while selected, C ends up selected as position 2 of 2.
        /// If the list ends up with no selection, Open(null) tells the viewer.
        /// </summary>
        private void _DownloadImage() {
            ImageItem thrItem = null;
            try {
                lock (this) {
                    if (cancel || threadImages.Count == 0) {
                        return;
                    }
                    thrItem = (ImageItem)threadImages.Dequeue();
                }
                String path = _DownloadImage(thrItem);
                lock (this) {
                    // The result path, null or not, is stored even when cancelled; an item with
                    // Error set is opened by neither navigation nor the preloader.
                    thrItem.FilePath = path;
                    if (path == null) {
                        thrItem.Error = true;
                    }
                    if (cancel) {
                        return;
                    }

                    if (path == null) {
                        // error occured, remove image
                        if (selected == thrItem) {
                            // is selected, select next ..
                            int idx = list.IndexOf(selected);
                            if (idx != -1 && idx > 0) {
                                selected = list[idx - 1];
                                list.Remove(thrItem);
                                NavigateNext();
                            } else {
                                selected = null;
                                list.Remove(thrItem);
                                NavigateStart();
                            }
                        } else {
                            list.Remove(thrItem);
                            UpdatePreviousNext();
                        }
                        if (selected == null) {
                            Open(null);
                        }

                    } else if (selected == thrItem) {
                        Open(thrItem);
                    }
                }
            } catch (Exception e) {
                AppLog.Log("DownloadImage", e);
            } finally {
                
                // Runs on every exit, including the early returns, so the thread count drops and
                // the waiting preloader can start another download.
                lock (this) {
                    runningThreads--;
                    Monitor.PulseAll(this);
                }
            }
        }

        /// <summary>
        /// Decodes twice: first without a target to learn the file name and confirm it is an image,
        /// then again with a path in the configured download folder. It returns that download path,
        /// or null. An article already in the Requested state yields null, which the caller treats
        /// as a failure. Exceptions are logged and also yield null.
        /// </summary>
        private String _DownloadImage(ImageItem img) {
            try {
                Article article = img.Article;
                ArticleDecoder decoder = new ArticleDecoder();
                decoder.UseFlatrate = false;

                ViewState state = article.GetState();
                if (state == ViewState.Requested) {
                    // article already beeing downloaded
                    return null;
                }
                article.SetState(ViewState.Requested);
                try {
                    // decode article and try to find filename
                    String group = article.GetNewsgroup(this.Newsgroup);
                    decoder.Decode(group, article, NntpClient.Priority.High, null);
                    if (!decoder.IsFile || StringUtil.IsEmpty(decoder.FileName)
                        || !FileNameUtil.IsImageFile(decoder.FileName)) {
                        return null;
                    }

                    // found filename, reencode with download path
                    String filename = Path.Combine(
                        AppConfig.Instance.GetDownloadFolder(article, group, ""),
                        FileNameUtil.FixDownloadFilename(decoder.FileName));
                    decoder.Decode(group, article, NntpClient.Priority.High, filename);
                    if (!decoder.IsFile) {
                        return null;
                    }
                    return decoder.GetDownloadPath();
                } finally {
                    // Restores the earlier state only if decoding left it at Requested, so any
                    // other state set during decoding is kept.
                    if (article.GetState() == ViewState.Requested) {
                        // reset state
                        article.SetState(state);
                    }
                }
            } catch (Exception e) {
                AppLog.Log("DownloadImage", e);
                return null;
            }
        }

        /// <summary>
        /// Takes no lock itself; AddArticles calls it while holding the instance lock.
        /// </summary>
        private void _AddFile(String file) {
            ImageItem img = new ImageItem();
            img.FilePath = file;
            _Add(img);
        }

        private void _AddArticle(Article article) {
            ImageItem img = new ImageItem();
            img.Article = article;
            _Add(img);
        }

        /// <summary>
        /// The first item added while nothing is selected becomes the selection.
        /// </summary>
        private void _Add(ImageItem img) {
            list.Add(img);
            if (selected == null) {
                selected = img;
            }
            UpdatePreviousNext();
        }

        /// <summary>
        /// A missing or unlisted selection counts as index 0. Example: with 3 items and index 2
        /// selected, isPrevious is true and isNext is false. An empty list gives false for both.
        /// </summary>
        private void UpdatePreviousNext() {
            int idx = selected != null ? list.IndexOf(selected) : -1;
            if (idx == -1) {
                idx = 0;
            }
            isPrevious = idx >= 1;
            isNext = idx < list.Count - 1;
        }

        /// <summary>
        /// Computes the 1-based position and the count under the lock and then invokes the handler.
        /// Navigate and _DownloadImage call this while holding the lock, so in those cases the
        /// handler runs inside it. A null item reports a null path and position -1.
        /// </summary>
        private void Open(ImageItem item) {
            int i, n;
            lock (this) {           
                if (cancel) {
                    return;
                }
                i = list.IndexOf(item);
                if (i >= 0) {
                    i++;
                }
                n = list.Count;
            }
            if (openHandler != null) {
                openHandler(item != null ? item.FilePath : null, i, n);
            }
        }

        /// <summary>
        /// Same position arithmetic as Open; nothing is raised once cancelled.
        /// </summary>
        private void Wait(ImageItem item) {
            int i, n;
            lock (this) {
                if (cancel) {
                    return;
                }
                i = list.IndexOf(item);
                if (i >= 0) {
                    i++;
                }
                n = list.Count;
            }
            if (waitHandler != null) {
                waitHandler(i, n);
            }
        }
    }
}
