/*
 * Wraps the three server calls for upload wishes on an RpcClient the caller opens and disposes.
 * Each call sends its method name and any arguments, then runs CheckError, then reads any reply,
 * and ends with EndOfMethodCall.
 */
using System.Collections.Generic;
using NntpApp.nntp.server;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// Links users ask to have uploaded, over an open RpcClient.
	/// </summary>
	public static class UploadWishlistRpc
	{
		public static void CreateUploadWishlist(RpcClient rpc, string link, string comment, string email)
		{
			rpc.Call("wishlist_create", false);
			rpc.str.SendString(link);
			rpc.str.SendString(comment);
			rpc.str.SendString(email);
			rpc.CheckError();
			rpc.str.EndOfMethodCall();
		}

		public static List<UploadWishlist> QueryUploadWishlist(RpcClient rpc)
		{
			// This call takes no arguments, so CheckError comes straight after it, before the list
			// is read.
			rpc.Call("wishlist_query", false);
			rpc.CheckError();
			// Each element is read field by field in the order ID, link, comment, e-mail, creation
			// date, and this order must match the server's reply.
			List<UploadWishlist> list = rpc.GetList(delegate {
				UploadWishlist w = new UploadWishlist();
				w.ID = rpc.str.GetLong();
				w.Link = rpc.str.GetString();
				w.Comment = rpc.str.GetString();
				w.Email = rpc.str.GetString();
				w.Created = rpc.str.GetDate();
				return w;
			});
			rpc.str.EndOfMethodCall();
			return list;
		}

		public static void DeleteUploadWishlist(RpcClient rpc, List<long> ids)
		{
			rpc.Call("wishlist_delete", false);
			rpc.str.SendLongList(ids);
			rpc.CheckError();
			rpc.str.EndOfMethodCall();
		}
	}
}
