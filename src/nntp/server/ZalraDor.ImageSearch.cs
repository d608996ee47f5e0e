/*
 * Runs a paged image search and shows the results as thumbnails in a panel that can be placed as a
 * search tab. Typing enables the Go button. DoQuery checks the text, clears the old results, picks
 * the page and starts a ThumbnailSearchLoader. That loader reports back through SetupPages and
 * AddThumbnails. Its Finished callback unlocks the input again, but only if it is still the
 * current loader. The combo box lists image-search bookmarks and is refilled whenever the shared
 * BookmarkList changes. Page links and the previous/next buttons both go through SwitchPage, which
 * runs the query again for the chosen page.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Drawing;
using NntpApp.forms;
using NntpApp.util;
using NntpApp;
using NntpApp.nntp.bookmark;
using NntpApp.nntp.thumbnail;
using NntpApp.nntp;
using NntpApp.controls;

namespace NntpApp.nntp.server
{
    public class ZalraDorImageSearchForm : SearchPanel, BookmarkTab, IThumbnailPanel
    {
        /// <summary>
        /// Shared by every instance; keyed lookups such as "page" and "no_results" supply the
        /// localized texts.
        /// </summary>
        private static XResource resources = new XResource("Image Search");

        private ThumbnailLoader thumbnailLoader = null;
        /// <summary>
        /// Reset to 1 when the search text changes, and overwritten by SetupPages with the page the
        /// loader reports.
        /// </summary>
        private int currentPage = 1; // page 1 base
        /// <summary>
        /// Text of the most recent query; it tells a new search from a page change and is part of
        /// every page link key.
        /// </summary>
        private string lastSearchText = null;
        /// <summary>
        /// The delegate is kept so that Dispose can remove exactly this instance from the
        /// singleton's event.
        /// </summary>
        private BookmarkList.BookmarksChangedHandler myBookmarksChangedHandler;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonGo;
        private NntpApp.forms.ThumbnailControl thumbnailControl;
        private NntpApp.controls.LinkListControl linkListPages;
        private System.Windows.Forms.Label labelPage;
        private NntpApp.controls.ImageButtonBar imageButtonBar;
        private NntpApp.controls.NavigationButton navigationButtons;
        private System.Windows.Forms.ComboBox textBoxSearch;
        private System.Windows.Forms.Label labelNoResults;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public ZalraDorImageSearchForm()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            imageButtonBar.SetArticleCommands(thumbnailControl.ArticleCommands);
            navigationButtons.PreviousClicked += new System.EventHandler(this.buttonPreviousPage_Click);
            navigationButtons.NextClicked += new System.EventHandler(this.buttonNextPage_Click);

            // handle arrow keys of navigation buttons
            navigationButtons.AddHandler(this);
            // Both the panel and the thumbnail grid forward arrow keys to the navigation buttons.
            navigationButtons.AddHandler(thumbnailControl);

            // handle changes of bookmarks
            myBookmarksChangedHandler = new BookmarkList.BookmarksChangedHandler(this.InitBookmarks);
            BookmarkList.Instance.BookmarksChanged += myBookmarksChangedHandler;

            InitBookmarks();

            SearchForm.AlignAndLocalizeControls(label1, textBoxSearch, buttonGo);
            labelPage.Text = resources["page"];
            labelNoResults.Text = resources["no_results"];
        }

        private void InitBookmarks()
        {
            List<Bookmark> list = new List<Bookmark>();
            list.AddRange(BookmarkList.Instance.GetList(BookmarkType.SEARCH_IMAGE));
            // Cleared first so that each BookmarksChanged event replaces the entries instead of
            // appending duplicates.
            textBoxSearch.Items.Clear();
            textBoxSearch.Items.AddRange(list.ToArray());
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BookmarkList.Instance.BookmarksChanged -= myBookmarksChangedHandler;
                // Marks a running loader as canceled so that it stops delivering results to a
                // disposed panel.
                CancelLoadingThumbnails();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonGo = new System.Windows.Forms.Button();
            this.thumbnailControl = new NntpApp.forms.ThumbnailControl();
            this.linkListPages = new NntpApp.controls.LinkListControl();
            this.labelPage = new System.Windows.Forms.Label();
            this.imageButtonBar = new NntpApp.controls.ImageButtonBar();
            this.navigationButtons = new NntpApp.controls.NavigationButton();
            this.textBoxSearch = new System.Windows.Forms.ComboBox();
            this.labelNoResults = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Suchen nach:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonGo
            // 
            this.buttonGo.Enabled = false;
            this.buttonGo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonGo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonGo.Location = new System.Drawing.Point(352, 15);
            this.buttonGo.Name = "buttonGo";
            this.buttonGo.Size = new System.Drawing.Size(56, 23);
            this.buttonGo.TabIndex = 5;
            this.buttonGo.Text = "Suche";
            this.buttonGo.Click += new System.EventHandler(this.buttonGo_Click);
            // 
            // thumbnailControl
            // 
            this.thumbnailControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.thumbnailControl.AutoScroll = true;
            this.thumbnailControl.AutoScrollMinSize = new System.Drawing.Size(1, 15);
            this.thumbnailControl.Location = new System.Drawing.Point(16, 104);
            this.thumbnailControl.Name = "thumbnailControl";
            this.thumbnailControl.Size = new System.Drawing.Size(768, 240);
            this.thumbnailControl.TabIndex = 6;
            // 
            // linkListPages
            // 
            this.linkListPages.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.linkListPages.ColorMouseOver = System.Drawing.Color.Red;
            this.linkListPages.ColorNormal = System.Drawing.Color.MediumBlue;
            this.linkListPages.ColorText = System.Drawing.Color.Black;
            this.linkListPages.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Regular | System.Drawing.FontStyle.Underline))), System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.linkListPages.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.linkListPages.HSpace = 5;
            this.linkListPages.Location = new System.Drawing.Point(64, 48);
            this.linkListPages.Name = "linkListPages";
            this.linkListPages.Size = new System.Drawing.Size(728, 24);
            this.linkListPages.TabIndex = 7;
            this.linkListPages.Visible = false;
            // 
            // labelPage
            // 
            this.labelPage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelPage.Location = new System.Drawing.Point(8, 45);
            this.labelPage.Name = "labelPage";
            this.labelPage.Size = new System.Drawing.Size(48, 21);
            this.labelPage.TabIndex = 8;
            this.labelPage.Text = "Seite:";
            this.labelPage.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelPage.Visible = false;
            // 
            // imageButtonBar
            // 
            this.imageButtonBar.Location = new System.Drawing.Point(184, 72);
            this.imageButtonBar.Name = "imageButtonBar";
            this.imageButtonBar.Size = new System.Drawing.Size(680, 24);
            this.imageButtonBar.TabIndex = 11;
            this.imageButtonBar.Visible = false;
            // 
            // navigationButtons
            // 
            this.navigationButtons.Location = new System.Drawing.Point(16, 72);
            this.navigationButtons.Name = "navigationButtons";
            this.navigationButtons.Size = new System.Drawing.Size(160, 24);
            this.navigationButtons.TabIndex = 12;
            this.navigationButtons.Visible = false;
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new System.Drawing.Point(88, 16);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(256, 21);
            this.textBoxSearch.TabIndex = 13;
            this.textBoxSearch.SelectionChangeCommitted += new System.EventHandler(this.textBoxSearch_SelectionChangeCommitted);
            this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
            this.textBoxSearch.SelectedValueChanged += new System.EventHandler(this.textBoxSearch_SelectedValueChanged);
            // 
            // labelNoResults
            // 
            this.labelNoResults.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNoResults.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelNoResults.Location = new System.Drawing.Point(16, 96);
            this.labelNoResults.Name = "labelNoResults";
            this.labelNoResults.Size = new System.Drawing.Size(544, 23);
            this.labelNoResults.TabIndex = 14;
            this.labelNoResults.Text = "Es wurden leider keine Bilder zu dieser Suchabfrage gefunden.";
            this.labelNoResults.Visible = false;
            // 
            // ZalraDorImageSearchForm
            // 
            this.Controls.Add(this.labelNoResults);
            this.Controls.Add(this.textBoxSearch);
            this.Controls.Add(this.navigationButtons);
            this.Controls.Add(this.labelPage);
            this.Controls.Add(this.linkListPages);
            this.Controls.Add(this.thumbnailControl);
            this.Controls.Add(this.buttonGo);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.imageButtonBar);
            this.Name = "ZalraDorImageSearchForm";
            this.Size = new System.Drawing.Size(800, 357);
            this.Load += new System.EventHandler(this.ZalraDorImageSearchForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
        
        private void ZalraDorImageSearchForm_Load(object sender, EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixButtons(g, new Button[] { buttonGo });
                // Both labels get the wider preferred width, at least 60; for example, 52 and 40
                // give 60 and 75 and 40 give 75. The fields that follow then start 5 pixels to the
                // right, in one column.
                int maxWidth = Math.Max(60, Math.Max(label1.PreferredWidth, labelPage.PreferredWidth));
                label1.Width = maxWidth;
                labelPage.Width = maxWidth;
                textBoxSearch.Left = label1.Right + 5;
                linkListPages.Left = labelPage.Right + 5;
                WinUtil.FixLayout(g, textBoxSearch, 4, buttonGo);
            }
        }
        
        private void textBoxSearch_TextChanged(object sender, EventArgs e)
        {
            buttonGo.Enabled = StringUtil.IsNotEmpty(textBoxSearch.Text);
            ChangedSearch();
        }

        private void ChangedSearch()
        {
        }

        private void buttonGo_Click(object sender, System.EventArgs ev)
        {
            DoQuery();
        }

        private void DoQuery()
        {
            string text = textBoxSearch.Text;
            // Trimmed length is checked, so " ab " (2) shows the error, but the untrimmed text is
            // what gets searched and compared.
            if (text.Trim().Length < 3)
            {
                ShowErrMinLength();
                return;
            }
            
            SetSearch(text);
            
            ClearResults();
            // The same text keeps currentPage, which is how SwitchPage's page survives into the
            // query. New text restarts at page 1, drops the old page links and marks page 1 as
            // visited.
            if (text != lastSearchText)
            {
                // if it requested a new search, set the page counter to 1
                currentPage = 1;
                linkListPages.Clear();
                lastSearchText = text;
                VisitedLinks.Instance.SetVisited(GetLink(currentPage));
            }
            
            // Swapping the loader under the lock keeps two queries from both becoming current.
            lock (this)
            {
                CancelLoadingThumbnails();
                SetEnabled(false);
                // search is automatically started from thumbnail loader class
                thumbnailLoader = new ThumbnailSearchLoader(this, currentPage, text);
                // The identity check ignores a Finished callback from a loader that has since been
                // replaced, so it can't unlock input while a newer search runs.
                thumbnailLoader.Finished += delegate(ThumbnailLoader loader, bool isCanceled)
                    {
                        if (!this.IsDisposed)
                            ThreadUtilWindows.RunInMainThreadWait(this, delegate
                                    {
                                        if (thumbnailLoader == loader)
                                            SetEnabled(true);
                                    });
                    };
            }
        }

        private void SetEnabled(bool isEnabled)
        {
            textBoxSearch.Enabled = isEnabled;
            buttonGo.Enabled = isEnabled;
        }

        private void CancelLoadingThumbnails()
        {
            if (thumbnailLoader != null)
            {
                // Once the reference is cleared, that loader's Finished callback no longer matches
                // thumbnailLoader.
                thumbnailLoader.Canceled = true;
                thumbnailLoader = null;
            }
        }

        private void RefreshThumbnails()
        {
            thumbnailControl.Refresh();
        }

        private void SwitchPage(object param)
        {
            // The parameter is a boxed int, from a page link or the previous/next handlers.
            currentPage = (int)param;
            VisitedLinks.Instance.SetVisited(GetLink(currentPage));
            DoQuery();
        }
        
        private void ClearResults()
        {
            thumbnailControl.ClearThumbnails();
            labelNoResults.Visible = false;
        }
        
        private void ShowErrMinLength()
        {
            Program.SetLanguage();
            System.Windows.Forms.MessageBox.Show(this, resources["min_len"], resources["min_len_title"]);
            textBoxSearch.Focus();
        }

        public override void CmdStartSearch()
        {
            // Null arguments are fine because the handler ignores them.
            buttonGo_Click(null, null);
        }

        public override void CmdSelected()
        {
            textBoxSearch.Focus();
        }

        public override String GetSearchText()
        {
            return textBoxSearch.Text;
        }
        
        public override void SetSearchText(String text)
        {
            this.textBoxSearch.Text = text;
            // Selecting the text lets the next keystroke replace it.
            this.textBoxSearch.SelectAll();
        }

        private void buttonPreviousPage_Click(object sender, EventArgs e)
        {
            // The previous button's enabled state comes from SetupPages (currentPage > 1).
            if (currentPage > 0)
            {
                SwitchPage(currentPage - 1);
            }
        }

        private void buttonNextPage_Click(object sender, EventArgs e)
        {
            // No upper bound here; SetupPages disables Next once currentPage reaches num_pages.
            SwitchPage(currentPage + 1);
        }
        
        #region BookmarkTab Members

        public void OpenSearchImage(string text, bool startQuery)
        {
            // Setting Text raises TextChanged, which enables Go for non-empty text.
            textBoxSearch.Text = text;
            if (startQuery)
            {
                DoQuery();
            }
        }

        public Bookmark GetBookmark()
        {
            String text = textBoxSearch.Text;
            // An empty field yields no bookmark.
            if (StringUtil.IsEmpty(text))
                return null;
            return new Bookmark()
            {
                Name = text,
                Link = ZalraDorLink.NewSearchImageLink(text).ToString(),
                TargetType = BookmarkType.SEARCH_IMAGE
            };
        }

        #endregion

        private void textBoxSearch_SelectedValueChanged(object sender, EventArgs e)
        {
        }

        private void OpenBookmarkNoQuery()
        {
            OpenBookmark(false);
        }

        private void OpenBookmark(bool startQuery)
        {
            // The cast relies on InitBookmarks filling Items only with Bookmark objects.
            Bookmark bookmark = (Bookmark)textBoxSearch.SelectedItem;
            if (bookmark != null)
            {
                ZalraDorLink link = ZalraDorLink.ParseLink(bookmark.Link);
                // Links that don't parse or aren't image searches are ignored.
                if (link != null && link.IsSearchImage)
                {
                    OpenSearchImage(link.SearchText, startQuery);
                }
            }
        }

        private void textBoxSearch_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // Deferred so that it runs after the combo box has finished applying the selection,
            // which would otherwise overwrite the text set from the bookmark's link.
            this.BeginInvoke(new ThreadStart(OpenBookmarkNoQuery));
        }

        #region IListPanel Members

        public Control GetControl()
        {
            return this;
        }

        #endregion

        #region IThumbnailPanel Members

        public string GetCurrentGroupName()
        {
            return lastSearchText;
        }

        /// <summary>
        /// For lastSearchText "cats": page 3 gives ".thumbnail_search:cats:3", and -1 gives
        /// ".thumbnail_search:cats:", the base handed to the page link list.
        /// </summary>
        private string GetLink(int page)
        {
            return ".thumbnail_search:" + lastSearchText + ":"
                + (page != -1 ? page.ToString() : "");
        }

        public void SetupPages(int currentPage, int num_pages, int totalCount)
        {
            // A total of zero hides paging and shows the no-results label instead.
            if (totalCount == 0)
            {
                _SetNoResults();
                return;
            }
            labelNoResults.Visible = false;
            this.currentPage = currentPage;
            linkListPages.SetupPages(currentPage, num_pages, 8, new LinkListControl.LinkClickedHandler(this.SwitchPage), GetLink(-1));
            labelPage.Visible = true;
            linkListPages.Visible = true;
            linkListPages.Refresh();
            
            thumbnailControl.Focus();
            imageButtonBar.Visible = true;
            navigationButtons.Visible = true;
            // Page 1 of 5 enables only Next; page 5 of 5 enables only Previous.
            navigationButtons.SetPreviousEnabled(currentPage > 1);
            navigationButtons.SetNextEnabled(currentPage < num_pages);
            this.Invalidate();
        }
        
        private void _SetNoResults()
        {
            linkListPages.Visible = false;
            imageButtonBar.Visible = false;
            navigationButtons.Visible = false;
            labelPage.Visible = false;
            labelNoResults.Visible = true;
        }

        public void AddThumbnails(List<Thumbnail> thumbnails)
        {
            thumbnailControl.AddThumbnails(thumbnails);
            // Refresh repaints the grid at once with the new batch.
            thumbnailControl.Refresh();
        }

        #endregion

    }
}
