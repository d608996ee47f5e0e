/*
 * Displays chat, private, system, comment and rename notices as layout elements inside a
 * LayoutControl, and offers a per-user context menu. AddMessage can run on any thread: it queues
 * the message under a lock and triggers a delayed task, and that task marshals to the UI thread
 * through Invoke and _AddMessages2. _AddMessages2 turns each queued message into a run of elements
 * (CreateMessage and the Create* helpers) and records it in three maps, which highlighting,
 * trimming and the context menu later use to move between elements, messages and user names. Old
 * messages are trimmed in blocks once a size limit is passed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Resources;
using System.Runtime.CompilerServices;
using NntpApp.util;
using NntpApp.util.layout;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.nntp.chat
{
	/**
	 * Control für Chat- und private Nachrichten.
	 */
	public class ChatMessageControl : UserControl
	{
		/// <summary>
		/// Trim limit while the view is scrolled to the bottom; GetMaxMessages raises it to the
		/// larger of this and MaxMessagesScrolledUp otherwise.
		/// </summary>
		public int MaxMessages = 300;
		public int MaxMessagesScrolledUp = 600;
		/// <summary>
		/// How many of the oldest messages are removed at once after the limit is exceeded, so
		/// trimming happens in batches rather than on every new message.
		/// </summary>
		public int NumMessagesRemove = 50;

        /// <summary>
        /// Display switches set by the hosting form; the AlwaysShow* flags override the matching
        /// AppConfig settings in CreateMessage and ShowUser.
        /// </summary>
        public bool ShowPrivateMessages;
        public bool HighlightMessagesForMe;
        public bool HighlightMyMessages;
        public bool ShowFollowDiscussion;
        public bool AllowTimestamp;
        public bool AlwaysShowEnterLeave;
        public bool AlwaysShowComments;
        public bool AlwaysShowRenameFilegroup;
        public bool WhiteBackground;

		private static XResource resources = new XResource("Chat Control");

        /// <summary>
        /// Prefixes that start an auto-detected link in message text; FirstIndexOf finds the
        /// earliest occurrence of any of them, anywhere in the string.
        /// </summary>
        static string[] LinkStart = new string[] {"http://", "www.", "https://", "ftp://", "zalrador:", "news:", "ed2k://", "magnet:?"};

        ChatMessageControl.UserClickedDlg userClicked;

		bool chatFunctionsEnabled = true;

        bool commentAdminFunctionsEnabled = false;

		/// <summary>
		/// Filled by AddMessage on any thread and drained by _AddMessages2 on the UI thread; every
		/// access is under lock(this).
		/// </summary>
		Queue<ChatMessage> messagesToAdd = new Queue<ChatMessage>();
		/// <summary>
		/// Displayed messages from oldest to newest; index 0 is the first one removed when
		/// trimming.
		/// </summary>
		List<ChatMessage> listMessages = new List<ChatMessage>();

		/// <summary>
		/// Reverse lookup from a rendered element to its message, used to find the message under
		/// the mouse for the context menu.
		/// </summary>
		Map<Element, ChatMessage> elementToMessage = new Map<Element, ChatMessage>();
		/// <summary>
		/// Every element rendered for a message, so the message can be removed from the layout or
		/// restyled as a unit.
		/// </summary>
		Map<ChatMessage, List<Element>> messageToElements = new Map<ChatMessage, List<Element>>();
		/// <summary>
		/// Messages grouped by the name GetMessageUser returns (comment author first, otherwise
		/// sender), used to highlight all of one user's messages.
		/// </summary>
		Map<string, List<ChatMessage>> usernameToMessages = new Map<string, List<ChatMessage>>();

		/**
		 * Wird verwendet um den Text des Kontextmenü Name/Benutzername zu setzen.
		 */
		string ctxMenuUser;
        /// <summary>
        /// Captured when the context menu opens, so the menu handlers act on what was under the
        /// mouse at that time and not at click time.
        /// </summary>
        ChatMessage ctxMenuMsg;
		/// <summary>
		/// Link under the mouse when the menu opened; set as a side effect of GetSelectedMessage.
		/// </summary>
		string ctxMenuLink;
        /// <summary>
        /// Nickname whose messages are currently highlighted, or null; it changes only through
        /// DoHighlight(string).
        /// </summary>
        string HighlightUser;
        Color ColorHighlight = Color.FromArgb(255, 255, 160);

		Font fontText, fontTextUnderline;
		Font fontDate;

		List<ChatUser> users = new List<ChatUser>();

		/// <summary>
		/// Stays null until layoutControl_Load creates it; until then messages only collect in
		/// messagesToAdd.
		/// </summary>
		DelayedTask DelayedAddMessages = null;

		private ContextMenu ctxMenu;
		private MenuItem miCopy;
		private MenuItem miPrivateChat;
		private MenuItem miIgnore;
		private MenuItem miBanVote;
		private MenuItem miBanUser;
		private MenuItem miClear;
		private MenuItem miDeleteComment;
		private MenuItem miBanComments;
		private MenuItem miSendFile;
		private LayoutControl layoutControl;
		private MenuItem miHighlight;
		private MenuItem miCopyAll;
		private MenuItem miUserName;
		private MenuItem miSepUser;
		private MenuItem miCopyLink;
		public MenuItem miDiscussion;
		private IContainer components;

        public event UserClickedDlg UserClicked
        {
            // Add and remove are synchronized because subscribers may attach from other threads.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                userClicked += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                userClicked -= value;
            }
        }

        public delegate void UserClickedDlg(string user);

		public ChatMessageControl()
		{
			InitializeComponent();

            // User painting with double buffering, so the control draws itself without flicker.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
			
			// Initial value only; SetChatFunctionsEnabled, SetCommentAdminFunctionsEnabled and
			// ctxMenu_Popup each overwrite this visibility later.
			miBanUser.Visible = Program.IsChatAdmin;

			DelayedAddMessages = null;
			fontText = new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Point, 0);
			fontTextUnderline = new Font(fontText, FontStyle.Underline);
			fontDate = new Font("Arial", 8, FontStyle.Regular, GraphicsUnit.Point, 0);
			// Lets the layout follow new messages at the bottom; the property passes straight
			// through to layoutControl.
			EnableScrollDown = true;

            // Hooks the extra paint step that draws the vertical separator between the name and
            // text columns.
            layoutControl.AddPaint += new PaintEventHandler(layoutControl_AddPaint);

			WinUtil.Translate(resources, miCopy, "miCopy");
			WinUtil.Translate(resources, miCopyAll, "miCopyAll");
			WinUtil.Translate(resources, miClear, "miClear");
			WinUtil.Translate(resources, miCopyLink, "miCopyLink");
			WinUtil.Translate(resources, miDeleteComment, "miDeleteComment");
			WinUtil.Translate(resources, miPrivateChat, "miPrivateChat");
			WinUtil.Translate(resources, miSendFile, "miSendFile");
			WinUtil.Translate(resources, miDiscussion, "miDiscussion");
			WinUtil.Translate(resources, miIgnore, "miIgnore");
			WinUtil.Translate(resources, miBanVote, "miBanVote");
			WinUtil.Translate(resources, miHighlight, "miHighlight");
			WinUtil.Translate(resources, miBanUser, "miBanUser");
			WinUtil.Translate(resources, miBanComments, "miBanComments");

			// Backcolor+Tooltips setzen
			WinUtil.InitColors(this);
			BackColor = WinUtil.ColorControlLight;
			layoutControl.BackColor = WinUtil.ColorControlLight;
		}

		/// <summary>
		/// Takes the initial user list only while none is known; later calls are ignored, and
		/// colors are then kept current by UpdateColors.
		/// </summary>
		public void InitUsers(ChatUser[] users)
		{
			if (this.users.Count == 0)
			{
				this.users = new List<ChatUser>(users);
			}
		}

        public void SetBackgroundColor(Color color)
        {
            layoutControl.BackColor = color;
        }

        public void SetFocusOnLayoutControl()
        {
            layoutControl.Focus();
        }

        public bool EnableScrollDown
		{
			get
			{
				return layoutControl.EnableScrollDown;
			}
			set
			{
				layoutControl.EnableScrollDown = value;
			}
		}

		public void SetChatFunctionsEnabled(bool enabled)
		{
			chatFunctionsEnabled = enabled;
			miPrivateChat.Visible = enabled;
			// Ban stays hidden whenever chat functions are off, even for admins.
			miBanUser.Visible =  enabled && (Program.IsChatAdmin || Program.IsAdmin);
			miBanVote.Visible = enabled;
			miIgnore.Visible = enabled;
		}

        /// <summary>
        /// Non-admins always end up with these items hidden, whatever value is passed in.
        /// </summary>
        public void SetCommentAdminFunctionsEnabled(bool enabled)
        {
            if (!Program.IsAdmin)
                enabled = false;

            commentAdminFunctionsEnabled = enabled;
            miBanUser.Visible = enabled;
            miDeleteComment.Visible = enabled;
            miBanComments.Visible = enabled;
        }

		/**
		 * Resources freigeben
		 */
		protected override void Dispose(bool disposing)
		{
			// The three fonts are created in the constructor and belong to this control, so they
			// are released here.
			if (disposing)
			{
				fontText.Dispose();
				fontTextUnderline.Dispose();
				fontDate.Dispose();

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Example with the defaults: scrolled to the bottom the limit is 300; scrolled up it is
		/// Math.Max(600, 300) = 600, so more history is kept while the reader is looking further
		/// up.
		/// </summary>
		int GetMaxMessages()
		{
			if (!layoutControl.ScrolledDown)
			{
				return Math.Max(MaxMessagesScrolledUp, MaxMessages);
			}
			return MaxMessages;
		}

		/**
		 * Fügt eine Message hinzu.
		 */
		public void AddMessage(ChatMessage msg)
		{
            // Runs before queuing and writes msg.Image. My-messages runs first: an own message
            // gets Attention2, and the for-me check then skips it because Image is no longer None.
            DoHighlightMyMessages(msg);
            DoHighlightMessagesForMe(msg);

			lock (this)
			{
				messagesToAdd.Enqueue(msg);

				// When the UI has not drained the queue, the oldest pending messages are dropped,
				// so the queue never holds more than the current limit.
				if (messagesToAdd.Count > GetMaxMessages())
				{
					messagesToAdd.Dequeue();
				}
			}

			// Before the layout control has loaded, the task does not exist yet;
			// layoutControl_Load flushes whatever has been queued by then.
			if (DelayedAddMessages != null)
			{
				DelayedAddMessages.Run();
			}
		}

		/// <summary>
		/// Marks a plain message with the Attention image when its text contains the local
		/// nickname, ignoring case; for example, nickname "Bob" matches "hi bob!". Messages that
		/// already carry an image or have empty text are left alone.
		/// </summary>
		void DoHighlightMessagesForMe(ChatMessage msg)
		{
			if (!HighlightMessagesForMe)
				return;
			if (msg == null)
				return;
			if (msg.MessageType != ChatMessage.MessageTypeEnum.Message)
				return;
			if (msg.Image != XImage.None || StringUtil.IsEmpty(msg.Message))
				return;
			string nick = ChatUtil.GetNickname();
			if (StringUtil.IsEmpty(nick))
				return;
			if (msg.Message.ToLower().IndexOf(nick.ToLower()) != -1)
			{
				msg.Image = XImage.Attention;
			}
		}

		void DoHighlightMyMessages(ChatMessage msg)
		{
			if (!HighlightMyMessages)
				return;
			if (msg == null)
				return;
			if (msg.MessageType != ChatMessage.MessageTypeEnum.Message)
				return;
			if (msg.Image != XImage.None)
				return;
			string nick = ChatUtil.GetNickname();
			if (StringUtil.IsEmpty(nick))
				return;
			if (msg.User == nick)
			{
				msg.Image = XImage.Attention2;
			}
		}

	    /// <summary>
	    /// Entry point of the delayed task; Invoke runs the real work on the UI thread and waits
	    /// for it, and any exception is logged rather than passed on.
	    /// </summary>
	    void _AddMessages()
		{
			try
			{
                if (!IsDisposed)
                {
                    Invoke(new ThreadStart(_AddMessages2));
                }
			}
			catch (Exception ex)
			{
                AppLog.Log(ex);
			}
		}

		void UpdateColors(List<ChatMessage> messages)
		{
			if (messages == null)
				return;

			foreach (ChatMessage msg in messages)
			{
				if (msg.IsColor)
				{
					if (StringUtil.IsNotEmpty(msg.User))
					{
						ChatUser user = new ChatUser(msg.User, msg.UserIsAdmin);
						user.Color = msg.Color;

						// The list is cleared once it passes 10000 entries, which bounds its
						// growth; colors are then learned again from later messages.
						if (users.Count > 10000)
						{
							users.Clear();
						}

						bool found = false;
						// Every entry that Equals the sender gets the new color; the sender is
						// added only when nothing matched.
						foreach (ChatUser cuser in users)
						{
							if (cuser.Equals(user))
							{
								found = true;

								// Farbe neu setzen (gewünscht)
								cuser.Color = user.Color;
							}
						}
						// ggf. hinzufügen
						if (!found)
						{
							users.Add(user);
						}
					}
				}
			}
		}

		/**
		 * Wird vom Form-Thread aufgerufen.
		 */
		void _AddMessages2()
		{
			try
			{
				List<ChatMessage> messages = null;

                // The queue is copied and cleared under the lock, and elements are built outside
                // it, so AddMessage on other threads blocks only for the copy.
                lock (this)
                {
                    if (messagesToAdd.Count > 0)
                    {
                        messages = new List<ChatMessage>(messagesToAdd);
                        messagesToAdd.Clear();
                    }
                }
		
				if (messages != null)
				{
                    UpdateColors(messages);

					List<Element> layoutList = new List<Element>();

					foreach (ChatMessage msg in messages)
					{
						// A null result means the message is hidden by the current settings; it is
						// then not recorded in any map.
						List<Element> els = CreateMessage(msg);
						if (els != null)
						{
							listMessages.Add(msg);
							messageToElements[msg] = els;

							foreach (Element el in els)
							{
								elementToMessage[el] = msg;
							}
                            string sUsername = GetMessageUser(msg);
                            if (sUsername != null)
                            {
                                List<ChatMessage> msgs = usernameToMessages[sUsername];
                                if (msgs == null)
                                    usernameToMessages[sUsername] = msgs = new List<ChatMessage>();
                                msgs.Add(msg);
                            }

                            // While a user is highlighted, new messages are styled the same way:
                            // all text of that user's own messages, and only the name elements
                            // mentioning them in other messages.
                            if (HighlightUser != null)
                            {
                                bool highlightAll = sUsername == HighlightUser;
                                HighlightElements(els, true, highlightAll);
                            }
							layoutList.AddRange(els);
						}
					}

					// Example with defaults while scrolled down: reaching 301 messages removes the
					// 50 oldest, leaving 251. The loop stops early if the list runs empty.
					if (listMessages.Count > GetMaxMessages())
					{
						for (int i = 0; i < NumMessagesRemove; i++)
						{
							if (listMessages.Count == 0)
								break;
							RemoveMessage(listMessages[0]);
						}
					}

					// New elements are added to the layout only after trimming, in a single call
					// for the whole batch.
					layoutControl.AddElements(layoutList);
				}
			}
			catch (Exception ex)
			{
                AppLog.Log(ex);
			}
		}

		/// <summary>
		/// Undoes everything _AddMessages2 recorded for the message: list entry, layout elements,
		/// both element maps and its entry in the per-user list.
		/// </summary>
		void RemoveMessage(ChatMessage msg)
		{
			listMessages.Remove(msg);
			List<Element> els = messageToElements[msg];
			messageToElements.Remove(msg);
			if (els != null)
			{
				layoutControl.RemoveElements(els);
				foreach (Element el in els)
				{
					elementToMessage.Remove(el);
				}
			}

            string sUsername = GetMessageUser(msg);
            if (sUsername != null)
            {
                List<ChatMessage> msgs = usernameToMessages[sUsername];
                if (msgs != null)
                {
                    msgs.Remove(msg);
                }
            }
		}

		/// <summary>
		/// Builds the element run for one message, or returns null when its type is unknown or the
		/// settings hide it. The run is: ElChatMsgStart, right-aligned name, ElChatMsgMiddle,
		/// optional timestamp with margin, content, optional ElMarginEnd, ElChatMsgEnd.
		/// </summary>
		List<Element> CreateMessage(ChatMessage msg)
		{
			List<Element> contentElements = new List<Element>();

			string user = msg.User;
			if (StringUtil.IsEmpty(user))
			{
				user = null;
			}

            // With timestamps on, a message that has neither date nor time is stamped now, when it
            // is rendered; this changes the message object itself.
            if (AllowTimestamp && AppConfig.Instance.GetChatTimestamp() && msg != null)
            {
	            if (!msg.ShowDate && !msg.ShowTime)
	            {
		            msg.ShowTime = true;
		            msg.Date = DateTime.Now;
	            }
            }

			if (msg.MessageType == ChatMessage.MessageTypeEnum.Enter)
			{
				if (!ShowUser(msg))
					return null;
				CreateText(contentElements, resources.GetString("user_enter"), Color.Green);
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Leave)
			{
				if (!ShowUser(msg))
					return null;
				CreateText(contentElements, resources.GetString("user_leave"), Color.DarkBlue);
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.NickChanged)
			{
                if (ChatUtil.IsAnonymous(msg.User))
                    return null;

				// The "*" placeholder in the resource text is replaced by msg.Message.
				string text = resources.GetString("user_nickchanged").Replace("*", msg.Message);
				CreateText(contentElements, text, Color.DarkRed);
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Info)
			{
				// An empty name, not null, so the name column stays blank instead of showing "*".
				user = "";
				CreateFormatText(contentElements, msg.Message, Color.DarkBlue, msg);
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.KickVote)
			{
				string text = resources.GetString("request_ban");
				// The resource's "{0}" becomes "$" so CreateTextNickname can put the nickname from
				// msg.Message there as a clickable name.
				text = text.Replace("{0}", "$");

				CreateTextNickname(contentElements, text, Color.DarkRed, msg.Message);
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Message || (msg.MessageType == ChatMessage.MessageTypeEnum.Private && ShowPrivateMessages))
			{
				if (msg.Image != XImage.None)
				{
					contentElements.Add(new ElImage(Images.Get(msg.Image), false, 3));
				}

				CreateFormatText(contentElements, msg.Message, Color.Black, msg);
			}
			else if (msg.MessageType == ChatMessage.MessageTypeEnum.Ban)
			{
				// msg.Message holds the ban length in days (0 when it is not a number); the text
				// shows today plus that many days, e.g. "7" gives a date one week ahead.
				DateTime dtBan = DateTime.Now.AddDays(StringUtil.ToInt(msg.Message, 0));
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat(resources.GetString("user_banned"), "$", NntpUtil.FormatDateShort(dtBan));
				// The name column shows "*"; the banned user appears as a clickable nickname
				// inside the text.
				user = null;
				CreateTextNickname(contentElements, sb.ToString(), Color.DarkRed, msg.User);
			}
            else if (msg.MessageType == ChatMessage.MessageTypeEnum.Comment)
            {
				if (!AppConfig.Instance.GetChatComments() && !AlwaysShowComments)
					return null;

				// With the erotic filter enabled, comments on threads in groups that
				// IsEroticNewsgroup reports are not shown.
				if (AppConfig.Instance.GetFilterErotic())
				{
					// Fix: brauchen kommentare nicht zeigen, wenn eroberical thread
					if (NntpUtil.IsEroticNewsgroup(msg.CommentThread.Newsgroup))
					{
						return null;
					}
				}

                // The comment author, not the chat sender, is shown and used for clicks, matching
                // GetMessageUser.
                user = msg.CommentUser;
                
                string link = ZalraDorLink.NewThreadLink(msg.CommentThreadID, false).ToString();

                // The "comment" word opens the thread's comment view through linkComment_Clicked,
                // while the thread title below opens the thread link itself.
                ElLink el = new ElLink(fontTextUnderline, resources.GetString("comment"));
                el.Param = msg;
                el.Clicked += new ElText.ClickedDlg(linkComment_Clicked);
                el.LinkURL = link;
                contentElements.Add(el);
                CreateText(contentElements, " " + resources["comment2"] + " ", Color.Black);
                var el2 = new ElImage(Images.Get(NntpUtil.GetThreadIcon(msg.CommentThread, false, false)), false, 4);
                el2.VAlign = VAlignEnum.Center;
                contentElements.Add(el2);
				CreateLink(contentElements, msg.CommentThreadTitle, link, link);
                contentElements.Add(new ElNewLine());

                Image imgRating = Images.Get(NntpUtil.GetRatingIcon(msg.CommentRating));
                if (imgRating != null)
                {
                    ElImage el3 = new ElImage(imgRating, false, 3);
                    el3.VAlign = VAlignEnum.Center;
                    contentElements.Add(el3);
                }
                // Comment text is formatted without a message, so it gets no thread-title or
                // spam-link replacement.
                if (msg.CommentText != null)
					CreateFormatText(contentElements, msg.CommentText.Trim(), Color.DimGray, null);
            }
            else if (msg.MessageType == ChatMessage.MessageTypeEnum.RenameFilegroup)
            {
				if (!AppConfig.Instance.GetChatShowRenameFilegroup() && !AlwaysShowRenameFilegroup)
					return null;

				if (AppConfig.Instance.GetFilterErotic())
				{
					// Fix: brauchen kommentare nicht zeigen, wenn eroberical thread
					if (NntpUtil.IsEroticNewsgroup(msg.RenameFilegroup.Newsgroup))
					{
						return null;
					}
				}

				CreateText(contentElements, resources["filegroup_renamed"], Color.DarkRed);

				var el2 = new ElImage(Images.Get(NntpUtil.GetThreadIcon(msg.RenameFilegroup, false, false)), false, 4);
				el2.VAlign = VAlignEnum.Center;
				contentElements.Add(el2);
				string targetLink = ZalraDorLink.NewThreadLink(msg.RenameFilegroup.FilegroupID, false).ToString();
				CreateLink(contentElements, msg.RenameFilegroup.Title, targetLink, targetLink);

				// msg.Message holds the previous name; it is shown on its own line when present.
				if (StringUtil.IsNotEmpty(msg.Message))
				{
					contentElements.Add(new ElNewLine());
					CreateText(contentElements, resources["filegroup_renamed_old", msg.Message], Color.DimGray);
				}
            }
			else
			{
				return null;
			}


			List<Element> list = new List<Element>();

			ElChatMsgStart start = new ElChatMsgStart();
			list.Add(start);

			// A null user is shown as "*" and gets no click handler; it is painted black with a
			// transparent hover color so it does not look clickable.
			ElChatUsername elUser = new ElChatUsername(fontText, user != null ? user : "*", user);
			elUser.HAlign = HAlignEnum.Right;
			elUser.ColorTextNormal = WinUtil.ToColor(GetUserNameColor(msg));
			if (user != null)
			{
				elUser.Param = user;
				elUser.Clicked += new ElText.ClickedDlg(elUser_Clicked);
            }
            if (user == null)
            {
				elUser.ColorTextNormal = Color.Black;
                elUser.ColorTextMouseOver = Color.Transparent;
            }

			list.Add(elUser);

			list.Add(new ElChatMsgMiddle(start));

			// Placed between the name and the content, so the timestamp is the first thing in the
			// text column and the margin indents the content after it.
			ElMargin margin = AddTimestamp(msg, list);
			
			list.AddRange(contentElements);

			if (margin != null)
			{
				list.Add(new ElMarginEnd(margin));
			}
			list.Add(new ElChatMsgEnd(start));
			
			return list;
		}

		/**
		   <summary>
		   Fügt die Zeitangaben bzw. <seealso cref="ChatMessage.ShowDate"/> ein
		   und gibt den Layoutobjekt für den linken Rand zurück.
		   </summary>
		*/
		ElMargin AddTimestamp(ChatMessage msg, List<Element> els)
		{
			// msg=null wenn Fehler, [Systemnachricht]
			if (msg == null)
				return null;

			// ShowDate wins over ShowTime: a date uses a 70-pixel left margin, a time alone 35.
			if (!msg.ShowDate && !msg.ShowTime)
				return null;

			string sText;
			int leftMargin;

			if (msg.ShowDate)
			{
				sText = NntpUtil.FormatDate(msg.Date);
				leftMargin = 70;
			}
			else if (msg.ShowTime)
			{
				sText = NntpUtil.FormatTime(msg.Date);
				leftMargin = 35;
			}
			else
			{
				return null;
			}

			ElMargin el = null;

			ElText eltime = new ElText(fontDate, sText);
			eltime.ColorTextNormal = Color.Gray;
			// Text form of the timestamp, in brackets with a trailing space, used in place of the
			// plain text when the element is turned into text.
			eltime.ToTextStr = "[" + sText + "] ";
			eltime.OffsetY = 2;
			els.Add(eltime);
			el = new ElMargin(leftMargin, 0);
			els.Add(el);

			return el;
		}

		/**
		   <summary>
		   Gibt die Farbe eines Benutzers zurück.
		   </summary>
		 */
		XColor GetUserNameColor(ChatMessage msg)
		{
			// Messages without their own color use ChatUtil.DefaultUserColor.
			if (!msg.IsColor)
				return ChatUtil.DefaultUserColor;

			return msg.Color;
		}
	
		/**
		 * Positiv EL_TEXT erstellen, wird angezeigt und kann Text enthalten.
		 */
		void CreateText(List<Element> els, string text, Color color)
		{
			// Empty text adds nothing, so callers may pass empty substrings.
			if (text == null || text.Length == 0)
				return;

			ElText el = new ElText(fontText, text);
			el.ColorTextNormal = color;
			els.Add(el);
		}

		/**
		 * Username in Text EL_TEXT erstellen.
		 */
		void CreateTextNickname(List<Element> els, string text, Color color, string nickname)
		{
			// When the text has no "$" or the nickname is null, it becomes plain text; otherwise
			// every "$" is replaced by the nickname and the whole text becomes one clickable name
			// element in the given color.
			int pos = text.IndexOf('$');

			if (pos == -1 || nickname == null)
			{
				CreateText(els, text, color);
				return;
			}

			text = text.Replace("$", nickname);

			ElChatUsername el = new ElChatUsername(fontText, text, nickname);
			el.ColorTextNormal = color;
			el.Param = nickname;
			el.Clicked += new ElText.ClickedDlg(elUser_Clicked);

			els.Add(el);
		}

		/**
		 * Text erstellen, HTML-Links werden erkannt und erstellt.
		 */
		void CreateFormatText(List<Element> els, string txt, Color color, ChatMessage msg)
		{
			while (true)
			{
				int pos = FirstIndexOf(txt, LinkStart);

				if (pos == -1)
				{
					CreateTextS(els, txt, color);
					break;
				}
				else
				{
					if (pos > 0)
					{
						CreateTextS(els, txt.Substring(0, pos), color);
					}
					txt = txt.Substring(pos);

					// HTML-Link-Ende finden
					int lend = LinkUtil.FindLinkEnd(txt, 0);
					// Without a usable end inside the text, the whole rest is taken as one link
					// and the loop ends.
					if (lend == -1 || lend >= txt.Length)
					{
						CreateLink(els, txt, msg);
						break;
					}
					else
					{
						CreateLink(els, txt.Substring(0, lend), msg);
						txt = txt.Substring(lend);
					}
				}
			}
		}

		/**
		 * Text erstellen, Smileys werden eingefügt.
		 */
		void CreateTextS(List<Element> els, string text, Color color)
		{
			// Each found smiley becomes an image whose text form keeps the original characters;
			// the text before it goes through CreateTextU, and the search continues after the
			// smiley.
			while (text.Length > 0)
			{
				int startPos;
				int textLen;
				System.Drawing.Image img = Smiley.Instance.FindSmiley(text, out startPos, out textLen);

				if (img == null)
					break;

				if (startPos > 0)
				{
					CreateTextU(els, text.Substring(0, startPos), color);
				}
				ElImage el = new ElImage(img, false, 3);
				el.ToTextStr = text.Substring(startPos, textLen);
				els.Add(el);

				text = text.Substring(startPos + textLen);
			}

			if (text.Length > 0)
			{
				CreateTextU(els, text, color);
			}
		}

		void CreateTextU(List<Element> els, string text, Color color)
		{
			// Mentions are looked for only when the text contains "@" and chat colors are enabled.
			if (text == null || text.IndexOf('@') == -1 || !AppConfig.Instance.GetUseChatColors())
			{
				CreateText(els, text, color);
				return;
			}


			int startPos = 0;

			// The last character is not checked, because an "@" there has no name after it. Each
			// "@" followed by a known nickname becomes a clickable name in that user's color, e.g.
			// "hi @Ann!" gives "hi ", "@Ann", "!".
			for (int i = 0; i < text.Length - 1; i++)
			{
				if (text[i] == '@')
				{
					ChatUser user = FindChatUserSubstring(text.Substring(i + 1));
					if (user != null)
					{
						CreateText(els, text.Substring(startPos, i - startPos), color);

						ElChatUsername el = new ElChatUsername(fontText, text.Substring(i, 1 + user.Nickname.Length), user.Nickname);
						el.ColorTextNormal = WinUtil.ToColor(user.Color);
						el.Param = user.Nickname;
						el.Clicked += new ElText.ClickedDlg(elUser_Clicked);
						els.Add(el);

						startPos = i + (1 + user.Nickname.Length);
					}
				}
			}

			if (startPos < text.Length)
			{
				CreateText(els, text.Substring(startPos), color);
			}
		}

		ChatUser FindChatUserSubstring(string text)
		{
			foreach (ChatUser user in users)
			{
				if (text.StartsWith(user.Nickname))
					return user;
			}
			
			return null;
		}

		void CreateLink(List<Element> els, string link, ChatMessage msg)
		{
			object linkTarget = link;
			string linkText = link;
			Image icon = null;

			// Links the message maps to a thread are shown with the thread's title and icon, and a
			// click opens the Filegroup.
			if (msg != null && msg.LinkToThread != null && msg.LinkToThread.ContainsKey(link))
			{
				// Link of diskussion
				Filegroup grp = msg.LinkToThread[link];
				linkText = grp.Title;
				linkTarget = grp;
                icon = Images.Get(NntpUtil.GetThreadIcon(grp, false, false));
			}
            else if (msg != null && msg.SpamLinks != null && msg.SpamLinks.Contains(link))  // Spamlinks :-)
            {
                CreateDisabledLink(els, linkText, link, linkTarget);
                return;
            }
            else if (link.StartsWith("zalrador:"))
            {
				// ZalraDor-Link
                try
                {
                    ZalraDorLink ulink = ZalraDorLink.ParseLink(link);
                    if (ulink != null && ulink.IsSearch && NntpApp.util.StringUtil.IsNotEmpty(ulink.SearchText))
                    {
                        // Link of search
						icon = NntpApp.Images.Search;
						linkText = ulink.SearchText;
                    }
                }
				catch (Exception ex)
				{
					AppLog.Log(ex);
				}
			}

            CreateIconLink(els, linkText, link, linkTarget, icon);
		}

		/// <summary>
		/// Plain link without icon; the click parameter decides what elLink_Clicked does, a string
		/// opening it as a link and a Filegroup opening the group.
		/// </summary>
		void CreateLink(List<Element> els, string linkText, string linkTarget, object linkParam)
		{
			CreateIconLink(els, linkText, linkTarget, linkParam, null);
		}

		void CreateIconLink(List<Element> els, string linkText, string linkTarget, object linkParam, Image icon)
		{
			if (icon != null)
			{
				// An empty text element is placed before the icon.
				els.Add(new ElText(fontText, ""));

				var el2 = new ElImage(icon, false, 4);
				el2.VAlign = VAlignEnum.Center;
				els.Add(el2);
			}

			ElLink el = new ElLink(fontTextUnderline, linkText);
			el.Param = linkParam;
			el.LinkURL = linkTarget;
			el.Clicked += new ElText.ClickedDlg(elLink_Clicked);
			els.Add(el);
		}

        void CreateDisabledLink(List<Element> els, string linkText, string linkTarget, object linkParam)
        {
            ElLink el = new ElLink(fontText, linkText);
            el.Cursor = Cursors.IBeam;
            el.Param = linkParam;
            el.LinkURL = linkTarget;
            el.Clicked += new ElText.ClickedDlg(elDisabledLink_Clicked);
            els.Add(el);
        }

		/**
		   <summary>
		   Gibt an, ob eine Nachricht dieses Users angezeigt werden soll
		   (Configsetting chat_show_enter_leaves und anonymen Benutzern).
		   </summary>
		*/
        bool ShowUser(ChatMessage msg)
        {
			if (AlwaysShowEnterLeave)
				return true;

			if (!AppConfig.Instance.GetChatShowEnterLeaves())
                return false;
            return ChatServerConnection.Instance.ShowAnonymousUsers || !ChatUtil.IsAnonymous(msg.User);
        }

        #region Designer generated code

        /// <summary>
        /// Builds the context menu and the docked layout control and connects their events; the
        /// item texts set here are replaced by the translations in the constructor.
        /// </summary>
        void InitializeComponent()
        {
            this.ctxMenu = new System.Windows.Forms.ContextMenu();
            this.miCopy = new System.Windows.Forms.MenuItem();
            this.miCopyAll = new System.Windows.Forms.MenuItem();
            this.miClear = new System.Windows.Forms.MenuItem();
            this.miCopyLink = new System.Windows.Forms.MenuItem();
            this.miDeleteComment = new System.Windows.Forms.MenuItem();
            this.miSepUser = new System.Windows.Forms.MenuItem();
            this.miUserName = new System.Windows.Forms.MenuItem();
            this.miPrivateChat = new System.Windows.Forms.MenuItem();
            this.miSendFile = new System.Windows.Forms.MenuItem();
            this.miDiscussion = new System.Windows.Forms.MenuItem();
            this.miIgnore = new System.Windows.Forms.MenuItem();
            this.miBanVote = new System.Windows.Forms.MenuItem();
            this.miHighlight = new System.Windows.Forms.MenuItem();
            this.miBanUser = new System.Windows.Forms.MenuItem();
            this.miBanComments = new System.Windows.Forms.MenuItem();
            this.layoutControl = new NntpApp.util.layout.LayoutControl();
            this.SuspendLayout();
            // 
            // ctxMenu
            // 
            this.ctxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                this.miCopy,
                this.miCopyAll,
                this.miClear,
                this.miCopyLink,
                this.miDeleteComment,
                this.miSepUser,
                this.miUserName,
                this.miPrivateChat,
                this.miSendFile,
                this.miDiscussion,
                this.miIgnore,
                this.miBanVote,
                this.miHighlight,
                this.miBanUser,
                this.miBanComments});
            this.ctxMenu.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ctxMenu.Popup += new System.EventHandler(this.ctxMenu_Popup);
            // 
            // miCopy
            // 
            this.miCopy.Index = 0;
            this.miCopy.Text = "Text kopieren";
            this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
            // 
            // miCopyAll
            // 
            this.miCopyAll.Index = 1;
            this.miCopyAll.Text = "Alles kopieren";
            this.miCopyAll.Click += new System.EventHandler(this.miCopyAll_Click);
            // 
            // miClear
            // 
            this.miClear.Index = 2;
            this.miClear.Text = "Alles entfernen";
            this.miClear.Click += new System.EventHandler(this.miClear_Click);
            // 
            // miCopyLink
            // 
            this.miCopyLink.Index = 3;
            this.miCopyLink.Text = "Link kopieren";
            this.miCopyLink.Click += new System.EventHandler(this.miCopyLink_Click);
            // 
            // miDeleteComment
            // 
            this.miDeleteComment.Index = 4;
            this.miDeleteComment.Text = "Kommentar löschen";
            this.miDeleteComment.Visible = false;
            this.miDeleteComment.Click += new System.EventHandler(this.miDeleteComment_Click);
            // 
            // miSepUser
            // 
            this.miSepUser.Index = 5;
            this.miSepUser.Text = "-";
            // 
            // miUserName
            // 
            this.miUserName.DefaultItem = true;
            this.miUserName.Index = 6;
            this.miUserName.Text = "Name";
            // 
            // miPrivateChat
            // 
            this.miPrivateChat.Index = 7;
            this.miPrivateChat.Text = "Privater Chat";
            this.miPrivateChat.Click += new System.EventHandler(this.miPrivateChat_Click);
            // 
            // miSendFile
            // 
            this.miSendFile.Index = 8;
            this.miSendFile.Text = "Datei zusenden";
            this.miSendFile.Click += new System.EventHandler(this.miSendFile_Click);
            // 
            // miDiscussion
            // 
            this.miDiscussion.Index = 9;
            this.miDiscussion.Text = "Gespräch verfolgen";
            this.miDiscussion.Click += new System.EventHandler(this.miDiscussion_Click);
            // 
            // miIgnore
            // 
            this.miIgnore.Index = 10;
            this.miIgnore.Text = "Benutzer ignorieren";
            this.miIgnore.Click += new System.EventHandler(this.miIgnore_Click);
            // 
            // miBanVote
            // 
            this.miBanVote.Index = 11;
            this.miBanVote.Text = "Kickvoting";
            this.miBanVote.Click += new System.EventHandler(this.miBanVote_Click);
            // 
            // miHighlight
            // 
            this.miHighlight.Index = 12;
            this.miHighlight.Text = "Hervorheben";
            this.miHighlight.Click += new System.EventHandler(this.miHighlight_Click);
            // 
            // miBanUser
            // 
            this.miBanUser.Index = 13;
            this.miBanUser.Text = "Sperren";
            this.miBanUser.Visible = false;
            this.miBanUser.Click += new System.EventHandler(this.miBanUser_Click);
            // 
            // miBanComments
            // 
            this.miBanComments.Index = 14;
            this.miBanComments.Text = "Sperren (Kommentare)";
            this.miBanComments.Visible = false;
            this.miBanComments.Click += new System.EventHandler(this.miBanComments_Click);
            // 
            // layoutControl
            // 
            this.layoutControl.AutoScroll = true;
            this.layoutControl.AutoScrollMargin = new System.Drawing.Size(5, 5);
            this.layoutControl.AutoScrollMinSize = new System.Drawing.Size(0, 10);
            this.layoutControl.BackColor = System.Drawing.SystemColors.ControlLight;
            this.layoutControl.ContextMenu = this.ctxMenu;
            this.layoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl.Font = new System.Drawing.Font("Arial", 9.75F);
            this.layoutControl.Location = new System.Drawing.Point(0, 0);
            this.layoutControl.Name = "layoutControl";
            this.layoutControl.Size = new System.Drawing.Size(696, 464);
            this.layoutControl.TabIndex = 0;
            this.layoutControl.Load += new System.EventHandler(this.layoutControl_Load);
            this.layoutControl.PaintBackground += new System.Windows.Forms.PaintEventHandler(this.layoutControl_PaintBackground);
            this.layoutControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.layoutControl_KeyDown);
            this.layoutControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.layoutControl_KeyPress);
            this.layoutControl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.layoutControl_KeyUp);
            this.layoutControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.layoutControl_MouseDown);
            // 
            // ChatMessageControl
            // 
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ContextMenu = this.ctxMenu;
            this.Controls.Add(this.layoutControl);
            this.Font = new System.Drawing.Font("Arial", 9.75F);
            this.Name = "ChatMessageControl";
            this.Size = new System.Drawing.Size(696, 464);
            this.ResumeLayout(false);

        }
        
        #endregion

		/// <summary>
		/// Captures the user, message and link under the mouse, highlights that user, and then sets
		/// which items are visible from the selection, permissions and the enabled function sets.
		/// </summary>
		void ctxMenu_Popup(object sender, EventArgs e)
		{
			string nickname = GetSelectedUser();
            ctxMenuUser = nickname;
            ctxMenuMsg = GetSelectedMessage();

            DoHighlight(nickname);

			bool userSelected = nickname != null;
			// Actions aimed at another user (private chat, kick vote, ignore, send file) are
			// hidden for the local nickname.
			bool isNotMe = userSelected && nickname != ChatUtil.GetNickname();

			bool writeAllowed = ServerPermission.ChatWriteAllowed;

			bool textSelected = StringUtil.IsNotEmpty(GetSelectedText());
			miCopy.Visible = textSelected;

			// Clear
            miClear.Visible = chatFunctionsEnabled;

			// Ban
			miBanUser.Visible = (Program.IsChatAdmin && userSelected && chatFunctionsEnabled) || (userSelected && commentAdminFunctionsEnabled);

			// Privater Chat
            miPrivateChat.Visible = chatFunctionsEnabled && isNotMe && writeAllowed;

			// Kickvoting
            miBanVote.Visible = isNotMe && chatFunctionsEnabled && ServerPermission.ChatKickvotingAllowed;

			// Ignorieren
			miIgnore.Visible = isNotMe && chatFunctionsEnabled;

            miDeleteComment.Visible = userSelected && commentAdminFunctionsEnabled;
            miBanComments.Visible = userSelected && commentAdminFunctionsEnabled;

			// Datei zusenden
            miSendFile.Visible = chatFunctionsEnabled && isNotMe && writeAllowed;

			// Copy Link
            miCopyLink.Visible = ctxMenuLink != null;

            miDiscussion.Visible = ShowFollowDiscussion && userSelected;

			// The nickname title and separator are shown only when at least one user action below
			// them is visible.
			if (userSelected)
			{
				if (miPrivateChat.Visible || miSendFile.Visible || miIgnore.Visible || miBanVote.Visible || miBanUser.Visible || miBanComments.Visible)
				{
					miUserName.Visible = true;
					miUserName.Text = nickname;
					miSepUser.Visible = true;
				}
				else
				{
					miUserName.Visible = false;
					miSepUser.Visible = false;
				}
			}
			else
			{
				miUserName.Visible = false;
				miSepUser.Visible = false;
			}

			// Item Hervorheben
			if (userSelected)
			{
				miHighlight.Visible = true;
				miHighlight.Checked = false;
			}
			else if (HighlightUser != null)
			{
				miHighlight.Visible = true;
				miHighlight.Checked = true;
			}
			else
			{
				miHighlight.Visible = false;
			}
		}

		/// <summary>
		/// Empties only the layout; listMessages and the maps keep their entries, unlike
		/// ClearAllMessages.
		/// </summary>
		public void Clear()
		{
			layoutControl.RemoveAllElements();
		}

		string GetSelectedText()
		{
			return layoutControl.GetSelectedText();
		}

		void miCopy_Click(object sender, EventArgs e)
		{
			layoutControl.CopyClipboard();
		}

		bool IsLink(string text)
		{
			return FirstIndexOf(text, LinkStart) == 0 && text.IndexOf(" ") == -1;
		}

		static int IndexOfSpace(string txt)
		{
			for (int i = 0; i < txt.Length; i++)
			{
				if (Char.IsWhiteSpace(txt[i]))
				{
					return i;
				}
			}
			return -1;
		}

		static int FirstIndexOf(string txt, string[] findList)
		{
			int pos = -1;
			foreach (string find in findList)
			{
				int p = txt.IndexOf(find);
				if (p != -1)
				{
					if (pos == -1 || p < pos)
					{
						pos = p;
					}
				}
			}
			return pos;
		}
		
		/// <summary>
		/// A hovered name element wins, so hovering a mentioned or banned nickname selects that
		/// user; otherwise the sender of the hovered message is used.
		/// </summary>
		string GetSelectedUser()
		{
			Element hoverEl = layoutControl.GetMouseOverElement();
			if (hoverEl is ElChatUsername)
			{
				string nickname = ((ElChatUsername)hoverEl).Param as string;
				if (nickname != null && StringUtil.IsNotEmpty(nickname) && nickname != "*")
					return nickname;
			}

            return GetMessageUser(GetSelectedMessage());
        }

        /// <summary>
        /// The comment author takes precedence over the sender; an empty sender or "*" gives null.
        /// </summary>
        string GetMessageUser(ChatMessage msg)
        {
            if (msg == null)
                return null;
            if (StringUtil.IsNotEmpty(msg.CommentUser))
                return msg.CommentUser;
            if (StringUtil.IsEmpty(msg.User) || msg.User == "*")
                return null;
            return msg.User;
        }

        ChatMessage GetSelectedMessage()
		{
			// Reset on each call and set only when the hovered element is a link, so ctxMenuLink
			// always reflects the latest hover test.
			ctxMenuLink = null;

			Element hoverEl = layoutControl.GetMouseOverElement();
			if (hoverEl == null)
				return null;

			if (hoverEl is ElLink)
			{
				ctxMenuLink = ((ElLink)hoverEl).LinkURL;
			}

			// Null when the element belongs to no recorded message.
			return elementToMessage[hoverEl];
		}

		void miPrivateChat_Click(object sender, EventArgs e)
		{
			ChatServerConnection.Instance.OpenPrivateChat(ctxMenuUser, true);
		}

		void miIgnore_Click(object sender, EventArgs e)
		{
            string username = ctxMenuUser;
			if (username != null)
			{
				ChatIgnoreUser.Instance.IgnoreUser(username);
			}
		}

		void miBanVote_Click(object sender, EventArgs e)
		{
            string username = ctxMenuUser;
			if (username != null)
			{
				ChatBanRequestForm frm = new ChatBanRequestForm(username);
				frm.Show();
			}
		}

		void miBanUser_Click(object sender, EventArgs e)
		{
            string username = ctxMenuUser;
			if (username != null)
			{
				ChatUtilWindows.BanUser(username);
			}
		}

		void miClear_Click(object sender, EventArgs e)
		{
			ClearAllMessages();
		}

		void ClearAllMessages()
		{
			layoutControl.RemoveAllElements();
			listMessages.Clear();
			elementToMessage.Clear();
			messageToElements.Clear();
			usernameToMessages.Clear();
		}

        private void miDeleteComment_Click(object sender, EventArgs e)
        {
            ChatMessage msg = ctxMenuMsg;
            // A CommentID of 0 means the message is not a comment; after deletion the message is
            // also removed from the display.
            if (msg != null && msg.CommentID != 0)
            {
                CommentUtil.DeleteComment(msg.CommentID);
                RemoveMessage(msg);
            }
        }

        private void miBanComments_Click(object sender, EventArgs e)
        {
            ChatMessage msg = ctxMenuMsg;
            if (msg != null && msg.CommentID != 0)
            {
                CommentUtil.BanWritingComments(msg.CommentID);
            }
        }

		void miSendFile_Click(object sender, EventArgs e)
		{
            string username = ctxMenuUser;
			if (username != null)
			{
				ChatUtilWindows.SendFile(username);
			}
		}

		public void ChatContentControl_KeyDown(object sender, KeyEventArgs e)
		{
			layoutControl.LayoutControl_KeyDown(sender, e);
		}

		/// <summary>
		/// Raises UserClicked with the nickname that was stored in the element's Param.
		/// </summary>
		void elUser_Clicked(string text, object param)
		{
            if (param != null)
            {
                if (userClicked != null)
                {
                    userClicked((string)param);
                }
            }
		}

		void elLink_Clicked(string text, object param)
		{
			// Errors while opening a link are logged rather than passed on to the layout's click
			// handling.
			try
			{
				if (param is string)
				{
					ChatUtilWindows.OpenLink((string)param);
				}
				else if (param is Filegroup)
				{
					Filegroup grp = (Filegroup)param;
					ZalraDorUtil.OpenFilegroup(this, grp, false, true);
				}
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
			}
		}

        void elDisabledLink_Clicked(string text, object param)
        {
            try
            {
                if (param is string)
                {
                    WinUtil.SetClipboard((string)param);
                }
            }
            catch (Exception ex)
            {
                AppLog.Log(ex);
            }
        }

        void linkComment_Clicked(string text, object param)
        {
            ChatMessage msg = (ChatMessage)param;
            Filegroup grp = msg.CommentThread;
            ZalraDorUtil.OpenFilegroup(this, grp, FilegroupView.Comments);
        }

        /// <summary>
        /// Draws the column separator over the whole content height. AutoScrollPosition is negative
        /// when scrolled: at Y = -200 with height 464 and content 1000, the line runs from -200 to
        /// 800.
        /// </summary>
        void layoutControl_AddPaint(object sender, PaintEventArgs e)
        {
            int x = ElChatMsgStart.SeperatorX + layoutControl.AutoScrollPosition.X;

            int begin = layoutControl.AutoScrollPosition.Y;
            int end = Math.Max(layoutControl.Height, layoutControl.AutoScrollMinSize.Height) + layoutControl.AutoScrollPosition.Y;
            e.Graphics.DrawLine(Pens.LightGray, x, begin, x, end);
        }

        /// <summary>
        /// Only ElText elements are styled. Without highlightAll only name elements for
        /// HighlightUser are highlighted; the rest are cleared. Only transparent backgrounds get
        /// the highlight color, and only that color is reset, so other background colors stay.
        /// </summary>
        private void HighlightElements(List<Element> els, bool highlight, bool highlightAll)
        {
            if (els == null)
                return;
            foreach (Element el in els)
            {
                if (el is ElText)
                {
                    bool highlightEl = highlight;
                    if (!highlightAll)
                        highlightEl = highlight && el is ElChatUsername && ((ElChatUsername)el).Username == HighlightUser;
                    ElText text = (ElText)el;
                    if (highlightEl && text.ColorBackNormal == Color.Transparent)
                    {
                            text.ColorBackNormal = ColorHighlight;
                    }
                    else if (!highlightEl && text.ColorBackNormal == ColorHighlight)
                    {
                        text.ColorBackNormal = Color.Transparent;
                    }
                }
            }
        }

        private void miHighlight_Click(object sender, EventArgs e)
        {
            DoHighlight(ctxMenuUser);
        }

        /// <summary>
        /// The old user is unhighlighted while HighlightUser still names them, then the new user is
        /// highlighted and the layout repainted; passing the current user changes nothing.
        /// </summary>
        public void DoHighlight(string user)
        {
            if (HighlightUser != user)
            {
                DoHighlight(HighlightUser, false);
                HighlightUser = user;
                DoHighlight(user, true);
                layoutControl.Invalidate();
            }
        }

        private void miSearchGoogle_Click(object sender, EventArgs e)
        {
            string text = GetSelectedText();
            if (StringUtil.IsEmpty(text))
                return;

            AppCommandsWindows.Instance.SearchGoogle(text);
        }

        /// <summary>
        /// The first pass styles all elements of the user's own messages; the second styles only
        /// name elements in every other message. The set keeps the second pass away from messages
        /// done in the first.
        /// </summary>
        private void DoHighlight(string user, bool highlight)
        {
            if (user == null)
                return;
            List<ChatMessage> list = usernameToMessages[user];
            if (list == null)
                return;
            Set<ChatMessage> styledMessages = new Set<ChatMessage>();
            foreach (ChatMessage msg in list)
            {
                if (styledMessages.Add(msg))
                {
                    List<Element> els = messageToElements[msg];
                    HighlightElements(els, highlight, true);
                }
            }
            foreach (ChatMessage msg in listMessages)
            {
                if (styledMessages.Add(msg))
                {
                    List<Element> els = messageToElements[msg];
                    HighlightElements(els, highlight, false);
                }
            }
        }

        private void miCopyAll_Click(object sender, EventArgs e)
        {
            layoutControl.CopyAll();
        }
  
        public void ScrollDown()
        {
            layoutControl.ScrollDown();
        }

        /// <summary>
        /// Raising this control's own key events lets handlers on ChatMessageControl see keys
        /// pressed in the layout control.
        /// </summary>
        private void layoutControl_KeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e); // Hack, damit das Event propagiert wird
        }

        private void layoutControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            OnKeyPress(e);
        }

        private void layoutControl_KeyUp(object sender, KeyEventArgs e)
        {
            OnKeyUp(e);
        }

        private void layoutControl_Load(object sender, EventArgs e)
        {
			// The delayed task can only be created now; the direct call then adds everything
			// queued before loading.
			DelayedAddMessages = new DelayedTask(100, new ThreadStart(_AddMessages));
            _AddMessages();
        }

        private void miCopyLink_Click(object sender, EventArgs e)
        {
            if (ctxMenuLink != null)
            {
                WinUtil.SetClipboard(ctxMenuLink);
            }
        }

        private void layoutControl_MouseDown(object sender, MouseEventArgs e)
        {
            // Any left or right click clears the highlight; for a right click, ctxMenu_Popup then
            // highlights the user under the mouse again.
            if (e.Button == MouseButtons.Right || e.Button == MouseButtons.Left) 
            {
                RemoveHighlight();
            }
        }

        private void miDiscussion_Click(object sender, EventArgs e)
        {
            RemoveHighlight();
            if (ctxMenuMsg != null)
            {
                ChatVirtualDiscussionForm frm = new ChatVirtualDiscussionForm(ctxMenuMsg);
                frm.Show();
            }
        }

        void RemoveHighlight()
        {
            DoHighlight(null);
        }

        private void layoutControl_PaintBackground(object sender, PaintEventArgs e)
        {
            // Unless a white background is requested, the chat background image is tiled over the
            // visible area.
            if (!WhiteBackground)
            {
                GraphicsUtil.TileVertically(e.Graphics, Images.BackgroundChat, 0, 0, layoutControl.Width, layoutControl.Height);
            }
        }
    }
}
