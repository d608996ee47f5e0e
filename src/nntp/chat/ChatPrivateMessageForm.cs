/*
 * A private chat window with one other user. The constructor registers MessageReceived with the
 * shared chat server connection, and Dispose removes it, so incoming messages reach this form
 * until it is disposed. MessageReceived filters messages by sender and type: a notify message from
 * the peer becomes a ping, and private messages and connect or disconnect notices are shown.
 * SendMessage normalizes the typed text, sends it through ChatUtilWindows and echoes it locally
 * only when the send succeeds. Closing is refused for a short time after a message is shown, and
 * key presses anywhere in the form are steered into the input box.
 */
using System;

using System.ComponentModel;

using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.nntp.server;

using NntpApp.util;
using System.Drawing;

namespace NntpApp.nntp.chat 
{
	/// <summary>
	/// Chat private message window.
	/// </summary>
	public class ChatPrivateMessageForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// The peer's nickname. It is the window title, the filter for incoming messages, and the
        /// target of sends, file transfers, ignore and pings. It is compared with ==, so matching
        /// is case-sensitive.
        /// </summary>
        private string user;
        /// <summary>
        /// When false, Load notifies the user even if the window already has focus.
        /// </summary>
        private bool isInitiator;
        /// <summary>
        /// The same delegate instance is kept so that Dispose can remove exactly the listener that
        /// was added.
        /// </summary>
        private RpcClient.ChatMessageReceivedDlg myChatMessageHandler;
        private System.Windows.Forms.TextBox textBoxMessage;
        private ChatMessageControl chatMessageControl;
        private System.Windows.Forms.Button buttonIgnore;
        private System.Windows.Forms.Button buttonSendFile;
        private System.Windows.Forms.Panel panelFrame;
        private System.Windows.Forms.LinkLabel linkLabelSmiley;
        private System.Windows.Forms.Button buttonNotify;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// MinValue means no message has been shown yet. Set by MessageReceived and read by
        /// RecentlyMessageReceived.
        /// </summary>
        private DateTime lastMessageReceived = DateTime.MinValue;

		public ChatPrivateMessageForm(string user, bool isInitiator)
		{
			InitializeComponent();

            this.user = user;
            this.isInitiator = isInitiator;
			this.Text = user;

            myChatMessageHandler = new RpcClient.ChatMessageReceivedDlg(MessageReceived);
            ChatServerConnection.Instance.AddListener(myChatMessageHandler);

            chatMessageControl.ShowPrivateMessages = true;
            chatMessageControl.AlwaysShowEnterLeave = true;

            // Permission is read once here to enable the input controls. SendMessage checks it
            // again at send time.
            bool writeAllowed = ServerPermission.ChatWriteAllowed;
            textBoxMessage.Enabled = writeAllowed;
            linkLabelSmiley.Enabled = writeAllowed;
            buttonSendFile.Enabled = writeAllowed;

            // init back color with form color
            chatMessageControl.SetBackgroundColor(this.BackColor);
            // The designer leaves the ping button hidden, and only chat admins get it back.
            buttonNotify.Visible = Program.IsChatAdmin;

            // resources is the static XResource field, so it is already initialized when the first
            // instance is built.
            WinUtil.Translate(resources, new Control[] { buttonSendFile, buttonIgnore });
            WinUtil.Translate(resources, new Control[] { linkLabelSmiley });
            
            WinUtil.InitColors(this);
		}

        public string User
        {
            get { return user; }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                // Without this, the connection would keep calling MessageReceived on a disposed
                // form.
                ChatServerConnection.Instance.RemoveListener(myChatMessageHandler);

				if (components != null) 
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChatPrivateMessageForm));
			textBoxMessage = new System.Windows.Forms.TextBox();
			buttonIgnore = new System.Windows.Forms.Button();
			buttonSendFile = new System.Windows.Forms.Button();
			panelFrame = new System.Windows.Forms.Panel();
			linkLabelSmiley = new System.Windows.Forms.LinkLabel();
			buttonNotify = new System.Windows.Forms.Button();
			chatMessageControl = new NntpApp.nntp.chat.ChatMessageControl();
			panelFrame.SuspendLayout();
			SuspendLayout();
			// 
			// textBoxMessage
			// 
			textBoxMessage.AcceptsReturn = true;
			textBoxMessage.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right;
			textBoxMessage.Location = new System.Drawing.Point(8, 376);
			textBoxMessage.MaxLength = 2500;
			textBoxMessage.Multiline = true;
			textBoxMessage.Name = "textBoxMessage";
			textBoxMessage.ScrollBars = ScrollBars.Vertical;
			textBoxMessage.Size = new System.Drawing.Size(536, 44);
			textBoxMessage.TabIndex = 1;
			textBoxMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(textBoxMessage_KeyDown);
			textBoxMessage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(textBoxMessage_KeyPress);
			// 
			// buttonIgnore
			// 
			buttonIgnore.FlatStyle = FlatStyle.System;
			buttonIgnore.ImeMode = ImeMode.NoControl;
			buttonIgnore.Location = new System.Drawing.Point(8, 4);
			buttonIgnore.Name = "buttonIgnore";
			buttonIgnore.Size = new System.Drawing.Size(74, 23);
			buttonIgnore.TabIndex = 2;
			buttonIgnore.Text = "Ignore";
			buttonIgnore.Click += new System.EventHandler(buttonIgnore_Click);
			// 
			// buttonSendFile
			// 
			buttonSendFile.FlatStyle = FlatStyle.System;
			buttonSendFile.ImeMode = ImeMode.NoControl;
			buttonSendFile.Location = new System.Drawing.Point(88, 4);
			buttonSendFile.Name = "buttonSendFile";
			buttonSendFile.Size = new System.Drawing.Size(60, 23);
			buttonSendFile.TabIndex = 3;
			buttonSendFile.Text = "File";
			buttonSendFile.Click += new System.EventHandler(buttonSendFile_Click);
			// 
			// panelFrame
			// 
			panelFrame.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
			panelFrame.BorderStyle = BorderStyle.Fixed3D;
			panelFrame.Controls.Add(chatMessageControl);
			panelFrame.Location = new System.Drawing.Point(8, 32);
			panelFrame.Name = "panelFrame";
			panelFrame.Size = new System.Drawing.Size(596, 340);
			panelFrame.TabIndex = 4;
			// 
			// linkLabelSmiley
			// 
			linkLabelSmiley.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			linkLabelSmiley.ImeMode = ImeMode.NoControl;
			linkLabelSmiley.LinkArea = new System.Windows.Forms.LinkArea(0, 7);
			linkLabelSmiley.LinkColor = System.Drawing.Color.DarkBlue;
			linkLabelSmiley.Location = new System.Drawing.Point(552, 380);
			linkLabelSmiley.Name = "linkLabelSmiley";
			linkLabelSmiley.Size = new System.Drawing.Size(52, 20);
			linkLabelSmiley.TabIndex = 6;
			linkLabelSmiley.TabStop = true;
			linkLabelSmiley.Text = "Smilies";
			linkLabelSmiley.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(linkLabelSmiley_LinkClicked);
			// 
			// buttonNotify
			// 
			buttonNotify.Location = new System.Drawing.Point(154, 4);
			buttonNotify.Name = "buttonNotify";
			buttonNotify.Size = new System.Drawing.Size(47, 23);
			buttonNotify.TabIndex = 7;
			buttonNotify.Text = "Ping";
			buttonNotify.UseVisualStyleBackColor = true;
			buttonNotify.Visible = false;
			buttonNotify.Click += new System.EventHandler(buttonNotify_Click);
			// 
			// chatMessageControl
			// 
			chatMessageControl.AutoScroll = true;
			chatMessageControl.AutoScrollMinSize = new System.Drawing.Size(0, 10);
			chatMessageControl.BackColor = System.Drawing.Color.FromArgb(241, 239, 226);
			chatMessageControl.Dock = DockStyle.Fill;
			chatMessageControl.EnableScrollDown = true;
			chatMessageControl.Font = new System.Drawing.Font("Arial", 9.75F);
			chatMessageControl.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
			chatMessageControl.Location = new System.Drawing.Point(0, 0);
			chatMessageControl.Name = "chatMessageControl";
			chatMessageControl.Size = new System.Drawing.Size(592, 336);
			chatMessageControl.TabIndex = 0;
			chatMessageControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(chatMessageControl_KeyPress);
			chatMessageControl.KeyDown += new System.Windows.Forms.KeyEventHandler(chatMessageControl_KeyDown);
			// 
			// ChatPrivateMessageForm
			// 
			AllowDrop = true;
			ClientSize = new System.Drawing.Size(612, 426);
			Controls.Add(buttonNotify);
			Controls.Add(linkLabelSmiley);
			Controls.Add(panelFrame);
			Controls.Add(buttonSendFile);
			Controls.Add(buttonIgnore);
			Controls.Add(textBoxMessage);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "ChatPrivateMessageForm";
			SizeGripStyle = SizeGripStyle.Hide;
			Load += new System.EventHandler(ChatPrivateMessageForm_Load);
			Closed += new System.EventHandler(ChatPrivateMessageForm_Closed);
			Activated += new System.EventHandler(ChatPrivateMessageForm_Activated);
			DragDrop += new System.Windows.Forms.DragEventHandler(ChatPrivateMessageForm_DragDrop);
			Closing += new System.ComponentModel.CancelEventHandler(ChatPrivateMessageForm_Closing);
			DragEnter += new System.Windows.Forms.DragEventHandler(ChatPrivateMessageForm_DragEnter);
			KeyPress += new System.Windows.Forms.KeyPressEventHandler(ChatPrivateMessageForm_KeyPress);
			panelFrame.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();

		}
		#endregion

        private void ChatPrivateMessageForm_Activated(object sender, EventArgs e)
        {
            textBoxMessage.Focus();
        }

        private void textBoxMessage_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Alt+S and Ctrl+Enter both send. Handled keeps the key from also acting on the text
            // box.
            if (e.Alt && e.KeyCode == System.Windows.Forms.Keys.S)
            {
                e.Handled = true;
                SendMessage();
                return;
            }

            if (e.Control && (e.KeyCode == System.Windows.Forms.Keys.Enter))
            {
                e.Handled = true;
                SendMessage();
                return;
            }

            // Home and End return here so they only move the caret and are not passed on to the
            // message control.
            if (e.KeyCode == System.Windows.Forms.Keys.Home ||
                e.KeyCode == System.Windows.Forms.Keys.End)
            {
                return;
            }

            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                // Close can still be cancelled by ChatPrivateMessageForm_Closing if a message just
                // arrived.
                Close();
                return;
            }

            // maybe this windows has no focus at all, give chatMessageControl the
            // chance to pass the event up to MainForm again
            chatMessageControl.ChatContentControl_KeyDown(sender, e);
        }

        private void textBoxMessage_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Plain Enter sends even though the box is multiline with AcceptsReturn. Marking it
            // handled stops the newline from being inserted.
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                SendMessage();
            }
        }

        private void SendMessage()
        {
            // If writing is not allowed, the method returns without any feedback.
            if (!ServerPermission.ChatWriteAllowed)
            {
                return;
            }

            string text = textBoxMessage.Text;
            // The empty check runs on the normalized text, so what counts as empty depends on
            // ChatUtil.NormalizeMessage.
            text = ChatUtil.NormalizeMessage(text);

            if (StringUtil.IsEmpty(text))
            {
                return;
            }

			// The peer is marked as known before the send, whether or not the send succeeds.
			AppConfig.Instance.SetChatKnownUser(user, true);

            // Only a successful send adds a local copy under the own nickname and clears the box.
            // On failure the text stays in the box.
            if (ChatUtilWindows.SendPrivateMessage(text, user, this))
            {
                ChatMessage msgItem = new ChatMessage();
                msgItem.MessageType = ChatMessage.MessageTypeEnum.PrivateMessage;
                msgItem.Message = text;
                msgItem.User = ChatUtil.GetNickname();
                // Colour is attached only when chat colours are enabled in the configuration.
                if (AppConfig.Instance.GetUseChatColors())
                {
                    msgItem.IsColor = true;
                    msgItem.Color = AppConfig.Instance.GetChatColor();
                }
                msgItem.Date = DateTime.Now;
                msgItem.ShowTime = true;
                chatMessageControl.AddMessage(msgItem);

                textBoxMessage.Text = "";
            }
        }

        // notify for new message
        public bool MessageReceived(ChatMessage msg)
        {
            // UI work here is marshalled with RunInMainThreadNoWait. Any exception is logged, and
            // true is returned in every case.
            try
            {
                // A notify from the peer only triggers the ping and is never added to the message
                // list.
                if (IsNotifyMessage(msg))
                {
                    ThreadUtilWindows.RunInMainThreadNoWait(new System.Threading.ThreadStart(delegate()
                    {
                        NotifyPing();
                    }));
                    return true;
                }

                // Messages from other users, and other message types from the peer, are ignored by
                // this window.
                if (ShowMessage(msg))
                {
                    lastMessageReceived = DateTime.Now;
                    // Incoming private messages are stamped with local receipt time, which
                    // replaces any Date they carried.
                    if (msg.MessageType == ChatMessage.MessageTypeEnum.PrivateMessage)
                    {
                        msg.ShowTime = true;
                        msg.Date = DateTime.Now;
                    }

                    ThreadUtilWindows.RunInMainThreadNoWait(this, new System.Threading.ThreadStart(delegate()
                    {
                        NotifyNewMessage(false);
                    }));
                    // The notification is queued without waiting, so it may run after the message
                    // has been added.
                    chatMessageControl.AddMessage(msg);
                }
            }
            catch (System.Exception ex)
            {
                AppLog.Log(ex);
            }

            return true;
        }

        private bool IsNotifyMessage(ChatMessage msg)
        {
            return msg.MessageType == ChatMessage.MessageTypeEnum.Notify && 
                msg.User != null && msg.User == user;
        }

        private bool ShowMessage(ChatMessage msg)
        {
            return ((msg.User != null && msg.User == user) && 
                (msg.MessageType == ChatMessage.MessageTypeEnum.PrivateMessage || 
                msg.MessageType == ChatMessage.MessageTypeEnum.InfoConnect ||
                msg.MessageType == ChatMessage.MessageTypeEnum.InfoDisconnect));
        }

        /// <summary>
        /// Disposing on Closed also unregisters the chat listener.
        /// </summary>
        private void ChatPrivateMessageForm_Closed(object sender, System.EventArgs e)
        {
            Dispose();
        }

        private void ChatPrivateMessageForm_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.All;
        }

        private void ChatPrivateMessageForm_DragDrop(object sender, DragEventArgs e)
        {
            // Only file drops are handled. The first dropped path that exists starts a transfer
            // and the loop stops, so only one file is sent per drop. An exception on one path is
            // swallowed and the next path is tried.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] dragDropFiles = (string[])e.Data.GetData(DataFormats.FileDrop);

                foreach (string withPath in dragDropFiles)
                {
                    try
                    {
                        if (FileUtil.ExistsFile(withPath))
                        {
                            StartFileTransfer(withPath);
                            break;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }

        private void StartFileTransfer(string path)
        {
            ChatSendFileForm frm = new ChatSendFileForm(user, path);
            frm.Show();
        }

        private void ChatPrivateMessageForm_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling here stops Escape, Ignore or the close box from closing the window just
            // as a new message arrives.
            if (RecentlyMessageReceived())
            {
                e.Cancel = true;
            }
        }

        private bool RecentlyMessageReceived()
        {
            // check if a message was received short time ago
            if (lastMessageReceived != DateTime.MinValue)
            {
                // For example, a message shown at t and a close at t+1.2s gives val 1.2, so the
                // close is cancelled. A close at t+2s gives 2.0 and is allowed. The -1 bound still
                // blocks closing if the clock has moved back by up to one second.
                double val = (DateTime.Now - lastMessageReceived).TotalSeconds;
                if (val <= 1.5 && val >= -1)
                {
                    return true;
                }
            }

            return false;
        }

        private void ChatPrivateMessageForm_Load(object sender, System.EventArgs e)
        {
            // The Graphics object is used only to adjust the buttons and is disposed straight
            // after.
            using (Graphics gr = CreateGraphics())
            {
                WinUtil.FixButtons(
                    gr,
                    new Button[]
                    {
                        buttonIgnore,
                        buttonSendFile,
                        buttonNotify
                    });
            }

            // A window opened by an incoming message flashes and may beep even when it has focus.
            if (!isInitiator)
            {
                NotifyNewMessage(true);
            }
        }

        private void NotifyNewMessage(bool always)
        {
            try
            {
                // With always false, nothing happens while the window is restored and holds focus.
                if (!always && IsWindowVisible())
                {
                    return;
                }

                // flash window and play sound
                WinUtil.FlashWindow(this, false);

                // The flash always happens, and the sound only when private message sounds are
                // enabled.
                if (AppConfig.Instance.GetPrivateMessageSound())
                {
                    WinUtil.PlaySound("MailBeep");
                }
            }
            catch (System.Exception ex)
            {
                AppLog.Log("NotifyNewMessage", ex);
            }
        }

        private void NotifyPing()
        {
            try
            {
                // A ping brings the window forward and plays its sound regardless of the sound
                // setting.
                WinUtil.BringToFront(this);
                WinUtil.FlashWindow(this, false);
                WinUtil.PlaySound("SystemExclaimation");
            }
            catch (System.Exception ex)
            {
                AppLog.Log(ex);
            }
        }

        private bool IsWindowVisible()
        {
            // A restored window without focus counts as not visible, so it still gets
            // notifications.
            if (WindowState == FormWindowState.Minimized)
            {
                return false;
            }

            if (!this.ContainsFocus)
            {
                return false;
            }

            return true;
        }

        private void chatMessageControl_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            RedirectKeyPress(e);
        }

        private void RedirectKeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            // send letter and numbers directly to the message text box
            if (Char.IsLetterOrDigit(e.KeyChar) || Char.IsPunctuation(e.KeyChar))
            {
                // The key goes into the box only if the box is enabled and empty. For example,
                // pressing "h" leaves "h" with the caret at 1. If the box already has text, the
                // key is dropped.
                if (textBoxMessage.Enabled &&
                    textBoxMessage.Text.Length == 0)
                {
                    textBoxMessage.Focus();
                    textBoxMessage.Text = e.KeyChar.ToString();
                    textBoxMessage.Select(1, 0);
                }
            }
        }

        private void chatMessageControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Any key down in the message list moves focus to the input box. Letters are handled
            // separately by the KeyPress redirect.
            textBoxMessage.Focus();
        }

        private void ChatPrivateMessageForm_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            RedirectKeyPress(e);
        }

        private void buttonIgnore_Click(object sender, EventArgs e)
        {
            // The user is added to the ignore list before Close, which the Closing handler may
            // cancel.
            ChatIgnoreUser.Instance.IgnoreUser(user);

            Close();
        }

        private void buttonSendFile_Click(object sender, EventArgs e)
        {
            // Without a path, ChatSendFileForm is opened for the user to choose a file. The
            // drag-drop path passes one in.
            ChatSendFileForm frm = new ChatSendFileForm(user);
            frm.Show();
        }

        private void linkLabelSmiley_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            textBoxMessage.Focus();

            // A new selector form is created on each click. Its event appends the smiley code and
            // moves the caret to the end.
            SmileySelectForm frm = new SmileySelectForm();
            frm.SmileySelected += new SmileySelectForm.SmileySelectedDlg(frm_SmileySelected);
            frm.Show();
        }

        private void frm_SmileySelected(string code)
        {
            textBoxMessage.Text = ChatUtil.AddSmiley(textBoxMessage.Text, code);
            textBoxMessage.Select(textBoxMessage.Text.Length, 0);
            textBoxMessage.Focus();
        }

        private void buttonNotify_Click(object sender, EventArgs e)
        {
            // The ping is sent on a background thread with its own RpcClient, disposed after the
            // call, so the UI is not blocked.
            ThreadUtil.StartThread("Notify", new System.Threading.ThreadStart(delegate()
            {
                using (RpcClient client = RpcClient.Chat())
                {
                    client.ChatNotify(user);
                }
            }));
        }

        /// <summary>
        /// One static resource set is shared by all instances for translating the buttons and link.
        /// </summary>
        private static XResource resources = new XResource("Chat: Private Message");
    }
}
