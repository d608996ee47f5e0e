/*
 * Each method only constructs an AutoDownloadLoader from its arguments and keeps no reference to
 * it.
 */
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.nntp.autodl
{
	public static class AutoDownloadManagerWindows
	{
		public static void AddArticle(string newsgroup, string threadName, Article article) {
			new AutoDownloadLoader(newsgroup, threadName, article);
		}

		public static void AddThread(long threadID, FailedStartAction action) {
			new AutoDownloadLoader(threadID, action);
		}

		public static void AddThread(Filegroup thread, FailedStartAction action) {
			new AutoDownloadLoader(thread, action);
		}

		public static void AddThreads(long[] threads) {
			// Batches always pass FailedStartAction.CANCEL, while the single-thread overloads let
			// the caller choose the action.
			new AutoDownloadLoader(threads, FailedStartAction.CANCEL);
		}
	}
}
