/*
 * Picks the icon for a bookmark from its target type.
 */
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.bookmark {
    public static class BookmarkUtil {
        public static XImage GetIcon(Bookmark bookmark) {
            switch (bookmark.TargetType) {
            case BookmarkType.Thread:
                // Threads use the file group's icon when the bookmark holds one.
                if (bookmark.Filegroup != null)
                    return NntpUtil.GetThreadIcon(bookmark.Filegroup, false, false);
                return XImage.Thread;
            case BookmarkType.Filegroup:
                return XImage.Filegroup;
            case BookmarkType.Search:
            case BookmarkType.SearchFile:
            case BookmarkType.SearchImage:
                return XImage.Search;
            case BookmarkType.Newsgroup:
                if (bookmark.Newsgroup != null)
                    return NntpUtil.GetNewsgroupIcon(bookmark.Newsgroup);
                // Without a loaded newsgroup the name comes from the link; a subscribed group
                // supplies the icon when found, otherwise a new Newsgroup built from that name
                // does.
                ZalraDorLink link = ZalraDorLink.ParseLink(bookmark.Link);
                if (link != null && link.Newsgroup != null) {
                    Newsgroup newsgroup = NewsgroupList.Subscribed.Find(link.Newsgroup);
                    if (newsgroup == null)
                        newsgroup = new Newsgroup(link.Newsgroup);

                    return NntpUtil.GetNewsgroupIcon(newsgroup);
                }
                return XImage.Newsgroup;
            }
            // Types not listed get the default value.
            return default(XImage);
        }
    }
}
