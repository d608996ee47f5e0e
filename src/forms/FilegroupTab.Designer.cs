namespace NntpApp.forms {
	partial class FilegroupTab {
		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageFiles = new System.Windows.Forms.TabPage();
			this.threadContentPanel = new NntpApp.forms.ThreadContentPanel();
			this.tabPageThumbnails = new System.Windows.Forms.TabPage();
			this.thumbnailsPanel = new NntpApp.nntp.thumbnail.ThumbnailsForThreadPanel();
			this.tabPageComments = new System.Windows.Forms.TabPage();
			this.commentControl = new NntpApp.nntp.server.ThreadCommentControl();
			this.tabPageNfo = new System.Windows.Forms.TabPage();
			this.layoutControlNfo = new NntpApp.util.layout.LayoutControl();
			this.tabPageDownload = new System.Windows.Forms.TabPage();
			this.downloadWizardSelectPanel = new NntpApp.nntp.autodl.DownloadWizardSelectPanel();
			this.tabPageSimilarFilegroups = new System.Windows.Forms.TabPage();
			this.similarFilegroups = new NntpApp.forms.FilegroupListPanel();
			this.labelTitle = new System.Windows.Forms.Label();
			this.toolbar = new NntpApp.controls.XToolbar();
			this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miRenameFilegroup = new System.Windows.Forms.ToolStripMenuItem();
			this.tabControl.SuspendLayout();
			this.tabPageFiles.SuspendLayout();
			this.tabPageThumbnails.SuspendLayout();
			this.tabPageComments.SuspendLayout();
			this.tabPageNfo.SuspendLayout();
			this.tabPageDownload.SuspendLayout();
			this.tabPageSimilarFilegroups.SuspendLayout();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.tabPageFiles);
			this.tabControl.Controls.Add(this.tabPageThumbnails);
			this.tabControl.Controls.Add(this.tabPageComments);
			this.tabControl.Controls.Add(this.tabPageNfo);
			this.tabControl.Controls.Add(this.tabPageDownload);
			this.tabControl.Controls.Add(this.tabPageSimilarFilegroups);
			this.tabControl.Location = new System.Drawing.Point(11, 64);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(909, 528);
			this.tabControl.TabIndex = 0;
			this.tabControl.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl_Selected);
			// 
			// tabPageFiles
			// 
			this.tabPageFiles.Controls.Add(this.threadContentPanel);
			this.tabPageFiles.Location = new System.Drawing.Point(4, 22);
			this.tabPageFiles.Name = "tabPageFiles";
			this.tabPageFiles.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageFiles.Size = new System.Drawing.Size(901, 502);
			this.tabPageFiles.TabIndex = 1;
			this.tabPageFiles.Text = "Files";
			this.tabPageFiles.UseVisualStyleBackColor = true;
			// 
			// threadContentPanel
			// 
			this.threadContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.threadContentPanel.Location = new System.Drawing.Point(3, 3);
			this.threadContentPanel.Name = "threadContentPanel";
			this.threadContentPanel.Size = new System.Drawing.Size(895, 496);
			this.threadContentPanel.TabIndex = 0;
			// 
			// tabPageThumbnails
			// 
			this.tabPageThumbnails.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageThumbnails.Controls.Add(this.thumbnailsPanel);
			this.tabPageThumbnails.Location = new System.Drawing.Point(4, 22);
			this.tabPageThumbnails.Name = "tabPageThumbnails";
			this.tabPageThumbnails.Padding = new System.Windows.Forms.Padding(0, 7, 0, 0);
			this.tabPageThumbnails.Size = new System.Drawing.Size(901, 502);
			this.tabPageThumbnails.TabIndex = 5;
			this.tabPageThumbnails.Text = "Thumbnails";
			// 
			// thumbnailsPanel
			// 
			this.thumbnailsPanel.BackColor = System.Drawing.SystemColors.Control;
			this.thumbnailsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.thumbnailsPanel.Location = new System.Drawing.Point(0, 7);
			this.thumbnailsPanel.Name = "thumbnailsPanel";
			this.thumbnailsPanel.Size = new System.Drawing.Size(901, 495);
			this.thumbnailsPanel.TabIndex = 0;
			// 
			// tabPageComments
			// 
			this.tabPageComments.Controls.Add(this.commentControl);
			this.tabPageComments.Location = new System.Drawing.Point(4, 22);
			this.tabPageComments.Name = "tabPageComments";
			this.tabPageComments.Size = new System.Drawing.Size(901, 502);
			this.tabPageComments.TabIndex = 2;
			this.tabPageComments.Text = "Comments";
			this.tabPageComments.UseVisualStyleBackColor = true;
			// 
			// commentControl
			// 
			this.commentControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.commentControl.Location = new System.Drawing.Point(0, 0);
			this.commentControl.Name = "commentControl";
			this.commentControl.Size = new System.Drawing.Size(901, 502);
			this.commentControl.TabIndex = 0;
			this.commentControl.WhiteBackground = false;
			// 
			// tabPageNfo
			// 
			this.tabPageNfo.Controls.Add(this.layoutControlNfo);
			this.tabPageNfo.Location = new System.Drawing.Point(4, 22);
			this.tabPageNfo.Name = "tabPageNfo";
			this.tabPageNfo.Size = new System.Drawing.Size(901, 502);
			this.tabPageNfo.TabIndex = 3;
			this.tabPageNfo.Text = "NFO File";
			this.tabPageNfo.UseVisualStyleBackColor = true;
			// 
			// layoutControlNfo
			// 
			this.layoutControlNfo.AutoScroll = true;
			this.layoutControlNfo.AutoScrollMargin = new System.Drawing.Size(5, 5);
			this.layoutControlNfo.AutoScrollMinSize = new System.Drawing.Size(0, 10);
			this.layoutControlNfo.BackColor = System.Drawing.Color.White;
			this.layoutControlNfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutControlNfo.Font = new System.Drawing.Font("Courier New", 9.75F);
			this.layoutControlNfo.Location = new System.Drawing.Point(0, 0);
			this.layoutControlNfo.Name = "layoutControlNfo";
			this.layoutControlNfo.Size = new System.Drawing.Size(901, 502);
			this.layoutControlNfo.TabIndex = 0;
			// 
			// tabPageDownload
			// 
			this.tabPageDownload.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageDownload.Controls.Add(this.downloadWizardSelectPanel);
			this.tabPageDownload.Location = new System.Drawing.Point(4, 22);
			this.tabPageDownload.Name = "tabPageDownload";
			this.tabPageDownload.Size = new System.Drawing.Size(901, 502);
			this.tabPageDownload.TabIndex = 6;
			this.tabPageDownload.Text = "Download Wizard";
			// 
			// downloadWizardSelectPanel
			// 
			this.downloadWizardSelectPanel.BackColor = System.Drawing.SystemColors.Control;
			this.downloadWizardSelectPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.downloadWizardSelectPanel.Location = new System.Drawing.Point(0, 0);
			this.downloadWizardSelectPanel.Name = "downloadWizardSelectPanel";
			this.downloadWizardSelectPanel.Size = new System.Drawing.Size(901, 502);
			this.downloadWizardSelectPanel.TabIndex = 0;
			// 
			// tabPageSimilarFilegroups
			// 
			this.tabPageSimilarFilegroups.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageSimilarFilegroups.Controls.Add(this.similarFilegroups);
			this.tabPageSimilarFilegroups.Location = new System.Drawing.Point(4, 22);
			this.tabPageSimilarFilegroups.Name = "tabPageSimilarFilegroups";
			this.tabPageSimilarFilegroups.Size = new System.Drawing.Size(901, 502);
			this.tabPageSimilarFilegroups.TabIndex = 4;
			this.tabPageSimilarFilegroups.Text = "Similar Filegroups";
			// 
			// similarFilegroups
			// 
			this.similarFilegroups.Dock = System.Windows.Forms.DockStyle.Fill;
			this.similarFilegroups.Location = new System.Drawing.Point(0, 0);
			this.similarFilegroups.Name = "similarFilegroups";
			this.similarFilegroups.Padding = new System.Windows.Forms.Padding(8, 0, 3, 6);
			this.similarFilegroups.Size = new System.Drawing.Size(901, 502);
			this.similarFilegroups.TabIndex = 0;
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.ContextMenuStrip = this.contextMenu;
			this.labelTitle.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelTitle.Location = new System.Drawing.Point(11, 11);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(35, 16);
			this.labelTitle.TabIndex = 1;
			this.labelTitle.Text = "Title";
			this.labelTitle.UseMnemonic = false;
			// 
			// toolbar
			// 
			this.toolbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.toolbar.BackColor = System.Drawing.SystemColors.Control;
			this.toolbar.BoundsSpacing = 2;
			this.toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.toolbar.ItemSpacing = 10;
			this.toolbar.Location = new System.Drawing.Point(11, 31);
			this.toolbar.MarginBottom = 5;
			this.toolbar.MarginLeft = 10;
			this.toolbar.MarginRight = 10;
			this.toolbar.MarginTop = 5;
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(909, 27);
			this.toolbar.TabIndex = 2;
			// 
			// contextMenu
			// 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRenameFilegroup});
			this.contextMenu.Name = "contextMenu";
			this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.contextMenu.Size = new System.Drawing.Size(172, 48);
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
			// 
			// miRenameFilegroup
			// 
			this.miRenameFilegroup.Name = "miRenameFilegroup";
			this.miRenameFilegroup.Size = new System.Drawing.Size(171, 22);
			this.miRenameFilegroup.Text = "Rename Filegroup";
			this.miRenameFilegroup.Click += new System.EventHandler(this.miRenameFilegroup_Click);
			// 
			// FilegroupTab
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.toolbar);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.tabControl);
			this.Name = "FilegroupTab";
			this.Size = new System.Drawing.Size(927, 595);
			this.tabControl.ResumeLayout(false);
			this.tabPageFiles.ResumeLayout(false);
			this.tabPageThumbnails.ResumeLayout(false);
			this.tabPageComments.ResumeLayout(false);
			this.tabPageNfo.ResumeLayout(false);
			this.tabPageDownload.ResumeLayout(false);
			this.tabPageSimilarFilegroups.ResumeLayout(false);
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageFiles;
		private System.Windows.Forms.TabPage tabPageComments;
		private System.Windows.Forms.TabPage tabPageNfo;
		private System.Windows.Forms.TabPage tabPageSimilarFilegroups;
		private System.Windows.Forms.TabPage tabPageThumbnails;
		private System.Windows.Forms.Label labelTitle;
		private NntpApp.forms.ThreadContentPanel threadContentPanel;
		private NntpApp.controls.XToolbar toolbar;
		private NntpApp.util.layout.LayoutControl layoutControlNfo;
		private NntpApp.nntp.server.ThreadCommentControl commentControl;
		private NntpApp.nntp.thumbnail.ThumbnailsForThreadPanel thumbnailsPanel;
		private NntpApp.forms.FilegroupListPanel similarFilegroups;
		private NntpApp.nntp.autodl.DownloadWizardSelectPanel downloadWizardSelectPanel;
		private System.Windows.Forms.TabPage tabPageDownload;
		private System.Windows.Forms.ContextMenuStrip contextMenu;
		private System.Windows.Forms.ToolStripMenuItem miRenameFilegroup;
	}
}
