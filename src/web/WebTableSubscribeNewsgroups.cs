/*
 * Newsgroup table with a checkbox keyed by the group name, an icon, a name label tied to that
 * checkbox and a size bar; when IsSelected is set, the groups it accepts start checked.
 */
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.web
{
    public class WebTableSubscribeNewsgroups: WebTable<Newsgroup>
    {
        public delegate bool IsSelectedDlg(Newsgroup ng);

        public IsSelectedDlg IsSelected;

        public WebTableSubscribeNewsgroups(List<Newsgroup> list)
            : base(list)
        {
        }

        public override void Print(WebContext ctx)
        {
            AddColumnCheckbox("", delegate(Newsgroup ng) { return ng.Name; },
                delegate(Newsgroup ng) { return (IsSelected != null && IsSelected(ng)); });

            AddColumnImage("", "20px", delegate(Newsgroup ng) { return WebNntpUtil.GetNewsgroupIcon(ng); });
            AddColumn(ctx.GetResource("Newsgroup Tab", "col_name"), delegate(Newsgroup ng)
            {
                var nameEscaped = HttpUtil.Escape(ng.Name);
                return "<label for=\"" + nameEscaped + "\">" + nameEscaped + "</label>";
            });
            AddColumn(ctx.GetResource("", "size"), "75px", delegate(Newsgroup ng)
            {
                // The bar width scales the size value to the 75px column: 100 gives 75, and 50
                // gives 37 after integer division. The image comes from the current theme's
                // resource path.
                int width = NntpUtil.GetNewsgroupSize(ng) * 75 / 100;
                return "<img src=\"" + ResourceServlet.PathPrefix + WebTheme.Current.ID + "/progressbar.png\" width=\"" + width + "\" height=\"12\">";
            });

            base.Print(ctx);
        }
    }
}
