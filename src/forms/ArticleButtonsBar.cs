/*
 * Windows Forms strip of article buttons with an info label to their right. Each button click
 * first raises BeforeAction, then calls the matching method on the assigned ArticleCommands.
 * SelectionChanged reads the selected and all articles from that same ArticleCommands, writes
 * count and size text to the label, and enables buttons according to the article kinds found. The
 * label's left edge follows the toolbar's preferred width, set on load and whenever a button's
 * visibility changes. Until ArticleCommands is assigned, clicks and refreshes go to a default
 * instance created with the control.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.verify;
using NntpApp.util;

#endregion

#pragma warning disable 108,114

namespace NntpApp.forms
{
  public class ArticleButtonsBar : UserControl
  {
    #region constants

    private static readonly XResource resources = new XResource("Article Toolbar");

    #endregion

    public delegate void BeforeActionHandler();

    private XToolbarItem bDiscussion;
    private XToolbarItem bDownload;
    private XToolbarItem bDownloadWizard;
    private XToolbarItem bMp3Preview;
    private XToolbarItem bSelectAll;
    private XToolbarItem bSelectSeries;
    private XToolbarItem bSlideshow;

    /// <summary>
    /// When true and at most one article is selected, the label shows the count and total size of
    /// all articles instead of staying empty.
    /// </summary>
    public bool ShowAllFilesInfo = false;

    private Label labelInfo;
    private XToolbar toolbar;
    private BeforeActionHandler myBeforeActionHandler;

    /// <summary>
    /// Only affects the text for two or more selected articles; when false the size part is left
    /// out.
    /// </summary>
    private bool showSize = true;

    public bool ShowSize
    {
      set { showSize = value; }
      get { return showSize; }
    }

    #region ArticleCommands

    /// <summary>
    /// The property is write-only, so the host can replace this default instance but can't read it
    /// back.
    /// </summary>
    private ArticleCommands cmds = new ArticleCommands();

    public ArticleCommands ArticleCommands
    {
      set { cmds = value; }
    }

    #endregion

    private IContainer components;

    public bool DiscussionVisible
    {
      set { _setVisible(bDiscussion, value); }
    }

    public bool DownloadWizardVisible
    {
      set { _setVisible(bDownloadWizard, value); }
    }

    #region public API

    public ArticleButtonsBar()
    {
      InitializeComponent();
      InitToolbar();
      WinUtil.InitColors(this);
    }

    /// <summary>
    /// Buttons are added in this order. Each BeginGroup marks the button that starts a new group.
    /// </summary>
    private void InitToolbar()
    {
      bDiscussion = toolbar.AddItem(resources["bDiscussion"], Images.QuestionAnswer, buttonDiscussion_Click);
      bSlideshow = toolbar.AddItem(resources["bSlideshow"], Images.ImageSlideshow, buttonSlideshow_Click);
      bMp3Preview = toolbar.AddItem(resources["bMp3Preview"], Images.MediaPlay, buttonMp3Preview_Click);
      bSelectSeries = toolbar.AddItem(resources["bSelectSeries"], Images.SelectSeries, buttonSelectSeries_Click);
      bSelectSeries.BeginGroup = true;
      bSelectAll = toolbar.AddItem(resources["bSelectAll"], Images.SelectAll, buttonSelectAll_Click);
      bDownloadWizard = toolbar.AddItem(resources["bDownloadWizard"], Images.DownloadWizard,
       buttonDownloadWizard_Click);
      // Hidden until DownloadWizardVisible or SetDownloadWizardVisible turns it on; _setVisible
      // then moves the group start between the wizard and Download.
      bDownloadWizard.Visible = false;
      bDownloadWizard.BeginGroup = true;
      bDownload = toolbar.AddItem(resources["bDownload"], Images.Download, buttonDownload_Click);
      GraphicsUtil.InitDefaultToolbar(toolbar);
    }

    /// <summary>
    /// Handlers are added and removed while holding a lock on this control.
    /// </summary>
    public event BeforeActionHandler BeforeAction
    {
      add
      {
        lock (this) myBeforeActionHandler += value;
      }
      remove
      {
        lock (this) myBeforeActionHandler -= value;
      }
    }

    #endregion

    #region private

    #region Dispose

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Designer

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      labelInfo = new Label();
      toolbar = new XToolbar();
      SuspendLayout();
      labelInfo.Anchor = (AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
      labelInfo.ImeMode = ImeMode.NoControl;
      labelInfo.Location = new Point(716, 7);
      labelInfo.Name = "labelInfo";
      labelInfo.Size = new Size(500, 24);
      labelInfo.TabIndex = 20;
      labelInfo.TextAlign = ContentAlignment.MiddleLeft;
      toolbar.BackColor = SystemColors.Control;
      toolbar.BoundsSpacing = 2;
      toolbar.Dock = DockStyle.Fill;
      toolbar.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
      toolbar.ItemSpacing = 10;
      toolbar.Location = new Point(0, 0);
      toolbar.MarginBottom = 5;
      toolbar.MarginLeft = 10;
      toolbar.MarginRight = 10;
      toolbar.MarginTop = 5;
      toolbar.Name = "toolbar";
      toolbar.Size = new Size(800, 36);
      toolbar.TabIndex = 21;
      // Control Controls
      Controls.Add(labelInfo);
      Controls.Add(toolbar);
      Name = "ArticleButtonsBar";
      Size = new Size(800, 36);
      Load += ArticleButtonsBar_Load;
      ResumeLayout(false);
    }

    #endregion

    #region button_Click

    /// <summary>
    /// Every click handler calls CallBeforeAction before it runs its command.
    /// </summary>
    private void buttonDiscussion_Click(object sender, EventArgs e)
    {
      CallBeforeAction();
      cmds.ShowDiscussion();
    }

    private void buttonSlideshow_Click(object sender, EventArgs e)
    {
      CallBeforeAction();
      cmds.Slideshow();
    }

    private void buttonSelectSeries_Click(object sender, EventArgs e)
    {
      CallBeforeAction();
      cmds.SelectSeries();
    }

    private void buttonSelectAll_Click(object sender, EventArgs e)
    {
      CallBeforeAction();
      cmds.SelectAll();
      // Select all changes the selection, so the label and button states are refreshed at once.
      SelectionChanged();
    }

    private void buttonDownload_Click(object sender, EventArgs e)
    {
      CallBeforeAction();
      cmds.DownloadArticlesAskIncompletes();
    }

    private void buttonMp3Preview_Click(object sender, EventArgs e)
    {
      CallBeforeAction();

      // If the command's MP3 preview isn't enabled, the thread's filegroup is previewed instead,
      // but only when it exists and its id is positive.
      if (cmds.IsMp3PreviewEnabled())
      {
        cmds.MP3Preview();
      }
      else
      {
        // in case previewing in-progress attachments that are not downloaded yet

        Filegroup filegroup = cmds.GetThread();

        if (filegroup != null && filegroup.FilegroupID > 0)
        {
          // A filegroup that isn't flagged as an upload needs a configured account; if the check
          // fails, the click does nothing further.
          if (!filegroup.FlagUpload && !AppCommandsWindows.Instance.CheckAccountConfigured())
          {
            return;
          }
          AppCommandsWindows.Instance.DoFilegroupPreview(filegroup.FilegroupID, filegroup.Newsgroup);
        }
      }
    }

    private void buttonDownloadWizard_Click(object sender, EventArgs e)
    {
      CallBeforeAction();
      cmds.DownloadWizard();
    }

    #endregion

    /// <summary>
    /// Does nothing when no handler is registered.
    /// </summary>
    private void CallBeforeAction()
    {
      if (myBeforeActionHandler != null)
      {
        myBeforeActionHandler();
      }
    }

    /// <summary>
    /// Selected articles give the count and selected size. All articles give the total size and
    /// decide whether discussion, slideshow and download wizard are available.
    /// </summary>
    public void SelectionChanged()
    {
      List<Article> articles = cmds.GetArticles();
      List<Article> allArticles = cmds.GetAllArticles();

      bool textVisible = false;
      bool slideshowVisible = false;
      bool hasPars = false;

      int count = 0;
      int imageCount = 0;
      long size = 0;
      long totalSize = 0;

      foreach (Article article in articles)
      {
        count++;
        size += article.Size;
      }

      foreach (Article article in allArticles)
      {
        totalSize += article.Size;

        if (!textVisible)
        {
          if (NntpUtil.IsMaybeTextMessage(article))
          {
            textVisible = true;
          }
        }

        // Counting stops at three because only reaching three matters: with 5 image-like articles
        // imageCount ends at 3 and the slideshow is enabled, with 2 it stays disabled.
        if (imageCount < 3)
        {
          if (NntpUtil.IsMaybeImageMessageRelaxed(article))
          {
            imageCount++;
          }
        }

        if (!hasPars)
        {
          if (VerifyUtil.IsParOrPar2Article(article))
          {
            hasPars = true;
          }
        }
      }

      slideshowVisible = imageCount >= 3;

      string info = "";

      // With zero or one selected the label is empty, unless ShowAllFilesInfo is set and there is
      // at least one article. For example, 4 articles show "4", the plural resource, then the size
      // resource and the formatted total size.
      if (count <= 1)
      {
        if (ShowAllFilesInfo && allArticles.Count >= 1)
        {
          info = allArticles.Count +
           " " + (allArticles.Count > 1 ? resources["selected2_multi"] : resources["selected2_one"]) + ", " +
           resources["selected3"] + " " + NntpUtil.FormatSize(totalSize);
        }
      }
      else
      {
        // Two or more selected: prefix, count and plural word, plus the selected size when
        // showSize is true.
        info = resources["selected1"] + " " + count + " " + (count > 1 ? resources["selected2_multi"] : resources["selected2_one"]) + (showSize ? ", " + resources["selected3"] + " " + NntpUtil.FormatSize(size) : "");
      }

      labelInfo.Text = info;

      // MP3 preview needs any article at all, while Select series and Download need a selection.
      bMp3Preview.Enabled = allArticles.Count >= 1;
      bSlideshow.Enabled = slideshowVisible;
      bSelectSeries.Enabled = articles.Count > 0;
      bDownload.Enabled = articles.Count > 0;
      bDiscussion.Enabled = textVisible;
      bDownloadWizard.Enabled = hasPars;

      if (toolbar != null) {
        toolbar.Invalidate();
      }
    }

    /// <summary>
    /// Passing true only re-enables Select all. The other buttons regain their state on the next
    /// SelectionChanged.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
      bSelectAll.Enabled = enabled;

      if (!enabled) {
        bDiscussion.Enabled = bSelectSeries.Enabled = bSlideshow.Enabled = bDownload.Enabled = bDownloadWizard.Enabled = false;
      }

      if (toolbar != null) {
        toolbar.Invalidate();
      }
    }

    public void SetDownloadWizardVisible(bool visible)
    {
      _setVisible(bDownloadWizard, visible);
    }

    /// <summary>
    /// Returns early for a null button or an unchanged state. Toggling the wizard gives the group
    /// start to whichever of the wizard and Download comes first while visible.
    /// </summary>
    private void _setVisible(XToolbarItem button, bool visible)
    {
      if (button == null || button.Visible == visible)
      {
        return;
      }

      button.Visible = visible;

      if (button == bDownloadWizard)
      {
        bDownloadWizard.BeginGroup = visible;
        bDownload.BeginGroup = !visible;
      }

      if (toolbar != null) {
        toolbar.Invalidate();
      }

      // A visibility change alters the toolbar's width, so the label is moved to stay right of the
      // buttons.
      labelInfo.Left = toolbar.GetPreferredWidth();
    }

    private void ArticleButtonsBar_Load(object sender, EventArgs e)
    {
      labelInfo.Left = toolbar.GetPreferredWidth();
    }

    public int GetPreferredWidth()
    {
      // Adds an 8 pixel gap: a toolbar of 400 and a label of 120 give 528.
      return toolbar.GetPreferredWidth() + 8 + labelInfo.PreferredWidth;
    }

    #endregion
  }
}
