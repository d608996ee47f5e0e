/*
 * Shows one upload wish read-only: the link, the creation date with e-mail, and the comment. The
 * viewer can open the link or delete the wish. Delete sends a wishlist_delete call for this single
 * ID over a DATA server connection, then sets UploadWishlistDeleted and closes. A caller can read
 * that flag after the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	/// <summary>
	/// Freezone admin: one upload wish in full; Delete removes it on the server and sets
	/// UploadWishlistDeleted.
	/// </summary>
	public class UploadWebsiteViewForm : Form
	{
		private static XResource resources = new XResource("Upload Wishlist");

		/// <summary>
		/// Stays false when the form is left with OK or Escape, or when the delete call failed.
		/// </summary>
		public bool UploadWishlistDeleted;

		private UploadWishlist wishlist;

		private LinkLabel linkLabelLink;
		private Label labelInfo;
		private TextBox textBoxComment;
		private Button buttonDelete;
		private Button buttonClose;
		private System.ComponentModel.Container components = null;

		public UploadWebsiteViewForm(UploadWishlist wishlist)
		{
			InitializeComponent();
			this.wishlist = wishlist;

			Icon = ZalraDor.AppIcon;
			Text = resources.Title;
			linkLabelLink.Text = wishlist.Link;
			labelInfo.Text = NntpUtil.FormatDate(wishlist.Created) + "  " + wishlist.Email;
			textBoxComment.Text = wishlist.Comment;
			buttonDelete.Text = resources.Delete;
			buttonClose.Text = resources.OK;
			WinUtil.InitColors(this);
		}

		private void linkLabelLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			WinUtil.OpenURL(wishlist.Link);
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			try
			{
				// The connection is disposed before the flag is set and the form closes. If the
				// call throws, the error is shown, the flag stays false and the form stays open
				// for another try.
				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.DATA))
				{
					UploadWishlistRpc.DeleteUploadWishlist(rpc, new List<long> { wishlist.ID });
				}
				UploadWishlistDeleted = true;
				Close();
			}
			catch (Exception ex)
			{
				ZalraDorUtil.Error(this, ex);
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
			this.linkLabelLink = new System.Windows.Forms.LinkLabel();
			this.labelInfo = new System.Windows.Forms.Label();
			this.textBoxComment = new System.Windows.Forms.TextBox();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// linkLabelLink
			// 
			this.linkLabelLink.Location = new System.Drawing.Point(12, 12);
			this.linkLabelLink.Name = "linkLabelLink";
			this.linkLabelLink.Size = new System.Drawing.Size(400, 16);
			this.linkLabelLink.TabIndex = 0;
			this.linkLabelLink.UseMnemonic = false;
			this.linkLabelLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelLink_LinkClicked);
			// 
			// labelInfo
			// 
			this.labelInfo.Location = new System.Drawing.Point(12, 32);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(400, 16);
			this.labelInfo.TabIndex = 1;
			this.labelInfo.UseMnemonic = false;
			// 
			// textBoxComment
			// 
			this.textBoxComment.Location = new System.Drawing.Point(12, 52);
			this.textBoxComment.Multiline = true;
			this.textBoxComment.Name = "textBoxComment";
			this.textBoxComment.ReadOnly = true;
			this.textBoxComment.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxComment.Size = new System.Drawing.Size(400, 100);
			this.textBoxComment.TabIndex = 2;
			// 
			// buttonDelete
			// 
			this.buttonDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonDelete.Location = new System.Drawing.Point(256, 164);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(76, 23);
			this.buttonDelete.TabIndex = 3;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonClose.Location = new System.Drawing.Point(336, 164);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(76, 23);
			this.buttonClose.TabIndex = 4;
			this.buttonClose.Text = "OK";
			// 
			// UploadWebsiteViewForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(424, 198);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.textBoxComment);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.linkLabelLink);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UploadWebsiteViewForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
