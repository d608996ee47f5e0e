namespace NntpApp.nntp
{
	/// <summary>
	/// The page a filegroup tab opens on. The other names are the spellings callers use for the
	/// same page.
	/// </summary>
	public enum FilegroupView
	{
		DEFAULT,
		FILES,
		COMMENTS,
		IMAGES,
		NFO,
		DOWNLOAD,
		SIMILARFILEGROUPS,

		Unset = DEFAULT,
		Files = FILES,
		FILE_LIST = FILES,
		ThreadFiles = FILES,
		ARTICLES = FILES,
		Articles = FILES,
		Overview = FILES,
		Tree = FILES,
		Comments = COMMENTS,
		Ratings = COMMENTS,
		FilesImages = IMAGES,
		THUMBNAIL_ARTICLES = IMAGES,
		Info = NFO,
		Text = NFO,
		Download = DOWNLOAD,
		WIZARD = DOWNLOAD
	}
}
