namespace NntpApp.nntp {
	/// <summary>
	/// View and download state of an article or filegroup, kept by ArticleStatus.
	/// DOWNLOADING_FILES and NOT_DOWNLOADED are the names the article commands use.
	/// </summary>
	public enum ViewState {
		New, Neutral, Seen, Updated, Watched, Ignored, Requested, Download, Error,
		DOWNLOADING_FILES = Requested,
		NOT_DOWNLOADED = New
	}
}
