/*
 * Contract with three methods: one takes paging figures, one takes lists of Thumbnail objects, and
 * one exposes the implementing Control.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace NntpApp.nntp.thumbnail
{
    public interface IThumbnailPanel
    {
        void SetupPages(int curPage, int numPages, int totalCount);
        void AddThumbnails(List<Thumbnail> thumbnails);
        Control GetControl();      
    }
}
