/*
 * Runs the first step of an upload wizard, where the user gives a link and a title for an Upload.
 * Edits in the two text boxes are written straight into the Upload's Title and Links, and each
 * edit re-checks whether the parent may move to the next step. A background thread fetches the
 * websites that uploads are allowed from, retrying on failure, and caches the list in a static
 * field that every instance shares. The list is then shown on the UI thread, and a matching link
 * on the clipboard may fill in the link box. A title query runs in the background from the first
 * link, and any new query or title edit cancels the pending one. The text handlers use the Upload
 * set by Init.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.chat;

namespace NntpApp.nntp.upload
{
  public class NewUploadPanel1 : NewUploadPanel
  {
    private Upload upload;
    private UploadQueryTitle queryTitle;
    /// <summary>
    /// Shared by all instances: the loader thread writes it, and LoadWebsiteList and Verify read
    /// it. It stays null until a fetch succeeds.
    /// </summary>
    private static volatile List<UploadWebsite> websiteList;
    #region Designer
    private System.ComponentModel.IContainer components = null;


    private System.Windows.Forms.TextBox textBoxLink;
    private System.Windows.Forms.TextBox textBoxTitle;
    private System.Windows.Forms.Label labelLink;
    private System.Windows.Forms.Label labelTitle;
    private NntpApp.controls.TableUploadWebsite tableUploadWebsite;
    private System.Windows.Forms.Label labelWebsites;
    private System.Windows.Forms.LinkLabel linkLabelSuggest;
    private System.Windows.Forms.Button buttonQuery;
    private System.Windows.Forms.Button buttonEditLinks;

    #endregion

    public NewUploadPanel1()
    {
      InitializeComponent();

      this.InitTableWebsites();

      this.labelTitle.Text = resources["label_title"];
      this.labelLink.Text = resources["label_link"];
      this.labelWebsites.Text = resources["label_websites"];
      this.linkLabelSuggest.Text = resources["label_suggest"];
      this.linkLabelSuggest.LinkArea = new LinkArea(0, this.linkLabelSuggest.Text.Length);
      this.buttonQuery.Text = resources["query"];

      // Stops a pending title query when the panel is disposed.
      this.Disposed += (a, b) => this.CancelQueryTitle();
    }

    /// <summary>
    /// Turns null Links into an empty array and an empty Title into "", so that later code can read
    /// Length and Title without null checks. Setting textBoxTitle.Text fires
    /// textBoxTitle_TextChanged, which writes the trimmed text back into upload.Title.
    /// </summary>
    public override void Init(Upload upload)
    {
      this.upload = upload;
      if (upload.Links == null)
        upload.Links = new string[0];

      if (StringUtil.IsNotEmpty(upload.Title))
        this.textBoxTitle.Text = upload.Title;
      else
        upload.Title = "";

      SetLinks(upload.Links);
    }

    /// <summary>
    /// Zero or one link leaves the box editable. Two or more are joined, e.g. {"a","b"} becomes "a,
    /// b", and the box is made read-only, because an edit would collapse them into one link.
    /// </summary>
    private void SetLinks(string[] links)
    {
      if (links == null)
        links = new string[0];

      if (links == null || links.Length == 0)
      {
        this.textBoxLink.Text = "";
        this.textBoxLink.ReadOnly = false;
      }
      else if (links.Length == 1)
      {
        this.textBoxLink.Text = links[0];
        this.textBoxLink.ReadOnly = false;
      }
      else
      {
        this.textBoxLink.Text = ListUtil.Join(links, ", ");
        this.textBoxLink.ReadOnly = true;
      }

      // Must come after the Text assignment: setting Text fires textBoxLink_TextChanged, which
      // stores the joined text as a single link, and this line puts the real array back.
      if (this.upload != null)
        this.upload.Links = links;
    }

    private void InitTableWebsites()
    {
      var col = this.tableUploadWebsite.AddColumn("category", resources["category"], 100);
      col.AddText(w => { return w.CategoryLocalized; });

      col = this.tableUploadWebsite.AddColumn("link", resources["link"], 200);
      col.AddText(w => { return w.Link; });

      this.tableUploadWebsite.CaptureFocus = false;
    }

    /// <summary>
    /// Next needs both a valid title and a valid link, but Query needs only a valid link.
    /// </summary>
    public override void CheckNextButtonEnabled()
    {
      if (this.Parent != null)
        this.Parent.SetNextButtonEnabled(IsValidTitle() && IsValidLink());

      this.buttonQuery.Enabled = IsValidLink();
    }

    private bool IsValidTitle()
    {
      return StringUtil.IsNotEmpty(this.upload.Title);
    }

    /// <summary>
    /// An empty Links array is invalid, and one bad entry makes the whole set invalid.
    /// </summary>
    private bool IsValidLink()
    {
      var links = this.upload.Links;
      if (links.Length == 0)
        return false;

      foreach (var link in links)
        if (!UploadUtil.IsValidUploadLink(link))
          return false;
      
      return true;
    }

    private void textBoxTitle_TextChanged(object sender, EventArgs e)
    {
      // A typed title replaces any title still being queried. The query callback clears queryTitle
      // before it writes the box, so its own write does not cancel anything here.
      CancelQueryTitle();

      this.upload.Title = this.textBoxTitle.Text.Trim();
      CheckNextButtonEnabled();

      if (UploadUtil.IsValidUploadLink(this.upload.Title))
      {
        // Title is actually a link
        if (this.upload.Links.Length == 0)
        {
          // There was no link set already, so set title as link
          var link = this.upload.Title;
          // Clearing the box fires this handler again with an empty title, which re-checks the
          // Next button.
          this.upload.Title = "";
          this.textBoxTitle.Text = "";
          SetLinks(new string[] { link });
        }
      }
    }

    private void textBoxLink_TextChanged(object sender, EventArgs e)
    {
      if (this.textBoxLink.Text.StartsWith("http://http://"))
      {
        this.textBoxLink.Text = this.textBoxLink.Text.Substring("http://".Length);
        this.textBoxLink.Select(this.textBoxLink.Text.Length, 0);
      }

      var link = this.textBoxLink.Text.Trim();
      // Always stores at most one link, so a multi-link set from SetLinks survives only while the
      // box is read-only.
      this.upload.Links = StringUtil.IsNotEmpty(link) ? new string[] { link } : new string[0];
      CheckNextButtonEnabled();
    }

    public override void PanelActivated()
    {
      this.textBoxLink.Focus();
    }

    private void labelTitle_Click(object sender, EventArgs e)
    {
      this.textBoxTitle.Focus();
    }

    private void labelLink_Click(object sender, EventArgs e)
    {
      this.textBoxLink.Focus();
    }

    /// <summary>
    /// Lays out the panel after the labels have been sized. The text boxes start 4 pixels right of
    /// the wider label, and the title box stops 2 pixels before Query. The link box reaches the
    /// table's right edge, or stops before the edit button, which only admins see.
    /// </summary>
    private void NewUploadPanel1_Load(object sender, EventArgs e)
    {
      using (var g = this.CreateGraphics())
      {
        WinUtil.FixLayout(g, new object[] { this.labelTitle });
        WinUtil.FixLayout(g, new object[] { this.labelLink });
        WinUtil.FixButtons(g, new Button[] { this.buttonQuery });

        var left = Math.Max(this.labelTitle.Right, this.labelLink.Right) + 4;
        var width = this.tableUploadWebsite.Right - left;

        this.textBoxTitle.Left = left;
        this.textBoxTitle.Width = this.buttonQuery.Left - 2 - this.textBoxTitle.Left;
        this.textBoxLink.Left = left;
        this.textBoxLink.Width = width;
        if (Program.IsFreezoneAdmin)
        {
          this.buttonEditLinks.Visible = true;
          this.textBoxLink.Width = this.buttonEditLinks.Left - 2 - this.textBoxLink.Left;
        }
      }

      LoadWebsiteList();
    }

    /// <summary>
    /// Checks if user has entered a valid link for upload in clipboard, and load it.
    /// </summary>
    /// <param name="list">List of links that user can select, so we only read the clipboard if it matches those, otherwise it makes no sense</param>
    private void CheckLinkFromClipboard(List<UploadWebsite> list)
    {
      try
      {
        if (this.upload != null && this.upload.Links.Length >= 1 && UploadUtil.IsValidUploadLink(this.upload.Links[0]))
          return;  // Link is already set, stop here

        // Not very nice, because of side effects. But it works
        var text = Clipboard.GetText();
        if (StringUtil.IsEmpty(text) || !UploadUtil.IsValidUploadLink(text))
          return;

        if (list != null && !UploadUtil.DoesLinkMatchWebsites(text, list))
          return;   // Make not sense to copy and load a link that cannot be uploaded

        // Fills upload.Links through the link box's TextChanged handler. The title box text is not
        // changed, and the clipboard is cleared so the same link is not picked up again.
        this.textBoxLink.Text = text;
        this.upload.Title = text;
        Clipboard.Clear();
      }
      catch (Exception ex)
      {
        AppLog.Log(ex);
      }
    }

    private void LoadWebsiteList()
    {
      // A cached list is shown at once, but a fresh fetch is still started.
      if (websiteList != null)
        ShowWebsiteList(websiteList); // Use a list that is cached in static variable from another panel instance

      ThreadUtil.StartThread("LoadWebsiteList", delegate()
      {
        // Pretty hacky: retry loading the list multiple times due to server network problems
        for (var i = 0; i < 5; i++)
        {
          if (this.IsDisposed)
            return;

          try
          {
            using (RpcClient client=new RpcClient(RpcClient.ServerType.CACHE))
            {
              websiteList = UploadRPC.GetUploadWebsites(client);
            }
          }
          catch
          {
            System.Threading.Thread.Sleep(1000);
            continue;
          }

          break;
        }

        if (!this.IsDisposed)
          ThreadUtilWindows.RunInMainThreadNoWait(this, () =>
          {
            ShowWebsiteList(websiteList);
          });
      });
    }

    private void ShowWebsiteList(List<UploadWebsite> list)
    {
      if (list != null)
      {
        // The table and the clipboard check both use the language-filtered list.
        list = UploadWebsite.FilterLanguage(list);

        this.tableUploadWebsite.Items = list;
        this.tableUploadWebsite.Refresh();
        this.CheckLinkFromClipboard(list);
      }
    }

    private void tableUploadWebsite_Sort(List<UploadWebsite> list, string column, bool down)
    {
      // Any other column sorts by Link. Sorting is ascending and is reversed when down is false.
      if (column == "name")
        list.Sort((UploadWebsite a, UploadWebsite b) => { return (a.Name.CompareTo(b.Name)); });
      else if (column == "category")
        list.Sort((UploadWebsite a, UploadWebsite b) => { return (a.CategoryLocalized.CompareTo(b.CategoryLocalized)); });
      else
        list.Sort((UploadWebsite a, UploadWebsite b) => { return (a.Link.CompareTo(b.Link)); });

      if (!down)
        list.Reverse();
    }

    private void tableUploadWebsite_DoubleClickItem(UploadWebsite item, int index, string column)
    {
      WinUtil.OpenURL(item.Link);
    }

    public override bool Verify()
    {
      // For non-admins, every link must match the cached website list. The nickname check runs for
      // everyone afterwards.
      if (!Program.IsFreezoneAdmin)
      {
        foreach (var link in this.upload.Links)
        {
          // Freezone admin can upload what he wants
          if (!UploadUtil.DoesLinkMatchWebsites(link, NewUploadPanel1.websiteList))
          {
            MessageBox.Show(this, resources["msg_website"], ParentForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
          }
        }
      }

      if (!ChatUtilWindows.CheckNicknameSet(this.ParentForm))
        return false;
      
      return true;
    }

    private void linkLabelSuggest_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      ShowSuggestForm();
    }

    private void ShowSuggestForm()
    {
      using (var form = new UploadSuggestionForm())
      {
        form.ShowDialog(this);
      }
    }

    private void buttonQuery_Click(object sender, EventArgs e)
    {
      if (this.upload.Links.Length >= 1)
        StartQueryTitle(this.upload.Links[0]);
    }

    /// <summary>
    /// Invalid links are ignored. Any earlier query is cancelled, and Query stays disabled with the
    /// panel busy until the callback restores them.
    /// </summary>
    private void StartQueryTitle(string link)
    {
      if (!UploadUtil.IsValidUploadLink(link))
        return;

      CancelQueryTitle();

      this.queryTitle = new UploadQueryTitle(link, delegate(string title)
      {
        queryTitle = null;

        if (!this.IsDisposed)
        {
          // A null result clears the title box. The UI update waits on the main thread, and
          // writing the box fires textBoxTitle_TextChanged, which updates upload.Title.
          if (title == null)
            title = "";

          ThreadUtilWindows.RunInMainThreadWait(this, () =>
          {
            WinUtil.SetBusy(this, false);
            this.textBoxTitle.Text = title;
            this.textBoxTitle.Select(0, 0);
            this.buttonQuery.Enabled = true;
          });
        }
      });

      this.buttonQuery.Enabled = false;
      WinUtil.SetBusy(this, true);
      this.queryTitle.Start();
    }

    /// <summary>
    /// The UI reset is skipped when the panel is disposed, because this also runs from the Disposed
    /// event.
    /// </summary>
    private void CancelQueryTitle()
    {
      if (this.queryTitle != null)
      {
        this.queryTitle.Cancel();
        this.queryTitle = null;

        if (!this.IsDisposed)
        {
          WinUtil.SetBusy(this, false);
          this.buttonQuery.Enabled = true;
        }
      }
    }

    private void buttonEditLinks_Click(object sender, EventArgs e)
    {
      // The editor is placed over the link box and spans it and the edit button. A null Links
      // after closing leaves the current links unchanged.
      using (var form=new UploadEditLinksForm(this.upload.Links))
      {
        var point = this.PointToScreen(new Point(this.textBoxLink.Left, this.textBoxLink.Top - 3));
        form.Location = point;
        form.Width = this.buttonEditLinks.Right - this.textBoxLink.Left;
        form.ShowDialog(this);

        if (form.Links != null)
          SetLinks(form.Links);
      }
    }

    #region Windows Form Designer generated code
    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Designer cleanup of the components container, followed by the base disposal.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion

    private void InitializeComponent()
    {
      this.textBoxLink = new System.Windows.Forms.TextBox();
      this.textBoxTitle = new System.Windows.Forms.TextBox();
      this.labelLink = new System.Windows.Forms.Label();
      this.labelTitle = new System.Windows.Forms.Label();
      this.labelWebsites = new System.Windows.Forms.Label();
      this.tableUploadWebsite = new NntpApp.controls.TableUploadWebsite();
      this.linkLabelSuggest = new System.Windows.Forms.LinkLabel();
      this.buttonQuery = new System.Windows.Forms.Button();
      this.buttonEditLinks = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // textBoxLink
      // 
      this.textBoxLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)); 
      this.textBoxLink.Location = new System.Drawing.Point(46, 20);
      this.textBoxLink.Name = "textBoxLink";
      this.textBoxLink.Size = new System.Drawing.Size(383, 20);
      this.textBoxLink.TabIndex = 1;
      this.textBoxLink.Text = "http://";
      this.textBoxLink.TextChanged += new System.EventHandler(this.textBoxLink_TextChanged);
      // 
      // textBoxTitle
      // 
      this.textBoxTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)); 
      this.textBoxTitle.Location = new System.Drawing.Point(50, 63);
      this.textBoxTitle.Name = "textBoxTitle";
      this.textBoxTitle.Size = new System.Drawing.Size(313, 20);
      this.textBoxTitle.TabIndex = 2;
      this.textBoxTitle.TextChanged += new System.EventHandler(this.textBoxTitle_TextChanged);
      // 
      // labelLink
      // 
      this.labelLink.AutoSize = true;
      this.labelLink.Location = new System.Drawing.Point(12, 24);
      this.labelLink.Name = "labelLink";
      this.labelLink.Size = new System.Drawing.Size(30, 13);
      this.labelLink.TabIndex = 8;
      this.labelLink.Text = "Link:";
      this.labelLink.Click += new System.EventHandler(this.labelLink_Click);
      // 
      // labelTitle
      // 
      this.labelTitle.AutoSize = true;
      this.labelTitle.Location = new System.Drawing.Point(12, 67);
      this.labelTitle.Name = "labelTitle";
      this.labelTitle.Size = new System.Drawing.Size(30, 13);
      this.labelTitle.TabIndex = 7;
      this.labelTitle.Text = "Title:";
      this.labelTitle.Click += new System.EventHandler(this.labelTitle_Click);
      // 
      // labelWebsites
      // 
      this.labelWebsites.AutoSize = true;
      this.labelWebsites.Location = new System.Drawing.Point(12, 118);
      this.labelWebsites.Name = "labelWebsites";
      this.labelWebsites.Size = new System.Drawing.Size(54, 13);
      this.labelWebsites.TabIndex = 12;
      this.labelWebsites.Text = "Websites:";
      // 
      // tableUploadWebsite
      // 
      this.tableUploadWebsite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)); 
      this.tableUploadWebsite.BackColor = System.Drawing.SystemColors.Control;
      this.tableUploadWebsite.CanChangeSelection = true;
      this.tableUploadWebsite.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.tableUploadWebsite.HeaderHeight = 18;
      this.tableUploadWebsite.ItemHeight = 16;
      this.tableUploadWebsite.Location = new System.Drawing.Point(15, 138);
      this.tableUploadWebsite.Name = "tableUploadWebsite";
      this.tableUploadWebsite.ScrollBarAlwaysVisible = false;
      this.tableUploadWebsite.SelectionMode = System.Windows.Forms.SelectionMode.One;
      this.tableUploadWebsite.Size = new System.Drawing.Size(414, 150);
      this.tableUploadWebsite.TabIndex = 11;
      this.tableUploadWebsite.Sort += new NntpApp.controls.Table<NntpApp.nntp.upload.UploadWebsite>.SortEventHandler(this.tableUploadWebsite_Sort);
      this.tableUploadWebsite.DoubleClickItem += new NntpApp.controls.Table<NntpApp.nntp.upload.UploadWebsite>.ClickItemHandler(this.tableUploadWebsite_DoubleClickItem);
      // 
      // linkLabelSuggest
      // 
      this.linkLabelSuggest.AutoSize = true;
      this.linkLabelSuggest.LinkColor = System.Drawing.Color.DarkBlue;
      this.linkLabelSuggest.Location = new System.Drawing.Point(12, 295);
      this.linkLabelSuggest.Name = "linkLabelSuggest";
      this.linkLabelSuggest.Size = new System.Drawing.Size(108, 13);
      this.linkLabelSuggest.TabIndex = 13;
      this.linkLabelSuggest.TabStop = true;
      this.linkLabelSuggest.Text = "Suggest new website";
      this.linkLabelSuggest.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelSuggest_LinkClicked);
      // 
      // buttonQuery
      // 
      this.buttonQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonQuery.Location = new System.Drawing.Point(369, 61);
      this.buttonQuery.Name = "buttonQuery";
      this.buttonQuery.Size = new System.Drawing.Size(60, 23);
      this.buttonQuery.TabIndex = 3;
      this.buttonQuery.Text = "Query";
      this.buttonQuery.UseVisualStyleBackColor = true;
      this.buttonQuery.Click += new System.EventHandler(this.buttonQuery_Click);
      // 
      // buttonEditLinks
      // 
      this.buttonEditLinks.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonEditLinks.Location = new System.Drawing.Point(397, 19);
      this.buttonEditLinks.Name = "buttonEditLinks";
      this.buttonEditLinks.Size = new System.Drawing.Size(32, 23);
      this.buttonEditLinks.TabIndex = 14;
      this.buttonEditLinks.Text = "...";
      this.buttonEditLinks.UseVisualStyleBackColor = true;
      this.buttonEditLinks.Visible = false;
      this.buttonEditLinks.Click += new System.EventHandler(this.buttonEditLinks_Click);
      // 
      // NewUploadPanel1
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.buttonEditLinks);
      this.Controls.Add(this.buttonQuery);
      this.Controls.Add(this.linkLabelSuggest);
      this.Controls.Add(this.tableUploadWebsite);
      this.Controls.Add(this.labelWebsites);
      this.Controls.Add(this.textBoxLink);
      this.Controls.Add(this.textBoxTitle);
      this.Controls.Add(this.labelLink);
      this.Controls.Add(this.labelTitle);
      this.Name = "NewUploadPanel1";
      this.Size = new System.Drawing.Size(444, 377);
      this.Load += new System.EventHandler(this.NewUploadPanel1_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
