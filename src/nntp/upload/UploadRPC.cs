/*
 * Wraps the upload service's calls on an RpcClient the caller owns. Each call keeps the same
 * order: Call with the method name, send the arguments, CheckError, read the result, then
 * EndOfMethodCall. Send and End hold the shared start and end of the calls keyed by one ID. Links
 * travel the same way in both directions: true comes before each link and false ends the list.
 * Reads and writes must match the server's field order exactly, or every later field is misread.
 */
using System.Collections.Generic;
using NntpApp.nntp.server;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// The upload service's calls, over an open RpcClient.
	/// </summary>
	public static class UploadRPC
	{
		/// <summary>
		/// A page of uploads; procedure is "my_uploads", "best_uploads_by_category",
		/// "new_uploads_by_category" or "admin", id the category where it needs one.
		/// </summary>
		public static List<Upload> GetUploadList(RpcClient rpc, string procedure, long id, int offset, int count, out int total)
		{
			rpc.Call("upload_list", false);
			rpc.str.SendString(procedure);
			rpc.str.SendLong(id);
			rpc.str.SendInt(offset);
			rpc.str.SendInt(count);
			rpc.CheckError();
			// The server sends total before the list, so it must be read first.
			total = rpc.str.GetInt();
			List<Upload> list = rpc.GetList(() => ReadUpload(rpc.str));
			rpc.str.EndOfMethodCall();
			return list;
		}

		static Upload ReadUpload(RpcStream str)
		{
			Upload u = new Upload();
			u.ID = str.GetLong();
			u.Title = str.GetString();
			List<string> links = new List<string>();
			// For example, true, "a", true, "b", false gives two links; a lone false gives an
			// empty array, never null.
			while (str.GetBool())
			{
				links.Add(str.GetString());
			}
			u.Links = links.ToArray();
			u.Comment = str.GetString();
			u.Newsgroup = str.GetString();
			u.CategoryID = str.GetLong();
			u.IsComment = str.GetBool();
			u.State = str.GetString();
			u.StateParam = str.GetString();
			u.Uploaded = str.GetDate();
			u.Created = str.GetDate();
			u.FilegroupID = str.GetLong();
			u.FileSize = str.GetLong();
			u.Author = str.GetString();
			u.MyUpload = str.GetBool();
			u.NumComments = str.GetInt();
			u.AvgRating = str.GetInt();
			u.Flags = str.GetInt();
			u.Type = str.GetInt();
			u.AddSignature = str.GetBool();
			return u;
		}

		/// <summary>
		/// Queues a new upload (ID 0) or changes one of the account's uploads; returns its ID.
		/// </summary>
		public static long SaveUpload(RpcClient rpc, Upload u)
		{
			rpc.Call("upload_save", false);
			rpc.str.SendLong(u.ID);
			rpc.str.SendString(u.Title);
			// Null Links sends only the closing false, the same as an empty list.
			foreach (string link in u.Links ?? new string[0])
			{
				rpc.str.SendBool(true);
				rpc.str.SendString(link);
			}
			rpc.str.SendBool(false);
			rpc.str.SendString(u.Comment);
			rpc.str.SendString(u.Newsgroup);
			rpc.str.SendLong(u.CategoryID);
			rpc.str.SendBool(u.IsComment);
			// Only these editable fields are sent; state, dates, size, rating and counters are not
			// part of a save.
			rpc.str.SendString(u.Author);
			rpc.str.SendInt(u.Flags);
			rpc.str.SendInt(u.Type);
			rpc.str.SendBool(u.AddSignature);
			rpc.CheckError();
			// The server returns the upload's ID, which is a new one when u.ID was 0.
			long id = rpc.str.GetLong();
			rpc.str.EndOfMethodCall();
			return id;
		}

		/// <summary>
		/// Send checks no error; every caller finishes through End or GetText.
		/// </summary>
		static void Send(RpcClient rpc, string method, long id)
		{
			rpc.Call(method, false);
			rpc.str.SendLong(id);
		}

		static void End(RpcClient rpc)
		{
			rpc.CheckError();
			rpc.str.EndOfMethodCall();
		}

		public static void DeleteUpload(RpcClient rpc, long id)
		{
			Send(rpc, "upload_delete", id);
			End(rpc);
		}

		public static void SetUploadState(RpcClient rpc, long id, string state, string stateParam)
		{
			Send(rpc, "upload_set_state", id);
			rpc.str.SendString(state);
			rpc.str.SendString(stateParam);
			End(rpc);
		}

		public static void SetAutoUpload(RpcClient rpc, long id, bool enable)
		{
			Send(rpc, "upload_set_auto", id);
			rpc.str.SendBool(enable);
			End(rpc);
		}

		/// <summary>
		/// Shared by the log and NFO calls, each of which returns a single string for the ID.
		/// </summary>
		static string GetText(RpcClient rpc, string method, long id)
		{
			Send(rpc, method, id);
			rpc.CheckError();
			string text = rpc.str.GetString();
			rpc.str.EndOfMethodCall();
			return text;
		}

		public static string GetLog(RpcClient rpc, long id)
		{
			return GetText(rpc, "upload_log", id);
		}

		public static string GetUploadNfo(RpcClient rpc, long id)
		{
			return GetText(rpc, "upload_nfo", id);
		}

		public static List<UploadWebsite> GetUploadWebsites(RpcClient rpc)
		{
			rpc.Call("upload_websites", false);
			rpc.CheckError();
			// Each website is read in this field order; the delegate reads through rpc.str, the
			// same stream as the call.
			List<UploadWebsite> list = rpc.GetList(delegate {
				UploadWebsite w = new UploadWebsite();
				w.ID = rpc.str.GetLong();
				w.Name = rpc.str.GetString();
				w.Link = rpc.str.GetString();
				w.LinkMatch = rpc.str.GetString();
				w.Category = rpc.str.GetString();
				w.Language = rpc.str.GetString();
				return w;
			});
			rpc.str.EndOfMethodCall();
			return list;
		}
	}
}
