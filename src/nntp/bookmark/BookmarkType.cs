namespace NntpApp.nntp.bookmark {
    /// <summary>
    /// What a bookmark points to (stored as int). FILEGROUP, SEARCH_IMAGE and SearchThread are
    /// other names of Filegroup, SearchImage and Search.
    /// </summary>
    public enum BookmarkType {
        Thread = 0,
        Filegroup = 1,
        Search = 2,
        SearchFile = 3,
        SearchImage = 4,
        Newsgroup = 5,
        ALBUM = 6,

        FILEGROUP = Filegroup,
        SEARCH_IMAGE = SearchImage,
        SearchThread = Search
    }
}
