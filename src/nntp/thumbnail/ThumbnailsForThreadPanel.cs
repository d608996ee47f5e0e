/*
 * Shows one page of a thread's thumbnails in a tab and lets the user page through them. Open
 * records the newsgroup, thread, title and page, cancels any running loader, clears the thumbnails
 * and starts a new ThumbnailsForThreadLoader. The public SetupPages and AddThumbnails take the
 * page range and the thumbnails from outside the panel. The isPrevious and isNext flags set in
 * SetupPages gate the mouse back and forward buttons, while the navigation buttons, page links and
 * mouse buttons all reach Open through OpenPage. As a BookmarkTab it also builds a bookmark for
 * the open thread.
 */
using System;
using System.Collections.Generic;
using NntpApp.controls;
using NntpApp.nntp.bookmark;
using NntpApp.nntp;
using NntpApp.util;
using NntpApp.forms;

namespace NntpApp.nntp.thumbnail
{
    public class ThumbnailsForThreadPanel : System.Windows.Forms.UserControl, XTabControl.TabSelectedListener,
                                              IThumbnailPanel, BookmarkTab
    {
        private static NntpApp.util.XResource resources = new NntpApp.util.XResource("Filegroup Thumbnails");

        /// <summary>
        /// Set by SetupPages from the current page and the page count; the mouse back and forward
        /// buttons only navigate while these are true.
        /// </summary>
        private bool isPrevious;
        private bool isNext;

        private string newsgroup;
        private long threadID;
        private int page;
        private string title;
        /// <summary>
        /// The loader for the page being shown; it is replaced on every Open and canceled by
        /// StopLoading, both under lock(this).
        /// </summary>
        private ThumbnailsForThreadLoader loader;

        private NavigationButton navigationButtons;
        private LinkListControl linkListPage;
        private ThumbnailControl thumbnailControl;
        private ImageButtonBar imageButtonBar;
        private System.Windows.Forms.Label labelPage;
        private System.ComponentModel.IContainer components;

        public ThumbnailsForThreadPanel()
        {
            InitializeComponent();

            navigationButtons.PreviousClicked += new EventHandler(navigationButtons_PreviousClicked);
            navigationButtons.NextClicked += new EventHandler(navigationButtons_NextClicked);
            navigationButtons.AddHandler(this);
            navigationButtons.AddHandler(thumbnailControl);

            thumbnailControl.miOpenThread.Visible = false;

            imageButtonBar.SetArticleCommands(thumbnailControl.ArticleCommands);

            NntpApp.util.WinUtil.Translate(resources, new System.Windows.Forms.Control[] { labelPage });
            NntpApp.util.WinUtil.InitColors(this);
        }
        

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Flags any running loader as canceled before the components are released.
                StopLoading();

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            navigationButtons = new NavigationButton();
            linkListPage = new LinkListControl();
            labelPage = new System.Windows.Forms.Label();
            thumbnailControl = new ThumbnailControl();
            imageButtonBar = new ImageButtonBar();
            SuspendLayout();
            // 
            // navigationButtons
            // 
            navigationButtons.Location = new System.Drawing.Point(8, 32);
            navigationButtons.Name = "navigationButtons";
            navigationButtons.Size = new System.Drawing.Size(136, 24);
            navigationButtons.TabIndex = 15;
            // 
            // linkListPage
            // 
            linkListPage.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            linkListPage.ColorMouseOver = System.Drawing.Color.Red;
            linkListPage.ColorNormal = System.Drawing.Color.MediumBlue;
            linkListPage.ColorText = System.Drawing.Color.Black;
            linkListPage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Underline);
            linkListPage.FontText = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            linkListPage.HSpace = 5;
            linkListPage.Location = new System.Drawing.Point(56, 8);
            linkListPage.Name = "linkListPage";
            linkListPage.Size = new System.Drawing.Size(496, 16);
            linkListPage.TabIndex = 10;
            // 
            // labelPage
            // 
            labelPage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            labelPage.Location = new System.Drawing.Point(16, 8);
            labelPage.Name = "labelPage";
            labelPage.Size = new System.Drawing.Size(40, 16);
            labelPage.TabIndex = 12;
            labelPage.Text = "Page:";
            labelPage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // thumbnailControl
            // 
            thumbnailControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            thumbnailControl.AutoScroll = true;
            thumbnailControl.AutoScrollMinSize = new System.Drawing.Size(1, 15);
            thumbnailControl.BackColor = System.Drawing.SystemColors.Control;
            thumbnailControl.Location = new System.Drawing.Point(8, 64);
            thumbnailControl.Name = "thumbnailControl";
            thumbnailControl.Size = new System.Drawing.Size(768, 408);
            thumbnailControl.TabIndex = 11;
            thumbnailControl.MouseDown += new System.Windows.Forms.MouseEventHandler(thumbnailControl_MouseDown);
            // 
            // imageButtonBar
            // 
            imageButtonBar.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
            imageButtonBar.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            imageButtonBar.Location = new System.Drawing.Point(160, 32);
            imageButtonBar.Name = "imageButtonBar";
            imageButtonBar.Size = new System.Drawing.Size(616, 26);
            imageButtonBar.TabIndex = 14;
            // 
            // ThumbnailsForThreadPanel
            // 
            Controls.Add(navigationButtons);
            Controls.Add(linkListPage);
            Controls.Add(labelPage);
            Controls.Add(thumbnailControl);
            Controls.Add(imageButtonBar);
            Name = "ThumbnailsForThreadPanel";
            Size = new System.Drawing.Size(784, 480);
            Load += new System.EventHandler(ThumbnailsForThreadPanel_Load);
            ResumeLayout(false);
        }

        /// <summary>
        /// Sets Canceled on the current loader and drops the reference, so the next Open starts
        /// fresh; with no loader it does nothing. The lock is reentrant, so Open can call this
        /// while already holding the same lock.
        /// </summary>
        private void StopLoading()
        {
            lock (this)
            {
                if (loader != null)
                {
                    loader.Canceled = true;
                    loader = null;
                }
            }
        }

        /// <summary>
        /// Builds the page links and enables the navigation buttons from the page range, e.g.
        /// curPage 1 of 3 disables Previous and enables Next, while curPage 3 of 3 enables only
        /// Previous.
        /// </summary>
        public void SetupPages(int curPage, int numPages, int totalCount)
        {
            linkListPage.SetupPages(curPage, numPages, 8,
                new LinkListControl.LinkClickedHandler(this.SwitchPage), GetLink(-1));

            isPrevious = curPage > 1;
            navigationButtons.SetPreviousEnabled(isPrevious);

            isNext = curPage < numPages;
            navigationButtons.SetNextEnabled(isNext);
        }

        private string GetLink(int page)
        {
            // Builds the page link text, e.g. thread 42 page 3 gives "thread_thumbnails:42:3";
            // page -1 leaves the page part empty, giving "thread_thumbnails:42:".
            return "thread_thumbnails:" + threadID + ":" + (page != -1 ? page.ToString() : "");
        }

        public void SetNoResults()
        {
        }

        private void SwitchPage(object page)
        {
            OpenPage((int)page);
        }

        private void NextPage()
        {
            OpenPage(page + 1);
        }

        private void PreviousPage()
        {
            // Page numbers start at 1, so page 1 has no previous page.
            if (page > 1)
            {
                OpenPage(page - 1);
            }
        }

        public void AddThumbnails(List<Thumbnail> thumbnails)
        {
            thumbnailControl.AddThumbnails(thumbnails);
            thumbnailControl.Refresh();
        }

        private void OpenPage(int page)
        {
            VisitedLinks.Instance.SetVisited(GetLink(page));
            Open(newsgroup, threadID, title, page);
        }

        public void Open(string newsgroup, long threadID, string title)
        {
            Open(newsgroup, threadID, title, 1);
        }

        /// <summary>
        /// Under the lock it cancels the old loader before creating a new one, so only one loader
        /// is referenced at a time. It then clears the old thumbnails and stores the state that
        /// paging and GetBookmark read. The Filegroup gives the article commands the thread ID as
        /// both message ID and filegroup ID.
        /// </summary>
        public void Open(string newsgroup, long threadID, string title, int page)
        {
            lock (this)
            {
                StopLoading();

                thumbnailControl.ClearThumbnails();

                this.newsgroup = newsgroup;
                this.threadID = threadID;
                this.page = page;
                this.title = title;
                VisitedLinks.Instance.SetVisited(GetLink(page));

                loader = new ThumbnailsForThreadLoader(this, threadID, page);

                var filegroup = new Filegroup();
                filegroup.MessageID = threadID.ToString();
                filegroup.Title = title;
                filegroup.Newsgroup = newsgroup;
                filegroup.FilegroupID = threadID;
                thumbnailControl.ArticleCommands.Filegroup = filegroup;
            }
        }

        public void Clear()
        {
            thumbnailControl.ClearThumbnails();
        }

        private void navigationButtons_PreviousClicked(object sender, EventArgs e)
        {
            PreviousPage();
        }

        private void navigationButtons_NextClicked(object sender, EventArgs e)
        {
            NextPage();
        }

        #region BookmarkTab
        
        public System.Windows.Forms.Control GetControl()
        {
            return this;
        }

        public void TabSelected()
        {
            thumbnailControl.Focus();
        }

        public Bookmark GetBookmark()
        {
            // Returns null until Open has set newsgroup and title, so an unopened panel yields no
            // bookmark.
            if (newsgroup == null || title == null)
            {
                return null;
            }

            string name = title;
            name = NntpApp.util.StringUtil.Left(name, 40);
                
            var b = new Bookmark();
            b.Link = ZalraDorLink.NewThumbnailThreadLink(threadID, newsgroup, name).ToString();
            b.Name = name;
            b.TargetType = BookmarkType.ALBUM;
            return b;
        }

        #endregion BookmarkTab

        private void ThumbnailsForThreadPanel_Load(object sender, EventArgs e)
        {
            // Layout is adjusted once on load with a Graphics for this control, which the using
            // block disposes.
            using (var g = CreateGraphics())
            {
                NntpApp.util.WinUtil.FixLayout(g,
                    labelPage, 8,
                    linkListPage);

                NntpApp.util.WinUtil.FixLayout(g,
                    navigationButtons,
                    imageButtonBar);
            }

        }

        private void thumbnailControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.XButton1)
            {
                // back
                if (isPrevious)
                {
                    // Both flags are cleared before navigating, so further side-button clicks do
                    // nothing until SetupPages sets them again for the new page.
                    isPrevious = false;
                    isNext = false;
                    PreviousPage();
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.XButton2)
            {
                // forward
                if (isNext)
                {
                    isPrevious = false;
                    isNext = false;
                    NextPage();
                }
            }
        }
    }
}
