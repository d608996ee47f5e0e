/*
 * Turns each Comment into a comment-type ChatMessage and adds it to a ChatMessageControl that
 * fills the whole control. The constructor sets that inner control up once. Comments are always
 * shown, timestamps are allowed, chat functions are off, and comment admin functions depend on
 * Program.IsChatAdmin.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp.chat;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// The comments page of a file group: its comments, oldest first, shown like the comments of
	/// the chat.
	/// </summary>
	public class ThreadCommentControl : UserControl
	{
		private ChatMessageControl chatMessageControl;
		private System.ComponentModel.Container components = null;

		public ThreadCommentControl()
		{
			InitializeComponent();

			chatMessageControl.AlwaysShowComments = true;
			chatMessageControl.AllowTimestamp = true;
			chatMessageControl.ShowFollowDiscussion = false;
			chatMessageControl.SetChatFunctionsEnabled(false);
			chatMessageControl.SetCommentAdminFunctionsEnabled(Program.IsChatAdmin);
		}

		public bool WhiteBackground
		{
			get { return chatMessageControl.WhiteBackground; }
			set { chatMessageControl.WhiteBackground = value; }
		}

		public void Clear()
		{
			chatMessageControl.Clear();
		}

		public void Init(Filegroup filegroup, List<Comment> comments)
		{
			// Clearing first makes Init replace the previous list instead of appending to it;
			// messages are added in the order of the given list.
			chatMessageControl.Clear();
			foreach (Comment c in comments)
			{
				ChatMessage msg = new ChatMessage();
				msg.MessageType = ChatMessage.MessageTypeEnum.Comment;
				msg.User = c.User;
				msg.CommentUser = c.User;
				msg.CommentID = c.CommentID;
				msg.CommentThread = filegroup;
				msg.CommentThreadID = filegroup.FilegroupID;
				// The title is copied when Init runs, so a later rename of the group shows only
				// after Init is called again.
				msg.CommentThreadTitle = filegroup.Title;
				msg.CommentText = c.Text;
				msg.CommentRating = c.Rating;
				msg.Date = c.Date;
				msg.ShowDate = true;
				chatMessageControl.AddMessage(msg);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.chatMessageControl = new NntpApp.nntp.chat.ChatMessageControl();
			this.SuspendLayout();
			// chatMessageControl
			this.chatMessageControl.AutoScroll = true;
			this.chatMessageControl.BackColor = System.Drawing.Color.White;
			this.chatMessageControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chatMessageControl.Font = new System.Drawing.Font("Arial", 9.75F);
			this.chatMessageControl.Location = new System.Drawing.Point(0, 0);
			this.chatMessageControl.Name = "chatMessageControl";
			this.chatMessageControl.Size = new System.Drawing.Size(600, 400);
			this.chatMessageControl.TabIndex = 0;
			// ThreadCommentControl
			this.Controls.Add(this.chatMessageControl);
			this.Name = "ThreadCommentControl";
			this.Size = new System.Drawing.Size(600, 400);
			this.ResumeLayout(false);
		}
	}
}
