/*
 * Keeps an in-memory set of chat nicknames to ignore; entries are never removed, and the user's
 * own nickname is refused.
 */
using System;
using NntpApp.util;

namespace NntpApp.nntp.chat
{

	public class ChatIgnoreUser
	{
		public static ChatIgnoreUser Instance = new ChatIgnoreUser();

		private Set<string> users = new Set<string>();

		private ChatIgnoreUser()
		{
		}

		public void IgnoreUser(string user)
		{
			if (user == null) return;
			if (user == ChatUtil.GetNickname()) return;
			lock (this) 
			{
				users.Add(user);
			}
		}

		public bool IsIgnored(string user)
		{
			if (user == null) return false;
			bool result;
			lock (this) 
			{
				result = users.Contains(user);
			}
			return result;
		}

	}
}
