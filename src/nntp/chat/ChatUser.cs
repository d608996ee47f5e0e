/*
 * Describes one chat participant. The anonymous and known flags are worked out from the nickname
 * when the object is built, and the active flag starts false. SortAdminName orders users by rank
 * and then by nickname through DelegateComparer.
 */
using NntpApp.util;
using System;

namespace NntpApp.nntp.chat
{
	public class ChatUser
	{
		private class SortAdminNameImpl : DelegateComparer<ChatUser>
		{
			/// <summary>
			/// Ranks run admin 1, known 2, active 3, others 4. Anonymous is tested first, so an
			/// anonymous admin still gets 5 and sorts last.
			/// </summary>
			public override IComparable Get(ChatUser user)
			{
				if (user.IsAnonymous)
				{
					return 5;
				}
				if (user.IsAdmin)
				{
					return 1;
				}
				if (user.IsKnown)
				{
					return 2;
				}
				if (user.IsActive)
				{
					return 3;
				}
				return 4;
			}
			public override IComparable Get2(ChatUser user)
			{
				return user.Nickname;
			}
		}
		/// <summary>
		/// A single comparer instance shared by all callers; it has no state of its own.
		/// </summary>
		public static readonly DelegateComparer<ChatUser> SortAdminName = new ChatUser.SortAdminNameImpl();
		public string Nickname;
		public bool IsAdmin;
		public bool IsAnonymous;
		public bool IsKnown;
		public bool IsActive;
		public XColor Color = ChatUtil.DefaultUserColor;
		public ChatUser(string nickname, bool isAdmin)
		{
			this.Nickname = nickname;
			this.IsAdmin = isAdmin;
			this.IsAnonymous = ChatUtil.IsAnonymous(nickname);
			this.IsKnown = AppConfig.Instance.IsChatKnownUser(nickname);
			this.IsActive = false;
		}
		/// <summary>
		/// Identity is the nickname alone, so flags and color play no part in equality or hashing.
		/// </summary>
		public override bool Equals(object obj)
		{
			return ((ChatUser)obj).Nickname == this.Nickname;
		}
		public override int GetHashCode()
		{
			return this.Nickname.GetHashCode();
		}
		public override string ToString()
		{
			return this.Nickname;
		}
	}
}
