/*
 * Pairs a Watch with a Filegroup, which is held in a field named Thread.
 */
namespace NntpApp.nntp.watch
{
	public class WatchResult
	{
		public Watch Watch;
		public Filegroup Thread;
	}
}
