/*
 * Runs a server search for files or file groups and shows the results in one of two tables:
 * `table` for single articles, `tableThreads` for file groups, or a no-results panel instead.
 * `StartSearch` hands the query and category code to a `ServerSearchThread`, whose callback is
 * posted to the UI thread with `BeginInvoke`; results from a search that has since been replaced
 * are dropped by comparing `searchThread` with the instance captured at start. The unfiltered
 * result lists are kept in `resultFiles` and `resultFilegroups`, so typing in the search box
 * afterwards filters them locally without a new query. Bookmarks of both search kinds fill the
 * search box drop-down, and choosing one parses its link and restores category, type and text.
 * `Dispose` cancels the running search and unsubscribes from the static bookmark and status
 * events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.audio;
using NntpApp.forms;
using NntpApp.nntp.bookmark;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	// ..........................................................................
	// 
	// ZalraDorSearchForm
	// 
	//
	public class ZalraDorSearchForm : SearchPanel, BookmarkTab
	{
		private Label label1;
		private TableArticle table;
		private System.Windows.Forms.Button buttonGo;
		private System.ComponentModel.Container components = null;
		private NntpApp.forms.ArticleButtonsBar articleButtonsBar;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox comboCategory;
		private NntpApp.controls.TableFilegroup tableThreads;
		private System.Windows.Forms.RadioButton radioTypeThreads;
		private System.Windows.Forms.RadioButton radioTypeFiles;
		private System.Windows.Forms.ComboBox textBoxSearch;
		private System.Windows.Forms.Button buttonNotification;
		private NntpApp.forms.ThreadContextControl threadCtxMenu;
		private NntpApp.forms.ThreadButtonBar threadButtonBar;
		private LanguageSelectControl languageSelectControl;
		private ZalraDorNoResultsControl zalraDorNoResultsControl;

		/// <summary>
		/// Static and shared by all instances. It localizes the column headers through the
		/// `colthread_` and `colfile_` prefixes and translates the radio buttons, label and
		/// notification button.
		/// </summary>
		private static XResource resources = new XResource("File Search");
		/// <summary>
		/// Filegroup list from the last search that returned filegroups, as the server delivered it
		/// before `FilterSearchResults`. It is null until such a search calls back and again after
		/// `StopSearchThread`; `textBoxSearch_TextChanged` only sub-filters while it is non-null.
		/// </summary>
		private List<Filegroup> resultFilegroups;
		/// <summary>
		/// File counterpart of `resultFilegroups`, with the same lifetime: null until a files
		/// search calls back, cleared by `StopSearchThread`.
		/// </summary>
		private List<Article> resultFiles;
		/// <summary>
		/// Kept in a field so that `Dispose` can remove the same delegate instance from the static
		/// `AppEvents.StatusChanged`.
		/// </summary>
		private StatusChangedHandler myStatusChangedHandler;
		private ArticleCommands cmds;
		/// <summary>
		/// Adapter that lets the shared article context menu, button bar and drag-and-drop code
		/// read and change the files table through the `ArticleCommands` interface.
		/// </summary>
		private class ArticleCommandsImpl : ArticleCommands
		{
			ZalraDorSearchForm form;

			public ArticleCommandsImpl(ZalraDorSearchForm form)
			{
				this.form = form;
			}

			public override List<Article> GetArticles()
			{
				return form.table.GetSelectedItems();
			}

			public override List<Article> GetAllArticles()
			{
				return new List<Article>(form.table.Items);
			}

			/// <summary>
			/// Takes the newsgroup of the first row only, casting it to `ServerArticle`. It returns
			/// null when the table is empty.
			/// </summary>
			public override string GetGroupName()
			{
				if (form.table.Items.Count == 0)
					return null;
				ServerArticle article = (ServerArticle)form.table.Items[0];
				return article.Newsgroup;
			}

			/// <summary>
			/// Builds a synthetic filegroup from the whole current result. The title is the search
			/// text, the MessageID comes from the first row if there is one, and the articles are
			/// all rows, not only the selected ones.
			/// </summary>
			public override Filegroup GetThread()
			{
				Filegroup fg = new Filegroup();
				fg.Title = form.textBoxSearch.Text;
				if (form.table.Items.Count > 0)
				{
					ServerArticle article = (ServerArticle)form.table.Items[0];
					fg.MessageID = article.MessageID;
				}
				fg.Articles = GetAllArticles();
				return fg;
			}

			/// <summary>
			/// After changing the selection it tells the button bar explicitly, so the bar's
			/// enabled actions match the new selection, and then repaints.
			/// </summary>
			public override void SelectArticles(List<Article> articles)
			{
				form.table.SetSelection(articles);
				form.articleButtonsBar.SelectionChanged();
				Refresh();
			}

			protected override void Refresh()
			{
				form.table.Refresh();
			}
		}

		/// <summary>
		/// Held for the same reason as `myStatusChangedHandler`: `Dispose` must remove this exact
		/// delegate from `BookmarkList.Instance`.
		/// </summary>
		private BookmarkList.BookmarksChangedHandler myBookmarksChangedHandler;

		/// <summary>
		/// The search currently running, or null. The callback compares it by reference with its
		/// own instance, so a late callback from an older or cancelled search is discarded.
		/// </summary>
		private ServerSearchThread searchThread;
		private NntpApp.forms.ArticleContextMenu articleContextMenu;

		public ZalraDorSearchForm()
		{
			// Must come first, because every control used below is created here.
			InitializeComponent();

			InitTableFiles();
			InitTableFilegroups();

			cmds = new ArticleCommandsImpl(this);
			articleContextMenu.SetArticleCommands(cmds);
			this.table.ContextMenuStrip = articleContextMenu.GetContextMenu();

			// hinzufügen fuer event
			myStatusChangedHandler = new StatusChangedHandler(AppEvents_StatusChanged);
			AppEvents.StatusChanged += myStatusChangedHandler;

			articleButtonsBar.ArticleCommands = cmds;

			foreach (ServerCategory cat in ServerCategory.ListSearch)
			{
				comboCategory.Items.Add(cat);
			}
			// Setting the index raises `comboCategory_SelectedIndexChanged`, which switches to
			// files if the first category is MUSIC or BOOK. The `SetSearchType(Filegroups)` call
			// that follows sets filegroups again either way.
			comboCategory.SelectedIndex = 0;

			SetSearchType(SearchType.Filegroups);
			// Hides both tables, both button bars, the no-results panel and the notification
			// button, so nothing shows until a search returns.
			ChangeSearchType(SearchType.Filegroups);

			// The designer places `tableThreads` at x=224 with a width of 550; copying the bounds
			// of `table` makes both views cover the same area.
			tableThreads.Width = table.Width;
			tableThreads.Left = table.Left;

			if (Program.IsAdmin)
			{
                tableThreads.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			}

			articleButtonsBar.DiscussionVisible = false;

			// The thread context menu asks `GetSelectedThreads` for its targets, so it always acts
			// on the table's current selection.
			threadCtxMenu.SetSelectionSource(GetSelectedThreads);
			this.tableThreads.ContextMenuStrip = threadCtxMenu.ctxMenu;

			ArticleDragAndDrop.SetupDragAndDropForTable(table, cmds);

			myBookmarksChangedHandler = InitBookmarks;
			BookmarkList.Instance.BookmarksChanged += myBookmarksChangedHandler;
			// The handler refreshes the drop-down on every later bookmark change; this direct call
			// fills it once at startup.
			InitBookmarks();

			zalraDorNoResultsControl.Init(this);

            WinUtil.Translate(resources, buttonNotification, radioTypeThreads, radioTypeFiles, label2);

			SearchForm.AlignAndLocalizeControls(label1, textBoxSearch, buttonGo);
			// Runs after `AlignAndLocalizeControls`, which may move the search box, so that the
			// language control gets the box in its final position.
			languageSelectControl.comboBox = textBoxSearch;

			WinUtil.InitColors(this);
		}

		/// <summary>
		/// Rebuilds the search box drop-down: search-thread bookmarks first, then search-file
		/// bookmarks. `Items.Clear` drops all earlier entries, so nothing is listed twice.
		/// </summary>
		private void InitBookmarks()
		{
			List<Bookmark> mark = new List<Bookmark>();
			mark.AddRange(BookmarkList.Instance.GetList(BookmarkType.SearchThread));
			mark.AddRange(BookmarkList.Instance.GetList(BookmarkType.SearchFile));
			this.textBoxSearch.Items.Clear();
			this.textBoxSearch.Items.AddRange(mark.ToArray());
		}

		/// <summary>
		/// The column keys passed to `AddColumn` ("date", "size", "count", "newsgroup", "title",
		/// "rating", "info", …) are the strings that `tableThreads_Sort` receives. `LoadConfig`
		/// runs after all columns exist so it can apply the saved layout stored under
		/// "ZalraDorSearchForm.Filegroups".
		/// </summary>
		private void InitTableFilegroups()
		{
			Table<Filegroup> table = tableThreads;
			Table<Filegroup>.Column col;
			col = table.AddColumn("status", "", 20);
			col.MaxWidth = 20;
			col.AddImage(colThreadStatus, 20);
			col = table.AddColumn("date", "Date", 70);
			col.AddText(colThreadDate);
			col = table.AddColumn("size", "Size", 55);
			col.AddTextStyle(colThreadSize);
			col = table.AddColumn("count", "Files", 50);
			col.AddText(colThreadCount);
			col = table.AddColumn("newsgroup", "Newsgroup", 100);
			col.AddTextStyle(colThreadNewsgroup);
			
			// Fixed 16-pixel column that shows an icon only when the filegroup is an NFO (see
			// `colInfo`).
			col = table.AddColumn("info", "", 16);
			col.AddImage(colInfo, 16);
			col.CanResize = false;

			col = table.AddColumn("rating", "", 44);
			col.AddImage(colThreadRating, 44);
			
			// Inserts the audio column between rating and title; its key "audio" is handled by
			// `SortThreads`.
			nntp.audio.AudioPlayerUtilWindows.AddColumnFilegroup(table);

			col = table.AddColumn("title", "Title", 800);
			col.AddTextStyle(colThreadTitle);

			table.Localize(resources, "colthread_");
			table.LoadConfig("ZalraDorSearchForm.Filegroups");
			// Keystrokes typed while the table has focus go into the search box, and so into the
			// local sub-search.
			table.RedirectInputToTextbox = TextControlAdapter.New(textBoxSearch);
		}

		/// <summary>
		/// The `col*` methods are the cell callbacks handed to the columns in
		/// `InitTableFilegroups`; each turns one filegroup into the image or text of one cell.
		/// </summary>
		private Image colThreadRating(Filegroup fg)
		{
			return Images.Get(NntpUtil.GetThreadRatingStars(fg));
		}

		private Image colThreadStatus(Filegroup fg)
		{
			return Images.Get(NntpUtil.GetThreadIcon(fg, true, true));
		}

		private string colThreadDate(Filegroup fg)
		{
			return NntpUtil.FormatDate(fg.LastDate);
		}

		private XTextStyle colThreadTitle(Filegroup fg)
		{
			return NntpUtil.GetThreadTitle(fg);
		}

		private string colThreadCount(Filegroup fg)
		{
			return fg.CountFiles.ToString();
		}

		private XTextStyle colThreadNewsgroup(Filegroup fg)
		{
			return FormatNewsgroup(fg.Newsgroup);
		}

		private XTextStyle colThreadSize(Filegroup fg)
		{
			return NntpUtil.FormatSizeStyle(fg.Size);
		}

		private Image colInfo(Filegroup fg)
		{
			// Returns null for every filegroup that is not an NFO, so the info column draws no
			// icon for it.
			if (fg.IsNfo)
				return Images.InfoSmall;
			return null;
		}

		/// <summary>
		/// Same pattern for the files table. The status column is marked unsortable, and the
		/// remaining keys match the cases in `table_Sort`.
		/// </summary>
		private void InitTableFiles()
		{
			// Status
			Table<Article>.Column col = table.AddColumn("status", "", 20);
			col.MaxWidth = 20;
			col.CanSort = false;
			col.AddImage(GetStatus, 20);

			// Size
			col = table.AddColumn("size", "Size", 55);
			col.AddTextStyle(GetSize);

			// Author
			col = table.AddColumn("author", "Author", 80);
			col.AddText(GetAuthor);

			// Date
			col = table.AddColumn("date", "Date", 70);
			col.AddText(GetDate);

			// Newsgroup
			col = table.AddColumn("newsgroup", "Newsgroup", 100);
			col.AddTextStyle(GetNewsgroup);

			AudioPlayerUtilWindows.AddColumn(table);
			
			// Subject
			col = table.AddColumn("title", "Title", 800);
			col.AddTextStyle(GetTitle);

			table.Localize(resources, "colfile_");
			table.LoadConfig("ZalraDorSearchForm.Files");
			table.RedirectInputToTextbox = TextControlAdapter.New(textBoxSearch);
		}

		public XTextStyle GetSize(Article article)
		{
			return NntpUtil.FormatSizeStyle(article.Size);
		}

		public string GetAuthor(Article article)
		{
			return NntpUtil.FormatAuthor(article.Author);
		}

		public XTextStyle GetTitle(Article article)
		{
			return NntpUtil.FormatSubject(article);
		}

		public XTextStyle GetNewsgroup(Article article)
		{
			return FormatNewsgroup(article.Newsgroup);
		}

		/// <summary>
		/// Wraps the group name in a style that shortens it from the start. When the column is
		/// narrow, the leading part of a long dotted name is cut and the tail stays readable.
		/// </summary>
		private XTextStyle FormatNewsgroup(string groupname) 
		{
			XTextStyle style = new XTextStyle(groupname);
			style.Shorten = TextShortenAlgorithm.FromStart;
			return style;
		}

		/// <summary>
		/// Receives an object and casts it to `Article`; only file rows reach it.
		/// </summary>
		public string GetDate(object obj)
		{
			DateTime date = ((Article)obj).Date;
			return NntpUtil.FormatDate(date);
		}

		public Image GetStatus(object obj)
		{
			return Images.Get(NntpUtil.GetArticleIcon((Article)obj, true, null));
		}

		/// <summary>
		/// Sorts the list in place, with one branch per column key; an unknown key such as "status"
		/// leaves the order unchanged. Size, author and title are reversed when `down` is false,
		/// while date, newsgroup and audio are reversed when `down` is true. The same flag
		/// therefore gives opposite directions in the two groups, for example `down=true` on date
		/// yields the `SortDate` order reversed.
		/// </summary>
		private void table_Sort(List<Article> list, string column, bool down)
		{
			if (column == "size")
			{
				list.Sort(new Article.SortSize());
				if (!down)
					list.Reverse();
			}

			if (column == "author")
			{
				list.Sort(new Article.SortAuthor());
				if (!down)
					list.Reverse();
			}

			if (column == "title")
			{
				Article.SortBySubject(list);
				if (!down)
					list.Reverse();
			}

			if (column == "date")
			{
				list.Sort(new Article.SortDate());
				if (down)
					list.Reverse();
			}

			if (column == "newsgroup")
			{
				list.Sort(new Article.SortNewsgroup());
				if (down)
					list.Reverse();
			}

			if (column == "audio")
			{
				list.Sort(new Article.SortAudio());
				if (down)
					list.Reverse();
			}
		}

		// Form wird überschrieben. Damit Components bereinigt werden.
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Sets `Cancel` on a running search and clears the stored results. The
				// unsubscribes that follow are needed because the event sources are static or
				// singletons: without them the disposed form would stay reachable and keep
				// receiving callbacks.
				StopSearchThread();
				BookmarkList.Instance.BookmarksChanged -= myBookmarksChangedHandler;
				AppEvents.StatusChanged -= myStatusChangedHandler;
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Composer generierter Code

        /// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.table = new NntpApp.controls.TableArticle();
            this.buttonGo = new System.Windows.Forms.Button();
            this.articleContextMenu = new NntpApp.forms.ArticleContextMenu();
            this.articleButtonsBar = new NntpApp.forms.ArticleButtonsBar();
            this.comboCategory = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tableThreads = new NntpApp.controls.TableFilegroup();
            this.radioTypeThreads = new System.Windows.Forms.RadioButton();
            this.radioTypeFiles = new System.Windows.Forms.RadioButton();
            this.textBoxSearch = new System.Windows.Forms.ComboBox();
            this.buttonNotification = new System.Windows.Forms.Button();
            this.threadCtxMenu = new NntpApp.forms.ThreadContextControl();
            this.threadButtonBar = new NntpApp.forms.ThreadButtonBar();
            this.zalraDorNoResultsControl = new ZalraDorNoResultsControl();
            this.languageSelectControl = new LanguageSelectControl();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(76, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Suchen nach:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // table
            // 
            this.table.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.table.BackColor = System.Drawing.SystemColors.Control;
            this.table.CanChangeSelection = true;
            this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.table.HeaderHeight = 18;
            this.table.ItemHeight = 16;
            this.table.Location = new System.Drawing.Point(8, 120);
            this.table.Name = "table";
            this.table.ScrollBarAlwaysVisible = false;
            this.table.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.table.Size = new System.Drawing.Size(768, 447);
            this.table.TabIndex = 2;
            this.table.Visible = false;
            this.table.SelectionChanged += new NntpApp.controls.Table<Article>.SelectionChangedHandler(this.table_SelectionChanged);
            this.table.Search += new NntpApp.controls.Table<Article>.SearchHandler(this.table_Search);
            this.table.Sort += new NntpApp.controls.Table<Article>.SortEventHandler(this.table_Sort);
            this.table.ClickItem += new NntpApp.controls.Table<Article>.ClickItemHandler(this.table_ClickItem);
            this.table.KeyDown += new System.Windows.Forms.KeyEventHandler(this.table_KeyDown);
            this.table.DoubleClickItem += new NntpApp.controls.Table<Article>.ClickItemHandler(this.table_DoubleClickItem);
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
            this.buttonGo.Text = "Search";
            this.buttonGo.Click += new System.EventHandler(this.buttonGo_Click);
            // 
            // articleContextMenu
            // 
            this.articleContextMenu.Location = new System.Drawing.Point(32, 280);
            this.articleContextMenu.Name = "articleContextMenu";
            this.articleContextMenu.Size = new System.Drawing.Size(120, 20);
            this.articleContextMenu.TabIndex = 9;
            this.articleContextMenu.Visible = false;
            // 
            // articleButtonsBar
            // 
            this.articleButtonsBar.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.articleButtonsBar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.articleButtonsBar.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.articleButtonsBar.Location = new System.Drawing.Point(0, 88);
            this.articleButtonsBar.Name = "articleButtonsBar";
            this.articleButtonsBar.ShowSize = true;
            this.articleButtonsBar.Size = new System.Drawing.Size(784, 32);
            this.articleButtonsBar.TabIndex = 10;
            this.articleButtonsBar.Visible = false;
            this.articleButtonsBar.BeforeAction += new NntpApp.forms.ArticleButtonsBar.BeforeActionHandler(this.articleButtonsBar_BeforeAction);
            // 
            // comboCategory
            // 
            this.comboCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboCategory.Location = new System.Drawing.Point(88, 48);
            this.comboCategory.Name = "comboCategory";
            this.comboCategory.Size = new System.Drawing.Size(120, 21);
            this.comboCategory.TabIndex = 11;
            this.comboCategory.SelectedIndexChanged += new System.EventHandler(this.comboCategory_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(8, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 23);
            this.label2.TabIndex = 12;
            this.label2.Text = "Kategorie:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tableThreads
            // 
            this.tableThreads.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.tableThreads.BackColor = System.Drawing.SystemColors.Control;
            this.tableThreads.CanChangeSelection = true;
            this.tableThreads.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.tableThreads.HeaderHeight = 18;
            this.tableThreads.ItemHeight = 16;
            this.tableThreads.Location = new System.Drawing.Point(224, 120);
            this.tableThreads.Name = "tableThreads";
            this.tableThreads.ScrollBarAlwaysVisible = false;
            this.tableThreads.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.tableThreads.Size = new System.Drawing.Size(550, 444);
            this.tableThreads.TabIndex = 15;
            this.tableThreads.Visible = false;
            this.tableThreads.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SelectionChangedHandler(this.tableThreads_SelectionChanged);
            this.tableThreads.Search += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SearchHandler(this.tableThreads_Search);
            this.tableThreads.Sort += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.SortEventHandler(this.tableThreads_Sort);
            this.tableThreads.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.Filegroup>.ClickItemHandler(this.tableThreads_DoubleClickItem);
            // 
            // radioTypeThreads
            // 
            this.radioTypeThreads.Checked = true;
            this.radioTypeThreads.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioTypeThreads.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.radioTypeThreads.Location = new System.Drawing.Point(220, 48);
            this.radioTypeThreads.Name = "radioTypeThreads";
            this.radioTypeThreads.Size = new System.Drawing.Size(92, 24);
            this.radioTypeThreads.TabIndex = 18;
            this.radioTypeThreads.TabStop = true;
            this.radioTypeThreads.Text = "Dateigruppen";
            this.radioTypeThreads.CheckedChanged += new System.EventHandler(this.radioTypeThreads_CheckedChanged);
            // 
            // radioTypeFiles
            // 
            this.radioTypeFiles.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioTypeFiles.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.radioTypeFiles.Location = new System.Drawing.Point(308, 48);
            this.radioTypeFiles.Name = "radioTypeFiles";
            this.radioTypeFiles.Size = new System.Drawing.Size(64, 24);
            this.radioTypeFiles.TabIndex = 19;
            this.radioTypeFiles.Text = "Dateien";
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new System.Drawing.Point(88, 16);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(256, 21);
            this.textBoxSearch.TabIndex = 20;
            this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
            this.textBoxSearch.SelectedValueChanged += new System.EventHandler(this.textBoxSearch_SelectedValueChanged);
            // 
            // buttonNotification
            // 
            this.buttonNotification.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonNotification.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonNotification.Location = new System.Drawing.Point(412, 15);
            this.buttonNotification.Name = "buttonNotification";
            this.buttonNotification.Size = new System.Drawing.Size(72, 23);
            this.buttonNotification.TabIndex = 22;
            this.buttonNotification.Text = "Notification";
            this.buttonNotification.Visible = false;
            this.buttonNotification.Click += new System.EventHandler(this.buttonNotification_Click);
            // 
            // threadCtxMenu
            // 
            this.threadCtxMenu.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.threadCtxMenu.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.threadCtxMenu.Location = new System.Drawing.Point(32, 304);
            this.threadCtxMenu.Name = "threadCtxMenu";
            this.threadCtxMenu.Size = new System.Drawing.Size(128, 16);
            this.threadCtxMenu.TabIndex = 23;
            this.threadCtxMenu.Visible = false;
            // 
            // threadButtonBar
            // 
            this.threadButtonBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.threadButtonBar.Location = new System.Drawing.Point(0, 88);
            this.threadButtonBar.Name = "threadButtonBar";
            this.threadButtonBar.Size = new System.Drawing.Size(784, 32);
            this.threadButtonBar.TabIndex = 25;
            this.threadButtonBar.Visible = false;
            // 
            // zalraDorNoResultsControl
            // 
            this.zalraDorNoResultsControl.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            this.zalraDorNoResultsControl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.zalraDorNoResultsControl.Location = new System.Drawing.Point(16, 104);
            this.zalraDorNoResultsControl.Name = "zalraDorNoResultsControl";
            this.zalraDorNoResultsControl.Size = new System.Drawing.Size(656, 232);
            this.zalraDorNoResultsControl.TabIndex = 26;
            this.zalraDorNoResultsControl.Visible = false;
            // 
            // languageSelectControl
            // 
            this.languageSelectControl.Location = new System.Drawing.Point(389, 48);
            this.languageSelectControl.Name = "languageSelectControl";
            this.languageSelectControl.Size = new System.Drawing.Size(216, 24);
            this.languageSelectControl.TabIndex = 27;
            // 
            // ZalraDorSearchForm
            // 
            this.Controls.Add(this.languageSelectControl);
            this.Controls.Add(this.zalraDorNoResultsControl);
            this.Controls.Add(this.threadButtonBar);
            this.Controls.Add(this.threadCtxMenu);
            this.Controls.Add(this.buttonNotification);
            this.Controls.Add(this.textBoxSearch);
            this.Controls.Add(this.radioTypeFiles);
            this.Controls.Add(this.radioTypeThreads);
            this.Controls.Add(this.tableThreads);
            this.Controls.Add(this.comboCategory);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.articleContextMenu);
            this.Controls.Add(this.buttonGo);
            this.Controls.Add(this.table);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.articleButtonsBar);
            this.Name = "ZalraDorSearchForm";
            this.Size = new System.Drawing.Size(784, 564);
            this.Load += new System.EventHandler(this.ZalraDorSearchForm_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ZalraDorSearchForm_MouseDown);
            this.ResumeLayout(false);

		}
		#endregion

		private void textBoxSearch_TextChanged(object sender, System.EventArgs e)
		{
			// Go is enabled only while the box holds text. When the visible table has stored
			// results, the text filters them locally and no server query is sent.
			buttonGo.Enabled = StringUtil.IsNotEmpty(textBoxSearch.Text);

			if (table.Visible && resultFiles != null)
				DoSubSearchFiles(textBoxSearch.Text, resultFiles);
			else if (tableThreads.Visible && resultFilegroups != null)
				DoSubSearchFilegroups(textBoxSearch.Text, resultFilegroups);
			// Typing redirected from a table inserts the first character with the caret left at 0.
			// For example, pressing "a" gives Text "a" with SelectionStart 0, so focus moves to
			// the box and the caret goes to position 1 so the next key appends.
			if (textBoxSearch.SelectionStart == 0 && textBoxSearch.Text.Length == 1)
			{
				textBoxSearch.Focus();
				textBoxSearch.Select(textBoxSearch.Text.Length, 0);
			}
			ChangedSearch();
		}

		private void ChangedSearch()
		{
		}

		/// <summary>
		/// Filters against subject plus author. When `StringSearch.Parse` returns null, every file
		/// is kept. The stored list is never changed, so deleting characters widens the result
		/// again; scroll, sort, selection and focus are reset because they referred to the previous
		/// rows.
		/// </summary>
		private void DoSubSearchFiles(string search, List<Article> files)
		{
			List<Article> filtered = new List<Article>();
			StringSearch search1 = StringSearch.Parse(search);
			if (search1 != null)
			{
				foreach (Article article in files)
				{
					if (Matches(search1, article.Subject, article.Author))
						filtered.Add(article);
				}
			}
			else
				filtered.AddRange(files);

			table.ScrollTo(0);
			table.SetNoSort();
			table.SetNoSelection();
			table.SetNoFocus();
			table.Items = filtered;
			table.Refresh();
		}

		/// <summary>
		/// Same as `DoSubSearchFiles` for filegroups, matching against title plus user.
		/// </summary>
		private void DoSubSearchFilegroups(string search, List<Filegroup> filegroups)
		{
			List<Filegroup> filtered = new List<Filegroup>();
			StringSearch search1 = StringSearch.Parse(search);
			if (search1 != null)
			{
				foreach (Filegroup filegroup in filegroups)
				{
					if (Matches(search1, filegroup.Title, filegroup.User))
						filtered.Add(filegroup);
				}
			}
			else
				filtered.AddRange(filegroups);

			tableThreads.ScrollTo(0);
			tableThreads.SetNoSort();
			tableThreads.SetNoSelection();
			tableThreads.SetNoFocus();
			tableThreads.Items = filtered;
			tableThreads.Refresh();
		}

		/// <summary>
		/// Joins the strings with a leading space each, so ("abc", "bob") is searched as " abc bob"
		/// and one text covers every field. A null search always gives false.
		/// </summary>
		private bool Matches(StringSearch search, params string[] strList)
		{
			if (search == null) 
				return false;
			StringBuilder str = new StringBuilder();
			foreach (string s in strList)
			{
				str.Append(" ");
				str.Append(s);
			}
			return search.Search(str.ToString());
		}

		private void buttonGo_Click(object sender, EventArgs ev)
		{
			StartSearch();
		}
		
		/// <summary>
		/// Only flags the thread to cancel; it may still call back, but the callback then sees that
		/// `searchThread` is no longer its instance. The stored results are cleared so typing no
		/// longer filters the old lists.
		/// </summary>
		private void StopSearchThread()
		{
			if (searchThread != null)
			{
				searchThread.Cancel = true;
				searchThread = null;
			}

			resultFilegroups = null;
			resultFiles = null;
		}

		/// <summary>
		/// Cancels any previous search and clears its results first, even when the new text turns
		/// out to be empty. Text that `CheckOtherSearch` recognises as a link or newsgroup is
		/// opened instead of searched. Otherwise the form goes busy, the inputs are disabled until
		/// a callback with `finished` true, and all result views are hidden.
		/// </summary>
		private void StartSearch()
		{
			StopSearchThread();

			string searchText = textBoxSearch.Text;
			string searchCategory = GetSearchCategory().Code;

			if (StringUtil.IsEmpty(searchText))
				return;

			if (CheckOtherSearch(searchText))
				return;

			WinUtil.SetBusy(this, true);
			SetEnabled(false);

			textBoxSearch.Focus();
			SetSearch(searchText);

			table.Visible = false;
			tableThreads.Visible = false;
			articleButtonsBar.Visible = false;
			threadButtonBar.Visible = false;
			this.zalraDorNoResultsControl.Visible = false;

			buttonNotification.Visible = false;

			searchThread = new ServerSearchThread();
			searchThread.SearchQuery = searchText;
			searchThread.SearchCategory = searchCategory;
			searchThread.SearchFiles = (GetSearchType() == SearchType.Files);
			// A local copy of this search's instance, captured by the callback for the staleness
			// check.
			ServerSearchThread currentThread = searchThread;
			searchThread.Start(
				new ServerSearchThread.SearchFinishedDlg(
					delegate (ServerSearchThread result, bool finished)
					{
						// Runs on the search thread. A disposed form or one without a handle
						// cannot receive `BeginInvoke`, so the callback returns early; if disposal
						// happens between the check and the post, the catch below absorbs the
						// `InvalidOperationException`.
						if (this.IsDisposed || !this.IsHandleCreated)
							return;
						try
						{
						this.BeginInvoke(new ThreadStart(
							delegate()
							{		
								// A callback from a search that is no longer the current one is ignored.
								if (searchThread != currentThread)
									return;

								// A callback may come with `finished` false. Its results are still
								// shown below, but the form stays busy and the inputs stay
								// disabled until the final call.
								if (finished)
								{
									WinUtil.SetBusy(this, false);
									SetEnabled(true);
									textBoxSearch.Focus();
								}

								// On error the message is shown and the tables keep their current
								// contents.
								if (result.Error != null)
								{
									ZalraDorUtil.Error(this, result.Error);
									return;
								}
								
								// Reads the radio state when the callback runs; the radios are
								// disabled while the search is in progress.
								if (GetSearchType() == SearchType.Files)
								{
									// The notification button is offered when fewer than 50 files
									// came back and the category is not FREE. For example, 49
									// results in MUSIC qualify, provided `ShowSearchResults` also
									// finds an account configured.
									bool notification = (result.FoundFiles.Count < 50) && searchCategory != "FREE";
									ShowSearchResults(searchText, result.FoundFiles, notification);
									// Stores the list as the server returned it, before the
									// `FilterSearchResults` pass inside `ShowSearchResults`, so
									// later sub-searches filter from that list.
									this.resultFiles = result.FoundFiles;
								}
								else
								{
									bool notification = (result.FoundFilesgroups.Count < 50) && searchCategory != "FREE";
									ShowSearchResults(searchText, result.FoundFilesgroups, notification);
									this.resultFilegroups = result.FoundFilesgroups;
								}
							}
						));
						}
						catch (InvalidOperationException)
						{
							// The form was disposed before the call could be posted.
						}
					}
				)
			);
				
		}

		/// <summary>
		/// Re-enabling also enables Go without checking whether the box holds text.
		/// </summary>
		private void SetEnabled(bool isEnabled)
		{
			textBoxSearch.Enabled = isEnabled;
			buttonGo.Enabled = isEnabled;
			buttonNotification.Enabled = isEnabled;
			comboCategory.Enabled = isEnabled;
			radioTypeFiles.Enabled = isEnabled;
			radioTypeThreads.Enabled = isEnabled;
		}

		// Ergebnisliste abarbeiten
		private void ShowSearchResults(string searchText, List<Article> files, bool notification)
		{
			FilterSearchResults filter = new FilterSearchResults();
			files = filter.FilterArticles(files);

			if (files.Count == 0)
			{
				ShowNoResultsInfo(searchText);
				return;
			}

			HideNoResultsInfo();
			buttonGo.Enabled = true;

			buttonNotification.Visible = notification && AppConfig.Instance.IsAccountConfigured();

			articleButtonsBar.Visible = true;

			table.SetNoSelection();
			table.SetNoFocus();
			table.SetNoSort();
			table.ScrollTo(0);
			table.Items = files;
			table.SetNoSort();
			table.Visible = true;
			table.Refresh();
		}

		/// <summary>
		/// Filegroup counterpart of the files overload; it shows `threadButtonBar` and
		/// `tableThreads` instead.
		/// </summary>
		private void ShowSearchResults(string searchText, List<Filegroup> filegroups, bool notification)
		{
			FilterSearchResults filter = new FilterSearchResults();
			filegroups = filter.FilterFilegroups(filegroups);

			if (filegroups.Count == 0)
			{
				ShowNoResultsInfo(searchText);
				return;
			}

			HideNoResultsInfo();
			buttonGo.Enabled = true;

			buttonNotification.Visible = notification && AppConfig.Instance.IsAccountConfigured();

			threadButtonBar.Visible = true;

			tableThreads.SetNoSelection();
			tableThreads.SetNoFocus();
			tableThreads.SetNoSort();
			tableThreads.ScrollTo(0);
			tableThreads.Items = filegroups;
			tableThreads.Visible = true;
			tableThreads.Refresh();
		}

		/// <summary>
		/// Here the notification button depends only on a configured account, not on the result
		/// count or on the FREE category.
		/// </summary>
		private void ShowNoResultsInfo(string searchText)
		{
			this.tableThreads.Visible = false;
			this.table.Visible = false;
			this.articleButtonsBar.Visible = false;
			this.threadButtonBar.Visible = false;

			this.zalraDorNoResultsControl.SetSearchText(searchText);
			this.zalraDorNoResultsControl.Visible = true;

			this.buttonNotification.Visible = AppConfig.Instance.IsAccountConfigured();
		}

		private void HideNoResultsInfo()
		{
			this.zalraDorNoResultsControl.Visible = false;
			this.buttonNotification.Visible = false;
		}

		private SearchType GetSearchType()
		{
			// Any state other than the files radio being checked counts as a filegroup search.
			if (this.radioTypeFiles.Checked)
				return SearchType.Files;
			return SearchType.Filegroups;
		}

		/// <summary>
		/// Checking one radio unchecks the other, which raises `radioTypeThreads_CheckedChanged` in
		/// both cases; that handler calls `ChangeSearchType` and hides all result views.
		/// </summary>
		private void SetSearchType(SearchType type)
		{
			switch (type)
			{
				case SearchType.Files:
					this.radioTypeFiles.Checked = true;
					break;
				case SearchType.Filegroups:
					this.radioTypeThreads.Checked = true;
					break;
			}
		}

		enum SearchType {Files, Filegroups}

		private ServerCategory GetSearchCategory()
		{
			return (ServerCategory)this.comboCategory.SelectedItem;
		}

		/// <summary>
		/// Lets the owner start a search as if Go were clicked; the handler ignores its arguments,
		/// so null is passed.
		/// </summary>
		public override void CmdStartSearch()
		{
			buttonGo_Click(null, null);
		}

		public override void CmdSelected()
		{
			textBoxSearch.Focus();
		}

		public override string GetSearchText()
		{
			return this.textBoxSearch.Text;
		}

		public override void SetSearchText(string text)
		{
			// Setting Text raises `TextChanged`, which may sub-filter stored results; both tables
			// are then emptied anyway.
			this.textBoxSearch.Text = text;
			this.textBoxSearch.SelectAll();
			this.table.Items.Clear();
			this.table.Refresh();

			this.tableThreads.Items.Clear();
			this.tableThreads.Refresh();
		}

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void AppEvents_StatusChanged()
		{
			// `StatusChanged` may be raised off the UI thread, so the repaint of both tables is
			// posted to the main thread without waiting.
			ThreadUtilWindows.RunInMainThreadNoWait(this, delegate ()
																	  {
																		  table.Refresh();
																		  tableThreads.Refresh();
																	  });

		}

		/// <summary>
		/// A double-click on the status icon downloads the article; a double-click anywhere else
		/// opens it or downloads it.
		/// </summary>
		private void table_DoubleClickItem(Article article, int index, string column)
		{
			if (column == "status")
				cmds.DownloadArticle(article);
			else
				cmds.OpenOrDownload(article);
		}

		private void table_ClickItem(Article article, int index, string column)
		{
			if (column == "status")
				cmds.DownloadArticle(article);
		}

		private void articleButtonsBar_BeforeAction()
		{
			this.table.Focus();
		}

		private void table_SelectionChanged(List<Article> selectedItems)
		{
			articleButtonsBar.SelectionChanged();
		}

		private void comboCategory_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// MUSIC and BOOK force a files search; any other category leaves the chosen type as it
			// is.
			if (GetSearchCategory().Code == "MUSIC" ||
				GetSearchCategory().Code == "BOOK")
				SetSearchType(SearchType.Files);

			ChangedSearch();
			textBoxSearch.Focus();
		}

		private void ChangeSearchType(SearchType type)
		{
			SetSearchType(type);
			 
			this.table.Visible = false;
			this.tableThreads.Visible = false;
			this.articleButtonsBar.Visible = false;
			this.zalraDorNoResultsControl.Visible = false;
			this.buttonNotification.Visible = false;
			this.threadButtonBar.Visible = false;
		}

		private void ClearResults()
		{
			table.Items = new List<Article>();
			table.ScrollTo(0);
			table.SetNoSelection();

			tableThreads.Items = new List<Filegroup>();
			tableThreads.ScrollTo(0);
			tableThreads.SetNoSelection();

			threadButtonBar.SetThreads(new List<Filegroup>());

			HideNoResultsInfo();
		}

		private void tableThreads_DoubleClickItem(Filegroup fg, int index, string column)
		{
			AppCommandsWindows.Instance.FilegroupList_OnDoubleClick(this, fg, column);
		}

		/// <summary>
		/// Sorts in place and returns the same list. Date, count and size invert `down` first, and
		/// then the list is reversed whenever the flag is false. For example, date with `down=true`
		/// becomes false, so the list ends up in reversed `SortLastDate` order. The status sort is
		/// applied after the inversion and keeps the flag unchanged; an unknown key is not sorted
		/// but is still reversed when `down` is false.
		/// </summary>
		private List<Filegroup> SortThreads(List<Filegroup> list, string sort, bool down)
		{
			if (sort == "date")
				list.Sort(new Filegroup.SortLastDate());
			if (sort == "size")
				list.Sort(new Filegroup.SortSize());
			if (sort == "count")
				list.Sort(new Filegroup.SortCount());
			if (sort == "newsgroup")
				list.Sort(new Filegroup.SortNewsgroup());
			if (sort == "title")
				list.Sort(new Filegroup.SortTitle());
			if (sort == "rating")
				list.Sort(new Filegroup.SortRating());
			if (sort == "renamed")
				list.Sort(new Filegroup.SortRenamed());
			if (sort == "info")
				list.Sort(new Filegroup.SortNFO());
			if (sort == "audio")
				list.Sort(new Filegroup.SortAudio());
			
            if (sort == "date" || sort == "count" || sort == "size") // sort descending by default
				down = !down;
			if (sort == "status")
				list.Sort(new Filegroup.SortType());

			if (!down)
				list.Reverse();
			return list;
		}

		private void tableThreads_Sort(List<Filegroup> list, string column, bool down)
		{
			SortThreads(list, column, down);
		}

		private Filegroup GetSelectedThread()
		{
			return tableThreads.GetSelectedItem();
		}

		private List<Filegroup> GetSelectedThreads()
		{
			return this.tableThreads.GetSelectedItems();
		}

		private string GetFileNewsgroup()
		{
			Article article = table.GetSelectedItem();
			if (article == null)
				return null;
			return article.Newsgroup;
		}

		private void radioTypeThreads_CheckedChanged(object sender, System.EventArgs e)
		{
			textBoxSearch.Focus();
			ChangeSearchType(GetSearchType());
			ChangedSearch();
		}
		
		// intern
		public void OpenSearchFile(string searchText, string category, bool startQuery)
		{
			// `SelectCategory` may raise the category handler, which switches to files; the
			// `SetSearchType` line after it decides the final type. Setting Text raises
			// `TextChanged` before any query starts.
			SelectCategory(category);
			SetSearchType(ZalraDorSearchForm.SearchType.Files);
			textBoxSearch.Text = searchText;

			if (startQuery)
			{
				StartSearch();
			}
		}

		// aus bookmark
		public void OpenSearchThread(string searchText, string category, bool startQuery)
		{
			SelectCategory(category);
			SetSearchType(ZalraDorSearchForm.SearchType.Filegroups);
			textBoxSearch.Text = searchText;

			if (startQuery)
			{
				StartSearch();
			}
		}

		/// <summary>
		/// If no category has the code, the selection stays unchanged; if several match, the last
		/// one wins.
		/// </summary>
		private void SelectCategory(string category)
		{
			foreach (object obj in comboCategory.Items)
			{
				ServerCategory cat = (ServerCategory)obj;
				if (cat.Code == category)
				{
					comboCategory.SelectedItem = obj;
				}
			}
		}

		#region BookmarkTab Members
		/// <summary>
		/// Returns null for empty text. Otherwise the link encodes the query and the category code,
		/// and the search type decides between a SearchFile and a SearchThread bookmark.
		/// </summary>
		public Bookmark GetBookmark()
		{
			string searchQuery = this.textBoxSearch.Text;
			if (StringUtil.IsEmpty(searchQuery))
				return null;

			Bookmark bookmark = new Bookmark();
			bookmark.Name = searchQuery;
			string searchCategory = GetSearchCategory().Code;

			if (GetSearchType() == SearchType.Files)
			{
				bookmark.Link = ZalraDorLink.NewSearchFileLink(searchQuery, searchCategory).ToString();
				bookmark.TargetType = BookmarkType.SearchFile;
			}
			else
				if (GetSearchType() == SearchType.Filegroups)
				{
					bookmark.Link = ZalraDorLink.NewSearchThreadLink(searchQuery, searchCategory).ToString();
					bookmark.TargetType = BookmarkType.SearchThread;
				}
				else
					return null;

			return bookmark;
		}
		#endregion

		private void OpenBookmarkNoQuery()
		{
			OpenBookmark(false);
		}

		private void OpenBookmark(bool startQuery)
		{
			// The drop-down only holds `Bookmark` objects from `InitBookmarks`. A link that
			// `ParseLink` rejects (null) opens nothing.
			Bookmark mark = (Bookmark)textBoxSearch.SelectedItem;
			if (mark != null)
			{
				ZalraDorLink link = ZalraDorLink.ParseLink(mark.Link);
				if (link != null && link.IsSearchFile)
					OpenSearchFile(link.SearchText, link.SearchCategory, startQuery);
				if (link != null && link.IsSearchThread)
					OpenSearchThread(link.SearchText, link.SearchCategory, startQuery);
			}
		}

		private void buttonNotification_Click(object sender, EventArgs e)
		{
			string search = GetSearchText();
			string category = GetSearchCategory().Code;
			// A watch cannot use FREE, so it is widened to ALL.
			if (category == "FREE") 
				category = "ALL";

			nntp.watch.Watch watch = new NntpApp.nntp.watch.Watch();
			watch.QueryStr = search;
			watch.Name = search;
			watch.Category = category;
			// The watch defaults to 30 days from now and at most 10 results, and is enabled; it is
			// then handed to `OpenWatchConfig`.
			watch.ValidUntil = DateTime.Now.AddDays(30.0);
			watch.MaxResults = 10;
			watch.Enabled = true;

			AppCommandsWindows.Instance.OpenWatchConfig(watch);
		}

		private void table_KeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+A is marked handled so the table's own handling of it does not run, and all
			// rows are selected through the commands object.
			if (e.KeyCode == Keys.A && e.Control)
			{
				e.Handled = true;
				cmds.SelectAll();
			}
		}

		private bool table_Search(object obj, string search)
		{
			Article f = (Article)obj;
			// Only the subject is lower-cased; the search string is compared as it is passed in.
			return (f.Subject.ToLower().IndexOf(search) != -1);
		}

		private bool tableThreads_Search(object obj, string search)
		{
			Filegroup f = (Filegroup)obj;
			return (f.Title.ToLower().IndexOf(search) != -1);
		}

		private void tableThreads_SelectionChanged(List<Filegroup> selectedItems)
		{
			threadButtonBar.SetThreads(selectedItems);
		}

		private void textBoxSearch_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (textBoxSearch.SelectedIndex >= 0)
			{
				// Posted with `BeginInvoke`, so it runs after this event handler returns.
				// `OpenBookmarkNoQuery` then fills category, type and text without starting a
				// search.
				this.BeginInvoke(new ThreadStart(OpenBookmarkNoQuery));
			}
		}

		/** Text kann ein zalrador link, oder eine Newsgruppe sein. Dann direkt darauf wechseln. */
		private bool CheckOtherSearch(string search)
		{
			// A link is tried first, then a newsgroup name; only when both fail does `StartSearch`
			// query the server.
			if (ZalradorLinkUtil.OpenIfValidLink(this, search, true))
				return true;
			if (OpenNewsgroup(search))
				return true;
			return false;
		}

		/** Wenn text Newsgruppe oder Newsgruppen-prefix, im Newsgruppen-Tab anzeigen? */
		private bool OpenNewsgroup(string search)
		{
			// Trims the text and expands the "a.b." prefix, so "a.b.foo" becomes
			// "alt.binaries.foo". The result must start with "alt.", contain no space and be an
			// exact entry of `NewsgroupList.AllGroups`.
			search = search.Trim();
			if (search.StartsWith("a.b."))
				search = search.Replace("a.b.", "alt.binaries.");
			if (search.StartsWith("alt.") && !search.Contains(" ") && 
				NewsgroupList.AllGroups.Contains(search))
			{
				AppCommandsWindows.Instance.OpenNewsgroup(search);
				return true;
			}
			return false;
		}

		private void ZalraDorSearchForm_Load(object sender, System.EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				// Both labels get the larger of their preferred widths, with a minimum of 60, and
				// the inputs start 5 pixels to the right of them. `FixLayout` then lays out each
				// row with the gaps given.
				int maxWidth = Math.Max(60, Math.Max(this.label1.PreferredWidth, this.label2.PreferredWidth));
				this.label1.Width = maxWidth;
				this.label2.Width = maxWidth;
				this.textBoxSearch.Left = this.label1.Right + 5;
				this.comboCategory.Left = this.label2.Right + 5;
			
				WinUtil.FixButtons(g, this.buttonGo, this.buttonNotification);
				
				WinUtil.FixLayout(g, this.textBoxSearch, 4, this.buttonGo, 4, this.buttonNotification);
				WinUtil.FixLayout(g, this.comboCategory, 10, this.radioTypeThreads, 4, this.radioTypeFiles, 6, this.languageSelectControl);
			}
		}

		private void ZalraDorSearchForm_MouseDown(object sender, MouseEventArgs e)
		{
			// A click on empty form space puts focus back in the search box.
			textBoxSearch.Focus();
		}
	}
}
