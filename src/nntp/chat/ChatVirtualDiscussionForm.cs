/*
 * A chat window follows one user's conversation. It seeds a set of included users from the message
 * it was opened with, replays the stored history for them, and then keeps listening to live
 * messages. The set grows when "@name" mentions link an included user with another user. It
 * shrinks on part or quit messages or on manual removal, and manually removed names are refused by
 * AddUser from then on. The users list is replaced rather than mutated, and it is pushed to the
 * table through UpdateUsers on the UI thread. The listener added in the constructor is removed in
 * Dispose, which the Closed handler triggers.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using NntpApp.nntp.server;
using NntpApp.util;
using static NntpApp.nntp.server.RpcClient;
using NntpApp.controls;
using NntpApp.forms;

namespace NntpApp.nntp.chat
{
	public class ChatVirtualDiscussionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Kept in a field so that Dispose removes the same delegate instance that the constructor
		/// registered.
		/// </summary>
		private ChatMessageReceivedDlg myReceiveEvent;
		private System.Windows.Forms.TextBox textBoxMessage;
		private NntpApp.controls.TableString tableUsers;
		private System.Windows.Forms.Panel panel1;
		private ChatMessageControl chatMessageControl;
		private System.Windows.Forms.LinkLabel linkLabelSmiley;
		/// <summary>
		/// Names whose messages are shown. AddUser and RemoveUser replace the field with a new list
		/// instead of mutating it, so a list already handed to the table never changes underneath
		/// it.
		/// </summary>
		private List<string> users = new List<string>();
		/// <summary>
		/// Names removed through the context menu. AddUser checks them and refuses to add them
		/// again. Every access is locked.
		/// </summary>
		private Set<string> removedUsers = new Set<string>();
		/// <summary>
		/// The user captured when the context menu opened. The click handlers act on this name, not
		/// on whatever the table selection is at click time.
		/// </summary>
		private string ctxMenuUser;
		private System.Windows.Forms.ContextMenu ctxMenuChat;
		private System.Windows.Forms.MenuItem miName;
		private System.Windows.Forms.MenuItem miPrivateMsg;
		private System.Windows.Forms.MenuItem miSendFile;
		private System.Windows.Forms.MenuItem miIgnoreUser;
		private System.Windows.Forms.MenuItem miBanUserVote;
		private System.Windows.Forms.MenuItem miBanUser;
		private System.Windows.Forms.MenuItem miRemove;
		private static XResource resources = new XResource("Chat: Follow Discussion");
		private System.ComponentModel.Container components = null;	// Required designer variable.
		/// <summary>
		/// Passed by ref to ChatUtilWindows.SetReplyToUser, so its value carries over from one
		/// reply click to the next.
		/// </summary>
		private string lastReplyUser;

		#region public ChatVirtualDiscussionForm(ChatMessage msg)

		public ChatVirtualDiscussionForm(ChatMessage msg)
		{
			InitializeComponent();	// Required for Windows Form Designer support
			this.chatMessageControl.AllowTimestamp = true;
			this.chatMessageControl.HighlightMessagesForMe = true;
			this.chatMessageControl.HighlightMyMessages = true;
			this.chatMessageControl.ShowFollowDiscussion = true;
			this.tableUsers.CaptureFocus = false;
			InitTable();

			this.Icon = NntpApp.forms.ZalraDor.AppIcon;
			// History is replayed before the listener is registered, so replayed messages are
			// added to the control before any live message is processed.
			InitMessages(msg);

			this.myReceiveEvent = new ChatMessageReceivedDlg(OnMessageReceived);


			//
			// connect
			//
			ChatServerConnection.Instance.AddListener(myReceiveEvent);

			// Write permission is read once here for the text box, while the context menu reads it
			// again on each popup.
			bool chatWriteAllowed = ServerPermission.ChatWriteAllowed;

			this.textBoxMessage.Enabled = chatWriteAllowed;
			this.linkLabelSmiley.Enabled = chatWriteAllowed;


			this.Text = resources.Title;
			// A non-empty user prefixes the title, for example "alice - " followed by the resource
			// title.
			if (StringUtil.IsNotEmpty(msg.User))
			{
				this.Text = msg.User + " - " + this.Text;
			}


			WinUtil.Translate(resources, linkLabelSmiley);

			WinUtil.Translate(resources, miPrivateMsg, "miPrivateMsg");
			WinUtil.Translate(resources, miSendFile, "miSendFile");
			WinUtil.Translate(resources, miIgnoreUser, "miIgnoreUser");
			WinUtil.Translate(resources, miBanUserVote, "miBanUserVote");
			WinUtil.Translate(resources, miBanUser, "miBanUser");
			WinUtil.Translate(resources, miRemove, "miRemove");

			WinUtil.InitColors(this);
		}

		#endregion

		#region private void InitTable()

		private void InitTable()
		{
			// A single unsortable column. The table items are plain strings, so ColUserName only
			// casts them back.
			TableString.Column colName = this.tableUsers.AddColumn("user", "User", 100);
			colName.AddText(new Table<string>.GetText(this.ColUserName));
			colName.CanSort = false;

			this.tableUsers.Localize(resources);
		}

		#endregion

		#region private string ColUserName(object obj)

		private string ColUserName(object obj)
		{
			return (string)obj;
		}

		#endregion


		#region private void InitMessages(ChatMessage msg)

		/// <summary>
		/// Only msg.User seeds the set, so an empty user means nothing is replayed. The first pass
		/// widens the set from messages and comments received between 2 minutes before and 10
		/// minutes after msg; for example, a message at 12:00 gives a window from 11:58 to 12:10.
		/// The second pass then walks the whole history, not just the window, and shows messages,
		/// actions and comments from included users.
		/// </summary>
		private void InitMessages(ChatMessage msg)
		{
			try
			{
				// init all possibly users
				this.chatMessageControl.InitUsers(ChatServerConnection.Instance.GetUserList());

				
				this.users = new List<string>();
				if (StringUtil.IsNotEmpty(msg.User))
				{
					this.users.Add(msg.User);
				}


				// update discussion
				if (this.users.Count > 0)
				{
					List<ChatMessage> list = ChatMessageHistory.Instance.GetAllMessages();

					DateTime fromDate = msg.DateReceived.AddMinutes(-2);
					DateTime toDate = msg.DateReceived.AddMinutes(10);

					// first add all users
					foreach (ChatMessage m in list)
					{
						if (m.MessageType == ChatMessage.MessageTypeEnum.Message || m.MessageType == ChatMessage.MessageTypeEnum.Comment)
						{
							if (m.DateReceived >= fromDate && m.DateReceived <= toDate)
							{
								// This passes false because the table is filled once by the Load
								// handler, after replay ends.
								this.UpdateIncludedUsers(m, false);
							}
						}
					}

					// then print all messages
					bool isDisplayed;
					// The second pass uses the final set, so an early message from a user who was
					// only included later in the window is still shown.
					foreach (ChatMessage m in list)
					{
						isDisplayed = false; 

						if (m.MessageType == ChatMessage.MessageTypeEnum.Message)
						{
							isDisplayed = this.IsIncludedUser(m.User);
						}
						else if (m.MessageType == ChatMessage.MessageTypeEnum.Action)
						{
							isDisplayed = this.IsIncludedUser(m.User);
						}
						else if (m.MessageType == ChatMessage.MessageTypeEnum.Comment)
						{
							// Comments are attributed to CommentUser rather than User, which
							// matches how UpdateIncludedUsers picks the sender.
							isDisplayed = this.IsIncludedUser(m.CommentUser);
						}

						if (isDisplayed)
						{
							this.AddMessage(m);
						}
						
					}
				}
			}
			catch (Exception exc)
			{
				// Any exception stops the rest of the replay, and it is only logged.
				AppLog.Log("ChatVirtualDiscussionForm.InitUsers", exc);
			}
		}

		#endregion



		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unhooking here stops the shared connection from calling into a disposed form.
				ChatServerConnection.Instance.RemoveListener(this.myReceiveEvent);

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxMessage = new System.Windows.Forms.TextBox();
			this.tableUsers = new NntpApp.controls.TableString();
			this.ctxMenuChat = new System.Windows.Forms.ContextMenu();
			this.miName = new System.Windows.Forms.MenuItem();
			this.miPrivateMsg = new System.Windows.Forms.MenuItem();
			this.miSendFile = new System.Windows.Forms.MenuItem();
			this.miIgnoreUser = new System.Windows.Forms.MenuItem();
			this.miBanUserVote = new System.Windows.Forms.MenuItem();
			this.miBanUser = new System.Windows.Forms.MenuItem();
			this.miRemove = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.chatMessageControl = new ChatMessageControl();
			this.linkLabelSmiley = new System.Windows.Forms.LinkLabel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxMessage
			// 
			this.textBoxMessage.AcceptsReturn = true;
			this.textBoxMessage.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.textBoxMessage.Location = new System.Drawing.Point(8, 424);
			this.textBoxMessage.MaxLength = 500;
			this.textBoxMessage.Multiline = true;
			this.textBoxMessage.Name = "textBoxMessage";
			this.textBoxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxMessage.Size = new System.Drawing.Size(696, 44);
			this.textBoxMessage.TabIndex = 3;
			this.textBoxMessage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxMessage_KeyPress);
			this.textBoxMessage.TextChanged += new System.EventHandler(this.textBoxMessage_TextChanged);
			this.textBoxMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxMessage_KeyDown);
			// 
			// tableUsers
			// 
			this.tableUsers.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.tableUsers.BackColor = System.Drawing.SystemColors.Control;
			this.tableUsers.CanChangeSelection = true;
			this.tableUsers.ContextMenu = this.ctxMenuChat;
			this.tableUsers.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.tableUsers.HeaderHeight = 18;
			this.tableUsers.ItemHeight = 16;
			this.tableUsers.Location = new System.Drawing.Point(712, 8);
			this.tableUsers.Name = "tableUsers";
			this.tableUsers.ScrollBarAlwaysVisible = false;
			this.tableUsers.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.tableUsers.Size = new System.Drawing.Size(112, 404);
			this.tableUsers.TabIndex = 7;
			this.tableUsers.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tableUsers_KeyDown);
			this.tableUsers.DoubleClickItem += new NntpApp.controls.Table<string>.ClickItemHandler(this.tableUsers_DoubleClickItem);
			// 
			// ctxMenuChat
			// 
			this.ctxMenuChat.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.miName,
																						this.miPrivateMsg,
																						this.miSendFile,
																						this.miIgnoreUser,
																						this.miBanUserVote,
																						this.miBanUser,
																						this.miRemove});
			this.ctxMenuChat.Popup += new System.EventHandler(this.ctxMenuChat_Popup);
			// 
			// miName
			// 
			this.miName.DefaultItem = true;
			this.miName.Index = 0;
			this.miName.Text = "Name";
			// 
			// miPrivateMsg
			// 
			this.miPrivateMsg.Index = 1;
			this.miPrivateMsg.Text = "Privater Chat";
			this.miPrivateMsg.Click += new System.EventHandler(this.miPrivateMsg_Click);
			// 
			// miSendFile
			// 
			this.miSendFile.Index = 2;
			this.miSendFile.Text = "Datei zusenden";
			this.miSendFile.Click += new System.EventHandler(this.miSendFile_Click);
			// 
			// miIgnoreUser
			// 
			this.miIgnoreUser.Index = 3;
			this.miIgnoreUser.Text = "Ignorieren";
			this.miIgnoreUser.Click += new System.EventHandler(this.miIgnoreUser_Click);
			// 
			// miBanUserVote
			// 
			this.miBanUserVote.Index = 4;
			this.miBanUserVote.Text = "Kickvoting";
			this.miBanUserVote.Click += new System.EventHandler(this.miBanUserVote_Click);
			// 
			// miBanUser
			// 
			this.miBanUser.Index = 5;
			this.miBanUser.Text = "Sperren";
			this.miBanUser.Visible = false;
			this.miBanUser.Click += new System.EventHandler(this.miBanUser_Click);
			// 
			// miRemove
			// 
			this.miRemove.Index = 6;
			this.miRemove.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.miRemove.Text = "Entfernen";
			this.miRemove.Click += new System.EventHandler(this.miRemove_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.chatMessageControl);
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(696, 404);
			this.panel1.TabIndex = 8;
			// 
			// chatMessageControl
			// 
			this.chatMessageControl.AutoScroll = true;
			this.chatMessageControl.AutoScrollMinSize = new System.Drawing.Size(0, 10);
			this.chatMessageControl.BackColor = System.Drawing.SystemColors.ControlLight;
			this.chatMessageControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chatMessageControl.EnableScrollDown = true;
			this.chatMessageControl.Font = new System.Drawing.Font("Arial", 9.75F);
			this.chatMessageControl.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.chatMessageControl.Location = new System.Drawing.Point(0, 0);
			this.chatMessageControl.Name = "chatMessageControl";
			this.chatMessageControl.Size = new System.Drawing.Size(692, 400);
			this.chatMessageControl.TabIndex = 0;
			this.chatMessageControl.UserClicked += new ChatMessageControl.UserClickedDlg(this.chatMessageControl_UserClicked);
			this.chatMessageControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.chatMessageControl_KeyPress);
			this.chatMessageControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.chatMessageControl_KeyDown);
			// 
			// linkLabelSmiley
			// 
			this.linkLabelSmiley.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.linkLabelSmiley.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkLabelSmiley.LinkArea = new System.Windows.Forms.LinkArea(0, 7);
			this.linkLabelSmiley.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkLabelSmiley.Location = new System.Drawing.Point(712, 428);
			this.linkLabelSmiley.Name = "linkLabelSmiley";
			this.linkLabelSmiley.Size = new System.Drawing.Size(88, 20);
			this.linkLabelSmiley.TabIndex = 9;
			this.linkLabelSmiley.TabStop = true;
			this.linkLabelSmiley.Text = "Smilies";
			this.linkLabelSmiley.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSmiley_LinkClicked);
			// 
			// ChatVirtualDiscussionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(832, 478);
			this.Controls.Add(this.linkLabelSmiley);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tableUsers);
			this.Controls.Add(this.textBoxMessage);
			this.Name = "ChatVirtualDiscussionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Gespräch verfolgen";
			this.Closed += new System.EventHandler(this.ChatVirtualDiscussionForm_Closed);
			this.Load += new System.EventHandler(this.ChatVirtualDiscussionForm_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		#region private void linkLabelSmiley_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)

		/// <summary>
		/// The picker is modeless. Its SmileySelected callback inserts the chosen code into the
		/// message box.
		/// </summary>
		private void linkLabelSmiley_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.textBoxMessage.Focus();
			SmileySelectForm f = new SmileySelectForm();
			f.SmileySelected += new SmileySelectForm.SmileySelectedDlg(this.frm_SmileySelected);
			f.Show();
		}

		#endregion
		
		#region private void frm_SmileySelected(string code)

		private void frm_SmileySelected(string code)
		{
			this.textBoxMessage.Text = ChatUtil.AddSmiley(this.textBoxMessage.Text, code);
			// This moves the caret to the end so typing continues after the inserted smiley.
			this.textBoxMessage.Select(this.textBoxMessage.Text.Length, 0);
			this.textBoxMessage.Focus();
		}

		#endregion
		
		#region private void textBoxMessage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)

		/// <summary>
		/// Alt+S and Ctrl+Enter send the message. Home and End are kept for the text box itself,
		/// and Escape closes the window. Every other key is forwarded to the message control's own
		/// key handler.
		/// </summary>
		private void textBoxMessage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.Alt && e.KeyCode == Keys.S)
			{
				e.Handled = true;
				this.SendMessage();
				return;
			}


			if (e.Control && e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				this.SendMessage();
				return;
			}

					
			if (e.KeyCode == Keys.Home || e.KeyCode == Keys.End)
			{
				return;
			}

			if (e.KeyCode == Keys.Escape)
			{
				this.Close();
				return;
			}

			this.chatMessageControl.ChatContentControl_KeyDown(sender, e);
		}

		#endregion

		#region private void textBoxMessage_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)

		private void textBoxMessage_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Character 13 is carriage return. Marking it handled sends on plain Enter and keeps
			// the multiline box from inserting a line break.
			if (e.KeyChar == 13)
			{
				e.Handled = true;
				this.SendMessage();
			}
		}

		#endregion
		
		#region private void SendMessage()

		/// <summary>
		/// The text is normalized first, and nothing is sent if it ends up empty. The box is
		/// cleared only when the send reports success, so a failed send keeps the user's text.
		/// </summary>
		private void SendMessage()
		{
			string msg = this.textBoxMessage.Text;
				
			msg = ChatUtil.NormalizeMessage(msg);

			if (StringUtil.IsEmpty(msg))
			{
				return;
			}

			bool isMessageSent = ChatUtilWindows.SendMessage(msg);

			if (isMessageSent)
			{
				this.textBoxMessage.Text = "";
			}
		}

		#endregion







		#region private void ChatVirtualDiscussionForm_Closed(object sender, System.EventArgs e)

		private void ChatVirtualDiscussionForm_Closed(object sender, System.EventArgs e)
		{
			// Disposing on close runs Dispose(true), which removes the chat listener.
			this.Dispose();
		}

		#endregion

		#region private bool OnMessageReceived(ChatMessage msg)

		/// <summary>
		/// This is the callback registered with ChatServerConnection and may run off the UI thread.
		/// UpdateUsers handles that by invoking onto the UI thread. The method returns true after
		/// every message.
		/// </summary>
		private bool OnMessageReceived(ChatMessage msg)
		{
			this.ProcessMessage(msg, true);
			return true;
		}

		#endregion



		private void UpdateIncludedUsers(ChatMessage msg, bool updateUsers)
		{
			bool updateNames = false;

			string sender = msg.User;

			if (msg.MessageType == ChatMessage.MessageTypeEnum.Comment)
			{
				sender = msg.CommentUser;
			}

			// search user
			if (this.IsIncludedUser(sender))
			{
				ChatUser[] allUsers = ChatServerConnection.Instance.GetUserList();
				
				bool found = false;

				// Only the first matching mention counts. The search stops there even when AddUser
				// refused the name.
				foreach (string possibleUser in this.SplitMessageAt(msg.Message))
				{
					foreach (ChatUser u in allUsers)
					{
						if (possibleUser.StartsWith(u.Nickname))
						{
							found = true;
							if (this.AddUser(u.Nickname))
							{
								updateNames = true;
							}
							break;
						}
					}

					if (found)
					{
						break;
					}
				}
			}
			else
			{
				bool found = false;

				foreach (string possibleUser in this.SplitMessageAt(msg.Message))
				{
					foreach (string u in this.users)
					{
						if (possibleUser.StartsWith(u))
						{
							found = true;
							if (this.AddUser(sender))
							{
								updateNames = true;
							}
							break;
						}
					}

					if (found)
					{
						break;
					}
				}
			}



			// The table is refreshed only for live messages. The replay passes false and relies on
			// the Load handler instead.
			if (updateNames)
			{
				if (updateUsers)
				{
					this.UpdateUsers();
				}
			}
		}

		private List<string> SplitMessageAt(string msg)
		{
			List<string> list = new List<string>();

			int beginIndex = 0;

			while (true)
			{
				beginIndex = msg.IndexOf('@', beginIndex);

				if (beginIndex == -1)
				{
					break;
				}

				list.Add(msg.Substring(beginIndex+1));

				// Stepping past the '@' just found lets the next IndexOf reach the following one
				// instead of finding the same position again.
				beginIndex++;
			}

			return list;
		}




		#region private void ProcessMessage(ChatMessage msg, bool updateUsers)

		/// <summary>
		/// For messages and comments, the set is updated before the inclusion check, so the message
		/// that brings its sender in is itself shown. Part and quit messages are shown before their
		/// user is removed. Types other than these five fall through and are ignored.
		/// </summary>
		private void ProcessMessage(ChatMessage msg, bool updateUsers)
		{
			if (msg.MessageType == ChatMessage.MessageTypeEnum.Message)
			{
				this.UpdateIncludedUsers(msg, updateUsers);

				if (this.IsIncludedUser(msg.User))
				{
					this.AddMessage(msg);
					return;
				}
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Comment)
			{
				this.UpdateIncludedUsers(msg, updateUsers);
				
				if (this.IsIncludedUser(msg.CommentUser))
				{
					this.AddMessage(msg);
					return;
				}
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Part)
			{
				if (this.IsIncludedUser(msg.User))
				{
					this.AddMessage(msg);
					this.RemoveUser(msg.User);
					if (updateUsers)
					{
						this.UpdateUsers();
					}
					return;
				}
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Kick)
			{
				// A kick is shown when either the kicking user or the name in the message text is
				// included.
				if (this.IsIncludedUser(msg.User) || this.IsIncludedUser(msg.Message))
				{
					this.AddMessage(msg);
					return;
				}
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Quit)
			{
				if (this.IsIncludedUser(msg.User))
				{
					this.AddMessage(msg);
					this.RemoveUser(msg.User);
					if (updateUsers)
					{
						this.UpdateUsers();
					}
					return;
				}
			}
		}

		#endregion

		#region private bool IsIncludedUser(string name)

		/// <summary>
		/// Null or empty names are never included. Otherwise this is an exact List.Contains match.
		/// </summary>
		private bool IsIncludedUser(string name)
		{
			if (StringUtil.IsEmpty(name))
			{
				return false;
			}

			return this.users.Contains(name);
		}

		#endregion

		#region private void AddMessage(ChatMessage msg)

		private void AddMessage(ChatMessage msg)
		{
			this.chatMessageControl.AddMessage(msg);
		}

		#endregion
		
		#region private void RemoveUser(string name)

		/// <summary>
		/// This builds a new list without the name and swaps it in. The table keeps showing its old
		/// list until UpdateUsers runs.
		/// </summary>
		private void RemoveUser(string name)
		{
			if (this.users.Contains(name))
			{
				List<string> plist = new List<string>(this.users);
				plist.Remove(name);
				this.users = plist;
			}
		}

		#endregion

		#region private bool AddUser(string name)

		/// <summary>
		/// Returns true only when the name was actually added, which callers use to decide whether
		/// to refresh the table. The new list is sorted with the default string comparer before it
		/// replaces the field.
		/// </summary>
		private bool AddUser(string name)
		{
			//
			// user already exists
			//
			if (this.users.Contains(name))
			{
				return false;
			}

			//
			// user has been removed
			//
			lock (this.removedUsers)
			{
				if (this.removedUsers.Contains(name))
				{
					return false;
				}
			}


			List<string> plist = new List<string>(this.users);
			plist.Add(name);
			plist.Sort();

			this.users = plist;

			return true;
		}

		#endregion

		#region private void UpdateUsers()

		private void UpdateUsers()
		{
			// could be called from another thread
			if (this.InvokeRequired)
			{
				// Invoke waits until the UI thread has assigned the list to the table.
				this.Invoke(new ThreadStart(this._UpdateUsers));
				return;
			}

			this._UpdateUsers();
		}

		private void _UpdateUsers()
		{
			// Hands over the current list reference. Because changes replace the list, the table
			// holds a fixed snapshot until the next call.
			this.tableUsers.Items = users;
			this.tableUsers.Refresh();
		}

		#endregion






		private void ChatVirtualDiscussionForm_Load(object sender, System.EventArgs e)
		{
			// This fills the table after the constructor's replay, which added users without
			// refreshing it.
			this.UpdateUsers();
		}





		#region private void chatMessageControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)

		/// <summary>
		/// Escape closes the window, and keys with Alt or Control are left alone. Letters and Shift
		/// move the focus to the message box so that typing in the message area goes there.
		/// </summary>
		private void chatMessageControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				this.Close();
				return;
			}

			if ((e.Modifiers & Keys.Alt) != 0)
			{
				return;
			}

			if ((e.Modifiers & Keys.Control) != 0)
			{
				return;
			}

			if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) || e.KeyCode == Keys.Shift)
			{
				this.FocusText();
			}
		}

		#endregion

		#region private void FocusText()

		private void FocusText()
		{
			this.textBoxMessage.Focus();
		}

		#endregion

		#region private void chatMessageControl_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)

		private void chatMessageControl_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			this.RedirectKeyPress(e);
		}

		#endregion

		#region private void RedirectKeyPress(System.Windows.Forms.KeyPressEventArgs e)

		private void RedirectKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			// A printable first character typed in the message area starts the message, but only
			// when the box is enabled and still empty.
			if (Char.IsLetterOrDigit(e.KeyChar) || Char.IsPunctuation(e.KeyChar))
			{
				if (this.textBoxMessage.Enabled && this.textBoxMessage.Text.Length == 0)
				{
					this.textBoxMessage.Focus();
					this.textBoxMessage.Text = e.KeyChar.ToString();
					// This places the caret after the copied character so further typing appends
					// to it.
					this.textBoxMessage.Select(1, 0);
				}
			}
		}

		#endregion

		#region private void tableUsers_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)

		private void tableUsers_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				this.Close();
			}
		}

		#endregion




		private void chatMessageControl_UserClicked(string user)
		{
			this.SetReplyToUser(user);
		}


		private void SetReplyToUser(string user)
		{
			ChatUtilWindows.SetReplyToUser(this.textBoxMessage, user, ref this.lastReplyUser);
		}



		/// <summary>
		/// The user is captured for the click handlers. The action items appear only for a selected
		/// user other than oneself, and each also depends on its permission. Ban additionally
		/// requires chat admin rights. Remove has no visibility check here, so it keeps its
		/// designer setting.
		/// </summary>
		private void ctxMenuChat_Popup(object sender, System.EventArgs e)
		{
			this.ctxMenuUser = this.GetSelectedUser();

			bool isUserSelected = (this.ctxMenuUser != null);
			bool isOtherUser = isUserSelected && (this.ctxMenuUser != ChatUtil.GetNickname());
			bool isChatWriteAllowed = ServerPermission.ChatWriteAllowed;


			this.miName.Visible = isOtherUser;
			this.miName.Text = this.ctxMenuUser != null ? this.ctxMenuUser : "";
			this.miPrivateMsg.Visible = isOtherUser ? isChatWriteAllowed : false;
			this.miSendFile.Visible = isOtherUser ? isChatWriteAllowed : false;
			this.miIgnoreUser.Visible = isOtherUser ? isChatWriteAllowed : false;
			this.miBanUserVote.Visible = isOtherUser ? ServerPermission.ChatKickvotingAllowed : false;
			this.miBanUser.Visible = Program.IsChatAdmin ? isOtherUser : false;
		}

		#region private string GetSelectedUser()

		private string GetSelectedUser()
		{
			return this.tableUsers.GetSelectedItem();
		}

		#endregion


		#region private void miPrivateMsg_Click(object sender, System.EventArgs e)

		/// <summary>
		/// The private chat, send file, ignore, kick vote and ban handlers each act on the captured
		/// user and do nothing when none was selected.
		/// </summary>
		private void miPrivateMsg_Click(object sender, System.EventArgs e)
		{
			if (this.ctxMenuUser != null)
			{
				ChatServerConnection.Instance.OpenPrivateChat(this.ctxMenuUser, true);
			}
		}

		#endregion
		
		#region private void miSendFile_Click(object sender, System.EventArgs e)

		private void miSendFile_Click(object sender, System.EventArgs e)
		{
			if (this.ctxMenuUser != null)
			{
				ChatUtilWindows.SendFile(this.ctxMenuUser);
			}
		}

		#endregion
		
		#region private void miIgnoreUser_Click(object sender, System.EventArgs e)

		private void miIgnoreUser_Click(object sender, System.EventArgs e)
		{
			if (this.ctxMenuUser != null)
			{
				ChatIgnoreUser.Instance.IgnoreUser(this.ctxMenuUser);
			}
		}
		#endregion
		

		#region private void miBanUserVote_Click(object sender, System.EventArgs e)

		private void miBanUserVote_Click(object sender, System.EventArgs e)
		{
			if (this.ctxMenuUser != null)
			{
				ChatBanRequestForm f = new ChatBanRequestForm(this.ctxMenuUser);
				f.Show();
			}
		}
		#endregion

		#region private void miBanUser_Click(object sender, System.EventArgs e)

		private void miBanUser_Click(object sender, System.EventArgs e)
		{
			if (this.ctxMenuUser != null)
			{
				ChatUtilWindows.BanUser(this.ctxMenuUser);
			}
		}

		#endregion






		private void tableUsers_DoubleClickItem(string user, int index, string column)
		{
			// Double-clicking a name in the table prepares a reply the same way as clicking a name
			// in the message area.
			this.SetReplyToUser(user);
		}

		private void textBoxMessage_TextChanged(object sender, System.EventArgs e)
		{
			// Keeps the message box to at most 5 lines after each edit.
			WinUtil.LimitTextBoxLines(this.textBoxMessage, 5, true);
		}


		#region private void miRemove_Click(object sender, System.EventArgs e)

		private void miRemove_Click(object sender, System.EventArgs e)
		{
			this.CmdRemoveUser(this.GetSelectedUser());
		}

		#endregion


		#region private void CmdRemoveUser(string user)

		/// <summary>
		/// The name is removed and the table refreshed. The name is then recorded so that later "@"
		/// mentions cannot bring it back through AddUser. A null name, meaning no selection, is
		/// ignored.
		/// </summary>
		private void CmdRemoveUser(string user)
		{
			if (user != null)
			{
				this.RemoveUser(user);

				this.UpdateUsers();

				lock (this.removedUsers)
				{
					this.removedUsers.Add(user);
				}
			}
		}

		#endregion

	}
}
