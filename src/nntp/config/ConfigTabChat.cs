/*
 * Provides the chat settings page. CfgLoad copies values from AppConfig.Instance and ChatUtil into
 * the controls and records the loaded nickname and register flag. CfgSave writes the values back,
 * nickname first, and ends with AppConfig.Instance.Save. The user-name color lives in chatColor.
 * The color dialog changes it, and clearing the color checkbox resets it to the default. The
 * admin-invisible option is shown, loaded and saved only when Program.IsChatAdmin is true.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using NntpApp.controls;
using NntpApp.forms;
using NntpApp.util;

using NntpApp.nntp;

using NntpApp.nntp.chat;

namespace NntpApp.nntp.config
{
	/// <summary>
	/// ConfigTabChat の概要の説明です。
	/// </summary>
	public class ConfigTabChat : ConfigTab
	{
		/// <summary>
		/// Set by SetConfigTarget and read by CfgSelected to decide whether the name box gets
		/// focus.
		/// </summary>
		private ConfigTarget					target;
		/// <summary>
		/// Values seen by CfgLoad; SaveNickname compares against them so the nickname and register
		/// flag are written only when one of them changed.
		/// </summary>
		private string							oldNickname;
		private bool							oldRegister;
		private System.Windows.Forms.CheckBox checkBoxShowEnterLeave;
		private System.Windows.Forms.CheckBox checkBoxRegister;
		private System.Windows.Forms.CheckBox checkBoxCommentChat;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox checkBoxUsernameColor;
		private System.Windows.Forms.Label labelColor;
		private System.Windows.Forms.LinkLabel linkLabelSelectColor;
		private System.Windows.Forms.CheckBox checkBoxPrivMsgSound;
		private System.Windows.Forms.CheckBox checkBoxInvisible;
		private System.Windows.Forms.CheckBox checkBoxTimestamp;
		private System.Windows.Forms.CheckBox checkBoxShowRenameFilegroups;
		private System.Windows.Forms.CheckBox checkBoxPrivateMsgMinimized;
		private System.Windows.Forms.CheckBox checkBoxCommentOtherLanguages;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Holds the color between dialog picks and CfgSave; CfgLoad replaces this default with the
		/// stored color.
		/// </summary>
		private XColor chatColor = ChatUtil.DefaultUserColor;

		public ConfigTabChat()
		{
			InitializeComponent();

			checkBoxInvisible.Visible = Program.IsChatAdmin;

			WinUtil.Translate(resources,
				label2, checkBoxRegister, checkBoxInvisible,
				label1, checkBoxCommentChat, checkBoxShowEnterLeave, checkBoxShowRenameFilegroups,
				checkBoxUsernameColor, label3, labelColor, linkLabelSelectColor,
				checkBoxPrivMsgSound, checkBoxTimestamp, checkBoxPrivateMsgMinimized, checkBoxCommentOtherLanguages);

			// The designer sets an empty link area. After Translate has replaced the text, the
			// link is stretched over the whole text, whatever its length.
			linkLabelSelectColor.LinkArea = new LinkArea(0, linkLabelSelectColor.Text.Length);
			textBoxName.MaxLength = 12;
		}
		public override void CfgLoad()
		{
			{
				// A null nickname leaves the box as it is, and oldNickname stays null, so any
				// valid name counts as changed on save.
				string nickname = ChatUtil.GetNickname();

				oldNickname = nickname;

				if (nickname != null)
				{
					textBoxName.Text = nickname;
				}
			}

			{
				bool f = AppConfig.Instance.GetChatRegisterNickname();

				oldRegister = f;

				checkBoxRegister.Checked = f;
			}

			checkBoxCommentChat.Checked = AppConfig.Instance.GetChatComments();
			checkBoxShowEnterLeave.Checked = AppConfig.Instance.GetChatShowEnterLeaves();
			checkBoxUsernameColor.Checked = AppConfig.Instance.GetUseChatColors();

			chatColor = AppConfig.Instance.GetChatColor();
			labelColor.ForeColor = WinUtil.ToColor(chatColor);

			checkBoxPrivMsgSound.Checked = AppConfig.Instance.GetPrivateMessageSound();

			if (Program.IsChatAdmin)
			{
				checkBoxInvisible.Checked = AppConfig.Instance.GetChatAdminInvisible();
			}
			{
				// labelColor previews the user's name in the chosen color, so it must follow the
				// name being filled in.
				labelColor.Text = textBoxName.Text;
			}
			checkBoxTimestamp.Checked					= AppConfig.Instance.GetChatTimestamp();
			checkBoxShowRenameFilegroups.Checked		= AppConfig.Instance.GetChatShowRenameFilegroup();
			checkBoxPrivateMsgMinimized.Checked			= AppConfig.Instance.GetPrivateMsgMimimized();
			checkBoxCommentOtherLanguages.Checked		= AppConfig.Instance.GetShowCommentsInOtherLanguages();
		}
		/// <summary>
		/// SaveNickname runs first: if it throws ConfigException, no other setting is written and
		/// Save is not reached.
		/// </summary>
		public override void CfgSave()
		{
			// Save nickname
			SaveNickname();

			AppConfig.Instance.SetChatComments(checkBoxCommentChat.Checked);
			AppConfig.Instance.SetChatShowEnterLeaves(checkBoxShowEnterLeave.Checked);
			AppConfig.Instance.SetUseChatColors(checkBoxUsernameColor.Checked);
			AppConfig.Instance.SetChatColor(chatColor);
			AppConfig.Instance.SetPrivateMessageSound(checkBoxPrivMsgSound.Checked);
			AppConfig.Instance.SetChatTimestamp(checkBoxTimestamp.Checked);
			AppConfig.Instance.SetChatShowRenameFilegroup(checkBoxShowRenameFilegroups.Checked);
			AppConfig.Instance.SetPrivateMsgMinimized(checkBoxPrivateMsgMinimized.Checked);
			AppConfig.Instance.SetShowCommentsInOtherLanguages(checkBoxCommentOtherLanguages.Checked);

			if (Program.IsChatAdmin)
			{
				AppConfig.Instance.SetChatAdminInvisible(checkBoxInvisible.Checked);
			}

			AppConfig.Instance.Save();
		}

		private void SaveNickname()
		{
			string name = textBoxName.Text;
			bool reg = checkBoxRegister.Checked;

			// A null result means the name is not acceptable; the exception carries textBoxName so
			// the caller can point the user at that field.
			name = ChatUtil.NormalizeNickname(name);

			if (name == null)
			{
				throw new ConfigException(
					resources.GetString("error_nickname"),
					textBoxName);
			}

			// Compares the normalized name: loading "Bob", leaving "Bob" and keeping the register
			// box unchanged makes no calls.
			if (oldNickname != name || oldRegister != reg)
			{
				AppConfig.Instance.SetChatRegisterNickname(reg);
				ChatUtil.SetNickname(name);
				ChatUtil.SetServerNickname(name);
			}
		}
		public void SetConfigTarget(ConfigTarget target)
		{
			this.target = target;
		}
		public override void CfgSelected()
		{
			if (target == ConfigTarget.Nickname)
			{
				textBoxName.Focus();
			}
		}

		#region Component Designer 生成コード
		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.checkBoxShowEnterLeave = new System.Windows.Forms.CheckBox();
			this.checkBoxRegister = new System.Windows.Forms.CheckBox();
			this.checkBoxCommentChat = new System.Windows.Forms.CheckBox();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.checkBoxUsernameColor = new System.Windows.Forms.CheckBox();
			this.labelColor = new System.Windows.Forms.Label();
			this.linkLabelSelectColor = new System.Windows.Forms.LinkLabel();
			this.checkBoxPrivMsgSound = new System.Windows.Forms.CheckBox();
			this.checkBoxInvisible = new System.Windows.Forms.CheckBox();
			this.checkBoxTimestamp = new System.Windows.Forms.CheckBox();
			this.checkBoxShowRenameFilegroups = new System.Windows.Forms.CheckBox();
			this.checkBoxPrivateMsgMinimized = new System.Windows.Forms.CheckBox();
			this.checkBoxCommentOtherLanguages = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// checkBoxShowEnterLeave
			// 
			this.checkBoxShowEnterLeave.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxShowEnterLeave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxShowEnterLeave.Location = new System.Drawing.Point(24, 128);
			this.checkBoxShowEnterLeave.Name = "checkBoxShowEnterLeave";
			this.checkBoxShowEnterLeave.Size = new System.Drawing.Size(592, 24);
			this.checkBoxShowEnterLeave.TabIndex = 4;
			this.checkBoxShowEnterLeave.Text = "Benutzer betritt/verlässt Meldungen im Chat anzeigen";
			// 
			// checkBoxRegister
			// 
			this.checkBoxRegister.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxRegister.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxRegister.Location = new System.Drawing.Point(224, 24);
			this.checkBoxRegister.Name = "checkBoxRegister";
			this.checkBoxRegister.Size = new System.Drawing.Size(132, 24);
			this.checkBoxRegister.TabIndex = 2;
			this.checkBoxRegister.Text = "Namen registrieren";
			// 
			// checkBoxCommentChat
			// 
			this.checkBoxCommentChat.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxCommentChat.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxCommentChat.Location = new System.Drawing.Point(24, 100);
			this.checkBoxCommentChat.Name = "checkBoxCommentChat";
			this.checkBoxCommentChat.Size = new System.Drawing.Size(592, 24);
			this.checkBoxCommentChat.TabIndex = 3;
			this.checkBoxCommentChat.Text = "Neue Dateigruppenkommentare im Chat anzeigen";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(72, 24);
			this.textBoxName.MaxLength = 12;
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(128, 20);
			this.textBoxName.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(24, 24);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 24);
			this.label2.TabIndex = 31;
			this.label2.Text = "Name:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(24, 56);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(612, 32);
			this.label1.TabIndex = 30;
			this.label1.Text = "(Name mit dem Sie im Chat und bei Kommentaren sichbar sind.)";
			// 
			// label3
			// 
			this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label3.Location = new System.Drawing.Point(40, 216);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(196, 23);
			this.label3.TabIndex = 36;
			this.label3.Text = "Farbe für eigenen Benutzernamen:";
			// 
			// checkBoxUsernameColor
			// 
			this.checkBoxUsernameColor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxUsernameColor.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxUsernameColor.Location = new System.Drawing.Point(24, 184);
			this.checkBoxUsernameColor.Name = "checkBoxUsernameColor";
			this.checkBoxUsernameColor.Size = new System.Drawing.Size(588, 24);
			this.checkBoxUsernameColor.TabIndex = 6;
			this.checkBoxUsernameColor.Text = "Farben für Benutzernamen im Chat verwenden";
			this.checkBoxUsernameColor.CheckedChanged += new System.EventHandler(this.checkBoxUsernameColor_CheckedChanged);
			// 
			// labelColor
			// 
			this.labelColor.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelColor.Location = new System.Drawing.Point(236, 216);
			this.labelColor.Name = "labelColor";
			this.labelColor.Size = new System.Drawing.Size(92, 23);
			this.labelColor.TabIndex = 38;
			this.labelColor.Text = "Farbe";
			this.labelColor.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// linkLabelSelectColor
			// 
			this.linkLabelSelectColor.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.linkLabelSelectColor.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.linkLabelSelectColor.LinkColor = System.Drawing.Color.DarkBlue;
			this.linkLabelSelectColor.Location = new System.Drawing.Point(332, 216);
			this.linkLabelSelectColor.Name = "linkLabelSelectColor";
			this.linkLabelSelectColor.Size = new System.Drawing.Size(172, 23);
			this.linkLabelSelectColor.TabIndex = 7;
			this.linkLabelSelectColor.Text = "Farbe auswählen";
			this.linkLabelSelectColor.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSelectColor_LinkClicked);
			// 
			// checkBoxPrivMsgSound
			// 
			this.checkBoxPrivMsgSound.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxPrivMsgSound.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxPrivMsgSound.Location = new System.Drawing.Point(24, 244);
			this.checkBoxPrivMsgSound.Name = "checkBoxPrivMsgSound";
			this.checkBoxPrivMsgSound.Size = new System.Drawing.Size(600, 24);
			this.checkBoxPrivMsgSound.TabIndex = 8;
			this.checkBoxPrivMsgSound.Text = "Sound abspielen beim Empfang einer privaten Mitteilung";
			// 
			// checkBoxInvisible
			// 
			this.checkBoxInvisible.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxInvisible.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxInvisible.Location = new System.Drawing.Point(360, 24);
			this.checkBoxInvisible.Name = "checkBoxInvisible";
			this.checkBoxInvisible.Size = new System.Drawing.Size(176, 24);
			this.checkBoxInvisible.TabIndex = 11;
			this.checkBoxInvisible.Text = "Nicht erkennbar als Admin";
			this.checkBoxInvisible.Visible = false;
			// 
			// checkBoxTimestamp
			// 
			this.checkBoxTimestamp.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxTimestamp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxTimestamp.Location = new System.Drawing.Point(24, 297);
			this.checkBoxTimestamp.Name = "checkBoxTimestamp";
			this.checkBoxTimestamp.Size = new System.Drawing.Size(596, 24);
			this.checkBoxTimestamp.TabIndex = 10;
			this.checkBoxTimestamp.Text = "Zeit bei Mitteilungen im Chat anzeigen";
			// 
			// checkBoxShowRenameFilegroups
			// 
			this.checkBoxShowRenameFilegroups.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxShowRenameFilegroups.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.checkBoxShowRenameFilegroups.Location = new System.Drawing.Point(24, 156);
			this.checkBoxShowRenameFilegroups.Name = "checkBoxShowRenameFilegroups";
			this.checkBoxShowRenameFilegroups.Size = new System.Drawing.Size(592, 24);
			this.checkBoxShowRenameFilegroups.TabIndex = 5;
			this.checkBoxShowRenameFilegroups.Text = "Umbenennen von Dateigruppen im Chat anzeigen";
			// 
			// checkBoxPrivateMsgMinimized
			// 
			this.checkBoxPrivateMsgMinimized.AutoSize = true;
			this.checkBoxPrivateMsgMinimized.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxPrivateMsgMinimized.Location = new System.Drawing.Point(24, 274);
			this.checkBoxPrivateMsgMinimized.Name = "checkBoxPrivateMsgMinimized";
			this.checkBoxPrivateMsgMinimized.Size = new System.Drawing.Size(225, 18);
			this.checkBoxPrivateMsgMinimized.TabIndex = 9;
			this.checkBoxPrivateMsgMinimized.Text = "Open private message window minimized";
			this.checkBoxPrivateMsgMinimized.UseVisualStyleBackColor = true;
			// 
			// checkBoxCommentOtherLanguages
			// 
			this.checkBoxCommentOtherLanguages.AutoSize = true;
			this.checkBoxCommentOtherLanguages.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxCommentOtherLanguages.Location = new System.Drawing.Point(24, 327);
			this.checkBoxCommentOtherLanguages.Name = "checkBoxCommentOtherLanguages";
			this.checkBoxCommentOtherLanguages.Size = new System.Drawing.Size(243, 18);
			this.checkBoxCommentOtherLanguages.TabIndex = 11;
			this.checkBoxCommentOtherLanguages.Text = "Show filegroup comments in other languages";
			this.checkBoxCommentOtherLanguages.UseVisualStyleBackColor = true;
			// 
			// ConfigTabChat
			// 
			this.Controls.Add(this.checkBoxCommentOtherLanguages);
			this.Controls.Add(this.checkBoxPrivateMsgMinimized);
			this.Controls.Add(this.checkBoxShowRenameFilegroups);
			this.Controls.Add(this.checkBoxTimestamp);
			this.Controls.Add(this.checkBoxInvisible);
			this.Controls.Add(this.checkBoxPrivMsgSound);
			this.Controls.Add(this.labelColor);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.linkLabelSelectColor);
			this.Controls.Add(this.checkBoxUsernameColor);
			this.Controls.Add(this.checkBoxShowEnterLeave);
			this.Controls.Add(this.checkBoxRegister);
			this.Controls.Add(this.checkBoxCommentChat);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "ConfigTabChat";
			this.Size = new System.Drawing.Size(656, 408);
			this.Load += new System.EventHandler(this.ConfigTabChat_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Only unchecking resets the color to the default; checking the box keeps whatever color
		/// is current.
		/// </summary>
		private void checkBoxUsernameColor_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkBoxUsernameColor.Checked == false)
			{
				chatColor = ChatUtil.DefaultUserColor;

				labelColor.ForeColor = WinUtil.ToColor(chatColor);
			}
		}


		private static XResource resources = new XResource("Config: Chat");

		private void ConfigTabChat_Load(object sender, System.EventArgs e)
		{
			using (Graphics g = CreateGraphics())
			{
				WinUtil.FixLayout(g,
					label2, textBoxName, 8, checkBoxRegister, 8, checkBoxInvisible);
				WinUtil.FixLayout(g,
					label3);


				// Places the preview right after label3 and the link right after the preview, once
				// FixLayout has sized label3.
				labelColor.Left = label3.Right;
				linkLabelSelectColor.Left = labelColor.Right;

			}
		}

		private void linkLabelSelectColor_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Refreshes the preview text with the name as currently typed before the dialog opens.
			labelColor.Text = textBoxName.Text;

			using (SelectChatColorForm f = new SelectChatColorForm())
			{
				DialogResult dr = f.ShowDialog(this);

				if (dr == DialogResult.OK)
				{
					XColor c = f.SelectedColor;
					chatColor = c;

					labelColor.ForeColor = WinUtil.ToColor(c);

					// Choosing a color turns color use on; since Checked becomes true, the
					// CheckedChanged handler does not reset chatColor.
					checkBoxUsernameColor.Checked = true;
				}
			}
		}
	}
}
