/*
 * Removes bookmarks whose thread the server reports as erased. Run decides from the stored
 * last-check time whether to start a background thread; that thread waits ten minutes, gathers
 * thread IDs from thread and file group bookmarks, asks the bookmark server which are erased, and
 * removes the matching bookmarks. The last-check time is stored only after a server call that did
 * not throw, so a run with no thread IDs or a failed call leaves it unchanged.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;
using NntpApp.nntp.server;
using NntpApp.nntp.bookmark;
using System.Threading;
using NntpApp.nntp;

namespace NntpApp.nntp.bookmark {
    public class BookmarkExistsCheck {

        public static readonly BookmarkExistsCheck Instance = new BookmarkExistsCheck();

        private BookmarkExistsCheck() {
        }

        public void Run() {
            DateTime lastBookmarkCheck = AppConfig.Instance.GetLastBookmarkCheck();
            // A check less than a day ago, say 0.25 days, skips the run; a stored time that is now
            // or in the future does not, since only differences strictly between 0 and 1 return
            // early.
            if (lastBookmarkCheck != DateTime.MinValue) {
                double diffDay = (DateTime.Now - lastBookmarkCheck).TotalDays;
                if (diffDay < 1.0 && diffDay > 0.0)
                    return;
            }

            ThreadUtil.StartThread("CheckBookmarks", new ThreadStart(_Run));
        }

        private void _Run() {
            try {
                Thread.Sleep(new TimeSpan(0, 10, 0));
                List<Bookmark> bookmarks = new List<Bookmark>();
                bookmarks.AddRange(BookmarkList.Instance.GetList(BookmarkType.Thread));
                bookmarks.AddRange(BookmarkList.Instance.GetList(BookmarkType.Filegroup));

                Map<long, Bookmark> bookmarkIds = new Map<long, Bookmark>();
                List<long> filegroupIds = new List<long>();
                foreach (Bookmark bookmark in bookmarks) {
                    try {
                        ZalraDorLink link = ZalraDorLink.ParseLink(bookmark.Link);
                        // File group bookmarks count too, but only when their link parses as a
                        // thread link with a positive ID.
                        if (link != null && link.IsThreadLink && link.ID > 0) {
                            // If two bookmarks share an ID, the map keeps the later one while the
                            // ID is sent to the server twice, so only that later bookmark can be
                            // removed.
                            bookmarkIds[link.ID] = bookmark;
                            filegroupIds.Add(link.ID);
                        }
                    } catch (Exception x) {
                        AppLog.Log(x);
                    }
                }

                if (filegroupIds.Count > 0) {
                    Set<long> existingFilegroupIds = new Set<long>();
                    Set<long> erasedFilegroupIds = new Set<long>();

                    bool error = false;
                    try {
                        using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Bookmark))
                            rpc.FilegroupExists(filegroupIds.ToArray(), out existingFilegroupIds, out erasedFilegroupIds);
                    } catch (Exception x1) {
                        error = true;
                    }

                    if (!error) {
                        List<Bookmark> removeBookmarks = new List<Bookmark>();
                        // Bookmarks of erased file groups are removed.
                        foreach (long id in erasedFilegroupIds) {
                            Bookmark bookmark = bookmarkIds[id];
                            if (bookmark != null)
                                removeBookmarks.Add(bookmark);
                        }

                        if (removeBookmarks.Count > 0) {
                            try {
                                foreach (Bookmark bookmark in removeBookmarks)
                                    BookmarkList.Instance.RemoveBookmark(bookmark);
                            } catch (Exception x) {
                                AppLog.Log("Remove bookmark", x);
                            }
                        }
                    }
                    if (!error)
                        AppConfig.Instance.SetLastBookmarkCheck();
                }
            } catch (Exception x) {
                AppLog.Log("BookmarkCheck", x);
            }
        }
    }
}
