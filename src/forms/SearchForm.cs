/*
 * A search tab with two pages, each holding one SearchPanel: one page for file and file group
 * search and one for image search. The constructor only builds and localizes the controls, and
 * Init must follow once the tab is attached. After that, TabSelected and page changes tell the
 * visible panel that it is selected. OpenSearch picks the page from the link before handing the
 * query to that page's panel, and GetBookmark asks the visible panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.bookmark;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
  /// <summary>
  /// The search tab. It hosts the file and file group search and the image search, one per page.
  /// </summary>
  public class SearchForm : UserControl, XTabControl.TabSelectedListener, BookmarkTab
  {
    private static XResource resources = new XResource("Search");

    public SearchForm()
    {
      InitializeComponent();
      tabFiles.Text = resources["tabFiles"];
      tabImages.Text = resources["tabImages"];
      WinUtil.InitColors(this);
      WinUtil.InitColors(tabFiles);
      WinUtil.InitColors(tabImages);
    }

    /// <summary>
    /// Called once the tab is attached, because the panels set the tab title through their parent.
    /// </summary>
    public void Init()
    {
      foreach (SearchPanel panel in new SearchPanel[] { textSearch, imageSearch })
      {
        // Each panel must have a direct child control named textBoxSearch, because the indexer
        // below returns null when no control has that name.
        panel.Init(this);
        // The panel's close command closes this whole search tab, not just its page.
        panel.SetCloseCommand(delegate { ZalraDor.Instance.CloseTab(this); });
        // Enter in the page's search box searches, as its button does, but not with an empty box.
        panel.Controls["textBoxSearch"].KeyDown += delegate(object sender, KeyEventArgs e)
        {
          if (e.KeyCode == Keys.Enter && StringUtil.IsNotEmpty(panel.GetSearchText()))
          {
            // Marking the key handled and suppressed keeps Enter from also being processed by the
            // box after the search starts.
            e.Handled = e.SuppressKeyPress = true;
            panel.CmdStartSearch();
          }
        };
      }
      // Later page changes reach CmdSelected through SelectedIndexChanged, but the first page is
      // already selected, so it is told once here.
      GetCurrentPanel().CmdSelected();
    }

    /// <summary>
    /// Opens a search link on its page; with startQuery the search runs at once.
    /// </summary>
    public void OpenSearch(ZalraDorLink link, bool startQuery)
    {
      if (link.IsSearchImage)
      {
        // Setting SelectedTab raises SelectedIndexChanged when the page actually changes, so the
        // panel gets CmdSelected before the search is opened in it.
        tabControl.SelectedTab = tabImages;
        imageSearch.OpenSearchImage(link.SearchText, startQuery);
      }
      else
      {
        tabControl.SelectedTab = tabFiles;
        if (link.IsSearchThread)
          textSearch.OpenSearchThread(link.SearchText, link.SearchCategory, startQuery);
        else
          textSearch.OpenSearchFile(link.SearchText, link.SearchCategory, startQuery);
      }
    }

    /// <summary>
    /// Gives the search label and button of a page their texts and lines them up with the box.
    /// </summary>
    public static void AlignAndLocalizeControls(Label label, ComboBox comboBox, Button button)
    {
      WinUtil.Translate(resources, label, button);
      label.TextAlign = ContentAlignment.MiddleLeft;
      // The label and button follow the combo box. With a box at top 10 and height 21, the label
      // gets top 10 and height 21, and the button gets top 9 and height 23, one pixel past each
      // edge of the box.
      label.Top = comboBox.Top;
      label.Height = comboBox.Height;
      button.Top = comboBox.Top - 1;
      button.Height = comboBox.Height + 2;
    }

    private SearchPanel GetCurrentPanel()
    {
      // Any page other than the image page counts as the file page.
      return tabControl.SelectedTab == tabImages ? (SearchPanel)imageSearch : textSearch;
    }

    public void TabSelected()
    {
      GetCurrentPanel().CmdSelected();
    }

    public Bookmark GetBookmark()
    {
      // The visible panel must implement BookmarkTab; otherwise this cast throws.
      return ((BookmarkTab)GetCurrentPanel()).GetBookmark();
    }

    private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
      GetCurrentPanel().CmdSelected();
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
      this.tabControl = new NntpApp.controls.SmallTabControl();
      this.tabFiles = new System.Windows.Forms.TabPage();
      this.textSearch = new NntpApp.nntp.server.ZalraDorSearchForm();
      this.tabImages = new System.Windows.Forms.TabPage();
      this.imageSearch = new NntpApp.nntp.server.ZalraDorImageSearchForm();
      this.tabControl.SuspendLayout();
      this.tabFiles.SuspendLayout();
      this.tabImages.SuspendLayout();
      this.SuspendLayout();
      // 
      // tabControl
      // 
      this.tabControl.Controls.Add(this.tabFiles);
      this.tabControl.Controls.Add(this.tabImages);
      this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl.Location = new System.Drawing.Point(0, 0);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new System.Drawing.Size(800, 500);
      this.tabControl.TabIndex = 0;
      this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
      // 
      // tabFiles
      // 
      this.tabFiles.Controls.Add(this.textSearch);
      this.tabFiles.Location = new System.Drawing.Point(4, 22);
      this.tabFiles.Name = "tabFiles";
      this.tabFiles.Size = new System.Drawing.Size(792, 474);
      this.tabFiles.TabIndex = 0;
      this.tabFiles.Text = "Files";
      // 
      // textSearch
      // 
      this.textSearch.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textSearch.Location = new System.Drawing.Point(0, 0);
      this.textSearch.Name = "textSearch";
      this.textSearch.Size = new System.Drawing.Size(792, 474);
      this.textSearch.TabIndex = 0;
      // 
      // tabImages
      // 
      this.tabImages.Controls.Add(this.imageSearch);
      this.tabImages.Location = new System.Drawing.Point(4, 22);
      this.tabImages.Name = "tabImages";
      this.tabImages.Size = new System.Drawing.Size(792, 474);
      this.tabImages.TabIndex = 1;
      this.tabImages.Text = "Images";
      // 
      // imageSearch
      // 
      this.imageSearch.Dock = System.Windows.Forms.DockStyle.Fill;
      this.imageSearch.Location = new System.Drawing.Point(0, 0);
      this.imageSearch.Name = "imageSearch";
      this.imageSearch.Size = new System.Drawing.Size(792, 474);
      this.imageSearch.TabIndex = 0;
      // 
      // SearchForm
      // 
      this.Controls.Add(this.tabControl);
      this.Name = "SearchForm";
      this.Size = new System.Drawing.Size(800, 500);
      this.tabControl.ResumeLayout(false);
      this.tabFiles.ResumeLayout(false);
      this.tabImages.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    #region Designer Elements
    private IContainer components = null;
    private SmallTabControl tabControl;
    private TabPage tabFiles;
    private ZalraDorSearchForm textSearch;
    private TabPage tabImages;
    private ZalraDorImageSearchForm imageSearch;
    #endregion
  }
}
