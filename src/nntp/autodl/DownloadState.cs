namespace NntpApp.nntp.autodl
{
	/// <summary>
	/// State of an auto-download task. The tab, the wizard panel and the web GUI spell the
	/// states differently; each pair of names shares one value.
	/// </summary>
	public enum DownloadState
	{
		/// <summary>Added, the PAR file is not read yet.</summary>
		NEW = 0, Unknown = NEW,
		/// <summary>The file list is known; missing files are searched.</summary>
		KNOWN = 1, Searching = KNOWN,
		/// <summary>Too little found; waits for the next search.</summary>
		READY = 2, Incomplete = READY,
		/// <summary>Enough found; the downloads are about to be queued.</summary>
		PENDING = 3, Requested = PENDING,
		/// <summary>Downloading, verifying, repairing or extracting.</summary>
		RUNNING = 4, Downloading = RUNNING,
		/// <summary>Restarted by the user; starts again with reading the PAR file.</summary>
		RESTART = 5, Started = RESTART,
		/// <summary>Failed for good (unreadable PAR file, repair failed).</summary>
		ABORTED = 6, Error = ABORTED,
		FINISHED = 7, Complete = FINISHED, Done = FINISHED,
	}
}
