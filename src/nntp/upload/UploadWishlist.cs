using System;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// A link a user asked to be uploaded.
	/// </summary>
	public class UploadWishlist
	{
		public long ID;
		public string Link;
		public string Comment;
		public string Email;
		public DateTime Created;
	}
}
