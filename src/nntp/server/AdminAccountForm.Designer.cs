using System;
using NntpApp.forms;
using NntpApp.controls;
using NntpApp.util;

namespace NntpApp.nntp.server
{
    partial class AdminAccountForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxLogin = new System.Windows.Forms.TextBox();
            this.buttonQuery = new System.Windows.Forms.Button();
            this.buttonRemoveCommentBan = new System.Windows.Forms.Button();
            this.buttonRemoveChatBan = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonToggleUpload = new System.Windows.Forms.Button();
            this.tableInfo = new NntpApp.controls.TableKeyValue();
            this.SuspendLayout();
            // 
            // textBoxLogin
            // 
            this.textBoxLogin.Location = new System.Drawing.Point(53, 13);
            this.textBoxLogin.Name = "textBoxLogin";
            this.textBoxLogin.Size = new System.Drawing.Size(168, 20);
            this.textBoxLogin.TabIndex = 0;
            this.textBoxLogin.TextChanged += new System.EventHandler(this.textBoxLogin_TextChanged);
            // 
            // buttonQuery
            // 
            this.buttonQuery.Enabled = false;
            this.buttonQuery.Location = new System.Drawing.Point(227, 11);
            this.buttonQuery.Name = "buttonQuery";
            this.buttonQuery.Size = new System.Drawing.Size(62, 23);
            this.buttonQuery.TabIndex = 2;
            this.buttonQuery.Text = "Query";
            this.buttonQuery.UseVisualStyleBackColor = true;
            this.buttonQuery.Click += new System.EventHandler(this.buttonQuery_Click);
            // 
            // buttonRemoveCommentBan
            // 
            this.buttonRemoveCommentBan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRemoveCommentBan.Enabled = false;
            this.buttonRemoveCommentBan.Location = new System.Drawing.Point(12, 410);
            this.buttonRemoveCommentBan.Name = "buttonRemoveCommentBan";
            this.buttonRemoveCommentBan.Size = new System.Drawing.Size(137, 23);
            this.buttonRemoveCommentBan.TabIndex = 4;
            this.buttonRemoveCommentBan.Text = "Remove Comment Ban";
            this.buttonRemoveCommentBan.UseVisualStyleBackColor = true;
            this.buttonRemoveCommentBan.Click += new System.EventHandler(this.buttonRemoveCommentBan_Click);
            // 
            // buttonRemoveChatBan
            // 
            this.buttonRemoveChatBan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRemoveChatBan.Enabled = false;
            this.buttonRemoveChatBan.Location = new System.Drawing.Point(155, 410);
            this.buttonRemoveChatBan.Name = "buttonRemoveChatBan";
            this.buttonRemoveChatBan.Size = new System.Drawing.Size(114, 23);
            this.buttonRemoveChatBan.TabIndex = 5;
            this.buttonRemoveChatBan.Text = "Remove Chat Ban";
            this.buttonRemoveChatBan.UseVisualStyleBackColor = true;
            this.buttonRemoveChatBan.Click += new System.EventHandler(this.buttonRemoveChatBan_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(36, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Login:";
            // 
            // buttonToggleUpload
            // 
            this.buttonToggleUpload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonToggleUpload.Enabled = false;
            this.buttonToggleUpload.Location = new System.Drawing.Point(275, 410);
            this.buttonToggleUpload.Name = "buttonToggleUpload";
            this.buttonToggleUpload.Size = new System.Drawing.Size(98, 23);
            this.buttonToggleUpload.TabIndex = 8;
            this.buttonToggleUpload.Text = "Enable Upload";
            this.buttonToggleUpload.UseVisualStyleBackColor = true;
            this.buttonToggleUpload.Click += new System.EventHandler(this.buttonToggleUpload_Click);
            // 
            // tableInfo
            // 
            this.tableInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableInfo.BackColor = System.Drawing.SystemColors.Control;
            this.tableInfo.CanChangeSelection = true;
            this.tableInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tableInfo.HeaderHeight = 18;
            this.tableInfo.ItemHeight = 16;
            this.tableInfo.Location = new System.Drawing.Point(14, 40);
            this.tableInfo.Name = "tableInfo";
            this.tableInfo.ScrollBarAlwaysVisible = false;
            this.tableInfo.SelectionMode = System.Windows.Forms.SelectionMode.One;
            this.tableInfo.Size = new System.Drawing.Size(520, 364);
            this.tableInfo.TabIndex = 7;
            // 
            // AdminAccountForm
            // 
            this.AcceptButton = this.buttonQuery;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(546, 445);
            this.Controls.Add(this.buttonToggleUpload);
            this.Controls.Add(this.tableInfo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonRemoveChatBan);
            this.Controls.Add(this.buttonRemoveCommentBan);
            this.Controls.Add(this.buttonQuery);
            this.Controls.Add(this.textBoxLogin);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdminAccountForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Accounts";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox textBoxLogin;
        private System.Windows.Forms.Button buttonQuery;
        private System.Windows.Forms.Button buttonRemoveCommentBan;
        private System.Windows.Forms.Button buttonRemoveChatBan;
        private System.Windows.Forms.Label label1;
        private NntpApp.controls.TableKeyValue tableInfo;
        private System.Windows.Forms.Button buttonToggleUpload;
    }
}
