/*
 * Hosts a context menu for article lists inside an otherwise blank user control, so a host
 * attaches the menu from GetContextMenu rather than placing the control. Every item's click
 * handler forwards to one ArticleCommands object, which the host may swap in with
 * SetArticleCommands. Each time the menu is about to open, ctxMenu_Opening asks that object for
 * the current selection and shows, hides or relabels items based on the selection count, the admin
 * flag and article state. Once the menu is shown, ctxMenu_Opened adjusts its separators.
 * Translated texts and icons are applied once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
    public class ArticleContextMenu : UserControl
    {
        /// <summary>
        /// Shared by every instance and looked up by each item's field name: in the constructor for
        /// static texts, and in Localize, which also tries the name with "Multi" appended.
        /// </summary>
        static XResource resources = new XResource("Article Context Menu");

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.ContextMenuStrip ctxMenu;
        private System.Windows.Forms.ToolStripMenuItem miOpen;
        private System.Windows.Forms.ToolStripMenuItem miDownload;
        private System.Windows.Forms.ToolStripMenuItem miCancelDownload;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem miPreviewMp3;
        private System.Windows.Forms.ToolStripMenuItem miAutoDownload;
        private System.Windows.Forms.ToolStripMenuItem miSlideshow;
        private System.Windows.Forms.ToolStripMenuItem miPlaylist;
        private System.Windows.Forms.ToolStripMenuItem miPlaylistOpen;
        private System.Windows.Forms.ToolStripMenuItem miPlaylistSave;
        private System.Windows.Forms.ToolStripMenuItem miOpenThread;
        private System.Windows.Forms.ToolStripMenuItem miOpenNewsgroup;
        private System.Windows.Forms.ToolStripMenuItem miDeleteFile;
        private System.Windows.Forms.ToolStripMenuItem miSplitThread;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miSelectAll;
        private System.Windows.Forms.ToolStripMenuItem miSelectSeries;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem miForceDownload;
        private System.Windows.Forms.ToolStripMenuItem miFindParFiles;
        private System.Windows.Forms.ToolStripMenuItem miGoogleSearch;
        private System.Windows.Forms.ToolStripMenuItem miCreateNZB;
        private System.Windows.Forms.ToolStripMenuItem miViewHeader;
        private System.Windows.Forms.ToolStripMenuItem miInfo;
        private System.Windows.Forms.ToolStripMenuItem miDeleteUploader;

        /// <summary>
        /// Checked on every opening; a host sets one to false to keep the open-filegroup or
        /// open-newsgroup item hidden even when exactly one article is selected.
        /// </summary>
        public bool OpenFilegroupVisible = true;
        public bool OpenNewsgroupVisible = true;

        /// <summary>
        /// Default commands used until SetArticleCommands replaces them; handlers read this field
        /// at click time, so a replacement applies to the next click or opening.
        /// </summary>
        ArticleCommands cmds = new ArticleCommands();

        public ArticleContextMenu()
        {
            InitializeComponent();
            // Layout is suspended so the many text and image changes below don't each relayout the
            // menu; the finally block resumes it even if a translation throws.
            ctxMenu.SuspendLayout();
            SuspendLayout();

            try
            {
                // The designer starts these admin-only items hidden; ctxMenu_Opening recomputes
                // them from the selection anyway.
                miSplitThread.Visible = Program.IsAdmin;
                miDeleteFile.Visible = Program.IsAdmin;

                // miInfo gets no translation because its text is rebuilt from the file ID on each
                // opening.
                WinUtil.Translate(resources, miOpen, "miOpen");
                WinUtil.Translate(resources, miDownload, "miDownload");
                WinUtil.Translate(resources, miCancelDownload, "miCancelDownload");
                WinUtil.Translate(resources, miPreviewMp3, "miPreviewMp3");
                WinUtil.Translate(resources, miAutoDownload, "miAutoDownload");
                WinUtil.Translate(resources, miSlideshow, "miSlideshow");
                WinUtil.Translate(resources, miPlaylist, "miPlaylist");
                WinUtil.Translate(resources, miPlaylistOpen, "miPlaylistOpen");
                WinUtil.Translate(resources, miPlaylistSave, "miPlaylistSave");
                WinUtil.Translate(resources, miOpenThread, "miOpenThread");
                WinUtil.Translate(resources, miOpenNewsgroup, "miOpenNewsgroup");
                WinUtil.Translate(resources, miDeleteFile, "miDeleteFile");
                WinUtil.Translate(resources, miSplitThread, "miSplitThread");
                WinUtil.Translate(resources, miSelectAll, "miSelectAll");
                WinUtil.Translate(resources, miSelectSeries, "miSelectSeries");
                WinUtil.Translate(resources, miForceDownload, "miForceDownload");
                WinUtil.Translate(resources, miFindParFiles, "miFindParFiles");
                WinUtil.Translate(resources, miGoogleSearch, "miGoogleSearch");
                WinUtil.Translate(resources, miCreateNZB, "miCreateNZB");
                WinUtil.Translate(resources, miViewHeader, "miViewHeader");
                WinUtil.Translate(resources, miDeleteUploader, "miDeleteUploader");
                InitIcons();
            }
            finally
            {
                ctxMenu.ResumeLayout(false);
                ResumeLayout(false);
            }
        }

        /// <summary>
        /// Some images are shared: the three playlist items use Audio, both admin delete items use
        /// AdminDelete, and split and view-header use Notebook.
        /// </summary>
        void InitIcons()
        {
            miOpen.Image = Images.TypeUnknown;
            miDownload.Image = Images.DiskBlue;
            miCancelDownload.Image = Images.Delete;
            miPreviewMp3.Image = Images.Preview;
            miAutoDownload.Image = Images.DownloadWizard;
            miSlideshow.Image = Images.ImageSlideshow;
            miPlaylist.Image = Images.Audio;
            miPlaylistOpen.Image = Images.Audio;
            miPlaylistSave.Image = Images.Audio;
            miOpenThread.Image = Images.Folder;
            miOpenNewsgroup.Image = Images.Newsgroup;
            miDeleteFile.Image = Images.AdminDelete;
            miDeleteUploader.Image = Images.AdminDelete;
            miSplitThread.Image = Images.Notebook;
            miSelectAll.Image = Images.Check;
            miSelectSeries.Image = Images.Preferences;
            miFindParFiles.Image = Images.PAR;
            miGoogleSearch.Image = Images.Search;

            miCreateNZB.Image = Images.NZB;
            miViewHeader.Image = Images.Notebook;
            miForceDownload.Image = Images.Refresh;
            miInfo.Image = Images.Info;
        }

        /// <summary>
        /// Call before the menu first opens, or opening and clicks act through the default instance
        /// created in the field initializer.
        /// </summary>
        public void SetArticleCommands(ArticleCommands cmds)
        {
            this.cmds = cmds;
        }

        public ContextMenuStrip GetContextMenu()
        {
            return ctxMenu;
        }

        /// <summary>
        /// The components container owns ctxMenu, since the menu was constructed with it, so
        /// disposing the container disposes the menu too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// The order in the AddRange call below sets the menu order, and the Opening and Opened
        /// events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.ctxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.miCancelDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miPreviewMp3 = new System.Windows.Forms.ToolStripMenuItem();
            this.miAutoDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.miSlideshow = new System.Windows.Forms.ToolStripMenuItem();
            this.miPlaylist = new System.Windows.Forms.ToolStripMenuItem();
            this.miPlaylistOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miPlaylistSave = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpenThread = new System.Windows.Forms.ToolStripMenuItem();
            this.miOpenNewsgroup = new System.Windows.Forms.ToolStripMenuItem();
            this.miDeleteFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miSplitThread = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miSelectAll = new System.Windows.Forms.ToolStripMenuItem();
            this.miSelectSeries = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.miForceDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.miFindParFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.miGoogleSearch = new System.Windows.Forms.ToolStripMenuItem();
            this.miCreateNZB = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewHeader = new System.Windows.Forms.ToolStripMenuItem();
            this.miInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.miDeleteUploader = new System.Windows.Forms.ToolStripMenuItem();
            this.ctxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(92, 25);
            this.label1.TabIndex = 0;
            this.label1.Text = "ContextMenu";
            // 
            // ctxMenu
            // 
            this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miOpen,
            this.miDownload,
            this.miCancelDownload,
            this.toolStripMenuItem1,
            this.miPreviewMp3,
            this.miAutoDownload,
            this.miSlideshow,
            this.miPlaylist,
            this.miOpenThread,
            this.miOpenNewsgroup,
            this.miDeleteFile,
            this.miDeleteUploader,
            this.miSplitThread,
            this.toolStripSeparator1,
            this.miSelectAll,
            this.miSelectSeries,
            this.toolStripMenuItem2,
            this.miForceDownload,
            this.miFindParFiles,
            this.miGoogleSearch,
            this.miCreateNZB,
            this.miViewHeader,
            this.miInfo});
            this.ctxMenu.Name = "ctxMenu";
            this.ctxMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ctxMenu.Size = new System.Drawing.Size(194, 484);
            this.ctxMenu.Opened += new System.EventHandler(this.ctxMenu_Opened);
            this.ctxMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ctxMenu_Opening);
            // 
            // miOpen
            // 
            this.miOpen.Name = "miOpen";
            this.miOpen.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.miOpen.Size = new System.Drawing.Size(193, 22);
            this.miOpen.Text = "Open File";
            this.miOpen.Click += new System.EventHandler(this.miOpen_Click);
            // 
            // miDownload
            // 
            this.miDownload.Name = "miDownload";
            this.miDownload.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.miDownload.Size = new System.Drawing.Size(193, 22);
            this.miDownload.Text = "Download File";
            this.miDownload.Click += new System.EventHandler(this.miDownload_Click);
            // 
            // miCancelDownload
            // 
            this.miCancelDownload.Name = "miCancelDownload";
            this.miCancelDownload.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miCancelDownload.Size = new System.Drawing.Size(193, 22);
            this.miCancelDownload.Text = "Cancel Download";
            this.miCancelDownload.Click += new System.EventHandler(this.miCancelDownload_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(190, 6);
            // 
            // miPreviewMp3
            // 
            this.miPreviewMp3.Name = "miPreviewMp3";
            this.miPreviewMp3.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.miPreviewMp3.Size = new System.Drawing.Size(193, 22);
            this.miPreviewMp3.Text = "Preview";
            this.miPreviewMp3.Click += new System.EventHandler(this.miPreviewMp3_Click);
            // 
            // miAutoDownload
            // 
            this.miAutoDownload.Name = "miAutoDownload";
            this.miAutoDownload.Size = new System.Drawing.Size(193, 22);
            this.miAutoDownload.Text = "Download Wizard";
            this.miAutoDownload.Click += new System.EventHandler(this.miAutoDownload_Click);
            // 
            // miSlideshow
            // 
            this.miSlideshow.Name = "miSlideshow";
            this.miSlideshow.Size = new System.Drawing.Size(193, 22);
            this.miSlideshow.Text = "Slideshow";
            this.miSlideshow.Click += new System.EventHandler(this.miSlideshow_Click);
            // 
            // miPlaylist
            // 
            this.miPlaylist.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miPlaylistOpen,
            this.miPlaylistSave});
            this.miPlaylist.Name = "miPlaylist";
            this.miPlaylist.Size = new System.Drawing.Size(193, 22);
            this.miPlaylist.Text = "Playlist";
            // 
            // miPlaylistOpen
            // 
            this.miPlaylistOpen.Name = "miPlaylistOpen";
            this.miPlaylistOpen.Size = new System.Drawing.Size(135, 22);
            this.miPlaylistOpen.Text = "Open";
            this.miPlaylistOpen.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.miPlaylistOpen.Click += new System.EventHandler(this.miPlaylistOpen_Click);
            // 
            // miPlaylistSave
            // 
            this.miPlaylistSave.Name = "miPlaylistSave";
            this.miPlaylistSave.Size = new System.Drawing.Size(135, 22);
            this.miPlaylistSave.Text = "Save as...";
            this.miPlaylistSave.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.miPlaylistSave.Click += new System.EventHandler(this.miPlaylistSave_Click);
            // 
            // miOpenThread
            // 
            this.miOpenThread.Name = "miOpenThread";
            this.miOpenThread.Size = new System.Drawing.Size(193, 22);
            this.miOpenThread.Text = "Open Filegroup";
            this.miOpenThread.Click += new System.EventHandler(this.miOpenThread_Click);
            // 
            // miOpenNewsgroup
            // 
            this.miOpenNewsgroup.Name = "miOpenNewsgroup";
            this.miOpenNewsgroup.Size = new System.Drawing.Size(193, 22);
            this.miOpenNewsgroup.Text = "Open Newsgroup";
            this.miOpenNewsgroup.Click += new System.EventHandler(this.miOpenNewsgroup_Click);
            // 
            // miDeleteFile
            // 
            this.miDeleteFile.Name = "miDeleteFile";
            this.miDeleteFile.Size = new System.Drawing.Size(193, 22);
            this.miDeleteFile.Text = "Delete Files";
            this.miDeleteFile.Visible = false;
            this.miDeleteFile.Click += new System.EventHandler(this.miDeleteFile_Click);
            // 
            // miSplitThread
            // 
            this.miSplitThread.Name = "miSplitThread";
            this.miSplitThread.Size = new System.Drawing.Size(193, 22);
            this.miSplitThread.Text = "Split Filegroup";
            this.miSplitThread.Visible = false;
            this.miSplitThread.Click += new System.EventHandler(this.miSplitThread_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(190, 6);
            // 
            // miSelectAll
            // 
            this.miSelectAll.Name = "miSelectAll";
            this.miSelectAll.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
            this.miSelectAll.Size = new System.Drawing.Size(193, 22);
            this.miSelectAll.Text = "Select All Files";
            this.miSelectAll.Click += new System.EventHandler(this.miSelectAll_Click);
            // 
            // miSelectSeries
            // 
            this.miSelectSeries.Name = "miSelectSeries";
            this.miSelectSeries.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.miSelectSeries.Size = new System.Drawing.Size(193, 22);
            this.miSelectSeries.Text = "Select Series";
            this.miSelectSeries.Click += new System.EventHandler(this.miSelectSeries_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(190, 6);
            // 
            // miForceDownload
            // 
            this.miForceDownload.Name = "miForceDownload";
            this.miForceDownload.Size = new System.Drawing.Size(193, 22);
            this.miForceDownload.Text = "Retry Download";
            this.miForceDownload.Click += new System.EventHandler(this.miForceDownload_Click);
            // 
            // miFindParFiles
            // 
            this.miFindParFiles.Name = "miFindParFiles";
            this.miFindParFiles.Size = new System.Drawing.Size(193, 22);
            this.miFindParFiles.Text = "Find Par Files";
            this.miFindParFiles.Click += new System.EventHandler(this.miFindParFiles_Click);
            // 
            // miGoogleSearch
            // 
            this.miGoogleSearch.Name = "miGoogleSearch";
            this.miGoogleSearch.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.G)));
            this.miGoogleSearch.Size = new System.Drawing.Size(193, 22);
            this.miGoogleSearch.Text = "Google Search";
            this.miGoogleSearch.Click += new System.EventHandler(this.miGoogleSearch_Click);
            // 
            // miCreateNZB
            // 
            this.miCreateNZB.Name = "miCreateNZB";
            this.miCreateNZB.Size = new System.Drawing.Size(193, 22);
            this.miCreateNZB.Text = "Create NZB File";
            this.miCreateNZB.Click += new System.EventHandler(this.miCreateNZB_Click);
            // 
            // miViewHeader
            // 
            this.miViewHeader.Name = "miViewHeader";
            this.miViewHeader.Size = new System.Drawing.Size(193, 22);
            this.miViewHeader.Text = "View Header";
            this.miViewHeader.Click += new System.EventHandler(this.miViewHeader_Click);
            // 
            // miInfo
            // 
            this.miInfo.Name = "miInfo";
            this.miInfo.Size = new System.Drawing.Size(193, 22);
            this.miInfo.Text = "Info";
            this.miInfo.Visible = false;
            this.miInfo.Click += new System.EventHandler(this.miInfo_Click);
            // 
            // miDeleteUploader
            // 
            this.miDeleteUploader.Name = "miDeleteUploader";
            this.miDeleteUploader.Size = new System.Drawing.Size(193, 22);
            this.miDeleteUploader.Text = "Delete Uploader";
            this.miDeleteUploader.Visible = false;
            this.miDeleteUploader.Click += new System.EventHandler(this.miDeleteUploader_Click);
            // 
            // ArticleContextMenu
            // 
            this.Controls.Add(this.label1);
            this.Name = "ArticleContextMenu";
            this.Size = new System.Drawing.Size(92, 25);
            this.ctxMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Button Handlers

        private void miDownload_Click(object sender, EventArgs e)
        {
            cmds.DownloadArticlesAskIncompletes();
        }

        private void miOpen_Click(object sender, EventArgs e)
        {
            cmds.OpenOrDownload();
        }

        private void miPreviewMp3_Click(object sender, EventArgs e)
        {
            cmds.MP3Preview();
        }

        private void miSelectSeries_Click(object sender, EventArgs e)
        {
            cmds.SelectSeries();
        }

        private void miGoogleSearch_Click(object sender, EventArgs e)
        {
            cmds.GoogleSearch();
        }

        private void miSlideshow_Click(object sender, EventArgs e)
        {
            cmds.Slideshow();
        }

        private void miPlaylistOpen_Click(object sender, EventArgs e)
        {
            cmds.OpenPlaylist();
        }

        private void miPlaylistSave_Click(object sender, EventArgs e)
        {
            cmds.SavePlaylist();
        }

        private void miCreateNZB_Click(object sender, EventArgs e)
        {
            cmds.CreateNZBFile();
        }

        /// <summary>
        /// Passes true to DownloadArticles, whereas the plain download item goes through
        /// DownloadArticlesAskIncompletes.
        /// </summary>
        private void miForceDownload_Click(object sender, EventArgs e)
        {
            cmds.DownloadArticles(true);
        }

        private void miCancelDownload_Click(object sender, EventArgs e)
        {
            cmds.CancelDownload();
        }

        private void miViewHeader_Click(object sender, EventArgs e)
        {
            cmds.ViewHeader();
        }

        private void miSplitThread_Click(object sender, EventArgs e)
        {
            List<Article> articles = cmds.GetArticles();
            // An empty selection returns early, so SplitThread never receives an empty list.
            if (articles.Count == 0)
                return;
            ZalraDorUtil.SplitThread(articles);
        }

        /// <summary>
        /// Picks the singular or plural text for an item. If the base key has no resource, the
        /// current text is kept; if only the Multi key is missing, the singular text is used for
        /// both. Example: name "miDownload" with multiple true looks up "miDownloadMulti".
        /// </summary>
        private void Localize(ToolStripMenuItem item, string name, bool multiple)
        {
            string txt = resources.GetString(name);
            if (txt == null)
                return;
            string txtMulti = resources.GetString(name + "Multi");
            if (txtMulti == null)
                txtMulti = txt;
            item.Text = multiple ? txtMulti : txt;
        }

        private void miLinkFiles_Click(object sender, EventArgs e)
        {
            cmds.CopyFileLink();
        }

        private void miLinkThread_Click(object sender, EventArgs e)
        {
            cmds.CopyThreadLink();
        }

        private void miSelectAll_Click(object sender, EventArgs e)
        {
            cmds.SelectAll();
        }

        private void miOpenThread_Click(object sender, EventArgs e)
        {
            cmds.OpenThread();
        }

        private void miOpenNewsgroup_Click(object sender, EventArgs e)
        {
            cmds.OpenNewsgroup();
        }

        private void miFindParFiles_Click(object sender, EventArgs e)
        {
            cmds.FindParFiles();
        }

        private void miAutoDownload_Click(object sender, EventArgs e)
        {
            cmds.DownloadWizard();
        }

        private void miDeleteFile_Click(object sender, EventArgs e)
        {
            cmds.DeleteFiles();
        }

        /// <summary>
        /// Rebuilds visibility for the current selection each time the menu opens. Example: an
        /// admin with one ServerArticle selected sees Open, Open Filegroup (if its flag allows),
        /// Open Newsgroup, Delete Uploader and, when FileID is positive, Info; with two articles
        /// selected, Open and those single-item entries are hidden and the plural texts apply.
        /// </summary>
        void ctxMenu_Opening(object sender, CancelEventArgs e)
        {
            List<Article> articles = cmds.GetArticles();
            cmds.GetThread();

            int len = articles.Count;

            miOpen.Visible = (len == 1);
            // Cancel is offered as soon as any selected article is already requested.
            miCancelDownload.Visible = ContainsRequestedArticles(articles);

            miPreviewMp3.Visible = cmds.IsMp3PreviewEnabled();

            // The playlist submenu and both of its entries follow the same rule: at least one
            // article must be selected.
            miPlaylist.Visible = (len >= 1);
            miPlaylistOpen.Visible = (len >= 1);
            miPlaylistSave.Visible = (len >= 1);

            miCreateNZB.Visible = cmds.IsCreateNzbEnabled();
            miSlideshow.Visible = cmds.IsSlideshowEnabled();

            miFindParFiles.Visible = len >= 1;

            miOpenNewsgroup.Visible = OpenNewsgroupVisible && len == 1;
            // Because && short-circuits, articles[0] is read only when len is exactly 1, so an
            // empty selection cannot index out of range; the article must also be a ServerArticle.
            miOpenThread.Visible = OpenFilegroupVisible && len == 1 && articles[0] as ServerArticle != null;

            miAutoDownload.Visible = cmds.IsAutoDowloadEnabled();
            miSplitThread.Visible = Program.IsAdmin && len >= 1;
            miDeleteFile.Visible =  Program.IsAdmin && len >= 1;
            miDeleteUploader.Visible = Program.IsAdmin && len == 1;
            // Reset on every opening so an ID from an earlier selection doesn't stay visible.
            miInfo.Visible = false;

            if (Program.IsAdmin && len == 1)
            {
                ServerArticle art = articles[0] as ServerArticle;
                if (art != null && art.FileID > 0)
                {
                    // A FileID of 42 shows "ID: 42"; zero or negative IDs leave the item hidden.
                    miInfo.Text = "ID: " + art.FileID;
                    miInfo.Visible = true;
                }
            }

            // A selection of more than one article switches these three items to their plural
            // resource texts.
            Localize(miDownload, "miDownload", len > 1);
            Localize(miDeleteFile, "miDeleteFile", len > 1);
            Localize(miForceDownload, "miForceDownload", len > 1);
        }

        /// <summary>
        /// Returns at the first requested article; an empty list gives false.
        /// </summary>
        private bool ContainsRequestedArticles(List<Article> articles)
        {
            foreach (Article a in articles)
            {
                if (a.IsRequested)
                    return true;
            }
            return false;
        }

        void ctxMenu_Opened(object sender, EventArgs e)
        {
            // Runs after Opening has changed item visibility, so the separator adjustment sees the
            // final set of visible items.
            WinUtil.FixContextMenuSeperators(ctxMenu);
        }

        private void miInfo_Click(object sender, EventArgs e)
        {
            // Copies the whole item text, prefix included, for example "ID: 42".
            WinUtil.SetClipboard(miInfo.Text);
        }

        private void miDeleteUploader_Click(object sender, EventArgs e)
        {
            // With no current article nothing happens; otherwise the form opens modeless, owned by
            // the parent form.
            Article a = cmds.GetArticle();
            if (a == null)
                return;
            DeleteUploaderForm f = new DeleteUploaderForm(a);
            f.Show(ParentForm);
        }

        #endregion
    }
}
