/*
 * Interface whose one method returns a Bookmark for the implementing object.
 */
namespace NntpApp.nntp.bookmark
{
    public interface BookmarkTab
    {
        Bookmark GetBookmark();       
    }
}
