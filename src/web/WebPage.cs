/*
 * Renders a full page. Print publishes the toolbar, titles, navigation and html tag into the
 * context, includes the page template's Header, prints the added child elements, then includes the
 * Footer. Subclasses set Title, Toolbar, SelectedTab and the layout flags and add content before
 * Print runs. The nested Navigation element draws the tab bar: it marks the current tab and turns
 * pause and flatrate into command links that return to the current URL.
 */
using System;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.web
{
    public class WebPage: TemplateElementList
    {
        public string Title = "";
        public WebToolbar Toolbar = new WebToolbar();
        public SelectedTabEnum SelectedTab;
        /// <summary>
        /// When true, the html tag gets class "complete"; otherwise a plain html tag is emitted.
        /// </summary>
        public bool UsingColumnLayout;
        public bool ShowProgressInTitle;

        private Template template;

        public WebPage()
        {
        }

        public override void Print(WebContext ctx)
        {
            // All values are set before the Header include, so the header and every child element
            // find them in the context.
            this.template = ctx.GetTemplate("page");
            ctx.Set("Toolbar", Toolbar);
            ctx.Set("WindowTitle", GetWindowTitle());
            ctx.Set("PageTitle", Title);
            ctx.Set("Navigation", new Navigation(this.SelectedTab));
            if (this.UsingColumnLayout)
                ctx.SetNoEsc("htmlTag", "<html class=\"complete\">");
            else
                ctx.SetNoEsc("htmlTag", "<html>");
            template.Include(ctx, "Header");
            base.Print(ctx);
            template.Include(ctx, "Footer");
        }

        private string GetWindowTitle()
        {
            // Example: Title "Search" with ShowProgressInTitle and 42% progress gives "42% -
            // Search - " followed by the app name; progress of 0 or less adds nothing.
            string result = Partner.Instance.GetAppName();
            if (StringUtil.IsNotEmpty(Title))
                result = Title + " - " + result;
            if (ShowProgressInTitle)
            {
                int progress = ServerStatus.Instance.GetStatistics().ProgressPercent;
                if (progress > 0)
                    result = progress + "% - " + result;
            }
            return result;
        }

        /// <summary>
        /// Publishes the content box fragments from the page template as context values; pages that
        /// wrap content in a box call this before their own sections print.
        /// </summary>
        public void InitContentBox(WebContext ctx)
        {
            Template template = ctx.GetTemplate("page");
            ctx.Set("contentBoxBegin", template.Get("ContentBoxBegin"));
            ctx.Set("contentBoxEnd", template.Get("ContentBoxEnd"));
            ctx.Set("contentBoxFiller", template.Get("ContentBoxFiller"));
        }

        private class Navigation : WebElement
        {
            private Template template;
            private SelectedTabEnum selectedTab;

            public Navigation(SelectedTabEnum selectedTab)
            {
                this.selectedTab = selectedTab;
            }

            public override void Print(WebContext ctx)
            {
                this.template = ctx.GetTemplate("navigation");
                template.Include(ctx, "Begin");
                Add(ctx, "/newsgroups", "cp-newsgroups", ctx.GetResource("Toolbar", "bNewsgroups"),
                    this.selectedTab == SelectedTabEnum.Newsgroups);
                Add(ctx, "/search", "cp-search", ctx.GetResource("Toolbar", "bSearch"),
                    this.selectedTab == SelectedTabEnum.Search);
                Add(ctx, "/transferlist", "cp-transfer", ctx.GetResource("Toolbar", "bTransfer"),
                    this.selectedTab == SelectedTabEnum.Transferlist);
                Add(ctx, "/wizard", "cp-wizard", ctx.GetResource("Toolbar", "bAutoDownload"),
                    this.selectedTab == SelectedTabEnum.Wizard);
                // The pause item links to the command opposite to the current state and shows as
                // selected while paused.
                Add(ctx, LinkCmd(ctx, AppEvents.IsPaused ? "pause_off" : "pause_on"),
                    "cp-stop", ctx.GetResource("Toolbar", "bPause"), AppEvents.IsPaused);
                Add(ctx, "/settings", "cp-configure", ctx.GetResource("Toolbar", "bSettings"),
                    this.selectedTab == SelectedTabEnum.Settings);

                // Trial accounts get no flatrate items. Otherwise exactly one of High Speed and
                // Free Download is selected, and each links to the command that turns on its own
                // mode.
                if (!AppConfig.Instance.IsTrialAccount())
                {
                    bool flatrateOn = AppConfig.Instance.GetFlatrateActivated();
                    Add(ctx, LinkCmd(ctx, "flatrate_off"), "cp-highspeed", "High Speed", !flatrateOn);
                    Add(ctx, LinkCmd(ctx, "flatrate_on"), "cp-freedownload", "Free Download", flatrateOn);
                }

                template.Include(ctx, "End");
            }

            private string LinkCmd(WebContext ctx, string cmd)
            {
                // r carries the current request URI, URL-encoded, and t appends the current tick
                // count so each generated link differs.
                return "/cmd/" + cmd + "?r=" + URLEncoding.Encode(ctx.Request.RequestURI) + "&t=" + DateTime.Now.Ticks;
            }

            private void Add(WebContext ctx, string link, string cls, string caption)
            {
                Add(ctx, link, cls, caption, false);
            }

            /// <summary>
            /// Each item overwrites the shared Link, Class and Caption context values just before
            /// its include, so items must be emitted one at a time and in order.
            /// </summary>
            private void Add(WebContext ctx, string link, string cls, string caption, bool selected)
            {
                ctx.Set("Link", link);
                ctx.Set("Class", cls);
                ctx.Set("Caption", caption);
                if (selected)
                    template.Include(ctx, "ItemSelected");
                else
                    template.Include(ctx, "Item");
            }
        }
    }
}
