/*
 * Shows one filegroup as a title label, a toolbar of links and badges, and a set of tabs: files,
 * thumbnails, comments, NFO, download wizard and similar filegroups. Open stores the filegroup,
 * works out which tabs to show, rebuilds the toolbar and selects a view. The files tab is filled
 * on every Open; most other tabs are filled lazily by tabControl_Selected the first time they are
 * shown. Server loads run inside WinUtil.SetBusy and hand UI changes to the main thread through
 * RunInMainThreadWait. The NFO, comments, thumbnails and similar-filegroups tabs, bookmarks and
 * renaming all require a positive FilegroupID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.bookmark;
using NntpApp.util;
using NntpApp.nntp.server;
using NntpApp.util.layout;

namespace NntpApp.forms {
	public partial class FilegroupTab : UserControl, BookmarkTab, XTabControl.TabSelectedListener {
		private string groupName;
		private Filegroup filegroup;

		private bool showTabThumbnails;
		private bool showTabNfo;
		private bool showTabDownloadWizard;
		private bool showTabSimilarFilegroups;
		private bool showTabComments;

		/// <summary>
		/// Lazy-load flags. Each is set once a tab's content has been loaded, and Open clears them
		/// only when a different filegroup is opened, so reopening the same filegroup keeps the
		/// content already loaded.
		/// </summary>
		private bool nfoInitialized;
		private bool commentInitialized;
		private bool thumbnailsInitialized;
		private bool similarFilegroupsInitialized;
		private bool downloadWizardInitialized;

		public FilegroupTab(string groupName, Filegroup filegroup, FilegroupView view) {
			InitializeComponent();
			// Open must come after InitializeComponent because it uses the designer controls; the
			// colour and text setup below runs afterwards and overrides designer values.
			Open(groupName, filegroup, view);

			WinUtil.InitColors(this);
			commentControl.WhiteBackground = true;
            foreach (TabPage tabPage in tabControl.TabPages) tabPage.BackColor = WinUtil.ColorControl;
            foreach (Control c in new Control[]{ tabPageThumbnails, thumbnailsPanel, downloadWizardSelectPanel,
                    similarFilegroups }) c.BackColor = WinUtil.ColorControl;

            XResource dict = XResource.Section("Newsgroup Tab");
            tabPageFiles.Text = dict["tabFiles"];
            tabPageNfo.Text = XResource.Section("Filegroup Content Tab")["linkLabelInfo"];
            tabPageComments.Text = XResource.Section("Filegroup Toolbar")["bComments"];
            tabPageThumbnails.Text = dict["tabImages"];
            tabPageDownload.Text = XResource.Section("Article Toolbar")["bDownloadWizard"];
            tabPageSimilarFilegroups.Text = dict["similarFilegroups"];

            miRenameFilegroup.Image = Images.Rename;
            miRenameFilegroup.Text = XResource.Section("Filegroup Content Tab")["linkLabelRename"];
		}

		public void Open(string groupName, Filegroup filegroup, FilegroupView view) {
			try {
				// Equality requires a positive ID on the new filegroup, so filegroups with ID 0 or
				// below never count as equal and always reset the lazy tabs. On the first call
				// from the constructor, this.filegroup is null, so the tabs are reset too.
				bool equalFilegroup = this.filegroup != null && filegroup.FilegroupID > 0 &&
						filegroup.FilegroupID == this.filegroup.FilegroupID;

				this.groupName = groupName;
				this.filegroup = filegroup;
				labelTitle.Text = filegroup.Title;

				showTabThumbnails = filegroup.FlagContainsThumbnails;
				showTabNfo = filegroup.IsNfo;
				showTabDownloadWizard = filegroup.IsDownloadWizardEnabled();
				// For example, 6 comments with an average of 70 show the tab, 6 comments with an
				// average of 50 hide it, and 10 comments show it at any rating.
				showTabSimilarFilegroups = (filegroup.NumComments >= 5 && filegroup.AvgRating >= 64) ||
						filegroup.NumComments >= 10;
				// Comments exist only for filegroups with a positive ID, so that tab is tied to
				// IsZalraDorFilegroup.
				showTabComments = IsZalraDorFilegroup;

				// The file list is refreshed on every Open, even when the filegroup is unchanged.
				threadContentPanel.SetFiles(groupName, filegroup);

				if (!equalFilegroup) {
					nfoInitialized = false;
					layoutControlNfo.RemoveAllElements();
					commentInitialized = false;
					commentControl.Clear();
					thumbnailsInitialized = false;
					thumbnailsPanel.Clear();
					similarFilegroupsInitialized = false;
					similarFilegroups.Clear();
				}

				// The tabs are synced before SelectView so that its Contains check sees the
				// current set of pages.
				UpdateVisibleTabs();
				UpdateToolbar();
				SelectView(view);
			}
			catch (Exception e) { MessageBox.Show(e.ToString()); }
		}
		public Filegroup Filegroup {
			get { return filegroup; }
		}

		public void SelectView(FilegroupView view) {
			// Starting from the current tab means a view value not matched below keeps that tab,
			// unless it has just been removed.
			TabPage tabPage = tabControl.SelectedTab;

			if (view == FilegroupView.FILES || view == FilegroupView.DEFAULT)
				tabPage = tabPageFiles;
			else if (view == FilegroupView.COMMENTS)
				tabPage = tabPageComments;
			else if (view == FilegroupView.IMAGES)
				tabPage = tabPageThumbnails;
			else if (view == FilegroupView.NFO)
				tabPage = tabPageNfo;
			else if (view == FilegroupView.DOWNLOAD)
				tabPage = tabPageDownload;
			else if (view == FilegroupView.SIMILARFILEGROUPS)
				tabPage = tabPageSimilarFilegroups;

			// default if not existent
			if (!tabControl.TabPages.Contains(tabPage))
				tabPage = tabPageFiles;

			// select tab
			if (tabControl.SelectedTab != tabPage) {
				tabControl.SelectedTab = tabPage;
				// The handler is called directly so the new tab's lazy initialisation and focus
				// handling run right after this programmatic switch.
				tabControl_Selected(this, new TabControlEventArgs(tabControl.SelectedTab, tabControl.SelectedIndex,
					TabControlAction.Selected));
			}
		}
		public void SelectFiles(List<Article> files) {
			threadContentPanel.SelectArticles(files);
		}

		// --- helpers ---
		private void UpdateVisibleTabs() {
			// The files tab is always present and always first; the order of this list is the
			// order in which the tabs appear.
			List<TabPage> tabPages = new List<TabPage>();
			tabPages.Add(tabPageFiles);
			if (showTabThumbnails)
				tabPages.Add(tabPageThumbnails);
			if (showTabComments)
				tabPages.Add(tabPageComments);
			if (showTabNfo)
				tabPages.Add(tabPageNfo);
			if (showTabDownloadWizard)
				tabPages.Add(tabPageDownload);
			if (showTabSimilarFilegroups)
				tabPages.Add(tabPageSimilarFilegroups);
			WinUtil.SyncTabPages(tabControl, tabPages);
		}
		private void UpdateToolbar() {
			XToolbar tb = toolbar;
			// This overrides the designer value of 10.
			tb.MarginLeft = 0;
			tb.Items.Clear();

			XToolbarItem tbi;
			if (StringUtil.IsNotEmpty(groupName)) {
				tbi = tb.AddItem(groupName, Images.Folder, delegate {
					AppCommandsWindows.Instance.OpenNewsgroup(groupName);
				});
				tbi.Style = XToolbarStyle.LINK;
            }

			// The size entry takes both its text and its colour from NntpUtil.FormatSizeStyle, and
			// clicking it switches to the files tab.
			if (filegroup.Size > 0) {
				XTextStyle ts = NntpUtil.FormatSizeStyle(filegroup.Size);
				tbi = tb.AddItem(ts.Text, null, delegate {
					tabControl.SelectedTab = tabPageFiles;
                });
                tbi.Style = XToolbarStyle.LINK;
                tbi.Color = WinUtil.ToColor(ts.Color);
			}

			if (filegroup.IsNfo)
				tbi = tb.AddItem(null, Images.Info, delegate {
					tabControl.SelectedTab = tabPageNfo;
				});

			if (filegroup.ContainsThumbnails)
				tbi = tb.AddItem(null, Images.Image, delegate {
					tabControl.SelectedTab = tabPageThumbnails;
				});

			// The rating entry appears when AvgRating is not -1 or when there are comments. With 3
			// comments its text is "(3)"; with a rating but no comments it shows only the stars
			// image.
			if (filegroup.AvgRating != -1 || filegroup.NumComments > 0) {
                XImage ximage = NntpUtil.GetThreadRatingStarsSmall(filegroup.NumComments, filegroup.AvgRating);

                string commentCount = null;
                if (filegroup.NumComments > 0)
                    commentCount = "(" + filegroup.NumComments + ")";

                tbi = tb.AddItem(commentCount, Images.Get(ximage), delegate {
                    tabControl.SelectedTab = tabPageComments;
                });
                tbi.Style = XToolbarStyle.TEXT;
			}

			// The author link is added only when a main author is found and the formatted name
			// passes IsValidAuthor; clicking it opens an author search with scope "ALL".
			string author = filegroup.FindMainAuthor();
			if (author != null) {
				author = NntpUtil.FormatAuthor(author);
				if (NntpUtil.IsValidAuthor(author)) {
					tbi = tb.AddItem(author, null, delegate {
						ZalradorLinkUtil.OpenLink(this,
								ZalraDorLink.NewSearchAuthorLink(author, "ALL").ToString(), false);
					});
					tbi.Style = XToolbarStyle.LINK;
				}
			}
			tb.Invalidate();
		}

		private void tabControl_Selected(object sender, TabControlEventArgs e) {
			try {
				if (e.TabPage == tabPageFiles)
					threadContentPanel.Focus();
				else if (e.TabPage == tabPageNfo)
					InitNfoTab();
				else if (e.TabPage == tabPageComments)
					InitCommentTab();
				else if (e.TabPage == tabPageThumbnails)
					InitThumbnailsTab();
				else if (e.TabPage == tabPageSimilarFilegroups)
					InitSimilarFilegroupsTab();
				else if (e.TabPage == tabPageDownload)
					InitDownloadTab();
				// The tab page becomes the active control after any initialisation has run.
				this.ActiveControl = e.TabPage;
			}
			catch (Exception ex) { AppLog.Log(ex); }
		}
		private void InitNfoTab() {
			// If the RPC call throws, nfoInitialized stays false and the next selection tries
			// again. A null result still clears the layout and marks the tab as loaded. Focus is
			// set whether or not a load happened.
			if (!nfoInitialized && IsZalraDorFilegroup && filegroup.IsNfo) {
				WinUtil.SetBusy("LoadNfo", this, delegate {
					byte[] nfo;
					using (RpcClient rpcClient = new RpcClient(RpcClient.ServerType.COMMENTS)) {
						nfo = rpcClient.GetNfoFile(filegroup.FilegroupID);
					}

					ThreadUtilWindows.RunInMainThreadWait(delegate {
						layoutControlNfo.RemoveAllElements();
						if (nfo != null)
							NntpApp.nntp.nfo.NfoToLayoutControl.Convert(ServerNfo.PreprocessNfoFile(nfo), layoutControlNfo);
					});
					nfoInitialized = true;
				});
			}
			layoutControlNfo.Focus();
		}
		private void InitCommentTab() {
			// A null comment list leaves commentControl untouched, but the tab is still marked as
			// loaded.
			if (!commentInitialized && IsZalraDorFilegroup) {
				WinUtil.SetBusy("LoadComments", this, delegate {
					List<Comment> comments;
					using (RpcClient rpcClient = new RpcClient(RpcClient.ServerType.COMMENTS)) {
						comments = rpcClient.GetComments(filegroup.FilegroupID);
					}

					ThreadUtilWindows.RunInMainThreadWait(delegate {
						if (comments != null)
							commentControl.Init(filegroup, comments);
					});
					commentInitialized = true;
				});
			}
		}
		private void InitThumbnailsTab() {
			if (!thumbnailsInitialized && IsZalraDorFilegroup) {
				thumbnailsPanel.Open(groupName, filegroup.FilegroupID, filegroup.Title);
				thumbnailsInitialized = true;
			}
		}
		private void InitSimilarFilegroupsTab() {
			// Here the flag is set after SetBusy returns, not inside the delegate as in InitNfoTab
			// and InitCommentTab.
			if (!similarFilegroupsInitialized && IsZalraDorFilegroup) {
				WinUtil.SetBusy("LoadSimilarFilegroups", this, delegate {
					List<Filegroup> filegroups;
					using (RpcClient rpcClient = new RpcClient(RpcClient.ServerType.COMMENTS)) {
						filegroups = rpcClient.GetSimilarFilegroups(filegroup.FilegroupID, 35, 1);
					}

					ThreadUtilWindows.RunInMainThreadWait(this, delegate {
						similarFilegroups.Open(filegroups);
					});
				});
				similarFilegroupsInitialized = true;
			}
		}
		private void InitDownloadTab() {
			// Unlike the other tabs, this one is also opened for filegroups without a positive ID,
			// as long as the download wizard is enabled for them.
			if (!downloadWizardInitialized) {
				if (IsZalraDorFilegroup || filegroup.IsDownloadWizardEnabled())
					downloadWizardSelectPanel.Open(filegroup);
			}
		}

		private bool IsZalraDorFilegroup {
			get { return filegroup != null && filegroup.FilegroupID > 0; }
		}

		/// <summary>
		/// On the thumbnails tab, the thumbnail panel's own bookmark takes precedence. Otherwise
		/// the bookmark is a thread link for the filegroup, and filegroups without a positive ID
		/// give null.
		/// </summary>
		public Bookmark GetBookmark() {
			if (filegroup != null && filegroup.FilegroupID > 0) {
				if (tabControl.SelectedTab == tabPageThumbnails) {
					Bookmark b = thumbnailsPanel.GetBookmark();
					if (b != null)
						return b;
				}
				return new Bookmark {
					Link = ZalraDorLink.NewThreadLink(filegroup.FilegroupID, false).ToString(),
					Name = filegroup.Title,
					TargetType = BookmarkType.FILEGROUP,
					Filegroup = filegroup
				};
			}
			return null;
		}
		/// <summary>
		/// Restores focus to the inner control of the current tab. The thumbnails, download and
		/// similar-filegroups tabs keep focus on the tab page itself.
		/// </summary>
		public void TabSelected() {
			tabControl.SelectedTab.Focus();
			this.ActiveControl = tabControl.SelectedTab;
			if (tabControl.SelectedTab == tabPageComments)
				commentControl.Focus();
			else if (tabControl.SelectedTab == tabPageNfo)
				layoutControlNfo.Focus();
			else if (tabControl.SelectedTab == tabPageFiles)
				threadContentPanel.Focus();
		}

		// --- rename ---
		private void contextMenu_Opening(object sender, CancelEventArgs e) {
			// Cancelling the event stops the menu from opening at all when renaming is not
			// allowed, so an empty menu is never shown.
			bool visible = CanRenameFilegroup();
			if (!visible) e.Cancel = true;
			else miRenameFilegroup.Visible = visible;
		}
		private bool CanRenameFilegroup() {
			return IsZalraDorFilegroup && ServerPermission.FilegroupRenameAllowed;
		}
		private void miRenameFilegroup_Click(object sender, EventArgs e) {
			// Permission is checked again at click time. The callback compares references with the
			// current filegroup, so a rename that finishes after another filegroup has been opened
			// leaves the title alone; the label is updated on the main thread.
			if (CanRenameFilegroup()) {
				ZalraDorUtil.RenameThread(filegroup, delegate(Filegroup filegroup, string newName) {
					if (this.filegroup == filegroup && StringUtil.IsNotEmpty(newName)) {
						this.filegroup.Title = newName;
						ThreadUtilWindows.RunInMainThreadWait(delegate { labelTitle.Text = newName; });
					}
				});
			}
		}
	}
}
