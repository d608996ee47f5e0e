using System;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// Asks for the reason and starts a kick vote against a user; the server shows the vote to
	/// the others in the room.
	/// </summary>
	public class ChatBanRequestForm : InputTextForm
	{
		private static XResource resources = new XResource("Chat: Kick Vote");

		public ChatBanRequestForm(string nickname)
			: base(resources.Title, resources["label_reason", nickname], "",
				delegate(string reason) { return RequestVote(nickname, reason); })
		{
		}

		private static bool RequestVote(string nickname, string reason)
		{
			try
			{
				using (RpcClient client = new RpcClient(RpcClient.ServerType.Chat))
				{
					client.ChatBanUser(nickname, 0, reason, true, false);
				}
				return true;
			}
			catch (Exception ex)
			{
				ZalraDorUtil.Error(ZalraDor.Instance, ex);
				return false;
			}
		}
	}
}
