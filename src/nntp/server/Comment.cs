using System;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// A comment written about a file group, as the server keeps it.
	/// </summary>
	public class Comment
	{
		public long CommentID;
		public long FilegroupID;
		public string User;
		public DateTime Date;
		public string Text;
		public int Rating;
	}
}
