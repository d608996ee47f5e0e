/*
 * Renders one newsgroup, or a category acting as a combined group, in one of four views: latest
 * file groups, top file groups, files, or image thumbnails. The view comes from the "view" request
 * parameter. When that is empty, a default is chosen from whether thumbnails exist. Print records
 * the view in AppConfig, builds the tab strip and includes the template sections for that view.
 * Each view fetches its rows through RpcClient inside WebCache lookups keyed by group, view,
 * offset and count. Category views also gather the category's subscribed groups and add a hash of
 * their names to the key. Paging links and tables reach the template through ctx.Set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.nntp.thumbnail;
using NntpApp.util;

namespace NntpApp.web
{
	public class ViewNewsgroup : WebElement
	{
		private const string ViewTopFilegroups = "top_filegroups";
		private const string ViewNewFilegroups = "new_filegroups";
		private const string ViewFiles = "files";
		private const string ViewImages = "images";

		private Newsgroup newsgroup;
		/// <summary>
		/// True when the group is a CategoryNewsgroup. This flag sends every fetch to the virtual,
		/// multi-group RPC calls, and those paths cast newsgroup to CategoryNewsgroup.
		/// </summary>
		private bool isCategory;
		private string newsgroupName;

		public ViewNewsgroup(string newsgroupName) : this(FindNewsgroup(newsgroupName))
		{
		}

		/// <summary>
		/// Looks in subscribed groups first, then in all groups. For an unknown name it builds a
		/// bare Newsgroup that carries only the name, so the page can still render.
		/// </summary>
		private static Newsgroup FindNewsgroup(string newsgroupName)
		{
			Newsgroup newsgroup = NewsgroupList.Subscribed.Find(newsgroupName);
			if (newsgroup != null)
			{
				return newsgroup;
			}

			newsgroup = NewsgroupList.AllGroups.Find(newsgroupName);
			if (newsgroup != null)
			{
				return newsgroup;
			}

			newsgroup = new Newsgroup();
			newsgroup.Name = newsgroupName;
			return newsgroup;
		}


		/// <summary>
		/// Caches the name and the category flag once. newsgroup must not be null, because its Name
		/// is read at once.
		/// </summary>
		public ViewNewsgroup(Newsgroup newsgroup)
		{
			this.newsgroup = newsgroup;
			this.newsgroupName = newsgroup.Name;
			isCategory = newsgroup is CategoryNewsgroup;
		}


		/// <summary>
		/// Sets an image RSS link only when the resolved view is images. The date defaults to the
		/// first thumbnail overview's date; with no overviews no link is set. The page defaults to
		/// 1.
		/// </summary>
		public void InitRSSLink(WebContext ctx)
		{
			string view = ctx.GetParam("view");
			if (StringUtil.IsEmpty(view))
			{
				view = GetDefaultView(newsgroup);
			}

			if (view == ViewImages)
			{
				int date = ctx.GetParamInt("date", 0);
				if (date <= 0)
				{
					List<ThumbnailOverview> overviews = GetThumbnailOverviews();
					if (overviews.Count == 0)
					{
						return;
					}

					date = overviews[0].Date;
				}
				int page = ctx.GetParamInt("page", 1);
				// Categories link by category ID, plain groups by name.
				if (isCategory)
				{
					ImageRssServlet.SetRSSLink(ctx, ImageRssServlet.GetLinkCategory(((CategoryNewsgroup)newsgroup).Category.ID, date, page));
				}
				else
				{
					ImageRssServlet.SetRSSLink(ctx, ImageRssServlet.GetLinkNewsgroup(newsgroupName, date, page));
				}
			}
		}

		public override void Print(WebContext ctx)
		{
			Template template = ctx.GetTemplate("newsgroup");

			string view = ctx.GetParam("view");
			if (StringUtil.IsEmpty(view))
			{
				view = GetDefaultView(newsgroup);
			}
			// Stores the resolved view for this group, including one that came from the default.
			AppConfig.Instance.SetWebNewsgroupView(newsgroup, view);

			ctx.Set("viewTab", GetViewTab(ctx, newsgroup, view));

			template.Include(ctx, "Begin");
			// Any other view string matches no branch, so only the Begin and End sections are
			// included.
			if (view == ViewTopFilegroups || view == ViewNewFilegroups)
			{
				GetFilegroupsTable(ctx, view);
				template.Include(ctx, "Filegroups");
			}
			else if (view == ViewImages)
			{
				// GetImages returns null when the group has no thumbnail overviews, which selects
				// the ImagesEmpty section instead.
				WebElement images = GetImages(ctx);
				if (images != null)
				{
					ctx.Set(ViewImages, images);
					template.Include(ctx, "Images");
				}
				else
				{
					template.Include(ctx, "ImagesEmpty");
				}
			}
			else if (view == ViewFiles)
			{
				WebElement files = GetFiles(ctx);
				ctx.Set(ViewFiles, files);
				template.Include(ctx, "Files");
			}
			template.Include(ctx, "End");
		}


		/// <summary>
		/// Reads the stored view for the group and falls back to the default when none is stored.
		/// </summary>
		private string GetView(Newsgroup ng)
		{
			string view = AppConfig.Instance.GetWebNewsgroupView(ng);
			if (view == null)
			{
				view = GetDefaultView(ng);
			}
			return view;
		}

		/// <summary>
		/// A category picks images when IsViewImages allows it, otherwise top file groups. A plain
		/// group picks images when it has files and thumbnails enabled, and top file groups in
		/// every other case.
		/// </summary>
		private string GetDefaultView(Newsgroup ng)
		{
			// virtual group
			if (isCategory)
			{
				if (IsViewImages())
				{
					return ViewImages;
				}
				return ViewTopFilegroups;
			}

			if (ng.NumFiles > 0 && ng.Thumbnails)
			{
				return ViewImages;
			}

			if (ng.NumFileGroups > 0)
			{
				return ViewTopFilegroups;
			}

			return ViewTopFilegroups;
		}

		/// <summary>
		/// The latest and top file group tabs are always added, and the files and images tabs only
		/// when IsViewFiles and IsViewImages allow. The tab matching view is marked selected.
		/// </summary>
		private WebTabControl GetViewTab(WebContext ctx, Newsgroup ng, string view)
		{
			WebTabControl tab = new WebTabControl();

			tab.Add(Link(ViewNewFilegroups), ctx.GetResource("Newsgroup Tab", "tabFilegroupLatest"), view == ViewNewFilegroups);
			tab.Add(Link(ViewTopFilegroups), ctx.GetResource("Newsgroup Tab", "tabFilegroupTop"), view == ViewTopFilegroups);

			if (IsViewFiles())
			{
				tab.Add(Link(ViewFiles), ctx.GetResource("Newsgroup Tab", "tabFiles"), view == ViewFiles);
			}

			if (IsViewImages())
			{
				tab.Add(Link(ViewImages), ctx.GetResource("Newsgroup Tab", "tabImages"), view == ViewImages);
			}

			return tab;
		}


		/// <summary>
		/// The files tab appears only for non-category groups whose Activity is below 200000.
		/// </summary>
		private bool IsViewFiles()
		{
			return !isCategory && newsgroup != null && newsgroup.Activity < 200000L;
		}

		/// <summary>
		/// For a category, images win when at least one member group has thumbnails with files and
		/// such groups are at least as many as the rest. For example, 2 with and 2 without gives
		/// true, 1 with and 3 without gives false, and none with gives false.
		/// </summary>
		private bool IsViewImages()
		{
			if (isCategory)
			{
				int numThumbnails = 0;
				int numNoThumbnails = 0;

				List<Newsgroup> newsgroups = NewsgroupList.Subscribed.GetNewsgroupsForCategory(((CategoryNewsgroup)newsgroup).Category);
				foreach (Newsgroup virtualNewsgroup in newsgroups)
				{
					if (virtualNewsgroup.Thumbnails && virtualNewsgroup.NumFiles > 0)
					{
						numThumbnails++;
					}
					else
					{
						numNoThumbnails++;
					}
				}
				if (numThumbnails > 0)
				{
					return numThumbnails >= numNoThumbnails;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return this.newsgroup.Thumbnails && this.newsgroup.NumFiles > 0;
			}
		}

		/// <summary>
		/// The URL-escaped view becomes the only query parameter, so switching tabs drops the page
		/// parameter and its default applies.
		/// </summary>
		private string Link(string view)
		{
			return "?view=" + HttpUtil.Escape(view);
		}

		/// <summary>
		/// Pages hold 500 threads, so page 3 starts at offset 1000. Total pages round up: 1001
		/// threads give (1001 + 499) / 500 = 3 pages.
		/// </summary>
		private void GetFilegroupsTable(WebContext ctx, string view)
		{
			int page = ctx.GetParamInt("page", 1);
			int perPage = 500;
			int offset = (page - 1) * perPage;
			int count = perPage;

			RpcClient.GroupThreadsResult result;
			if (isCategory)
			{
				// virtual
				result = GetFilegroupsVirtual(newsgroup, view, offset, count);
			}
			else
			{
				result = GetFilegroups(newsgroupName, view, offset, count);
			}
			int totalPages = (result.NumThreads + perPage - 1) / perPage;

			WebPaging paging = new WebPaging("page");
			paging.SelectedItem = page.ToString();

			// Links are numbered from 1 and carry the current view.
			for (int i = 0; i < totalPages; i++)
			{
				paging.Add((i + 1).ToString(), (i + 1).ToString(), "?view=" + view + "&page=" + (i + 1));
			}
			ctx.Set("linkPage", paging);

			WebTableFilegroups table = new WebTableFilegroups(result.Threads);
			// The newsgroup column is shown only for categories, whose rows come from several
			// groups.
			table.ShowColumnNewsgroup = isCategory;
			ctx.Set("table", table);
		}


		private RpcClient.GroupThreadsResult GetFilegroups(string newsgroup, string view, int offset, int count)
		{
			// Only the latest view sorts by date; the top view passes false.
			bool sortDate = view == ViewNewFilegroups;

			// The key holds view, group, offset and count, so each page and view has its own cache
			// entry.
			string key = "newsgroup_filegroups:" + view + ":" + newsgroup + ":" + offset + ":" + count;
			return WebCache.Instance.Get<RpcClient.GroupThreadsResult>(key, delegate
			{
				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA3))
				{
					RpcClient.GroupThreadsResult r = rpc.GetGroupThreads(newsgroup, "end", offset, count, sortDate);
					// The thread list is reversed in place before it is returned.
					r.Threads.Reverse();
					return r;
				}
			});
		}

		private RpcClient.GroupThreadsResult GetFilegroupsVirtual(Newsgroup virtualNewsgroup, string view, int offset, int count)
		{
			// Sorting by activity fixes the order of the group names sent to the server and hashed
			// into the key.
			List<Newsgroup> newsgroups = NewsgroupList.Subscribed.GetNewsgroupsForCategory(((CategoryNewsgroup)virtualNewsgroup).Category);
			newsgroups.Sort(new Newsgroup.SortActivity());
			// A category with no subscribed groups returns an empty result without a cache lookup
			// or a server call.
			if (newsgroups.Count == 0)
			{
				return RpcClient.GroupThreadsResult.Empty();
			}

			// The name hash makes the key change when the category's set of subscribed groups
			// changes.
			string key = "newsgroup_filegroups_v:" + view + ":" + virtualNewsgroup.Name + ":" + GetNewsgroupListHash(newsgroups) + ":" + offset + ":" + count;
			bool sortDate = view == ViewNewFilegroups;

			return WebCache.Instance.Get<RpcClient.GroupThreadsResult>(key, delegate
			{
				List<string> groupIDs = new List<string>();
				foreach (Newsgroup ng in newsgroups)
				{
					groupIDs.Add(ng.Name);
				}

				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA3))
				{
					RpcClient.GroupThreadsResult r = rpc.GetGroupThreadsVirtual(groupIDs, "end", offset, count, sortDate);
					r.Threads.Reverse();
					return r;
				}
			});
		}

		/// <summary>
		/// Generate hash code based on the names of the newsgroups.
		/// </summary>
		private static long GetNewsgroupListHash(List<Newsgroup> list)
		{
			// The sum of the per-name hashes does not depend on order. The hash of the dot-joined
			// names, such as "a.b.", does. XOR combines both.
			long h = 0;
			foreach (Newsgroup n in list)
			{
				h += n.Name.GetHashCode();
			}

			StringBuilder sb = new StringBuilder();
			foreach (Newsgroup n in list)
			{
				sb.Append(n.Name);
				sb.Append('.');
			}
			return h ^ sb.ToString().GetHashCode();
		}

		/// <summary>
		/// Returns null when there are no overviews. Otherwise the date defaults to the first
		/// overview's date and the page to 1, and the page size comes from AppConfig.
		/// </summary>
		private WebElement GetImages(WebContext ctx)
		{
			List<ThumbnailOverview> overviews = GetThumbnailOverviews();
			if (overviews.Count == 0)
			{
				return null;
			}

			int date = ctx.GetParamInt("date", 0);
			if (date <= 0 && overviews.Count > 0)
			{
				date = overviews[0].Date;
			}

			int page = ctx.GetParamInt("page", 1);
			int perPage = AppConfig.Instance.GetThumbnailsPerPageWeb();
			// With 40 per page, page 2 starts at offset 40.
			int offset = (page - 1) * perPage;

			ThumbnailResults thumbResults;
			if (isCategory)
			{
				thumbResults = GetThumbnailsVirtual(newsgroup, date, offset, perPage);
			}
			else
			{
				thumbResults = GetThumbnails(newsgroupName, date, offset, perPage);
			}
			int totalPages = (thumbResults.TotalThumbnails + perPage - 1) / perPage;


			WebPaging paging = new WebPaging("page");
			// Page links keep the selected date. For example, 95 thumbnails at 40 per page round
			// up to 3 links.
			for (int i = 0; i < totalPages; i++)
			{
				string link = "?view=images&date=" + date + "&page=" + (i + 1);
				paging.Add((i + 1).ToString(), (i + 1).ToString(), link);
			}
			paging.SelectedItem = page.ToString();
			paging.NoBox = true;
			ctx.Set("pageLinks", paging);

			// One date link per overview, labelled with the short formatted date and always
			// opening page 1.
			WebPaging paging2 = new WebPaging("date");
			paging2.ShowPreviousNextLinks = false;
			foreach (ThumbnailOverview overview in overviews)
			{
				string link = "?view=images&date=" + overview.Date + "&page=1";
				paging2.Add(NntpUtil.FormatDateShort(ThumbnailOverview.ToDateTime(overview.Date)), overview.Date.ToString(), link);
			}
			paging2.SelectedItem = date.ToString();
			paging2.NoBox = true;
			ctx.Set("dateLinks", paging2);

			// Holds the page's thumbnails; the fetch keeps only those flagged IsContent.
			return new WebThumbnails(thumbResults.Thumbnails);
		}

		/// <summary>
		/// Category overviews are keyed by the category name plus the member-name hash, plain
		/// groups by name alone.
		/// </summary>
		private List<ThumbnailOverview> GetThumbnailOverviews()
		{
			if (isCategory)
			{
				List<Newsgroup> newsgroups = NewsgroupList.Subscribed.GetNewsgroupsForCategory(((CategoryNewsgroup)newsgroup).Category);
				return WebCache.Instance.Get<List<ThumbnailOverview>>("thumb_overview_v:" + newsgroup.Name + ":" + GetNewsgroupListHash(newsgroups), delegate
				{
					List<string> groupIDs = new List<string>();
					foreach (Newsgroup ng in newsgroups)
					{
						groupIDs.Add(ng.Name);
					}

					using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA4))
					{
						return rpc.GetThumbnailOverviewVirtual(groupIDs);
					}
				}
				);
			}
			else
			{
				return WebCache.Instance.Get<List<ThumbnailOverview>>("thumb_overview:" + newsgroup.Name, delegate
				{
					using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA4))
					{
						return rpc.GetThumbnailOverview(newsgroup.Name);
					}
				}
				);
			}
		}

		/// <summary>
		/// Pairs the server's total thumbnail count with the thumbnails collected for one page.
		/// Empty yields zero and an empty list.
		/// </summary>
		public class ThumbnailResults
		{
			public static ThumbnailResults Empty()
			{
				return new ThumbnailResults();
			}

			public int TotalThumbnails = 0;
			public List<Thumbnail> Thumbnails = new List<Thumbnail>();
		}

		/// <summary>
		/// The end bound passed to the server is offset + count, e.g. 40 to 80 for the second page
		/// of 40.
		/// </summary>
		public static ThumbnailResults GetThumbnails(string newsgroup, int date, int offset, int count)
		{
			string key = "newsgroup_thumbs:" + newsgroup + ":" + date + ":" + offset + ":" + count;
			return WebCache.Instance.Get<ThumbnailResults>(key, delegate
			{
				ThumbnailResults results = new ThumbnailResults();

				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA4))
				{
					// The callback overwrites the total with each thumbnail received, so the last
					// reported count is kept. It collects only content thumbnails.
					ReceiveThumbnailDlg dlg = delegate(object param, Thumbnail thumbnail, int totalCountThumbnails)
					{
						results.TotalThumbnails = totalCountThumbnails;
						if (thumbnail.IsContent)
						{
							results.Thumbnails.Add(thumbnail);
						}
						return true;
					};

					// The total is also passed by reference, so the server call itself can set it.
					rpc.GetThumbnailsForGroup(newsgroup, date, offset, offset + count, ref results.TotalThumbnails, dlg, null);
				}
				return results;
			}
			);
		}

		/// <summary>
		/// Works like GetThumbnails but over the category's subscribed groups, sorted by activity.
		/// With no groups it returns an empty result without a server call.
		/// </summary>
		public static ThumbnailResults GetThumbnailsVirtual(Newsgroup virtualNewsgroup, int date, int offset, int count)
		{
			List<Newsgroup> newsgroups = NewsgroupList.Subscribed.GetNewsgroupsForCategory(((CategoryNewsgroup)virtualNewsgroup).Category);

			newsgroups.Sort(new Newsgroup.SortActivity());

			if (newsgroups.Count == 0)
			{
				return ThumbnailResults.Empty();
			}

			string key = "newsgroup_thumbs_v:" + virtualNewsgroup.Name + ":" + GetNewsgroupListHash(newsgroups) + ":" + date + ":" + offset + ":" + count;

			return WebCache.Instance.Get<ThumbnailResults>(key, delegate
				{
					ThumbnailResults results = new ThumbnailResults();

					using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA4))
					{
						ReceiveThumbnailDlg dlg = delegate(object param, Thumbnail thumbnail, int totalCountThumbnails)
						{
							results.TotalThumbnails = totalCountThumbnails;
							if (thumbnail.IsContent)
							{
								results.Thumbnails.Add(thumbnail);
							}
							return true;
						};

						List<string> groupIDs = new List<string>();
						foreach (Newsgroup n in newsgroups)
						{
							groupIDs.Add(n.Name);
						}

						rpc.GetThumbnailsForGroupVirtual(groupIDs, date, offset, offset + count, ref results.TotalThumbnails, dlg, null);
					}
					return results;
				}
				);
		}




		/// <summary>
		/// Serves plain groups, 500 articles per page. With 0 files there are 0 pages and no links.
		/// </summary>
		private WebElement GetFiles(WebContext ctx)
		{
			int perPage = 500;
			int page = ctx.GetParamInt("page", 1);
			int offset = (page - 1) * perPage;
			int count = perPage;

			FilesResult result = GetFiles(newsgroupName, offset, count);

			int totalPages = (result.TotalCountOfFiles + perPage - 1) / perPage;

			WebPaging paging = new WebPaging("page");
			paging.SelectedItem = page.ToString();
			for (int i = 1; i <= totalPages; i++)
			{
				paging.Add(i.ToString(), i.ToString(), "?view=" + ViewFiles + "&page=" + i);
			}
			ctx.Set("linkPages", paging);

			return new WebTableArticles(result.Files);
		}

		private class FilesResult
		{
			public List<Article> Files;
			public int TotalCountOfFiles;
		}

		/// <summary>
		/// Cached per group, offset and count.
		/// </summary>
		private FilesResult GetFiles(string newsgroup, int offset, int count)
		{
			string key = "newsgroup_files:" + newsgroup + ":" + offset + ":" + count;
			return WebCache.Instance.Get<FilesResult>(key, delegate
			{
				using (RpcClient rpc = new RpcClient(RpcClient.ServerType.NA3))
				{
					FilesResult result = new FilesResult();
					// The total is filled through the out argument alongside the returned list.
					result.Files = rpc.GetGroupFiles(newsgroup, offset, count, out result.TotalCountOfFiles);
					return result;
				}
			}
			);
		}
	}
}
