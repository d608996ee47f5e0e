/*
 * Wizard step that edits an upload's free-text comment and, for admin users only, its author and
 * its signature flag. Init copies the upload into the controls, and the change handlers copy edits
 * back into it. For an upload that already has an ID and a comment, the text is fetched over RPC
 * on a worker thread while the box is read-only.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.nntp.upload
{
	public class NewUploadPanel3 : NewUploadPanel
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TextBox textBoxComment;
		private System.Windows.Forms.Label labelComment;
		private System.Windows.Forms.CheckBox checkBoxSignature;
		private System.Windows.Forms.Label labelAuthor;
		private System.Windows.Forms.TextBox textBoxAuthor;

		/// <summary>
		/// Set at the end of Init; while it is null the change handlers write nothing back.
		/// </summary>
		private Upload upload;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBoxComment = new System.Windows.Forms.TextBox();
			this.labelComment = new System.Windows.Forms.Label();
			this.checkBoxSignature = new System.Windows.Forms.CheckBox();
			this.labelAuthor = new System.Windows.Forms.Label();
			this.textBoxAuthor = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBoxComment
			// 
			this.textBoxComment.AcceptsReturn = true;
			this.textBoxComment.AcceptsTab = true;
			this.textBoxComment.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right;
			this.textBoxComment.Location = new System.Drawing.Point(13, 41);
			this.textBoxComment.Multiline = true;
			this.textBoxComment.Name = "textBoxComment";
			this.textBoxComment.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBoxComment.Size = new System.Drawing.Size(419, 286);
			this.textBoxComment.TabIndex = 1;
			this.textBoxComment.TextChanged += new System.EventHandler(this.textBoxComment_TextChanged);
			// 
			// labelComment
			// 
			this.labelComment.AutoSize = true;
			this.labelComment.Location = new System.Drawing.Point(10, 18);
			this.labelComment.Name = "labelComment";
			this.labelComment.Size = new System.Drawing.Size(100, 13);
			this.labelComment.TabIndex = 2;
			this.labelComment.Text = "Comment (optional):";
			this.labelComment.Click += new System.EventHandler(this.labelComment_Click);
			// 
			// checkBoxSignature
			// 
			this.checkBoxSignature.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.checkBoxSignature.AutoSize = true;
			this.checkBoxSignature.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBoxSignature.Location = new System.Drawing.Point(283, 336);
			this.checkBoxSignature.Name = "checkBoxSignature";
			this.checkBoxSignature.Size = new System.Drawing.Size(149, 18);
			this.checkBoxSignature.TabIndex = 3;
			this.checkBoxSignature.Text = "Add ZalraDor Signature";
			this.checkBoxSignature.UseVisualStyleBackColor = true;
			this.checkBoxSignature.Visible = false;
			this.checkBoxSignature.CheckedChanged += new System.EventHandler(this.checkBoxSignature_CheckedChanged);
			// 
			// labelAuthor
			// 
			this.labelAuthor.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.labelAuthor.AutoSize = true;
			this.labelAuthor.Location = new System.Drawing.Point(10, 336);
			this.labelAuthor.Name = "labelAuthor";
			this.labelAuthor.Size = new System.Drawing.Size(41, 13);
			this.labelAuthor.TabIndex = 4;
			this.labelAuthor.Text = "Author:";
			this.labelAuthor.Visible = false;
			// 
			// textBoxAuthor
			// 
			this.textBoxAuthor.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.textBoxAuthor.Location = new System.Drawing.Point(57, 333);
			this.textBoxAuthor.Name = "textBoxAuthor";
			this.textBoxAuthor.Size = new System.Drawing.Size(179, 20);
			this.textBoxAuthor.TabIndex = 5;
			this.textBoxAuthor.Visible = false;
			this.textBoxAuthor.TextChanged += new System.EventHandler(this.textBoxAuthor_TextChanged);
			// 
			// NewUploadPanel3
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.textBoxAuthor);
			this.Controls.Add(this.labelAuthor);
			this.Controls.Add(this.checkBoxSignature);
			this.Controls.Add(this.labelComment);
			this.Controls.Add(this.textBoxComment);
			this.Name = "NewUploadPanel3";
			this.Size = new System.Drawing.Size(446, 387);
			this.Load += new System.EventHandler(this.NewUploadPanel3_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public NewUploadPanel3()
		{
			InitializeComponent();
			this.labelComment.Text = resources["label_comment"];
			this.checkBoxSignature.Text = resources["label_signature"];

			// These controls start hidden. The signature box starts checked here, but Init then
			// overwrites it from the upload.
			if (NntpApp.Program.IsFreezoneAdmin) {
				checkBoxSignature.Visible = true;
				checkBoxSignature.Checked = true;
				labelAuthor.Visible = true;
				textBoxAuthor.Visible = true;
				labelAuthor.Text = resources["author"] + ":";
			}
		}

		/// <summary>
		/// Controls are filled before this.upload is assigned, so on a first call the change events
		/// these assignments raise find it null and don't echo the values back.
		/// </summary>
		public override void Init(Upload upload)
		{
			this.checkBoxSignature.Checked = upload.AddSignature;
			this.textBoxAuthor.Text = upload.Author;

			if (StringUtil.IsNotEmpty(upload.Comment)) {
				this.textBoxComment.Text = upload.Comment;
			}
			
			// An existing upload's comment is loaded remotely, and the box stays read-only until
			// LoadComment's finally block unlocks it.
			if (upload != null && upload.ID > 0 && upload.IsComment) {
				this.textBoxComment.ReadOnly = true;
				ThreadUtil.StartThread("LoadComment", delegate() { LoadComment(upload.ID); });
			}

			this.upload = upload;
		}

		/// <summary>
		/// Runs off the main thread and marshals every control update back. A null result leaves
		/// the box unchanged. Editing is unlocked whether the fetch succeeds or throws, and an
		/// exception is only logged.
		/// </summary>
		private void LoadComment(long uploadID)
		{
			try {
				string nfo;
				using (RpcClient cl = new RpcClient(RpcClient.ServerType.NzbLIST)) {
					nfo = UploadRPC.GetUploadNfo(cl, uploadID);
				}
				if (nfo != null) {
					ThreadUtilWindows.RunInMainThreadWait(this, delegate() { 
						this.textBoxComment.Text = nfo;
						// Puts the caret at the start with nothing selected.
						this.textBoxComment.Select(0, 0);
					});
				}
			} catch (Exception ex) {
				AppLog.Log(ex);
			} finally {
				ThreadUtilWindows.RunInMainThreadWait(this, delegate() { 
					this.textBoxComment.ReadOnly = false;
				});
			}
		}

		public override void CheckNextButtonEnabled()
		{
			// The comment is optional, so this step never blocks Next.
			Parent.SetNextButtonEnabled(true);
		}

		public override void PanelActivated()
		{
			textBoxComment.Focus();
		}
		
		private void labelComment_Click(object sender, EventArgs e)
		{
			textBoxComment.Focus();
		}

		private void textBoxComment_TextChanged(object sender, EventArgs e)
		{
			if (this.upload != null) {
				// Stored trimmed, so IsComment is true only when something besides whitespace was
				// typed.
				this.upload.Comment = textBoxComment.Text.Trim();
				this.upload.IsComment = StringUtil.IsNotEmpty(this.upload.Comment);
			}
		}

		private void checkBoxSignature_CheckedChanged(object sender, EventArgs e)
		{
			if (this.upload != null) {
				this.upload.AddSignature = checkBoxSignature.Checked;
			}
		}

		private void NewUploadPanel3_Load(object sender, EventArgs e)
		{
			if (NntpApp.Program.IsFreezoneAdmin) {
				using (Graphics g = this.CreateGraphics()) {
					WinUtil.FixLayout(g, this.labelAuthor, this.textBoxAuthor, 30, this.checkBoxSignature);
				}
			} else {
				// With the author row hidden, the comment box grows into its space: at designer
				// size the author box spans 333 to 353, so the comment box bottom moves from 327
				// to 333.
				WinUtil.SetBottom(textBoxComment, textBoxAuthor.Bottom - 20);
			}
		}

		private void textBoxAuthor_TextChanged(object sender, EventArgs e)
		{
			if (this.upload != null) {
				this.upload.Author = textBoxAuthor.Text;
			}
		}
	}
}
