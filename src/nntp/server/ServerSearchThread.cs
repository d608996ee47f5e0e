/*
 * Runs one server search for either files or file groups and filters the results into the public
 * lists. Any exception is stored in Error instead of being thrown. The finished delegate is called
 * with true after both success and failure, unless Cancel was set.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Searches files or file groups on a worker thread. The results are filtered like the web
	/// search does; after Cancel no callback is made.
	/// </summary>
	public class ServerSearchThread
	{
		public delegate void SearchFinishedDlg(ServerSearchThread result, bool finished);

		public string SearchQuery;
		public string SearchCategory;
		public bool SearchFiles;
		/// <summary>
		/// Cancel is checked only after the request returns, so setting it suppresses the callback
		/// but does not stop a search already running.
		/// </summary>
		public volatile bool Cancel;

		public Exception Error;
		public List<Article> FoundFiles = new List<Article>();
		public List<Filegroup> FoundFilesgroups = new List<Filegroup>();

		public void Start(SearchFinishedDlg finished)
		{
			ThreadUtil.StartThread("ServerSearch", delegate {
				Program.SetLanguage();
				try
				{
					FilterSearchResults filter = new FilterSearchResults();
					using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Search))
					{
						if (SearchFiles)
						{
							FoundFiles = filter.FilterArticles(rpc.SearchFiles(SearchQuery, SearchCategory, false, false));
						}
						else
						{
							bool more;
							FoundFilesgroups = filter.FilterFilegroups(rpc.SearchFilegroups(SearchQuery, SearchCategory, false, out more, false));
							ServerFilegroupRename.Filter(FoundFilesgroups);
						}
					}
				}
				catch (Exception ex)
				{
					Error = ex;
				}
				if (!Cancel)
				{
					finished(this, true);
				}
			});
		}
	}
}
