/*
 * Renders the info page with the application name, version and download statistics from
 * ServerStatus. When the request is a search, it redirects to the search page instead.
 */
namespace NntpApp.web {
  using nntp;
  using nntp.server;
  using nntp.codec;

  using util;

  //----

  public class ViewInfo : WebElement {

    public ViewInfo() {
    }

    public override void Print(WebContext ctx) {
      // A do_search parameter or a non-empty q turns the request into a redirect by throwing
      // WebRedirect, so nothing below runs.
      if (ctx.IsParam("do_search") || StringUtil.IsNotEmpty(ctx.GetParam("q"))) {
        string query = ctx.GetParam("q", "");
        string category = ctx.GetParam("category", "");
        string type = "filegroup";
        // MUSIC and BOOK searches look for single files; every other category, including an empty
        // one, searches file groups.
        if (category == "MUSIC" || category == "BOOK") {
          type = "file";
        }
        throw new WebRedirect("/search?q=" + URLEncoding.Encode(query) + "&category=" + URLEncoding.Encode(category) + "&type=" + type + "&search=true");
      }
      Template tpl = ctx.GetTemplate("info");
      ctx.Set("appName", NntpApp.nntp.server.Partner.Instance.GetAppName());
      ctx.Set("version", NntpApp.nntp.server.Partner.Instance.GetVersion());

      ServerStatus.Statistics stats = ServerStatus.Instance.GetStatistics();
      ctx.Set("accountStatus", stats.AccountStatus);
      ctx.SetNoEsc("sizeReceived", WebNntpUtil.FormatSize(stats.BytesReceived));
      // A negative percentage is passed as null, so the template gets no progress value.
      ctx.Set("progress", stats.ProgressPercent >= 0 ? stats.ProgressPercent.ToString() : null);
      ctx.SetNoEsc("sizeLeft", WebNntpUtil.FormatSize(stats.SizeLeft));
      ctx.SetNoEsc("speed", WebNntpUtil.FormatColor(stats.SpeedText, stats.SpeedColor));
      ctx.Set("timeLeft", (stats.TimeLeftText != null) ? stats.TimeLeftText : "-");

      ctx.Set("category", ViewSearch.GetCategoriesCombo(ctx, true));

      tpl.Include(ctx, "Main");
    }

  }

}
