using System;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Asks for the new title of a file group. The server renames it in the background (a join of
	/// the one group under the new title), then threadRenamed is called on that thread.
	/// </summary>
	public class RenameThreadForm : InputTextForm
	{
		private static XResource resources = new XResource("Rename Filegroup");

		public RenameThreadForm(Filegroup thread, ThreadRenamedDlg threadRenamed)
			: base(resources.Title, resources["label_title"], thread.Title,
				delegate(string title) { return Rename(thread, title, threadRenamed); })
		{
		}

		private static bool Rename(Filegroup thread, string title, ThreadRenamedDlg threadRenamed)
		{
			ThreadUtil.StartThread("RenameThread", delegate
			{
				try
				{
					using (RpcClient client = new RpcClient(RpcClient.ServerType.Files))
					{
						client.JoinThreads(new long[] { thread.FilegroupID }, title);
					}
					ServerFilegroupRename.AddSearchResultFilter(thread.FilegroupID, title);
					ActionLog.Add("RenameThread", title, false);
					if (threadRenamed != null)
						threadRenamed(thread, title);
				}
				catch (Exception e)
				{
					ActionLog.Add("RenameThread", title + ": " + e.Message, true);
				}
			});
			return true;
		}
	}
}
