/*
 * Shows the articles of one newsgroup thread in a sortable, searchable table, with a button bar
 * and a context menu above it. ThreadSelected reads the thread's articles from the spool and
 * analyses them, then rebuilds the table on the main thread. The unfiltered list is kept in a
 * field, and each search-text change filters it into the table and reapplies the stored sort
 * column and direction. The menu, button bar and drag and drop all act through one ArticleCommands
 * adapter, which reads this panel's selection, items, group and thread. Each reload, resize or
 * selection change re-checks whether the search box fits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.audio;
using NntpApp.util;
using System.Threading;

namespace NntpApp.forms
{
  public class ArticleListPanel : UserControl
  {
    private static XResource resources = new XResource("Article List");

    /// <summary>
    /// Adapter that gives shared command code a view of this panel: the selected rows, all shown
    /// rows, the group name and the thread.
    /// </summary>
    private class ArticleCommandsImpl : ArticleCommands
    {
      private ArticleListPanel panel;

      public ArticleCommandsImpl(ArticleListPanel panel)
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
        return panel.groupName;
      }

      public override Filegroup GetThread()
      {
        return panel.thread;
      }

      /// <summary>
      /// After setting the selection it calls the panel's selection handler directly, so the button
      /// bar and search visibility follow the new selection.
      /// </summary>
      public override void SelectArticles(List<Article> articles)
      {
        panel.table.SetSelection(articles);
        panel.table.Refresh();
        panel.table_SelectionChanged(articles);
      }

      protected override void Refresh()
      {
        panel.table.Refresh();
      }
    }

    private System.ComponentModel.IContainer components;
    private TableArticle table;
    private ArticleContextMenu articleContextMenu1;
    private SearchTextControl searchTextControl;
    private Label labelSearch;
    private ArticleButtonsBar articleButtonsBar;

    /// <summary>
    /// Unfiltered articles of the current thread; table.Items holds the filtered, sorted copy that
    /// is actually shown.
    /// </summary>
    private List<Article> articles = new List<Article>();
    private ArticleCommands cmds;
    private string groupName;
    private Filegroup thread;
    /// <summary>
    /// Sort column id and direction, stored so that Sort can reapply them after every reload or
    /// filter.
    /// </summary>
    private string currentSort;
    private bool currentSortDown;

    public event SplitterComponent.MoveSplitterHandler SplitterMoving;
    /// <summary>
    /// Requested visibility only; CheckSearchVisible also hides the search box when there is not
    /// enough room for it.
    /// </summary>
    private bool searchVisible = true;


    /// <summary>
    /// InitializeComponent must run first, because InitTable and the wiring below use the controls
    /// it creates.
    /// </summary>
    public ArticleListPanel()
    {
      InitializeComponent();
      InitTable();
      AppEvents.StatusChanged += new StatusChangedHandler(AppEvents_StatusChanged);

      cmds = new ArticleCommandsImpl(this);
      articleContextMenu1.SetArticleCommands(cmds);
      table.ContextMenuStrip = articleContextMenu1.GetContextMenu();
      articleButtonsBar.ArticleCommands = cmds;
      articleButtonsBar.DiscussionVisible = false;
      articleButtonsBar.ShowAllFilesInfo = true;

      ArticleDragAndDrop.SetupDragAndDropForTable(table, cmds);

      labelSearch.Text = resources["search:"];
      // Typing while the table has focus is sent on to the search box.
      table.RedirectInputToTextbox = TextControlAdapter.New(searchTextControl);

      WinUtil.InitColors(this);
    }

    public void SetDiscussionVisible(bool visible)
    {
      articleButtonsBar.DiscussionVisible = visible;
    }

    public void SetDownloadWizardVisible(bool visible)
    {
      articleButtonsBar.SetDownloadWizardVisible(visible);
    }

    public void SetOpenFilegroupVisible(bool visible)
    {
      articleContextMenu1.OpenFilegroupVisible = visible;
    }

    public void SetSearchVisible(bool visible)
    {
      searchVisible = visible;
      searchTextControl.Visible = visible;
      labelSearch.Visible = visible;
    }

    /// <summary>
    /// A null thread clears the panel. Otherwise the spool read and the analysis run on the calling
    /// thread, and the table rebuild is posted to the main thread without waiting for it.
    /// </summary>
    public void ThreadSelected(string groupName, Filegroup threadSum)
    {
      thread = threadSum;
      this.groupName = groupName;

      if (threadSum == null)
      {
        ClearArticles();
      }
      else
      {
        List<Article> articles = SpoolFile.Instance.GetThreadArticles(groupName, threadSum);

        ThreadAnalyser analyser = new ThreadAnalyser();
        analyser.Analyse(articles);

        ThreadUtilWindows.RunInMainThreadNoWait(this, new ThreadStart(delegate
        {
          // The master list and the table each get their own copy, so sorting or clearing the
          // table leaves the master list unchanged.
          this.articles = new List<Article>(articles);

          this.table.SuspendLayout();
          
          table.Items.Clear();
          table.Items = new List<Article>(articles);
          
          // Sorting happens before scrolling and before ItemsUpdated, so the first rows shown are
          // already in sorted order.
          Sort();
          table.ScrollTo(0);
          table.SetNoSelection();
          table.SetNoFocus();
          table.ItemsUpdated();
          
          table.ResumeLayout();

          table_SelectionChanged(new List<Article>());
          
          table.Refresh();

          // The search box is emptied because the table now shows the full, unfiltered thread.
          searchTextControl.ResetText();
          articleButtonsBar.SetEnabled(true);
          
          CheckSearchVisible();
        }));
      }
    }

    /// <summary>
    /// Runs directly on the calling thread, unlike the posted rebuild in ThreadSelected, and
    /// disables the button bar while no thread is loaded.
    /// </summary>
    public void ClearArticles()
    {
      groupName = null;
      thread = null;
      table.Items.Clear();
      table.ItemsUpdated();
      table_SelectionChanged(new List<Article>());
      articles = new List<Article>();
      articleButtonsBar.SetEnabled(false);
      searchTextControl.ResetText();
      CheckSearchVisible();
    }

    public void SelectArticles(List<Article> articles)
    {
      cmds.SelectArticles(articles);
    }

    /// <summary>
    /// These column ids ("status", "subject" and so on) are the same strings that Sort and the
    /// click handlers compare against. The default sort is subject with down set to true, which
    /// Sort applies without reversing.
    /// </summary>
    private void InitTable()
    {
      Table<Article>.Column c;
      c = table.AddColumn("status", "", 20);
      c.AddImage(new Table<Article>.GetImage(colStatusImage), 20);
      // Keeps the status icon column fixed at its 20 pixel width.
      c.MaxWidth = 20;
      c = table.AddColumn("size", "Size", 55);
      c.AddTextStyle(new Table<Article>.GetTextStyle(colSize));
      c = table.AddColumn("author", "Author", 80);
      c.AddText(new Table<Article>.GetText(colAuthor));
      c = table.AddColumn("date", "Date", 70);
      c.AddText(new Table<Article>.GetText(colDate));

      AudioPlayerUtilWindows.AddColumn(table);

      c = table.AddColumn("subject", "Title", 200);
      c.AddTextStyle(new Table<Article>.GetTextStyle(colSubject));

      table.SetSort("subject", true);

      currentSort = "subject";
      currentSortDown = true;

      table.Localize(resources);
      // Configuration is loaded last, after localization, under the key "ArticleList".
      table.LoadConfig("ArticleList");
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

    /// <summary>
    /// The icon depends on the current thread as well as on the article itself.
    /// </summary>
    private System.Drawing.Image colStatusImage(Article article)
    {
      return Images.Get(NntpUtil.GetArticleIcon(article, true, thread));
    }

    private XTextStyle colSubject(Article article)
    {
      return NntpUtil.FormatSubject(article);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.table = new TableArticle();
      this.articleContextMenu1 = new ArticleContextMenu();
      this.articleButtonsBar = new ArticleButtonsBar();
      this.searchTextControl = new SearchTextControl();
      this.labelSearch = new Label();
      this.SuspendLayout();
      // 
      // table
      // 
      this.table.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.table.BackColor = System.Drawing.SystemColors.Control;
      this.table.CanChangeSelection = true;
      this.table.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.table.HeaderHeight = 18;
      this.table.ItemHeight = 16;
      this.table.Location = new System.Drawing.Point(8, 36);
      this.table.Name = "table";
      this.table.ScrollBarAlwaysVisible = false;
      this.table.SelectionMode = SelectionMode.MultiExtended;
      this.table.Size = new System.Drawing.Size(669, 308);
      this.table.TabIndex = 0;
      this.table.SelectionChanged += new Table<Article>.SelectionChangedHandler(this.table_SelectionChanged);
      this.table.Search += new Table<Article>.SearchHandler(this.table_Search);
      this.table.Sort += new Table<Article>.SortEventHandler(this.table_Sort);
      this.table.ClickItem += new Table<Article>.ClickItemHandler(this.table_ClickItem);
      this.table.KeyDown += new KeyEventHandler(this.table_KeyDown);
      this.table.DoubleClickItem += new Table<Article>.ClickItemHandler(this.table_DoubleClickItem);
      // 
      // articleContextMenu1
      // 
      this.articleContextMenu1.Location = new System.Drawing.Point(8, 240);
      this.articleContextMenu1.Name = "articleContextMenu1";
      this.articleContextMenu1.Size = new System.Drawing.Size(80, 20);
      this.articleContextMenu1.TabIndex = 14;
      this.articleContextMenu1.Visible = false;
      // 
      // articleButtonsBar
      // 
      this.articleButtonsBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.articleButtonsBar.BackColor = System.Drawing.SystemColors.Control;
      this.articleButtonsBar.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
      this.articleButtonsBar.Location = new System.Drawing.Point(0, 0);
      this.articleButtonsBar.Name = "articleButtonsBar";
      this.articleButtonsBar.ShowSize = true;
      this.articleButtonsBar.Size = new System.Drawing.Size(680, 36);
      this.articleButtonsBar.TabIndex = 15;
      this.articleButtonsBar.Load += new EventHandler(this.articleButtonsBar_Load);
      this.articleButtonsBar.BeforeAction += new ArticleButtonsBar.BeforeActionHandler(this.articleButtonsBar_BeforeAction);
      // 
      // searchTextControl
      // 
      this.searchTextControl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.searchTextControl.Location = new System.Drawing.Point(560, 7);
      this.searchTextControl.Name = "searchTextControl";
      this.searchTextControl.SelectionStart = 0;
      this.searchTextControl.Size = new System.Drawing.Size(115, 22);
      this.searchTextControl.TabIndex = 16;
      this.searchTextControl.SearchTextChanged += new EventHandler(this.searchTextControl_SearchTextChanged);
      // 
      // labelSearch
      // 
      this.labelSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.labelSearch.AutoSize = true;
      this.labelSearch.Location = new System.Drawing.Point(514, 12);
      this.labelSearch.Name = "labelSearch";
      this.labelSearch.Size = new System.Drawing.Size(44, 13);
      this.labelSearch.TabIndex = 17;
      this.labelSearch.Text = "Search:";
      this.labelSearch.MouseDown += new MouseEventHandler(this.labelSearch_MouseDown);
      // 
      // ArticleListPanel
      // 
      this.Controls.Add(this.labelSearch);
      this.Controls.Add(this.searchTextControl);
      this.Controls.Add(this.articleButtonsBar);
      this.Controls.Add(this.articleContextMenu1);
      this.Controls.Add(this.table);
      this.Name = "ArticleListPanel";
      this.Padding = new Padding(0, 8, 0, 0);
      this.Size = new System.Drawing.Size(680, 344);
      this.Load += new EventHandler(this.ArticleListPanel_Load);
      this.Resize += new EventHandler(this.ArticleListPanel_Resize);
      this.ResumeLayout(false);
      this.PerformLayout();
    }


    private void listBoxFiles_DoubleClick_1(object sender, EventArgs e)
    {
      cmds.OpenOrDownload();
    }

    /// <summary>
    /// A double click on the status column downloads the article; anywhere else it opens or
    /// downloads it.
    /// </summary>
    private void table_DoubleClickItem(object item, int index, string column)
    {
      if (column == "status")
      {
        cmds.DownloadArticle((Article)item);
      }
      else
      {
        cmds.OpenOrDownload((Article)item);
      }
    }

    private void table_Sort(List<Article> list, string column, bool down)
    {
      currentSort = column;
      currentSortDown = down;
      Sort();
    }

    /// <summary>
    /// Sorts table.Items in place. Named columns use their comparer and are then reversed when down
    /// is false; for example, "size" with down false runs SortSize and then Reverse. "status"
    /// passes the direction into SortState instead. Any other id, such as the audio column's, is
    /// not sorted but is still reversed when down is false.
    /// </summary>
    private void Sort()
    {
      string column = currentSort;

      if (column == null)
      {
        return;
      }

      bool down = currentSortDown;
      List<Article> list = table.Items;

      if (column == "author")  list.Sort(new Article.SortAuthor());
      if (column == "size")    list.Sort(new Article.SortSize());
      if (column == "parts")   list.Sort(new Article.SortParts());
      if (column == "date")    list.Sort(new Article.SortDate());
      if (column == "subject") Article.SortBySubject(list);
      if (column == "status")
      {
        list.Sort(new Article.SortState(down));
      }
      else if (!down)
      {
        list.Reverse();
      }
    }

    private void buttonInfo_Click(object sender, EventArgs e)
    {
      cmds.ShowDiscussion();
    }

    private void buttonSlideshow_Click(object sender, EventArgs e)
    {
      cmds.Slideshow();
    }


    private List<Article> GetArticles()
    {
      return table.GetSelectedItems();
    }


    /// <summary>
    /// A single click on the status icon also starts a download.
    /// </summary>
    private void table_ClickItem(object item, int index, string column)
    {
      if (column == "status")
      {
        cmds.DownloadArticle((Article)item);
      }
    }

    private void splitter_SplitterMoving(int delta)
    {
      if (SplitterMoving != null)
      {
        SplitterMoving(delta);
      }
    }

    /// <summary>
    /// The status event may be raised off the UI thread, so the repaint is posted to the main
    /// thread and skipped while the panel is hidden.
    /// </summary>
    private void AppEvents_StatusChanged()
    {
      ThreadUtilWindows.RunInMainThreadNoWait(this, new ThreadStart(delegate
      {
        if (this.Visible)
        {
          table.Refresh();
        }
      }));
    }

    private void table_SelectionChanged(List<Article> selectedItems)
    {
      articleButtonsBar.SelectionChanged();
      CheckSearchVisible();
    }

    private void table_KeyDown(object sender, KeyEventArgs e)
    {
      // Only Ctrl+A with no other modifier counts; marking it handled stops the table's own key
      // handling.
      if (e.KeyCode == Keys.A && e.Modifiers == Keys.Control)
      {
        e.Handled = true;
        SelectAllArticles();
      }
    }

    private void SelectAllArticles()
    {
      table.SelectAll();
      table_SelectionChanged(table.Items);
    }

    private void articleButtonsBar_BeforeAction()
    {
      table.Focus();
    }

    /// <summary>
    /// Lowercases the subject and looks for the search string as a plain substring; the search
    /// string itself is not lowercased here.
    /// </summary>
    private bool table_Search(object obj, string search)
    {
      Article a = (Article) obj;
      return a.Subject.ToLower().IndexOf(search) != -1;
    }

    /// <summary>
    /// Sizes the label to its preferred width plus 4 and places it flush left of the search box.
    /// For example, a preferred width of 40 gives a width of 44 and a Left of 560 − 44 = 516.
    /// </summary>
    private void articleButtonsBar_Load(object sender, EventArgs e)
    {
      int labelWidth = labelSearch.PreferredWidth + 4;
      labelSearch.Width = labelWidth;
      labelSearch.Left = searchTextControl.Left - labelWidth;
    }

    private void labelSearch_MouseDown(object sender, MouseEventArgs e)
    {
      searchTextControl.Focus();
    }

    /// <summary>
    /// Rebuilds the table from the filtered master list, then resets the scroll position, selection
    /// and focus in the same order as ThreadSelected.
    /// </summary>
    private void searchTextControl_SearchTextChanged(object sender, EventArgs e)
    {
      List<Article> l = FilterArticles(articles, searchTextControl.Text);

      table.SuspendLayout();

      table.Items.Clear();
      table.Items = new List<Article>(l);

      Sort();
      table.ScrollTo(0);
      table.SetNoSelection();
      table.SetNoFocus();
      table.ItemsUpdated();

      table.ResumeLayout();

      table_SelectionChanged(new List<Article>());

      table.Refresh();
    }

    /// <summary>
    /// Returns the input list itself, not a copy, when the text is empty or does not parse; the
    /// caller copies it before use. Both the query and the subjects are lowercased, so matching
    /// ignores case.
    /// </summary>
    private List<Article> FilterArticles(List<Article> articles, string searchText)
    {
      if (StringUtil.IsEmpty(searchText))
      {
        return articles;
      }

      StringSearch search = StringSearch.Parse(searchText.ToLower());
      if (search == null)
      {
        return articles;
      }
      
      List<Article> found = new List<Article>();

      foreach (Article article in articles)
      {
        if (search.Search(article.Subject.ToLower()))
        {
          found.Add(article);
        }
      }

      return found;
    }

    private void ArticleListPanel_Resize(object sender, EventArgs e)
    {
      CheckSearchVisible();
    }

    private void ArticleListPanel_Load(object sender, EventArgs e)
    {
      CheckSearchVisible();
    }

    /// <summary>
    /// Shown only if requested and the label's left edge lies right of the bar's preferred right
    /// edge. For example, with the bar at 0 and a preferred width of 500, a label at 514 is shown;
    /// after narrowing moves the right-anchored label to 480, it is hidden.
    /// </summary>
    private void CheckSearchVisible()
    {
      bool visible = searchVisible && labelSearch.Left > (articleButtonsBar.Left + articleButtonsBar.GetPreferredWidth());

      labelSearch.Visible = visible;
      searchTextControl.Visible = visible;
    }
  }
}
