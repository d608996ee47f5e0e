/*
 * Renders the search page. It reads the query and search type from the request and fills the
 * template context with the type tabs, the category combo and the query. When a non-empty query
 * arrives with the search flag, it runs one of three RPC searches and stores the resulting element
 * as "results". A single-token query may leave the page through a redirect exception instead. File
 * and image results go through WebCache under keys built from the query; filegroup and file hits
 * are filtered, and an empty list yields a localized no-results element.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.nntp.thumbnail;
using NntpApp.util;

namespace NntpApp.web
{
    public class ViewSearch: WebPage
    {
        public override void Print(WebContext ctx)
        {
            Title = ctx.GetResource("Toolbar", "bSearch");
            SelectedTab = SelectedTabEnum.Search;
            InitContentBox(ctx);
            string t = ctx.GetParam("type");
            string q = ctx.GetParam("q");
            if (StringUtil.IsEmpty(t))
                t = "filegroup";
            if (StringUtil.IsNotEmpty(q))
                Title += ": " + q;

            Template template = ctx.GetTemplate("search");
            ctx.Set("searchType", GetSearchTypeTabs(ctx));
            var cb = GetCategoriesCombo(ctx, false);
            cb.FindSelected(ctx);
            ctx.Set("category", cb);
            ctx.Set("search", q);
            // Runs before any search, so a link-like or newsgroup-name query redirects instead of
            // searching; the thrown WebRedirect ends Print here.
            CheckRedirectSearch(ctx, q);
            if (StringUtil.IsNotEmpty(q) && ctx.IsParam("search"))
            {
                if (t == "filegroup")
                {
                    // Params is set to the URL that reproduces this search, with the query
                    // URL-encoded and the search flag kept.
                    ctx.Params = "/search?type=filegroup&q=" + URLEncoding.Encode(q) + "&search";
                    ctx.Set("results", DoSearchFilegroups(ctx, q, ctx.GetParam("category")));
                }
                else if (t == "img")
                {
                    ctx.Params = "/search?type=img&q=" + URLEncoding.Encode(q) + "&search";
                    ctx.Set("results", DoSearchImages(ctx, q));
                }
                else if (t == "file")
                {
                    ctx.Params = "/search?type=file&q=" + URLEncoding.Encode(q) + "&search";
                    ctx.Set("results", DoSearchFiles(ctx, q, ctx.GetParam("category")));
                }
            }
            ctx.Set("type", t);
            // Image search uses its own template section; every other type, including unknown
            // values that ran no search, uses "Main".
            if (t == "img")
                this.Add(template.Get("Image Search"));
            else
                this.Add(template.Get("Main"));
            // base.Print wraps the sections added above in the page header and footer.
            base.Print(ctx);
        }

        private static bool ContainsWhitespace(string str)
        {
            foreach (char c in str)
                if (char.IsWhiteSpace(c))
                    return true;
            return false;
        }

        /// <summary>
        /// A single token starting "zalrador:" or "alt.binaries." is treated as a link or newsgroup
        /// name rather than a search.
        /// </summary>
        private void CheckRedirectSearch(WebContext ctx, string search)
        {
            if (StringUtil.IsNotEmpty(search))
            {
                // Trimming first means surrounding spaces don't count: " alt.binaries.x " still
                // redirects, while "alt.binaries.x foo" searches normally.
                search = search.Trim();
                if (!ContainsWhitespace(search))
                {
                    if (search.StartsWith("zalrador:"))
                        throw new WebRedirect("/link/" + URLEncoding.Encode(search));
                    else if (search.StartsWith("alt.binaries."))
                        throw new WebRedirect("/newsgroup/" + URLEncoding.Encode(search));
                }
            }
        }

        private WebElement DoSearchFilegroups(WebContext ctx, string query, string category)
        {
            if (StringUtil.IsEmpty(query))
                return null;
            // An empty category searches everything, using the same "ALL" key the category combo
            // offers.
            if (StringUtil.IsEmpty(category))
                category = "ALL";
            List<Filegroup> filegroups = new List<Filegroup>();
            using (RpcClient client = new RpcClient(RpcClient.ServerType.SearchThreads))
            {
                bool more;
                filegroups = client.SearchFilegroups(query, category, false, out more, false);
            }
            FilterSearchResults filter = new FilterSearchResults();
            // Filtering happens before the empty check, so a query whose hits are all filtered out
            // shows the no-results text.
            filegroups = filter.FilterFilegroups(filegroups);
            if (filegroups.Count == 0)
                return NoResults(ctx, query);
            return new WebTableFilegroups(filegroups);
        }

        private WebElement DoSearchFiles(WebContext ctx, string query, string category)
        {
            if (StringUtil.IsEmpty(query))
                return null;
            if (StringUtil.IsEmpty(category))
                category = "ALL";
            // The cache key combines query and category, so the same query in another category
            // gets its own entry; the delegate performs the RPC that supplies the value.
            var results = WebCache.Instance.Get<List<Article>>("search_files:" + query + ":" + category, delegate()
            {
                using (RpcClient client = new RpcClient(RpcClient.ServerType.SearchThreads))
                    return client.SearchFiles(query, category, false, false);
            });
            var filter = new FilterSearchResults();
            // Filtering is applied to the value returned from the cache, not inside the delegate,
            // so it runs on every request.
            results = filter.FilterArticles(results);
            if (results.Count == 0)
                return NoResults(ctx, query);
            // Only a non-empty hit list switches the page to the article toolbar; the no-results
            // path keeps the default toolbar.
            Toolbar = new WebToolbarArticles(ctx);
            return new WebTableArticles(results);
        }

        private WebElement DoSearchImages(WebContext ctx, string query)
        {
            int pageSize = AppConfig.Instance.GetThumbnailsPerPageWeb();
            // Falls back to ToInt's default of 1, and Math.Max raises zero or negative page
            // numbers to 1.
            int page = Math.Max(1, StringUtil.ToInt(ctx.GetParam("page"), 1));
            var result = SearchImages(ctx, query, page);
            if (result.Thumbnails.Count == 0)
                return new TemplateElementTextEsc(ctx.GetResource("Image Search", "no_results"));
            WebPaging paging = new WebPaging("page");
            paging.SelectedItem = page.ToString();
            // Ceiling division: 45 found with 20 per page gives (45 + 19) / 20 = 3 pages.
            paging.AddNumPages((result.NumTotalFound + pageSize - 1) / pageSize);
            paging.NoBox = true;
            ctx.Set("paging", paging);
            ctx.Set("thumbnails", new WebThumbnails(result.Thumbnails));
            ImageRssServlet.SetRSSLink(ctx, ImageRssServlet.GetLinkSearch(query, page));
            return ctx.GetTemplate("search").Get("Image Search Results");
        }

        public class ImageSearchResult
        {
            public List<Thumbnail> Thumbnails;
            public int NumTotalFound;
        }

        /// <summary>
        /// Page numbers are 1-based: page 3 with 20 per page asks for offsets 40 to 60. Both
        /// offsets are in the cache key, so a different page size produces different keys.
        /// </summary>
        public static ImageSearchResult SearchImages(WebContext ctx, string query, int page)
        {
            int pageSize = AppConfig.Instance.GetThumbnailsPerPageWeb();
            int offStart = (page - 1) * pageSize;
            int offEnd = page * pageSize;
            return WebCache.Instance.Get<ImageSearchResult>(
                "search_img:" + query + ":" + offStart + ":" + offEnd, delegate()
                {
                    ImageSearchResult tmpResult = new ImageSearchResult();
                    tmpResult.Thumbnails = new List<NntpApp.nntp.thumbnail.Thumbnail>();
                    // The callback keeps only thumbnails with non-empty content and returns true
                    // for each call; the total hit count comes back separately through the ref
                    // argument.
                    ReceiveThumbnailDlg dlg = delegate(object param, Thumbnail thumbnail, int totalCountThumbnails)
                    {
                        if (thumbnail != null && thumbnail.Content != null && thumbnail.Content.Length > 0)
                            tmpResult.Thumbnails.Add(thumbnail);
                        return true;
                    };
                    using (RpcClient client = new RpcClient(RpcClient.ServerType.SearchThumbnails))
                        client.SearchThumbnails(query, offStart, offEnd, ref tmpResult.NumTotalFound, dlg, null);
                    return tmpResult;
                });
        }

        /// <summary>
        /// Combo values are the fixed category keys and captions come from resources; the short
        /// version looks up key + ".short", passing the full caption as the third argument.
        /// </summary>
        public static WebComboBox GetCategoriesCombo(WebContext ctx, bool shortVersion)
        {
            var cb = new WebComboBox("category");
            var categories = new string[] { "ALL", "MUSIC", "MOVIE", "EROTIC", "APP", "GAME", "BOOK" };
            foreach (var category in categories)
            {
                string caption = ctx.GetResource("Newsgroup Category", category);
                if (shortVersion)
                    caption = ctx.GetResource("Newsgroup Category", category + ".short", caption);
                cb.AddEntry(category, caption);
            }
            return cb;
        }

        /// <summary>
        /// Reads type on its own with the same filegroup default as Print; the image tab appears
        /// only when the erotic filter in AppConfig is off.
        /// </summary>
        private WebTabControl GetSearchTypeTabs(WebContext ctx)
        {
            string t = ctx.GetParam("type");
            if (StringUtil.IsEmpty(t))
                t = "filegroup";
            var tabs = new WebTabControl();
            tabs.Add("tabnav-folder", "javascript:switchView('filegroup')",
                ctx.GetResource("File Search", "radioTypeThreads"), t == "filegroup");
            tabs.Add("tabnav-data", "javascript:switchView('file')",
                ctx.GetResource("File Search", "radioTypeFiles"), t == "file");
            if (!AppConfig.Instance.GetFilterErotic())
                tabs.Add("tabnav-picture", "javascript:switchView('img')", 
                    ctx.GetResource("Search", "tabImages"), t == "img");
            return tabs;
        }

        private WebElement NoResults(WebContext ctx, string searchText)
        {
            Template template = ctx.GetTemplate("search");
            ctx.Set("no_results1", string.Format(ctx.GetResource("No Search Results", "label1"), searchText));
            ctx.Set("no_results2", ctx.GetResource("No Search Results", "label2"));
            ctx.Set("no_results3", ctx.GetResource("No Search Results", "label3"));
            string result4 = ctx.GetResource("No Search Results", "linkLabel1");
            string exampleQuery = ctx.GetResource("No Search Results", "example_search");
            // The linkLabel1 text marks its link with braces: '{' becomes an anchor to a MOVIE
            // filegroup search for the example query and '}' closes it, and SetNoEsc keeps that
            // markup intact.
            result4 = result4.Replace("{", "<a href=\"/search?q=" + URLEncoding.Encode(exampleQuery) + "&type=filegroup&category=MOVIE&search\">");
            result4 = result4.Replace("}", "</a>");
            ctx.SetNoEsc("no_results4", result4);
            return template.Get("No Results");
        }
    }
}
