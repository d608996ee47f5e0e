/*
 * Combines two panels of a newsgroup view. Picking a file group in the thread list above passes it
 * to the article list below, and dragging the article list's splitter resizes the thread list.
 * Open fills the thread list from a group, Clear empties both panels, and TabSelected passes tab
 * activation on to the thread list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
  /// <summary>
  /// The Articles view of a newsgroup: the local header list (ThreadListPanel) above the files of
  /// the file group selected in it (ArticleListPanel).
  /// </summary>
  public class GroupContentPanel : UserControl
  {
    public GroupContentPanel()
    {
      InitializeComponent();
      threadListPanel.ThreadSelected += new ThreadSelectedHandler(threadListPanel_ThreadSelected);
      articleListPanel.SplitterMoving += new SplitterComponent.MoveSplitterHandler(articleListPanel_SplitterMoving);
      WinUtil.InitColors(this);
    }

    public void Open(Newsgroup group)
    {
      threadListPanel.ShowThreads(group);
    }

    public void Clear()
    {
      threadListPanel.Clear();
      // An empty group name with a null thread empties the article list; this is the same call
      // that runs when a thread is picked.
      articleListPanel.ThreadSelected("", null);
    }

    public void TabSelected()
    {
      threadListPanel.TabSelected();
    }

    private void threadListPanel_ThreadSelected(string groupName, Filegroup thread)
    {
      articleListPanel.ThreadSelected(groupName, thread);
    }

    private void articleListPanel_SplitterMoving(int delta)
    {
      // The thread list never drops below 50 pixels, which matches the splitter's MinSize. At
      // height 80 a delta of -40 gives 50, not 40.
      threadListPanel.Height = Math.Max(50, threadListPanel.Height + delta);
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
      this.threadListPanel = new NntpApp.forms.ThreadListPanel();
      this.splitter = new System.Windows.Forms.Splitter();
      this.articleListPanel = new NntpApp.forms.ArticleListPanel();
      this.SuspendLayout();
      // 
      // threadListPanel
      // 
      this.threadListPanel.Dock = System.Windows.Forms.DockStyle.Top;
      this.threadListPanel.Location = new System.Drawing.Point(0, 0);
      this.threadListPanel.Name = "threadListPanel";
      this.threadListPanel.Size = new System.Drawing.Size(544, 250);
      this.threadListPanel.TabIndex = 0;
      // 
      // splitter
      // 
      this.splitter.Dock = System.Windows.Forms.DockStyle.Top;
      this.splitter.Location = new System.Drawing.Point(0, 250);
      this.splitter.MinExtra = 100;
      this.splitter.MinSize = 50;
      this.splitter.Name = "splitter";
      this.splitter.Size = new System.Drawing.Size(544, 4);
      this.splitter.TabIndex = 1;
      this.splitter.TabStop = false;
      // 
      // articleListPanel
      // 
      this.articleListPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.articleListPanel.Location = new System.Drawing.Point(0, 254);
      this.articleListPanel.Name = "articleListPanel";
      this.articleListPanel.Size = new System.Drawing.Size(544, 226);
      this.articleListPanel.TabIndex = 2;
      // 
      // GroupContentPanel
      // 
      this.Controls.Add(this.articleListPanel);
      this.Controls.Add(this.splitter);
      this.Controls.Add(this.threadListPanel);
      this.Name = "GroupContentPanel";
      this.Size = new System.Drawing.Size(544, 480);
      this.ResumeLayout(false);
    }
    #endregion

    #region Designer Elements
    private IContainer components = null;
    private ThreadListPanel threadListPanel;
    private Splitter splitter;
    private ArticleListPanel articleListPanel;
    #endregion
  }
}
