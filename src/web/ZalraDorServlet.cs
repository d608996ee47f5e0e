/*
 * Handles every web GUI request left to the "/" servlet. Command, link and redirect paths and
 * /login are dealt with first and end in a WebRedirect; other paths are mapped by GetPage to a
 * page element that is printed into a WebContext. A WebRedirect thrown anywhere on the way becomes
 * a 302 to its Url, any other exception becomes a 500 showing the escaped message, and a path with
 * no page becomes a 404. Downloads from the article toolbar and from zalrador: links both go
 * through Download, which checks the account before queuing a TaskDownload.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.task;
using NntpApp.util;
using NntpApp.util.httpd;
using HttpUtil = NntpApp.util.HttpUtil;

namespace NntpApp.web
{
	/// <summary>
	/// The page dispatcher of the web GUI: every URL that has no servlet of its own. A page that
	/// throws WebRedirect is answered with a redirect; an unknown URL with 404.
	/// </summary>
	public class ZalraDorServlet : HttpServlet
	{
		private const string CmdPrefix = "/cmd/";
		private const string NewsgroupPrefix = "/newsgroup/";
		private const string CategoryPrefix = "/category/";
		private const string FilegroupPrefix = "/filegroup/";
		private const string LinkPrefix = "/link/";
		private const string RedirectPrefix = "/redirect/";

		public static WebContext GetContext(HttpRequest req, HttpResponse res)
		{
			// Every page is sent as UTF-8 HTML that the browser is told not to reuse from its
			// cache.
			res.Header["Content-Type"] = "text/html; charset=utf-8";
			res.Header["Cache-Control"] = "no-cache";
			return new WebContext(req, res);
		}

		public override void Run(HttpRequest req, HttpResponse res)
		{
			WebContext ctx = GetContext(req, res);
			try
			{
				string path = req.Path;
				// An unknown /cmd/ name makes RunCmd return without throwing, so the request goes
				// on to GetPage, which has no /cmd/ page and answers 404.
				if (path.StartsWith(CmdPrefix))
					RunCmd(ctx, path.Substring(CmdPrefix.Length));
				else if (path.StartsWith(LinkPrefix))
					OpenLink(URLEncoding.Decode(req.RequestURI.Substring(LinkPrefix.Length)));
				else if (path.StartsWith(RedirectPrefix))
					throw new WebRedirect(req.RequestURI.Substring(RedirectPrefix.Length));
				else if (path == "/login")
				{
					// Gives the browser a session cookie if it has none, then returns to the start
					// page.
					WebSession.Login(req, res);
					throw new WebRedirect("/");
				}
				WebElement page = GetPage(ctx);
				if (page == null)
				{
					// The 404 is sent with no body.
					res.SetStatus(404, "Not found");
					return;
				}
				// The session is started before Print, so the Set-Cookie header is set ahead of
				// any page output.
				WebSession.Login(req, res);
				page.Print(ctx);
				// Flush comes only after a complete Print, so a page that throws midway has none
				// of its buffered output sent.
				ctx.Flush();
			}
			catch (WebRedirect r)
			{
				// The status and Location replace the page; whatever was printed before the throw
				// is never flushed.
				res.SetStatus(302, "Found");
				res.Header["Location"] = r.Url;
			}
			catch (Exception e)
			{
				// The error is logged, then its escaped message is written straight to res.Writer
				// inside a pre block, bypassing the context.
				AppLog.Log(e);
				res.SetStatus(500, "Internal error");
				res.Writer.Write("<pre>" + HttpUtil.Escape(e.Message) + "</pre>");
			}
		}

		private static WebElement GetPage(WebContext ctx)
		{
			string path = ctx.Request.Path;
			// Only the start page is assembled here: a WebPage holding ViewInfo, with progress
			// shown in the title.
			if (path == "/")
			{
				WebPage page = new WebPage();
				page.ShowProgressInTitle = true;
				page.Add(new ViewInfo());
				return page;
			}
			if (path == "/search")
				return new ViewSearch();
			if (path == "/newsgroups")
				return new ViewNewsgroups();
			if (path == "/newsgroup_wizard")
				return new ViewNewsgroupWizard();
			if (path == "/wizard")
				return new ViewWizard();
			if (path == "/transferlist")
				return new ViewTransferlist();
			if (path == "/settings")
				return new ViewSettings();
			if (path == "/chat")
				return new ViewChat();
			if (path.StartsWith(FilegroupPrefix))
				return new ViewFilegroup(StringUtil.ToLong(path.Substring(FilegroupPrefix.Length), -1));
			if (path.StartsWith(NewsgroupPrefix))
				return GetNewsgroupPage(ctx, new ViewNewsgroup(path.Substring(NewsgroupPrefix.Length)), path.Substring(NewsgroupPrefix.Length));
			if (path.StartsWith(CategoryPrefix))
			{
				// The category is looked up by its numeric ID among the subscribed categories; an
				// unknown or non-numeric ID falls through to null, and so to a 404.
				NewsgroupList.Category cat = NewsgroupList.Subscribed.FindCategoryByID(StringUtil.ToInt(path.Substring(CategoryPrefix.Length), -1));
				if (cat != null)
					return GetNewsgroupPage(ctx, new ViewNewsgroup(new CategoryNewsgroup(cat)), cat.Name);
			}
			return null;
		}

		private static WebPage GetNewsgroupPage(WebContext ctx, ViewNewsgroup view, string title)
		{
			WebPage page = new WebPage();
			page.SelectedTab = SelectedTabEnum.Newsgroups;
			page.Title = title;
			view.InitRSSLink(ctx);
			page.Add(view);
			return page;
		}

		/// <summary>
		/// The navigation's switches and the article toolbar's download, then back to "r".
		/// </summary>
		private static void RunCmd(WebContext ctx, string cmd)
		{
			// Each switch pair sets one flag from which of its two names came; for example,
			// pause_on passes true and pause_off passes false.
			if (cmd == "pause_on" || cmd == "pause_off")
				AppEvents.SetPauseDownloads(cmd == "pause_on");
			else if (cmd == "flatrate_on" || cmd == "flatrate_off")
				AppCommands.Instance.SetFlatrateActivated(cmd == "flatrate_on", false);
			else if (cmd == "article.download")
			{
				List<Article> articles = new List<Article>();
				// The IDs are WebCache numbers from the article checkboxes; numbers the cache no
				// longer resolves are skipped.
				foreach (long id in ctx.GetParamLongList("ID"))
				{
					Article a = WebCache.Instance.GetArticle(id);
					if (a != null)
						articles.Add(a);
				}
				// The first selected article's subject titles the download; with nothing selected
				// nothing is queued, but the redirect still happens.
				if (articles.Count > 0)
					Download(articles, articles[0].Subject, false);
			}
			else
				return;
			// Returns to the page named by the r parameter, or to / when it is absent.
			throw new WebRedirect(ctx.GetParam("r", "/"));
		}

		/// <summary>
		/// Queues the files as ArticleCommands.DownloadArticles does, behind the same account gate:
		/// without an account, or with an expired trial, nothing is queued and the start page shows
		/// the account status.
		/// </summary>
		private static void Download(List<Article> articles, string title, bool force)
		{
			// A list of upload articles only skips the account check; otherwise, no account or an
			// expired trial sends the browser home before anything is sorted or queued.
			if (!NntpUtil.OnlyUploadArticles(articles) && (!AppConfig.Instance.IsAccountConfigured() || ServerPermission.TrialExpired))
				throw new WebRedirect("/");
			// The list is sorted in place into transfer-queue order, so the article that names the
			// newsgroup is the first one after sorting.
			articles.Sort(new Article.SortTransferQueue());
			// A null newsgroup is passed on as an empty string.
			new TaskDownload(articles[0].Newsgroup ?? "", null, title, articles, force).Run();
		}

		/// <summary>
		/// A zalrador: link: searches and newsgroups open their page, file links download.
		/// </summary>
		private static void OpenLink(string link)
		{
			ZalraDorLink zl = ZalraDorLink.ParseLink(link);
			if (zl != null && zl.IsSearch)
			{
				// The search type is checked as file first, then image, and otherwise filegroup;
				// the trailing "&search" parameter has no value.
				string type = zl.IsSearchFile ? "file" : (zl.IsSearchImage ? "img" : "filegroup");
				throw new WebRedirect("/search?q=" + URLEncoding.Encode(zl.SearchText) + "&category=" + URLEncoding.Encode(zl.SearchCategory) + "&type=" + type + "&search");
			}
			if (zl != null && zl.IsNewsgroup)
				throw new WebRedirect(NewsgroupPrefix + URLEncoding.Encode(zl.Newsgroup));
			if (zl != null && zl.IsFileLink)
			{
				List<Article> articles = new List<Article>();
				foreach (long id in zl.IDs)
					articles.Add(new ServerArticle { FileID = id, Subject = id.ToString() });
				Download(articles, link, true);
				throw new WebRedirect("/transferlist");
			}
			// Links that do not parse, and kinds not handled above, go to the start page.
			throw new WebRedirect("/");
		}
	}
}
