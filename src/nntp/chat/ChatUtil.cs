using System;
using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// The own chat nickname and the rules for nicknames and messages.
	/// </summary>
	public class ChatUtil
	{
		public static XResource resources = new XResource("Chat");
		public static readonly XColor DefaultUserColor = XColor.Black;

		const string CfgNickname = "Chat.Nickname";
		const int MaxNicknameLength = 12;
		const int MaxMessageLength = 500;

		public static string GetNickname()
		{
			return AppConfig.Instance.GetString(CfgNickname);
		}

		public static void SetNickname(string nickname)
		{
			AppConfig.Instance.Set(CfgNickname, nickname);
		}

		/// <summary>
		/// Tells the chat server the new name, registering it for the account when the register
		/// option is set. Runs in the background; a refusal shows when the next message is sent.
		/// </summary>
		public static void SetServerNickname(string nickname)
		{
			bool register = AppConfig.Instance.GetChatRegisterNickname();
			ThreadUtil.StartThread("SetNickname", delegate {
				try
				{
					using (RpcClient rpc = RpcClient.Chat())
					{
						rpc.ChatSetNickname(nickname, register);
					}
				}
				catch (Exception ex)
				{
					AppLog.Log(ex);
				}
			});
		}

		/// <summary>
		/// Trims the name; returns null unless it has 1 to 12 letters, digits, '_', '-' or '.'.
		/// </summary>
		public static string NormalizeNickname(string nickname)
		{
			if (nickname == null) return null;
			nickname = nickname.Trim();
			if (nickname.Length == 0 || nickname.Length > MaxNicknameLength) return null;
			foreach (char c in nickname)
			{
				if (!Char.IsLetterOrDigit(c) && c != '_' && c != '-' && c != '.') return null;
			}
			return nickname;
		}

		public static bool IsValidNickname()
		{
			return NormalizeNickname(GetNickname()) != null;
		}

		/// <summary>
		/// Users without a nickname get a server name starting with '~', which no valid nickname has.
		/// </summary>
		public static bool IsAnonymous(string nickname)
		{
			return StringUtil.IsEmpty(nickname) || nickname.StartsWith("~");
		}

		/// <summary>
		/// One line of at most 500 characters, with control characters and runs of spaces
		/// condensed to one space.
		/// </summary>
		public static string NormalizeMessage(string message)
		{
			if (message == null) return "";
			return StringUtil.Left(StringUtil.CondenseSpaces(message).Trim(), MaxMessageLength);
		}

		public static string AddSmiley(string text, string code)
		{
			if (StringUtil.IsNotEmpty(text) && !text.EndsWith(" "))
				text += " ";
			return text + code + " ";
		}
	}
}
