/*
 * Runs comment moderation calls on their own background threads, so callers return at once and
 * never see the result or exceptions.
 */
using NntpApp.util;

namespace NntpApp.nntp.server
{
	public class CommentUtil
	{
		public static void DeleteComment(long commentID)
		{
			ThreadUtil.StartThread("DeleteComment", delegate{
				using (RpcClient rpc = RpcClient.Edit()) 
				{
					rpc.DeleteComment(commentID);
				}
			});
		}

		public static void BanWritingComments(long commentID)
		{
			ThreadUtil.StartThread("BanComment", delegate{
				using (RpcClient rpc = RpcClient.Edit()) 
				{
					rpc.BanComment(commentID);
				}
			});
		}

	}
}
