/*
 * Shows the subscribed newsgroups of the chosen category in a table, and to its right either a
 * browser start page (Windows only) or a content panel for a clicked group or a whole category.
 * The constructor builds the table, toolbar and categories, then subscribes to list and category
 * change events and queues their handling onto this control's UI thread. ListUpdated is the
 * central refresh: it rebuilds the table rows from currentCategory, sorts and filters them, and
 * restores the selection by group name. openedGroup is set by OpenInternally and read by the
 * column renderers, which mark the opened row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using NntpApp.controls;
using NntpApp.nntp.bookmark;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
  public class GroupListPanel : UserControl, XTabControl.TabSelectedListener, BookmarkTab, MouseXButtonListener
  {
    private static XResource resources = new XResource("Newsgroup Tab");

    /// <summary>
    /// First item of the current table selection; null when nothing is selected or when ListUpdated
    /// no longer finds a group of that name.
    /// </summary>
    private Newsgroup     selectedGroup;
    private Newsgroup     openedGroup;     // opened in group panel
    private NewsgroupList.Category currentCategory;
    private NewsgroupList.Category categoryAll;

    private NntpApp.controls.TableNewsgroup table;
    private IContainer components;
    private ContextMenu ctxMenu;
    private MenuItem miOpenGroup;
    private MenuItem miCopyLink;
    private ContextMenu ctxMenuCategories;
    private MenuItem miManageCategories;
    private MenuItem miManageCategoriesM;
    private ZalraDorInternetPanel webBrowserPanel;
    private NewsgroupTabCategories newsgroupTabCategories;
    private SearchBoxControl searchBoxControl;
    private XToolbar toolbar;
    private Label labelTitle;
    private MenuItem miRemoveNewsgroup;
    private GroupContentSwitchPanel groupContentPanel;

    public GroupListPanel()
    {
      InitializeComponent();
      // Any failure while building is logged instead of thrown, so the panel can end up only
      // partly initialized.
      try
      {
        InitWebBrowserPanel();

        InitTable();
        // The handler may run off the UI thread, so it posts ListUpdated to this control's thread
        // without waiting.
        NewsgroupList.Subscribed.Updated += delegate() {
          ThreadUtilWindows.RunInMainThreadNoWait(this, delegate() {
            ListUpdated();
          });
        };
        InitToolbar();

        InitGroupCategories();
        AppEvents.GroupCategoriesChanged += delegate() {
          ThreadUtilWindows.RunInMainThreadNoWait(this, delegate() {
            InitGroupCategories();
          });
        };


        // Places the table directly under the categories control, which must already be sized at
        // this point.
        DoLayout();


        newsgroupTabCategories.OnCategorySelected += new NewsgroupTabCategories.CategorySelectedDlg(ChangeCategory);


        // init not visible elements
        if (webBrowserPanel != null)
        {
          // The browser panel and content panel share the area right of the search box, starting
          // at its top with a 10px bottom margin.
          webBrowserPanel.Top = searchBoxControl.Top;
          webBrowserPanel.Height = this.ClientRectangle.Height - webBrowserPanel.Top - 10;
        }
        labelTitle.Text = "";
        labelTitle.Visible = false;
        labelTitle.Top = searchBoxControl.Top;
        // The content panel starts 5px below the title label so both fit in the same column.
        groupContentPanel.Top = labelTitle.Bottom + 5;
        groupContentPanel.Height = this.ClientRectangle.Height - groupContentPanel.Top - 10;

        miOpenGroup.Text = resources["miOpenNewTab"];
        miCopyLink.Text = resources["miCopyLink"];
        miManageCategories.Text = resources["manage_newsgroups"];
        miManageCategoriesM.Text = resources["manage_newsgroups"];
        miRemoveNewsgroup.Text = resources["miRemoveNewsgroup"];

        WinUtil.InitColors(this);
      }
      catch (Exception e)
      {
        AppLog.Log("GroupListPanel", e);
      }
    }


    private void InitWebBrowserPanel()
    {
      // Null means no start page; every later use checks for null.
      webBrowserPanel = null;
      // Created only on Windows; a constructor failure also leaves the field null.
      if (!PlatformSpecific.Instance.IsWindows)
      { return; }
      try
      {
        webBrowserPanel = new ZalraDorInternetPanel();
        webBrowserPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
        webBrowserPanel.BackColor = SystemColors.Control;
        webBrowserPanel.ForeColor = Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)));
        webBrowserPanel.Location = new Point(256, 248);
        webBrowserPanel.Name = "webBrowserPanel";
        webBrowserPanel.Size = new Size(512, 240);
        webBrowserPanel.TabIndex = 9;
        this.Controls.Add(webBrowserPanel);
      }
      catch (Exception)
      { webBrowserPanel = null; }
    }


    private void InitToolbar()
    {
      // The start page button exists only on Windows, matching the browser panel.
      if (PlatformSpecific.Instance.IsWindows)
      { toolbar.AddItem(resources.TranslateAppName(resources["bStartpage"], true), Images.HelpEarth, new EventHandler(bStartpage_Click)); }

      toolbar.AddItem(resources["manage_newsgroups"], Images.ScrollAdd, new EventHandler(bCategories_Click));
      toolbar.AddItem(resources["bNewsgroupWizard"], Images.ScrollRun, new EventHandler(bNewsgroupWizard_Click));
      GraphicsUtil.InitDefaultToolbar(toolbar);
    }
    private void InitTable()
    {
      // Fixed 20px icon column that cannot be sorted, moved or widened.
      TableNewsgroup.Column col = table.AddColumn("type", "", 20);
      col.AddImage(new TableNewsgroup.GetImage(colType), 20);
      col.MaxWidth = 20;
      col.CanSort = false;
      col.CanMove = false;

      col = table.AddColumn("name", "Newsgroup", 160);
      col.CanSort = false;
      col.CanMove = false;
      col.AddTextStyle(new TableNewsgroup.GetTextStyle(colName));

      table.Localize(resources);
      // Saved table settings are loaded under the key "NewsgroupList" once both columns exist.
      table.LoadConfig("NewsgroupList");
    }

    private void InitGroupCategories()
    {
      ListUpdated();
    }

    /// <summary>
    /// A virtual category entry shows a localized label instead of a name; the opened group is
    /// drawn in dark blue.
    /// </summary>
    private XTextStyle colName(Newsgroup group)
    {
      XTextStyle style = new XTextStyle();
      style.Shorten = TextShortenAlgorithm.ShortenTop;
      if (group is CategoryNewsgroup)
      {  style.Text = resources["virtual_group"]; }
      else
      { style.Text = group.Name; }

      if (openedGroup == group)
      {  style.Color = XColor.DarkBlue; }

      return style;
    }
    private Image colType(Newsgroup group)
    {
      // The opened group's icon gets the Bullet flag OR-ed into its icon value.
      if (openedGroup == group)
      {  return Images.Get(NntpUtil.GetNewsgroupIcon(group) | XImage.Bullet); }
      else
      {  return Images.Get(NntpUtil.GetNewsgroupIcon(group)); }
    }


    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    private void InitializeComponent()
    {
      ctxMenu = new ContextMenu();
      miOpenGroup = new MenuItem();
      miCopyLink = new MenuItem();
      miManageCategoriesM = new MenuItem();
      miRemoveNewsgroup = new MenuItem();
      ctxMenuCategories = new ContextMenu();
      miManageCategories = new MenuItem();
      toolbar = new XToolbar();
      table = new NntpApp.controls.TableNewsgroup();
      newsgroupTabCategories = new NewsgroupTabCategories();
      groupContentPanel = new GroupContentSwitchPanel();
      searchBoxControl = new SearchBoxControl();
      labelTitle = new Label();
      this.SuspendLayout();
      //
      // ctxMenu
      //
      ctxMenu.MenuItems.AddRange(new MenuItem[] {
                                                  miOpenGroup,
                                                  miCopyLink,
                                                  miRemoveNewsgroup,
                                                  miManageCategoriesM});
      ctxMenu.Popup += new EventHandler(ctxMenu_Popup);
      //
      // miOpenGroup
      //
      miOpenGroup.Index = 0;
      miOpenGroup.Text = "In neuem Tab öffnen";
      miOpenGroup.Click += new EventHandler(miOpenGroup_Click);
      //
      // miCopyLink
      //
      miCopyLink.Index = 1;
      miCopyLink.Text = "Link zu Newsgroup kopieren";
      miCopyLink.Click += new EventHandler(miCopyLink_Click);
      //
      // miManageCategoriesM
      //
      miManageCategoriesM.Index = 3;
      miManageCategoriesM.Text = "Kategorien verwalten";
      miManageCategoriesM.Click += new EventHandler(miManageCategories_Click);
      //
      // miRemoveNewsgroup
      //
      miRemoveNewsgroup.Index = 2;
      miRemoveNewsgroup.Text = "Remove Newsgroup";
      miRemoveNewsgroup.Click += new EventHandler(miRemoveNewsgroup_Click);
      //
      // ctxMenuCategories
      //
      ctxMenuCategories.MenuItems.AddRange(new MenuItem[] {
                                                            miManageCategories});
      //
      // miManageCategories
      //
      miManageCategories.Index = 0;
      miManageCategories.Text = "Kategorien verwalten";
      miManageCategories.Click += new EventHandler(miManageCategories_Click);
      //
      // toolbar
      //
      toolbar.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
      toolbar.BackColor = SystemColors.Control;
      toolbar.BoundsSpacing = 2;
      toolbar.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      toolbar.ItemSpacing = 10;
      toolbar.Location = new Point(0, 0);
      toolbar.MarginBottom = 5;
      toolbar.MarginLeft = 10;
      toolbar.MarginRight = 10;
      toolbar.MarginTop = 5;
      toolbar.Name = "toolbar";
      toolbar.Size = new Size(776, 36);
      toolbar.TabIndex = 11;
      //
      // table
      //
      table.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left)));
      table.BackColor = SystemColors.Control;
      table.CanChangeSelection = true;
      table.Font = new Font("Microsoft Sans Serif", 8.25F);
      table.HeaderHeight = 18;
      table.ItemHeight = 16;
      table.Location = new Point(12, 180);
      table.Name = "table";
      table.ScrollBarAlwaysVisible = false;
      table.SelectionMode = SelectionMode.MultiExtended;
      table.ContextMenu = ctxMenu;
      table.Size = new Size(240, 324);
      table.TabIndex = 0;
      table.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.Newsgroup>.SelectionChangedHandler(table_SelectionChanged);
      table.Search += new NntpApp.controls.Table<NntpApp.nntp.Newsgroup>.SearchHandler(table_Search);
      table.ClickItem += new NntpApp.controls.Table<NntpApp.nntp.Newsgroup>.ClickItemHandler(table_ClickItem);
      table.Sort += new NntpApp.controls.Table<NntpApp.nntp.Newsgroup>.SortEventHandler(table_Sort);
      //
      // newsgroupTabCategories
      //
      newsgroupTabCategories.BackColor = SystemColors.Control;
      newsgroupTabCategories.ForeColor = Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)));
      newsgroupTabCategories.Location = new Point(12, 88);
      newsgroupTabCategories.Name = "newsgroupTabCategories";
      newsgroupTabCategories.Size = new Size(239, 183);
      newsgroupTabCategories.TabIndex = 8;
      newsgroupTabCategories.Resize += new EventHandler(newsgroupTabCategories1_Resize);
      //
      // groupContentPanel
      //
      groupContentPanel.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
      groupContentPanel.BackColor = SystemColors.Control;
      groupContentPanel.ForeColor = Color.FromArgb(((byte)(0)), ((byte)(0)), ((byte)(0)));
      groupContentPanel.Location = new Point(256, 67);
      groupContentPanel.Name = "groupContentPanel";
      groupContentPanel.Size = new Size(517, 437);
      groupContentPanel.TabIndex = 2;
      groupContentPanel.Visible = false;
      //
      // searchBoxControl
      //
      searchBoxControl.Location = new Point(12, 39);
      searchBoxControl.Name = "searchBoxControl";
      searchBoxControl.Size = new Size(240, 46);
      searchBoxControl.TabIndex = 10;
      //
      // labelTitle
      //
      labelTitle.AutoSize = true;
      labelTitle.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      labelTitle.Location = new Point(258, 48);
      labelTitle.Name = "labelTitle";
      labelTitle.Size = new Size(35, 16);
      labelTitle.TabIndex = 12;
      labelTitle.Text = "Title";
      labelTitle.UseMnemonic = false;
      //
      // GroupListPanel
      //
      this.Controls.Add(labelTitle);
      this.Controls.Add(toolbar);
      this.Controls.Add(table);
      this.Controls.Add(newsgroupTabCategories);
      this.Controls.Add(groupContentPanel);
      this.Controls.Add(searchBoxControl);
      this.Name = "GroupListPanel";
      this.Size = new Size(776, 524);
      this.Load += new EventHandler(GroupListPanel_Load);
      this.Resize += new EventHandler(GroupListPanel_Resize);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion



    /// <summary>
    /// Only the first selected item drives selectedGroup, and the event fires only when it changes:
    /// extending a selection from A to A and B keeps A and fires nothing.
    /// </summary>
    private void table_SelectionChanged(List<Newsgroup> selectedItems)
    {
      if (selectedItems.Count == 0)
      {
        selectedGroup = null;
        return;
      }
      Newsgroup group = selectedItems[0];
      
      if ((selectedGroup == null) ||
         ((selectedGroup != null) && (!selectedGroup.Equals(group))))
      {
        selectedGroup = group;
        AppEvents.FireGroupSelected(group);
      }
    }

    /// <summary>
    /// Rebuilds the rows from the current category and reselects the previously selected group when
    /// it is still present.
    /// </summary>
    private void ListUpdated()
    {
      List<Newsgroup> list;
      if (currentCategory == categoryAll)
      {
        // Taken when currentCategory is the same reference as categoryAll; any other category
        // lists only its own groups.
        list = NewsgroupList.Subscribed.GetSubscribedGroupsAssignedToCategory();
      }
      else
      { list = NewsgroupList.Subscribed.GetNewsgroupsForCategory(currentCategory); }

      // Sort orders the list in place and returns the same list.
      list = Sort(list);

      if (AppConfig.Instance.GetFilterErotic())
      { list = NntpUtil.RemoveEroticNewsgroups(list); }

      int selIndex = -1;
      if (selectedGroup != null)
      {
        // Groups are compared by Name, so a group present in the new list is reselected; if names
        // repeat, the last match wins.
        for (int i = 0; i < list.Count; i++)
        {
          Newsgroup group = list[i];
          if (group.Name == selectedGroup.Name)
          { selIndex = i; }
        }
      }
      table.Items = list;
      if (selIndex >= 0)
      { table.SetSelectedIndex(selIndex); }
      else
      { table.SetNoSelection(); }

      // The view returns to the top even when the selection was kept.
      table.ScrollTo(0);
      table.Refresh();

      // Clearing the stale group keeps GetBookmark and the context menu from acting on a group
      // that is no longer listed.
      if (selIndex == -1)
      { selectedGroup = null; }
    }

    /// <summary>
    /// A single virtual category entry shows only Open; a single real group shows Open, Copy Link
    /// and Remove; two or more items show the plural Remove; Manage is left as it is.
    /// </summary>
    private void ctxMenu_Popup(object sender, EventArgs e)
    {
      List<Newsgroup> groups = GetSelectedGroups();
      bool isFolder = (selectedGroup is CategoryNewsgroup) && (groups.Count == 1);

      bool isSingleGroup = (!isFolder) && (selectedGroup != null) && (groups.Count == 1);
      miCopyLink.Visible = isSingleGroup;
      miOpenGroup.Visible = isSingleGroup ? true : isFolder;

      miRemoveNewsgroup.Visible = (isSingleGroup || (groups.Count >= 2));
      miRemoveNewsgroup.Text = resources[groups.Count == 1 ? "miRemoveNewsgroup" : "miRemoveNewsgroups"];
    }


    private void miUnsubscribe_Click(object sender, EventArgs e)
    {
      UnsubscribeSelected();
    }
    /// <summary>
    /// Virtual category entries are skipped, so only real groups are removed from the subscription
    /// list.
    /// </summary>
    private void UnsubscribeSelected()
    {
      foreach (Newsgroup group in GetSelectedGroups())
      {
        if (group is CategoryNewsgroup) continue;
        NewsgroupList.Subscribed.Remove(group);
      }
    }

    private List<Newsgroup> GetSelectedGroups()
    { return table.GetSelectedItems(); }

    #region open internal group

    /// <summary>
    /// Hides the start page, shows the title and records openedGroup so the renderers mark it; a
    /// null group gives an empty title.
    /// </summary>
    private void OpenInternally(Newsgroup group)
    {
      if (webBrowserPanel != null)
      { webBrowserPanel.Visible = false; }
      labelTitle.Text = (group != null) ? group.Name : "";
      labelTitle.Visible = true;
      openedGroup = group;

      // Mono leaves hidden anchored controls at their old size: the panel fills to its margins here.
      groupContentPanel.Size = new Size(ClientSize.Width - groupContentPanel.Left - 3, ClientSize.Height - groupContentPanel.Top - 10);
      groupContentPanel.Visible = true;
      // The panel is made visible before it is told to open the group.
      groupContentPanel.Open(group);
    }
    #endregion

    private void bUnsubscribe(object sender, EventArgs e)
    {
      UnsubscribeSelected();
    }

    #region startpage

    /// <summary>
    /// Returns the browser panel, which is null off Windows or if its creation failed.
    /// </summary>
    public ZalraDorInternetPanel OpenStartpage()
    {
      groupContentPanel.Visible = false;
      labelTitle.Visible = false;
      if (webBrowserPanel != null)
      { webBrowserPanel.Visible = true; }
      return webBrowserPanel;
    }
    #endregion

    private Newsgroup GetSelectedNewsgroup()
    {  return table.GetSelectedItem(); }

    private void miOpenGroup_Click(object sender, EventArgs e)
    {
      Newsgroup group = GetSelectedNewsgroup();
      if (group != null)
      { AppCommandsWindows.Instance.OpenNewsgroup(group); }
    }
    private void miOpenInternally_Click(object sender, EventArgs e)
    {
      Newsgroup group = GetSelectedNewsgroup();
      if (group != null)
      { OpenInternally(group); }
    }


    /// <summary>
    /// Forwarded only while the content panel is showing.
    /// </summary>
    public void TabSelected()
    {
      if (groupContentPanel.Visible)
      { groupContentPanel.TabSelected(); }
    }

    private void miCopyLink_Click(object sender, EventArgs e)
    {
      Newsgroup group = GetSelectedNewsgroup();

      if (group != null)
      {
        AppCommandsWindows.Instance.CopyClipboardGroupLink(group.Name);
        return;
      }
    }

    /// <summary>
    /// Returns null for no selection or a virtual category entry; otherwise the link is built from
    /// the group name.
    /// </summary>
    public Bookmark GetBookmark()
    {
      if ((selectedGroup == null) || (selectedGroup is CategoryNewsgroup))
      { return null; }
      string name = selectedGroup.Name;

      Bookmark b = new Bookmark();
      b.Name = name;
      b.Link = ZalraDorLink.NewNewsgroupLink(name).ToString();
      b.TargetType = BookmarkType.Newsgroup;
      b.Newsgroup = selectedGroup;

      return b;
    }

    private void miManageCategories_Click(object sender, EventArgs e)
    {
      AppCommandsWindows.Instance.ManageGroupCategories(currentCategory);
    }

    /// <summary>
    /// Resets the selection and refreshes the list; a null category stops there and leaves the
    /// right-hand side unchanged.
    /// </summary>
    private void ChangeCategory(NewsgroupList.Category newCategory)
    {
      currentCategory = newCategory;
      selectedGroup = null;
      ListUpdated();
      table.Focus();

      if (newCategory != null)
      {
        CategoryType type = GetCategoryType(newCategory);
        // Categories with fewer than two groups, or mostly text groups, get no content panel.
        if ((type == CategoryType.Empty) || (type == CategoryType.Text))
        {
          groupContentPanel.Visible = false;
          labelTitle.Visible = false;
          return;
        }

        // automatically switch to thumb-view for image groups
        string oldView = AppConfig.Instance.GetString(newCategory.Name + ":view", "unknown");
        // Applies only when no view is stored yet for this category, so a view chosen later is
        // kept.
        if ((oldView == "unknown") && (type == CategoryType.Image))
        { AppConfig.Instance.Set(newCategory.Name + ":view", "thumbs"); }

        // The whole category opens as one virtual group.
        OpenInternally(new CategoryNewsgroup(newCategory));
      }
    }

    private enum CategoryType
    {
      Empty,
      Binary,
      Image,
      Text
    };

    /// <summary>
    /// Classifies a category by its groups' types, taking each type from the AllGroups entry when
    /// one is found and otherwise from the subscribed instance. EROTIC counts separately, an empty
    /// type or "?" counts as unknown, and every other type counts as binary.
    /// </summary>
    private CategoryType GetCategoryType(NewsgroupList.Category category)
    {
      if (category.Newsgroups.Count < 2)
      { return CategoryType.Empty; }

      int unknown = 0;
      int binaries = 0;
      int erotic = 0;

      foreach (Newsgroup group in NewsgroupList.Subscribed.GetNewsgroupsForCategory(category))
      {
        Newsgroup g = NewsgroupList.AllGroups.Find(group.Name);
        Newsgroup group2 = (g != null) ? g : group;

        if (group2.NewsgroupType == "EROTIC")
        {
          erotic++;
          continue;
        }
        if (StringUtil.IsEmpty(group2.NewsgroupType) || (group2.NewsgroupType == "?"))
        {
          unknown++;
        }
        else
        {
          binaries++;
        }
      }

      // Binary plus erotic must exceed half the category count. With four groups (one binary, two
      // erotic, one unknown), 3 > 2 and erotic >= binary, so the result is Image unless the name
      // contains "video". With two binaries and no erotic, 2 > 2 fails and the result is Text.
      if (binaries + erotic > category.Newsgroups.Count * 0.5)
      {
        if (erotic < binaries)
        { return CategoryType.Binary; }
        else if (category.Name.ToLower().IndexOf("video") != -1)
        {  return CategoryType.Binary; }   // videos contribute to erotic count

        return CategoryType.Image;
      }
      else
      { return CategoryType.Text; }
    }

    private bool table_Search(Newsgroup group, string search)
    {
      // Case-sensitive substring match on the group name.
      return group.Name.Contains(search);
    }

    private void newsgroupTabCategories1_Resize(object sender, EventArgs e)
    {
      DoLayout();
    }
    private void DoLayout()
    {
      // The table starts 4px below the categories control, matches its width and stops 14px above
      // the panel's bottom.
      table.SetBounds(table.Left,
                      newsgroupTabCategories.Bounds.Bottom + 4,
                      newsgroupTabCategories.Width, this.Height - newsgroupTabCategories.Bounds.Bottom - 14);
    }
    #region Sort

    private class SortName : DelegateComparer<Newsgroup>
    {
      public override IComparable Get(Newsgroup ng)
      {
        // Every virtual category entry gets the same empty key.
        if (ng is CategoryNewsgroup) return "";
        return ng.Name;
      }
    }

    List<Newsgroup> Sort(List<Newsgroup> newsgroups)
    {
      newsgroups.Sort(new SortName());
      return newsgroups;
    }
    private void table_Sort(List<Newsgroup> list, string column, bool down)
    {
      // Column and direction are ignored; the list is always ordered by name.
      Sort(list);
    }
    #endregion

    private void table_ClickItem(Newsgroup group, int index, string column)
    {
      OpenInternally(group);
    }

    public void OnMouseXButton(bool isX1, bool isX2)
    {
      // X1 goes back and X2 goes forward, only while the start page is visible and the main window
      // has focus.
      if ((webBrowserPanel != null) && webBrowserPanel.Visible && (ZalraDor.Instance != null) && ZalraDor.Instance.ContainsFocus)
      {
        if (isX1) { webBrowserPanel.CmdBack(this, null); return; }
        else if (isX2) { webBrowserPanel.CmdForward(this, null); return; }
      }
    }

    private void bStartpage_Click(object sender, EventArgs e)
    {
      OpenStartpage();
    }

    private void bCategories_Click(object sender, EventArgs e)
    {
      AppCommandsWindows.Instance.ManageGroupCategories(currentCategory);
    }

    private void bNewsgroupWizard_Click(object sender, EventArgs e)
    {
      AppCommandsWindows.Instance.OpenNewsgroupWizard();
    }

    private void GroupListPanel_Load(object sender, EventArgs e)
    {
      // Gives the start page focus when the panel first loads.
      if (webBrowserPanel != null)
      { webBrowserPanel.Focus(); }
    }

    private void GroupListPanel_Resize(object sender, EventArgs e)
    {
      DoLayout();
    }

    private void miRemoveNewsgroup_Click(object sender, EventArgs e)
    {
      // Passes every selected item to Remove, including virtual category entries.
      foreach (Newsgroup group in GetSelectedGroups())
      {
        NewsgroupList.Subscribed.Remove(group);
      }
    }
  }
}
