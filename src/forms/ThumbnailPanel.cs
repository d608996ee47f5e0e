/*
 * Shows the thumbnails of a newsgroup, or of all groups in a category, picked by date and then by
 * page. Open stores the group and starts a worker thread. That thread first cancels any running
 * loader on the main thread, then fetches the overviews by RPC and selects the newest date. Back
 * on the main thread it builds the date links and starts a ThumbnailNewsgroupLoader. The loader is
 * given this panel, whose public SetupPages and AddThumbnails take page counts and thumbnails. The
 * loader reads currentDate and currentPage when it is created, so both must be set before
 * LoadThumbnails.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using NntpApp.util;
using NntpApp.nntp.thumbnail;
using NntpApp.nntp;
using NntpApp.controls;
using NntpApp.nntp.server;
using static NntpApp.controls.XTabControl;

namespace NntpApp.forms
{
	public class ThumbnailPanel : UserControl, TabSelectedListener, IThumbnailPanel
	{
		private static XResource resources = new XResource("ThumbnailPanel");

		private Newsgroup newsgroup = null;
		private List<ThumbnailOverview> overviews = null;
		private ThumbnailOverview currentOverview = null;
		/// <summary>
		/// -1 means no date is chosen, which happens when the overview list is empty.
		/// </summary>
		private int currentDate = -1;
		/// <summary>
		/// Pages are 1-based, and page 1 is the first page after any date change.
		/// </summary>
		private int currentPage = 1;

		/// <summary>
		/// Holds the one active loader; LoadThumbnails replaces it and StopLoading cancels it.
		/// </summary>
		private ThumbnailNewsgroupLoader thumbnailLoader = null;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private NntpApp.controls.LinkListControl linkListDate;
		private NntpApp.controls.LinkListControl linkListPage;
		private ThumbnailControl thumbnailControl;
		private NntpApp.controls.ImageButtonBar imageButtonBar1;
		private NntpApp.controls.NavigationButton navigationButtons;
		private System.ComponentModel.Container components = null;

		public ThumbnailPanel()
		{
			InitializeComponent();
			FocusThumbs();
			imageButtonBar1.SetArticleCommands(thumbnailControl.ArticleCommands);
			navigationButtons.PreviousClicked +=new EventHandler(buttonPreviousPage_Click);
			navigationButtons.NextClicked +=new EventHandler(buttonNextPage_Click);
			navigationButtons.AddHandler(this);
			navigationButtons.AddHandler(thumbnailControl);
			thumbnailControl.miOpenNewsgroup.Visible = false;
			WinUtil.Translate(resources, new Control[] { label2, label1 });
			WinUtil.InitColors(this);
		}

		private void FocusThumbs()
		{
			thumbnailControl.Focus();
		}

		public void Clear()
		{
			ClearThumbnails();
		}

		public void Open(Newsgroup newsgroup)
		{
			this.newsgroup = newsgroup;
			ThreadUtil.StartThread("Thumbnails", new ThreadStart(_Open));
		}

		private void _Open()
		{
			try
			{
				// This waits for the old loader to be canceled before the date and page state
				// below is reset.
				ThreadUtilWindows.RunInMainThreadWait(this, delegate()
				{
					StopLoading();
				});

				currentDate = -1;
				currentPage = 1;

				// The RPC call runs on this worker thread so the UI stays responsive.
				overviews = GetOverview(newsgroup);
				currentOverview = GetNewestOverview(overviews);
				if (currentOverview != null)
				{
					currentDate = currentOverview.Date;
				}
				if (currentDate != -1)
				{
					VisitedLinks.Instance.SetVisited(GetLinkDate(currentDate));
					VisitedLinks.Instance.SetVisited(GetLinkPage(currentDate, 1));
				}

				// Control updates are marshalled back to the main thread.
				ThreadUtilWindows.RunInMainThreadWait(this, delegate()
				{
					SetupDates(overviews);
					LoadThumbnails();
				});
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		/// <summary>
		/// A category group asks for one overview across all of the category's newsgroups; any
		/// other group is looked up by name. The busy state is cleared in finally, even when the
		/// call throws.
		/// </summary>
		private List<ThumbnailOverview> GetOverview(Newsgroup newsgroup)
		{
			WinUtil.SetBusy(this, true);
			try
			{
				using (RpcClient client = new RpcClient(RpcClient.ServerType.THUMBNAILS))
				{
					if (newsgroup is CategoryNewsgroup)
					{
						return client.GetThumbnailOverviewVirtual(((CategoryNewsgroup) newsgroup).Category.Newsgroups);
					}
					else
					{
						return client.GetThumbnailOverview(newsgroup.Name);
					}
				}
			}
			finally
			{
				WinUtil.SetBusy(this, false);
			}
		}

		/// <summary>
		/// Returns null for an empty list; on equal dates the earlier entry wins.
		/// </summary>
		private ThumbnailOverview GetNewestOverview(List<ThumbnailOverview> overviews)
		{
			ThumbnailOverview max = null;
			foreach (ThumbnailOverview over in overviews)
			{
				if (max == null || over.Date > max.Date)
				{
					max = over;
				}
			}
			return max;
		}

		/// <summary>
		/// Sorts a copy, so the shared overviews list keeps its order. The reversed SortDate order
		/// puts index 0 at one end of the range. Up to 5 dates are shown on each side of the
		/// current one, with the outer ends added after "...". Example: 20 dates with the current
		/// one at index 10 give start 5 and end 15. The list then reads: overviews[0], "...",
		/// indices 5–15, "...", overviews[19]. If currentDate is not found, index 0 is used.
		/// </summary>
		private void SetupDates(List<ThumbnailOverview> overviews)
		{
			overviews = new List<ThumbnailOverview>(overviews);
			overviews.Sort(new ThumbnailOverview.SortDate());
			overviews.Reverse();

			int currentIndex = 0;
			for (int i = 0; i < overviews.Count; ++i)
			{
				if (currentDate == overviews[i].Date)
				{
					currentIndex = i;
					break;
				}
			}
			int start = 0;
			int end = overviews.Count - 1;
			int space = 5;
			if (currentIndex - start > space)
			{
				start = currentIndex - space;
			}
			if (end - currentIndex > space)
			{
				end = currentIndex + space;
			}

			linkListDate.Clear();
			if (start != 0)
			{
				AddDate(overviews[0]);
				linkListDate.AddText("...");
			}
			for (int i = start; i <= end; ++i)
			{
				AddDate(overviews[i]);
			}
			if (end != overviews.Count - 1)
			{
				linkListDate.AddText("...");
				AddDate(overviews[overviews.Count - 1]);
			}
			linkListDate.Invalidate();
		}

		private void AddDate(ThumbnailOverview over)
		{
			string date = NntpUtil.FormatDateShort(ThumbnailOverview.ToDateTime(over.Date));
			// The selected date is drawn as plain text; every other date is a link that passes its
			// overview to SwitchDate.
			if (currentDate == over.Date)
			{
				linkListDate.AddText(date);
			}
			else
			{
				bool visited = VisitedLinks.Instance.Contains(GetLinkDate(over.Date));
				linkListDate.AddLink(date, visited, new LinkListControl.LinkClickedHandler(SwitchDate), over);
			}
		}

		/// <summary>
		/// These strings are keys in VisitedLinks. Page -1 leaves the key ending in ":", which
		/// SetupPages passes as the base page key.
		/// </summary>
		private string GetLinkDate(int date)
		{
			return "thumbnail:date:" + newsgroup.Name + ":" + date;
		}

		private string GetLinkPage(int date, int page)
		{
			return "thumbnail:page:" + newsgroup.Name + ":" + date + ":" + (page == -1 ? "" : "" + page);
		}

		/// <summary>
		/// The link list uses the currentPage parameter, while the buttons use the field. Example:
		/// with the field at 3 and numPages 3, Next is disabled.
		/// </summary>
		public void SetupPages(int currentPage, int numPages, int totalCount)
		{
			if (currentOverview == null)
			{
				linkListPage.Clear();
				linkListPage.Invalidate();
				return;
			}
			else
			{
				linkListPage.SetupPages(currentPage, numPages, 8, new LinkListControl.LinkClickedHandler(SwitchPage), GetLinkPage(currentDate, -1));
				navigationButtons.SetPreviousEnabled(this.currentPage > 1);
				navigationButtons.SetNextEnabled(this.currentPage < numPages);
			}
		}

		public void SetNoResults()
		{
		}

		/// <summary>
		/// The page links are cleared here and rebuilt when the new loader calls SetupPages.
		/// </summary>
		private void SwitchDate(Object objOverview)
		{
			currentOverview = (ThumbnailOverview) objOverview;
			currentDate = currentOverview.Date;
			currentPage = 1;
			VisitedLinks.Instance.SetVisited(GetLinkDate(currentDate));
			VisitedLinks.Instance.SetVisited(GetLinkPage(currentDate, 1));
			try
			{
				SetupDates(overviews);
				linkListPage.Clear();
				LoadThumbnails();
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		private void SwitchPage(object page)
		{
			FocusThumbs();
			currentPage = (int) page;
			VisitedLinks.Instance.SetVisited(GetLinkDate(currentDate));
			VisitedLinks.Instance.SetVisited(GetLinkPage(currentDate, currentPage));
			LoadThumbnails();
		}

		/// <summary>
		/// lock(this) is re-entrant, so LoadThumbnails can call this and StopLoading while holding
		/// the lock.
		/// </summary>
		private void ClearThumbnails()
		{
			lock (this)
			{
				thumbnailControl.ClearThumbnails();
			}
		}

		private void LoadThumbnails()
		{
			lock (this)
			{
				ClearThumbnails();
				StopLoading();
				this.thumbnailLoader = new ThumbnailNewsgroupLoader(this, this.currentPage, this.currentDate, this.newsgroup);
			}
		}

		private void RefreshThumbnails()
		{
			thumbnailControl.Refresh();
		}
			
		/// <summary>
		/// Only sets the flag and drops the reference; stopping is left to the loader.
		/// </summary>
		private void StopLoading()
		{
			lock (this)
			{
				if (thumbnailLoader != null)
				{
					thumbnailLoader.Canceled = true;
					thumbnailLoader = null;
				}
			}
		}

		#region Dispose and Initialize Component
		/// <summary>
		/// Cancels any running loader before the child components are disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopLoading();
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.linkListDate = new NntpApp.controls.LinkListControl();
			this.linkListPage = new NntpApp.controls.LinkListControl();
			this.thumbnailControl = new NntpApp.forms.ThumbnailControl();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.imageButtonBar1 = new NntpApp.controls.ImageButtonBar();
			this.navigationButtons = new NntpApp.controls.NavigationButton();
			this.SuspendLayout();
			// 
			// linkListDate
			// 
			this.linkListDate.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.linkListDate.ColorMouseOver = System.Drawing.Color.Red;
			this.linkListDate.ColorNormal = System.Drawing.Color.MediumBlue;
			this.linkListDate.ColorText = System.Drawing.Color.Black;
			this.linkListDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.linkListDate.FontText = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.linkListDate.HSpace = 5;
			this.linkListDate.Location = new System.Drawing.Point(64, 8);
			this.linkListDate.Name = "linkListDate";
			this.linkListDate.Size = new System.Drawing.Size(480, 16);
			this.linkListDate.TabIndex = 0;
			// 
			// linkListPage
			// 
			this.linkListPage.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.linkListPage.ColorMouseOver = System.Drawing.Color.Red;
			this.linkListPage.ColorNormal = System.Drawing.Color.MediumBlue;
			this.linkListPage.ColorText = System.Drawing.Color.Black;
			this.linkListPage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.linkListPage.FontText = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.linkListPage.HSpace = 5;
			this.linkListPage.Location = new System.Drawing.Point(64, 32);
			this.linkListPage.Name = "linkListPage";
			this.linkListPage.Size = new System.Drawing.Size(480, 16);
			this.linkListPage.TabIndex = 1;
			// 
			// thumbnailControl
			// 
			this.thumbnailControl.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.thumbnailControl.AutoScroll = true;
			this.thumbnailControl.AutoScrollMinSize = new System.Drawing.Size(1, 15);
			this.thumbnailControl.BackColor = System.Drawing.SystemColors.Control;
			this.thumbnailControl.Location = new System.Drawing.Point(8, 92);
			this.thumbnailControl.Name = "thumbnailControl";
			this.thumbnailControl.Size = new System.Drawing.Size(608, 132);
			this.thumbnailControl.TabIndex = 2;
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(16, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Seite:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label2.Location = new System.Drawing.Point(16, 4);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "Datum:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// imageButtonBar1
			// 
			this.imageButtonBar1.Location = new System.Drawing.Point(176, 60);
			this.imageButtonBar1.Name = "imageButtonBar1";
			this.imageButtonBar1.Size = new System.Drawing.Size(530, 26);
			this.imageButtonBar1.TabIndex = 7;
			// 
			// navigationButtons
			// 
			this.navigationButtons.Location = new System.Drawing.Point(16, 60);
			this.navigationButtons.Name = "navigationButtons";
			this.navigationButtons.Size = new System.Drawing.Size(156, 24);
			this.navigationButtons.TabIndex = 8;
			// 
			// ThumbnailPanel
			// 
			this.Controls.Add(this.navigationButtons);
			this.Controls.Add(this.linkListPage);
			this.Controls.Add(this.linkListDate);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.thumbnailControl);
			this.Controls.Add(this.imageButtonBar1);
			this.Name = "ThumbnailPanel";
			this.Size = new System.Drawing.Size(624, 232);
			this.Load += new System.EventHandler(this.ThumbnailPanel_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Next has no upper bound here; SetupPages disables its button on the last page.
		/// </summary>
		private void buttonPreviousPage_Click(object sender, EventArgs e)
		{
			if (currentPage > 1)
			{
				SwitchPage(currentPage - 1);
			}
			FocusThumbs();
		}

		private void buttonNextPage_Click(object sender, EventArgs e)
		{
			SwitchPage(currentPage + 1);
			FocusThumbs();
		}

		public void TabSelected()
		{
			FocusThumbs();
		}

		public void AddThumbnails(List<Thumbnail> thumbnails)
		{
			thumbnailControl.AddThumbnails(thumbnails);
			thumbnailControl.Refresh();
		}

		public Control GetControl()
		{
			return this;
		}

		/// <summary>
		/// Sizes each label to its text, then aligns both link lists to the larger left edge so the
		/// two rows line up.
		/// </summary>
		private void ThumbnailPanel_Load(object sender, EventArgs e)
		{
			using (Graphics gNav = this.CreateGraphics())
			{
				WinUtil.FixLayout(gNav, label2, 5, linkListDate);
				WinUtil.FixLayout(gNav, label1, 5, linkListPage);
				linkListDate.Left = linkListPage.Left = Math.Max(linkListDate.Left, linkListPage.Left);
				WinUtil.FixLayout(gNav, navigationButtons, imageButtonBar1);
			}
		}

	}

}
