/*
 * Generic HTML table over a list. Callers register columns as a caption, an optional width and a
 * delegate that turns an item into cell HTML. Print writes one header row, then one row per item
 * with one cell per column in registration order. Image and checkbox columns are plain columns
 * whose delegate wraps the caller's delegate.
 */
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.web
{
    public class WebTable<T>: WebElement
    {
        public delegate string GetTextDlg(T item);
        public delegate bool GetSelectedDlg(T item);

        private class Column
        {
            public string Caption;
            public GetTextDlg GetText;
            public string Width;
        }

        private List<T> list;
        private List<Column> columns = new List<Column>();

        /// <summary>
        /// The list is kept by reference and read only when Print runs.
        /// </summary>
        public WebTable(List<T> list)
        {
            this.list = list;
        }

        public void AddColumn(string caption, string width, GetTextDlg getText)
        {
            var col = new Column();
            col.Caption = caption;
            col.Width = width;
            col.GetText = getText;
            columns.Add(col);
        }

        public void AddColumn(string caption, GetTextDlg getText)
        {
            AddColumn(caption, null, getText);
        }

        public void AddColumnImage(string caption, string width, GetTextDlg getImage)
        {
            AddColumn(caption, width, delegate(T item)
            {
                // The result of getImage goes through WebUtil.Image to build the cell content.
                return WebUtil.Image(getImage(item));
            });
        }

        public void AddColumnImage(string caption, GetTextDlg getImage)
        {
            AddColumnImage(caption, null, getImage);
        }

        public void AddColumnCheckbox(string caption, GetTextDlg getID)
        {
            AddColumnCheckbox(caption, getID, null);
        }

        /// <summary>
        /// Checkbox cells are fixed at 20px, and an item with an empty ID gets an empty cell. The
        /// escaped ID is both the id and the value, so a label for that ID toggles the box. Without
        /// getSelected every box starts unchecked.
        /// </summary>
        public void AddColumnCheckbox(string caption, GetTextDlg getID, GetSelectedDlg getSelected)
        {
            AddColumn(caption, "20px", delegate(T item)
            {
                string id = getID(item);
                if (StringUtil.IsEmpty(id))
                    return "";
                var escapedId = HttpUtil.Escape(id);
                bool selected = (getSelected != null && getSelected(item));
                return "<input type=\"checkbox\" name=\"ID\" id=\"" + escapedId +
                    "\" value=\"" + escapedId + "\"" + (selected ? " checked" : "") + ">";
            });
        }

        public override void Print(WebContext ctx)
        {
            ctx.Write("<table class=\"list\" border=\"0\" cellspacing=\"0\" cellpadding=\"3\" width=\"100%\">\r\n");
            ctx.Write("<thead>");
            ctx.Write("<tr>");
            foreach (var col in columns)
            {
                // A width becomes an inline style on the header and on every cell of the column; a
                // null width leaves sizing to the browser.
                if (col.Width != null)
                    ctx.Write(string.Format("<th style=\"width: {1}\">{0}</th>", col.Caption, col.Width));
                else
                    ctx.Write(string.Format("<th>{0}</th>", col.Caption));
            }
            ctx.Write("</tr>");
            ctx.Write("</thead>\r\n");
            ctx.Write("<tbody>");
            foreach (var item in list)
            {
                ctx.Write("<tr>");
                foreach (var col in columns)
                {
                    if (col.Width != null)
                        ctx.Write("<td style=\"width: " + col.Width + "\">");
                    else
                        ctx.Write("<td>");
                    // Cell text is written exactly as returned, so each delegate handles its own
                    // escaping.
                    ctx.Write(col.GetText(item));
                    ctx.Write("</td>");
                }
                ctx.Write("</tr>");
            }
            ctx.Write("</tbody>\r\n");
            ctx.Write("</table>\r\n");
        }
    }
}
