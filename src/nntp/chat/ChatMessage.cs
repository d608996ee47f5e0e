using System;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// One event received from the chat server: a message, a user list change, a comment, a
	/// file group rename and so on. Which fields are set depends on MessageType.
	/// </summary>
	public class ChatMessage
	{
		/// <summary>
		/// Names spelled two ways by the callers share one value.
		/// </summary>
		public enum MessageTypeEnum
		{
			Message, NORMAL = Message, ChatMessage = Message,
			Action, ME = Action, ChatMessageEvent = Action,
			UserList, USER_LIST = UserList,
			AddUser, CONNECT = AddUser, Enter = AddUser,
			RemoveUser, DISCONNECT = RemoveUser, Leave = RemoveUser, Part = RemoveUser, Quit = RemoveUser,
			ChangeNickname, NickChanged = ChangeNickname,
			PrivateMessage, Private = PrivateMessage, PM_PLEASE_REQUEST_OTHER = PrivateMessage,
			RenameFilegroup, RENAME = RenameFilegroup,
			KickVote, BAN_VOTE_START = KickVote,
			PrivateFile, Notify, InfoConnect, InfoDisconnect, Info, Comment, Thread = Comment, ForwardThread,
			ChatBroadcast, Kick, Ban, IGNORE, PING
		}

		public MessageTypeEnum MessageType;
		public string User;
		public bool UserIsAdmin;
		public string Message;
		public ChatUser[] UserList;
		public XImage Image = XImage.None;
		public XColor Color;
		public bool IsColor;
		public DateTime Date;
		public DateTime DateReceived = DateTime.Now;
		public bool ShowDate;
		public bool ShowTime;

		public string CommentUser;
		public long CommentID;
		public Filegroup CommentThread;
		public long CommentThreadID;
		public string CommentThreadTitle;
		public string CommentText;
		public int CommentRating;

		/// <summary>
		/// Links in Message that point at a file group, and links the server marked as spam.
		/// </summary>
		public Map<string, Filegroup> LinkToThread;
		public Set<string> SpamLinks;
		public Filegroup RenameFilegroup;
	}
}
