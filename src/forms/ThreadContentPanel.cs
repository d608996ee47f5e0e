/*
 * Shows the articles of one filegroup by wrapping an ArticleListPanel, and exposes that filegroup
 * as a bookmark. The constructor hides the panel's discussion and open-filegroup actions. SetFiles
 * stores the filegroup and hands it to the panel on the main thread. GetBookmark later reads that
 * stored filegroup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.nntp.bookmark;
using NntpApp.controls;
using NntpApp.util;

namespace NntpApp.forms {
	public class ThreadContentPanel : UserControl, BookmarkTab {
		private Filegroup thread;
		private ArticleListPanel articleListPanel;
		private IContainer components;
		private static XResource resources = new XResource("Filegroup Content Tab");

		public ThreadContentPanel() : this(null, null) {}

		public ThreadContentPanel(string groupName, Filegroup thread) {
			InitializeComponent();
			articleListPanel.SetDiscussionVisible(false);
			// The download wizard appears only for a filegroup with a positive ID. SetFiles
			// repeats this check, so later calls keep it in sync.
			articleListPanel.SetDownloadWizardVisible(thread != null && thread.FilegroupID > 0);
			articleListPanel.SetOpenFilegroupVisible(false);
			if (thread != null) {
				SetFiles(groupName, thread);
			}
			WinUtil.InitColors(this);
		}

		public void SetFiles(string groupName, Filegroup thread) {
			// Setting the field and selecting the thread in the panel happen in one delegate, so
			// the panel shows the same filegroup that GetBookmark uses. A null groupName is passed
			// on as an empty string.
			ThreadUtilWindows.RunInMainThreadWait(this, delegate () {
				this.thread = thread;
				articleListPanel.SetDownloadWizardVisible(thread != null && thread.FilegroupID > 0);
				articleListPanel.ThreadSelected(groupName != null ? groupName : "", thread);
			});
		}

		private static string GetGroupNameShort(string groupName) {
			// Only names longer than 30 characters that have the prefix are shortened. For
			// example, "alt.binaries.multimedia.example" (31 characters) becomes
			// "a.b.multimedia.example".
			if (groupName.Length > 30 && groupName.StartsWith("alt.binaries.")) {
				groupName = "a.b." + groupName.Substring("alt.binaries.".Length);
			}
			return groupName;
		}

		public void SelectArticles(List<Article> articles) {
			articleListPanel.SelectArticles(articles);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.articleListPanel = new ArticleListPanel();
			this.SuspendLayout();
			// 
			// articleListPanel
			// 
			this.articleListPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.articleListPanel.BackColor = Color.FromArgb(240, 240, 240);
			this.articleListPanel.ForeColor = Color.FromArgb(0, 0, 0);
			this.articleListPanel.Location = new Point(0, 0);
			this.articleListPanel.Name = "articleListPanel";
			this.articleListPanel.Padding = new Padding(0, 8, 0, 0);
			this.articleListPanel.Size = new Size(824, 422);
			this.articleListPanel.TabIndex = 0;
			// 
			// ThreadContentPanel
			// 
			this.Controls.Add(this.articleListPanel);
			this.Name = "ThreadContentPanel";
			this.Size = new Size(824, 425);
			this.ResumeLayout(false);
		}

		public Bookmark GetBookmark() {
			if (thread == null) {
				return null;
			}
			long threadId = thread.FilegroupID;
			// A non-positive ID yields no bookmark, the same rule that hides the download wizard.
			if (threadId <= 0) {
				return null;
			}
			Bookmark bookmark = new Bookmark();
			bookmark.Link = ZalraDorLink.NewThreadLink(threadId, false).ToString();
			bookmark.Name = thread.Title;
			bookmark.TargetType = BookmarkType.FILEGROUP;
			bookmark.Filegroup = thread;
			return bookmark;
		}
	}
}
