/*
 * Shows a read-only history of comment and rename-filegroup chat messages. On Load it first
 * replays every message held by ChatMessageHistory, then registers a receive delegate with
 * ChatServerConnection so later messages are added too; Dispose unregisters that same delegate.
 * Both paths go through AddMessage, which drops every other message type. Focus goes to the
 * message control whenever the tab is selected or entered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using NntpApp.util;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.nntp.config;

namespace NntpApp.nntp.chat {
  public class CommentHistoryTab : UserControl, XTabControl.TabSelectedListener, IConfigTargetTab {
    private System.Windows.Forms.Panel panel;
    private NntpApp.nntp.chat.ChatMessageControl chatMessageControl;
    private System.ComponentModel.Container components = null;


    /// <summary>
    /// Kept so that the exact delegate instance passed to AddListener in Load can be handed to
    /// RemoveListener in Dispose.
    /// </summary>
    private RpcClient.ChatMessageReceivedDlg myReceiveEvent;


    public CommentHistoryTab() {
      InitializeComponent();

      // These settings make the embedded control a display-only view: chat input and comment admin
      // functions are switched off, while timestamps and the comment and rename entries stay
      // visible.
      chatMessageControl.AlwaysShowComments = true;
      chatMessageControl.AlwaysShowRenameFilegroup = true;
      chatMessageControl.AllowTimestamp = true;
      chatMessageControl.ShowFollowDiscussion = false;
      chatMessageControl.SetChatFunctionsEnabled(false);
      chatMessageControl.SetCommentAdminFunctionsEnabled(false);

      WinUtil.InitColors(this);
    }

    protected override void Dispose(bool disposing) {
      if(disposing) {
        ChatServerConnection.Instance.RemoveListener(myReceiveEvent);

        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.panel = new System.Windows.Forms.Panel();
      this.chatMessageControl = new NntpApp.nntp.chat.ChatMessageControl();
      this.panel.SuspendLayout();
      this.SuspendLayout();
      // panel
      this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
      this.panel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.panel.Controls.Add(this.chatMessageControl);
      this.panel.Location = new System.Drawing.Point(4, 8);
      this.panel.Name = "panel";
      this.panel.Size = new System.Drawing.Size(782, 545);
      this.panel.TabIndex = 1;
      // chatMessageControl
      this.chatMessageControl.AutoScroll = true;
      this.chatMessageControl.BackColor = System.Drawing.Color.White;
      this.chatMessageControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.chatMessageControl.EnableScrollDown = true;
      this.chatMessageControl.Font = new System.Drawing.Font("Arial", 9.75F);
      this.chatMessageControl.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
      this.chatMessageControl.Location = new System.Drawing.Point(0, 0);
      this.chatMessageControl.Name = "chatMessageControl";
      this.chatMessageControl.Size = new System.Drawing.Size(778, 541);
      this.chatMessageControl.TabIndex = 0;
      // CommentHistoryTab
      this.Controls.Add(this.panel);
      this.Name = "CommentHistoryTab";
      this.Size = new System.Drawing.Size(792, 560);
      this.Load += new System.EventHandler(this.CommentHistoryTab_Load);
      this.Enter += new System.EventHandler(this.CommentHistoryTab_Enter);
      this.panel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    public ConfigTarget GetConfigTarget() {
      return ConfigTarget.TabCommentHistory;
    }

    public void TabSelected() {
      chatMessageControl.Focus();
    }

    private void CommentHistoryTab_Enter(object sender, System.EventArgs e) {
      chatMessageControl.Focus();
    }

    /// <summary>
    /// Stored history is added before the listener is registered, so existing messages appear first
    /// and new ones are appended after them.
    /// </summary>
    private void CommentHistoryTab_Load(object sender, System.EventArgs e) {
      // Add all received messages to the control.
      foreach (ChatMessage msg in ChatMessageHistory.Instance.GetAllMessages()) {
        AddMessage(msg);
      }

      // Add listener for new messages to add to table.
      myReceiveEvent = new RpcClient.ChatMessageReceivedDlg(OnMessageReceived);
      ChatServerConnection.Instance.AddListener(myReceiveEvent);
    }

    private bool OnMessageReceived(ChatMessage msg) {
      AddMessage(msg);
      return true;
    }

    /// <summary>
    /// Both the history replay and live messages use this filter, so only Comment and
    /// RenameFilegroup messages ever reach the control.
    /// </summary>
    private void AddMessage(ChatMessage msg) {
      if (msg.MessageType == ChatMessage.MessageTypeEnum.Comment || msg.MessageType == ChatMessage.MessageTypeEnum.RenameFilegroup) {
        chatMessageControl.AddMessage(msg);
      }
    }
  }
}
