/*
 * Dialog that shows a kick vote started by another user and lets this user join it. The nickname
 * under vote is taken from the message text. Yes sends the ban call through the chat RPC client,
 * reports any failure and then closes. No or Escape closes without sending anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// A kick vote started by another user (msg.User against msg.Message); Yes casts this user's
	/// vote, No just closes.
	/// </summary>
	public class ChatBanVoteForm : Form
	{
		private static XResource resources = new XResource("Chat: Kick Vote");

		private string nickname;

		private Label labelInfo;
		private Button buttonYes;
		private Button buttonNo;
		private System.ComponentModel.Container components = null;

		public ChatBanVoteForm(ChatMessage msg)
		{
			InitializeComponent();
			// For a vote message, the message text holds the target's nickname; it is kept for the
			// Yes click.
			this.nickname = msg.Message;

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			labelInfo.Text = resources["vote", msg.User, msg.Message];
			buttonYes.Text = resources.Yes;
			buttonNo.Text = resources.No;
			WinUtil.InitColors(this);
		}

		private void buttonYes_Click(object sender, EventArgs e)
		{
			try
			{
				using (RpcClient client = new RpcClient(RpcClient.ServerType.Chat))
				{
					// Same call as the kick-vote request form, except that the last argument is
					// true here.
					client.ChatBanUser(nickname, 0, "", true, true);
				}
			}
			catch (Exception ex)
			{
				ZalraDorUtil.Error(this, ex);
			}
			// Close also runs after the catch, so a failed vote still ends the dialog once the
			// error has been shown.
			Close();
		}

		private void ChatBanVoteForm_Load(object sender, EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixOKCancel(this, buttonYes, buttonNo);
				WinUtil.FixButtons(g, buttonYes, buttonNo);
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.labelInfo = new System.Windows.Forms.Label();
			this.buttonYes = new System.Windows.Forms.Button();
			this.buttonNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(12, 12);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(340, 48);
			this.labelInfo.TabIndex = 0;
			this.labelInfo.UseMnemonic = false;
			// 
			// buttonYes
			// 
			this.buttonYes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonYes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonYes.Location = new System.Drawing.Point(196, 72);
			this.buttonYes.Name = "buttonYes";
			this.buttonYes.Size = new System.Drawing.Size(76, 23);
			this.buttonYes.TabIndex = 1;
			this.buttonYes.Text = "Yes";
			this.buttonYes.Click += new System.EventHandler(this.buttonYes_Click);
			// 
			// buttonNo
			// 
			this.buttonNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonNo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonNo.Location = new System.Drawing.Point(276, 72);
			this.buttonNo.Name = "buttonNo";
			this.buttonNo.Size = new System.Drawing.Size(76, 23);
			this.buttonNo.TabIndex = 2;
			this.buttonNo.Text = "No";
			this.buttonNo.Click += new System.EventHandler(delegate { Close(); });
			// 
			// ChatBanVoteForm
			// 
			this.AcceptButton = this.buttonYes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonNo;
			this.ClientSize = new System.Drawing.Size(364, 106);
			this.Controls.Add(this.buttonNo);
			this.Controls.Add(this.buttonYes);
			this.Controls.Add(this.labelInfo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChatBanVoteForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.ChatBanVoteForm_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
