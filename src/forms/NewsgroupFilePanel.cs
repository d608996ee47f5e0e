/*
 * Shows one page of a newsgroup's files in a sortable article table and fetches each page on a
 * background thread. Open and SwitchPage set the current page and call StartRequest, which cancels
 * any running Loader and starts a new one. The Loader asks RpcClient for up to PageSize articles,
 * works out the page count and hands the result to ShowResults on the UI thread. ShowResults then
 * fills the table and the page links. ArticleCommandsImpl gives the button bar, context menu and
 * drag and drop access to the table's items and selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.audio;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
	public class NewsgroupFilePanel : UserControl
	{
		private static XResource resources = new XResource("Newsgroup Files Tab");

		/// <summary>
		/// Articles per request; also used for the start offset and the page count.
		/// </summary>
		private const int PageSize = 250;

		private string newsgroup;

		private ArticleCommands articleCommands;

		private string sortColumn;
		private bool sortDown;

		/// <summary>
		/// One-based page number, set before each StartRequest.
		/// </summary>
		private int currentPage;

		private delegate void ShowResultsDlg(List<Article> articles, int numPages);
		/// <summary>
		/// The most recent Loader; it is replaced and cancelled only under lock(this).
		/// </summary>
		private Loader loader;

		/// <summary>
		/// Each instance is one fetch: its thread starts in the constructor, so creating a Loader
		/// issues the request.
		/// </summary>
		private class Loader
		{
			private NewsgroupFilePanel panel;
			private string newsgroup;
			private int page;
			/// <summary>
			/// Volatile because StopRequest sets it on the UI thread while Run reads it on the
			/// worker thread.
			/// </summary>
			private volatile bool canceled = false;

			public Loader(NewsgroupFilePanel panel, string newsgroup, int page)
			{
				this.panel = panel;
				this.newsgroup = newsgroup;
				this.page = page;
				ThreadUtil.StartThread("LoadFilesForNewsgroup", Run);
			}

			private void Run()
			{
				try
				{
					if (CheckCanceled()) return;
					WinUtil.SetBusy(true);
					try
					{
						// Zero-based offset: page 3 starts at 250*2 = 500.
						int start = PageSize*(page - 1);

						List<Article> articles;
						int total;
						
						using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NEWSGROUP_FILE))
						{
							articles = rpc.GetGroupFiles(newsgroup, start, PageSize, out total);
						}

						// A newer request or a disposed panel makes the fetched page obsolete, so
						// it is dropped without touching the table.
						if (CheckCanceled()) return;
						
						// Ceiling division: a total of 501 gives (501+249)/250 = 3 pages.
						int numPages = (total + PageSize - 1)/PageSize;
						// Keeps the current page in range even when the server reports fewer
						// articles, e.g. total 0 on page 1 still gives 1 page.
						numPages = Math.Max(numPages, page);

						// Control.Invoke runs ShowResults on the UI thread and waits for it, since
						// the table may only be changed there.
						panel.Invoke(new ShowResultsDlg(panel.ShowResults), new object[] {articles, numPages});
					}
					finally
					{
						// The busy flag is cleared on every exit path, including the early return
						// after a cancel.
						WinUtil.SetBusy(false);
					}
				}
				catch (Exception ex)
				{
					// Errors that come after a cancel or dispose are swallowed; any other error is
					// reported through AppEvents.Error.
					if (CheckCanceled()) return;
					AppEvents.Error(ex);
				}
			}

			private bool CheckCanceled()
			{
				// A disposed panel counts as cancelled, so no Invoke is tried on it.
				return Canceled || panel.IsDisposed;
			}

			public bool Canceled
			{
				get { return canceled; }
				set { canceled = value; }
			}
		}

		#region class ArticleCommandsImpl

		/// <summary>
		/// Adapts the panel to ArticleCommands: the selection and items come straight from the
		/// table, and the group name comes from the open newsgroup.
		/// </summary>
		private class ArticleCommandsImpl : ArticleCommands
		{
			private NewsgroupFilePanel panel;
			public ArticleCommandsImpl(NewsgroupFilePanel panel)
			{
				this.panel = panel;			
			}
			public override List<Article> GetArticles()
			{
				return panel.table.GetSelectedItems();
			}
			public override List<Article> GetAllArticles()
			{
				return panel.table.Items;
			}
			public override string GetGroupName()
			{
				return panel.newsgroup;
			}
			/// <summary>
			/// Wraps the whole current page as one Filegroup and uses the newsgroup name as both
			/// MessageID and Newsgroup.
			/// </summary>
			public override Filegroup GetThread()
			{
				Filegroup f = new Filegroup();
				f.MessageID = panel.newsgroup;
				f.Newsgroup = panel.newsgroup;
				f.Title = "";
				f.Articles = GetAllArticles();
				return f;
			}
			/// <summary>
			/// Calls the panel's selection handler directly, so the button bar also updates after a
			/// selection made in code.
			/// </summary>
			public override void SelectArticles(List<Article> articles)
			{
				panel.table.SetSelection(articles);
				panel.table_SelectionChanged(articles);
				panel.table.Refresh();
			}
			protected override void Refresh()
			{
				panel.table.Refresh();
			}
		}

		#endregion

		/// <summary>
		/// Kept in a field so that Dispose can remove the same delegate instance.
		/// </summary>
		private NntpApp.nntp.StatusChangedHandler myStatusChangedHandler;


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private NntpApp.controls.NavigationButton navigationButtons;
        private NntpApp.controls.LinkListControl linkListPages;
        private NntpApp.controls.TableArticle table;
        private System.Windows.Forms.Label labelPage;
        private ArticleContextMenu articleContextMenu;
        private ArticleButtonsBar articleButtonsBar;

		public NewsgroupFilePanel()
		{
			InitializeComponent();

			// The command object must exist before the button bar, the context menu and drag and
			// drop receive it.
			articleCommands = new ArticleCommandsImpl(this);
			articleButtonsBar.ArticleCommands = articleCommands;
			articleContextMenu.SetArticleCommands(articleCommands);
			
            navigationButtons.NextClicked += navigationButtons_NextClicked;
            navigationButtons.PreviousClicked += navigationButtons_PreviousClicked;
            navigationButtons.AddHandler(this);
            navigationButtons.AddHandler(table);

			table.ContextMenuStrip = articleContextMenu.ctxMenu;
			
			InitTable();

			ArticleDragAndDrop.SetupDragAndDropForTable(table, articleCommands);

			myStatusChangedHandler = StatusChanged;
			AppEvents.StatusChanged += myStatusChangedHandler;
			WinUtil.Translate(resources, new Control[] {labelPage});
			articleContextMenu.OpenNewsgroupVisible = false;
			WinUtil.InitColors(this);
		}

		public void Open(string newsgroup)
		{
			this.newsgroup = newsgroup;
			table.Focus();
			currentPage = 1;
			VisitedLinks.Instance.SetVisited(GetLink(1));
			StartRequest();
		}

		private void InitTable()
		{
			Table<Article>.Column column;

			// The "status" key is the one table_ClickItem checks to start a download.
			column = table.AddColumn("status", "", 20);
			column.AddImage(colStatus, 20);
			column.MaxWidth = 20;

			column = table.AddColumn("date", "Date", 70);
			column.AddText(colDate);

			column = table.AddColumn("author", "Author", 60);
			column.AddText(colAuthor);

			column = table.AddColumn("size", "Size", 55);
			column.AddTextStyle(colSize);

			AudioPlayerUtilWindows.AddColumn(table);

			column = table.AddColumn("subject", "Name", 200);
			column.AddText(colSubject);

			// The sort state is mirrored in fields so that every page ShowResults loads is sorted
			// the same way.
			sortColumn = "subject";
			sortDown = true;
			table.SetSort(sortColumn, sortDown);
			table.Localize(resources);
			table.LoadConfig("NewsgroupFile");
		}

		private string colAuthor(Article article)
		{
		    return NntpUtil.FormatAuthor(article.Author);
		}

		private XTextStyle colSize(Article article)
		{
		    return NntpUtil.FormatSizeStyle(article.Size);
		}

		private string colDate(Article article)
		{
		    return NntpUtil.FormatDate(article.Date);
		}

		private System.Drawing.Image colStatus(Article article)
		{
		    return Images.Get(NntpUtil.GetArticleIcon(article, true, null));
		}

		private string colSubject(Article article)
		{
		    return article.Subject;
		}

		private void StatusChanged()
		{
			// The event can arrive on any thread, so the repaint is posted to the UI thread
			// without waiting.
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate()
			{
				table.Refresh();
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Cancels a pending load before the controls are torn down.
				StopRequest();
				AppEvents.StatusChanged -= myStatusChangedHandler;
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
            this.navigationButtons = new NntpApp.controls.NavigationButton();
            this.linkListPages = new NntpApp.controls.LinkListControl();
            this.table = new NntpApp.controls.TableArticle();
            this.articleContextMenu = new NntpApp.forms.ArticleContextMenu();
            this.labelPage = new System.Windows.Forms.Label();
			this.articleButtonsBar = new NntpApp.forms.ArticleButtonsBar();
			this.SuspendLayout();
            // 
            // navigationButtons
            // 
            this.navigationButtons.Location = new System.Drawing.Point(4, 36);
            this.navigationButtons.Name = "navigationButtons";
            this.navigationButtons.Size = new System.Drawing.Size(140, 28);
            this.navigationButtons.TabIndex = 26;
            this.navigationButtons.Visible = false;
            // 
            // linkListPages
            // 
            this.linkListPages.ColorMouseOver = System.Drawing.Color.Red;
            this.linkListPages.ColorNormal = System.Drawing.Color.MediumBlue;
            this.linkListPages.ColorText = System.Drawing.Color.Black;
            this.linkListPages.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Underline);
            this.linkListPages.FontText = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.linkListPages.HSpace = 5;
            this.linkListPages.Location = new System.Drawing.Point(200, 40);
            this.linkListPages.Name = "linkListPages";
            this.linkListPages.Size = new System.Drawing.Size(400, 20);
            this.linkListPages.TabIndex = 24;
            this.linkListPages.Visible = false;
            // 
            // table
            // 
            this.table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.table.BackColor = System.Drawing.SystemColors.Control;
            this.table.CanChangeSelection = true;
            this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.table.HeaderHeight = 18;
            this.table.ItemHeight = 16;
            this.table.Location = new System.Drawing.Point(0, 68);
            this.table.Name = "table";
            this.table.ScrollBarAlwaysVisible = false;
            this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.table.Size = new System.Drawing.Size(696, 332);
            this.table.TabIndex = 23;
            this.table.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.Article>.SelectionChangedHandler(this.table_SelectionChanged);
            this.table.Search += new NntpApp.controls.Table<NntpApp.nntp.Article>.SearchHandler(this.table_Search);
            this.table.Sort += new NntpApp.controls.Table<NntpApp.nntp.Article>.SortEventHandler(this.table_Sort);
            this.table.ClickItem += new NntpApp.controls.Table<NntpApp.nntp.Article>.ClickItemHandler(this.table_ClickItem);
            this.table.KeyDown += new System.Windows.Forms.KeyEventHandler(this.table_KeyDown);
            this.table.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.Article>.ClickItemHandler(this.table_DoubleClickItem);
            // 
            // articleContextMenu
            // 
            this.articleContextMenu.Location = new System.Drawing.Point(92, 240);
            this.articleContextMenu.Name = "articleContextMenu";
            this.articleContextMenu.Size = new System.Drawing.Size(75, 23);
            this.articleContextMenu.TabIndex = 29;
            this.articleContextMenu.Visible = false;
            // 
            // labelPage
            // 
            this.labelPage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelPage.Location = new System.Drawing.Point(160, 40);
            this.labelPage.Name = "labelPage";
            this.labelPage.Size = new System.Drawing.Size(40, 20);
            this.labelPage.TabIndex = 30;
            this.labelPage.Text = "Seite:";
            this.labelPage.Visible = false;
            // 
            // articleButtonsBar
            // 
            this.articleButtonsBar.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.articleButtonsBar.BackColor = System.Drawing.SystemColors.Control;
            this.articleButtonsBar.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.articleButtonsBar.Location = new System.Drawing.Point(0, 0);
            this.articleButtonsBar.Name = "articleButtonsBar";
            this.articleButtonsBar.ShowSize = true;
            this.articleButtonsBar.Size = new System.Drawing.Size(696, 36);
            this.articleButtonsBar.TabIndex = 31;
            // 
            // NewsgroupFilePanel
            // 
            this.Controls.Add(this.navigationButtons);
            this.Controls.Add(this.articleButtonsBar);
            this.Controls.Add(this.linkListPages);
            this.Controls.Add(this.labelPage);
            this.Controls.Add(this.articleContextMenu);
            this.Controls.Add(this.table);
            this.Name = "NewsgroupFilePanel";
            this.Size = new System.Drawing.Size(696, 400);
            this.Load += new System.EventHandler(this.NewsgroupFilePanel_Load);
            this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Stores the chosen column and direction for later pages, then sorts the list the table
		/// passed in.
		/// </summary>
		private void table_Sort(List<Article> list, string column, bool down)
		{
			sortColumn = column;
			sortDown = down;
			Sort(list);
		}

		private void Sort(List<Article> list)
		{
			NntpUtil.SortArticles(list, sortColumn, sortDown);
		}

		private void table_SelectionChanged(List<Article> selectedItems)
		{
			articleButtonsBar.SelectionChanged();
		}

		private void table_ClickItem(object item, int index, string column)
		{
			// Only a click on the status icon starts a download; clicks on other columns just
			// select.
			if (column == "status")
			{
				articleCommands.DownloadArticle((Article)item);
			}
		}

		private void table_DoubleClickItem(object item, int index, string column)
		{
			articleCommands.OpenOrDownload((Article)item);
		}

		/// <summary>
		/// Runs on the UI thread through the Loader's Invoke. It resets scroll, focus and selection
		/// so nothing carries over from the previous page.
		/// </summary>
		private void ShowResults(List<Article> articles, int numPages)
		{
			Sort(articles);
			table.Items = articles;
			table.ScrollTo(0);
			table.SetNoFocus();
			table.SetNoSelection();
			table.Refresh();

			linkListPages.Visible = true;
			// GetLink(-1) gives the link prefix without a page number.
			linkListPages.SetupPages(currentPage, numPages, 8, SwitchPage, GetLink(-1));
			labelPage.Visible = true;

			articleButtonsBar.SelectionChanged();

            navigationButtons.Visible = true;
		    // Previous works from page 2 on, and Next works only before the last page.
		    navigationButtons.SetPreviousEnabled(currentPage > 1);
		    navigationButtons.SetNextEnabled(currentPage < numPages);
		}

		private string GetLink(int page)
		{
			// For group "alt.x", page 2 gives ".ng_file:alt.x:2" and page -1 gives
			// ".ng_file:alt.x:".
			return ".ng_file:" + newsgroup + ":" + (page != -1 ? page.ToString() : "");
		}

		public void Clear()
		{
			table.Items = new List<Article>();
			table.ScrollTo(0);
			table.SetNoSelection();
			table.SetNoFocus();
			table.Refresh();
		}

		public void TabSelected()
		{
			table.Focus();
		}

		/// <summary>
		/// Gets a boxed int from the page links or the navigation buttons.
		/// </summary>
		private void SwitchPage(object page)
		{
			currentPage = (int)page;
			VisitedLinks.Instance.SetVisited(GetLink(currentPage));
			StartRequest();
		}

		private void StartRequest()
		{
			// The lock is reentrant, so the nested lock in StopRequest does not block. Cancelling
			// and replacing happen as one step.
			lock(this)
			{
				StopRequest();

				table.Clear();
				loader = new Loader(this, newsgroup, currentPage);
			}
		}

		private void StopRequest()
		{
			lock (this)
			{
				if (loader != null)
				{
					// Cancelling only sets a flag: the old thread may finish its RPC but then
					// throws the result away.
					loader.Canceled = true;
					loader = null;
				}
			}
		}

		private void navigationButtons_NextClicked(object sender, EventArgs e)
		{
			SwitchPage(currentPage + 1);
		}

		private void navigationButtons_PreviousClicked(object sender, EventArgs e)
		{
			// Next has no such bound here; it relies on ShowResults disabling the button on the
			// last page.
			if (currentPage > 1)
			{
				SwitchPage(currentPage - 1);
			}
		}

		private void table_KeyDown(object sender, KeyEventArgs e)
		{
			// Marked handled so the table does no further handling of Ctrl+A.
			if (e.KeyCode == Keys.A && e.Control)
			{
				e.Handled = true;
				articleCommands.SelectAll();
			}
		}

		private bool table_Search(object obj, string search)
		{
			Article article = (Article)obj;
			// Only the subject is lower-cased, so a match ignores case only when the search text
			// is already lower case.
			return article.Subject.ToLower().IndexOf(search) != -1;
		}

		private void NewsgroupFilePanel_Load(object sender, EventArgs e)
		{
			// Autolayout verschiebt manchmal die Buttons
			using (Graphics gr = CreateGraphics())
			{
				// The Graphics object is only needed while the layout is fixed and is disposed
				// right after.
				WinUtil.FixLayout(gr, new object[] { navigationButtons, labelPage, linkListPages });
			}
		}
	}
}
