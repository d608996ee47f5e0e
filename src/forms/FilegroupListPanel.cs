/*
 * Shows a list of file groups as a sortable table, with a toolbar and a context menu that act on
 * the selection. The columns are built when the toolbar raises Load. Open replaces the rows,
 * resets the toolbar to an empty selection and gives the context menu a callback to the table's
 * current selection. After that, SelectionChanged keeps the toolbar in step. When the table raises
 * Sort, the panel stores the column and direction and hands the list to NntpUtil. A double-click
 * opens the group in a view chosen by the clicked column.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using XColor = NntpApp.util.XColor;
using XTextStyle = NntpApp.util.XTextStyle;

namespace NntpApp.forms
{
    public class FilegroupListPanel : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        private TableFilegroup table;
        private ThreadButtonBar toolbar;
        private ThreadContextControl ctxMenu;

        public FilegroupListPanel()
        {
            InitializeComponent();
            WinUtil.InitColors(this);
        }

        /// <summary>
        /// A null list is treated as empty. The toolbar starts with no threads, and
        /// table_SelectionChanged fills it in later. The context menu gets a delegate instead of a
        /// list, so it reads the selection at the time it is used.
        /// </summary>
        public void Open(List<Filegroup> filegroups)
        {
            if (filegroups == null)
                filegroups = new List<Filegroup>();
            table.ReplaceItems(filegroups);
            toolbar.SetThreads(new List<Filegroup>());
            table.ContextMenuStrip = ctxMenu.ctxMenu;
            ctxMenu.SetSelectionSource(delegate { return GetSelectedFilegroups(); });
            table.SetSort(null, true);
        }

        /// <summary>
        /// Same as opening an empty list, which also re-hooks the context menu.
        /// </summary>
        public void Clear()
            => Open(new List<Filegroup>());

        /// <summary>
        /// Order matters: the audio column(s) go between rating and title. Localize runs last, so
        /// it sees every column. The status column is held at 20 pixels by MaxWidth, and the info
        /// column cannot be resized.
        /// </summary>
        private void InitTable()
        {
            var col = table.AddColumn("status", "", 20); col.MaxWidth = 20; col.AddImage(colStatus, 20);
            col = table.AddColumn("date", "Date", 70); col.AddText(colDate);
            col = table.AddColumn("size", "Size", 55); col.AddTextStyle(colSize);
            col = table.AddColumn("count", "Num", 30); col.AddTextStyle(colCount);
            col = table.AddColumn("info", "", 16); col.AddImage(colInfo, 16); col.CanResize = false;
            col = table.AddColumn("rating", "", 44); col.AddImage(colRating, 44);

            NntpApp.nntp.audio.AudioPlayerUtilWindows.AddColumnFilegroup(table);

            col = table.AddColumn("title", "Title", 300); col.AddTextStyle(colTitle);

            table.Localize(XResource.Section("Newsgroup Filegroups Tab"));
        }

        private Image colStatus(Filegroup fg)
        {
            return Images.Get(NntpUtil.GetThreadIcon(fg, true, true));
        }
        private Image colRating(Filegroup fg)
        {
            return Images.Get(NntpUtil.GetThreadRatingStars(fg));
        }
        private XTextStyle colTitle(Filegroup fg)
        {
            return NntpUtil.GetThreadTitle(fg);
        }
        private XTextStyle colCount(Filegroup fg)
        {
            // The count is centred, and dimmed to gray when the group has 0 or 1 files.
            var ts = new XTextStyle(fg.CountFiles.ToString()); ts.Align = ColumnAlign.Middle;
            if (fg.CountFiles <= 1) ts.Color = XColor.DimGray;
            return ts;
        }
        private XTextStyle colSize(Filegroup fg)
        {
            return NntpUtil.FormatSizeStyle(fg.Size);
        }
        private XTextStyle colNewsgroup(Filegroup fg)
        {
            return new XTextStyle(fg.Newsgroup) { Shorten = TextShortenAlgorithm.PathSpace };
        }
        private string colDate(Filegroup fg)
        {
            return NntpUtil.FormatDate(fg.LastDate);
        }
        private Image colInfo(Filegroup fg)
        {
            return fg.IsNfo ? Images.InfoSmall : null;
        }

        /// <summary>
        /// The columns are built when the toolbar raises Load, not in the constructor.
        /// </summary>
        private void toolbar_Load(object sender, System.EventArgs e)
        {
            InitTable();
        }
        private void table_SelectionChanged(List<Filegroup> selectedItems)
        {
            toolbar.SetThreads(selectedItems);
        }
        private List<Filegroup> GetSelectedFilegroups()
        {
            return table.GetSelectedItems();
        }
        /// <summary>
        /// The view stays Unset unless the click lands on a column with matching data. For example,
        /// a click on "rating" with NumComments 3 gives Ratings; with 0 it stays Unset. A null fg
        /// is passed on as is.
        /// </summary>
        private void table_DoubleClickItem(Filegroup fg, int index, string column)
        {
            FilegroupView view = FilegroupView.Unset;

            bool isThreadInfo = column == "info" && fg != null && fg.IsNfo;
            if (isThreadInfo)
                view = FilegroupView.Info;

            bool isThreadRating = column == "rating" && fg != null && fg.NumComments > 0;
            if (isThreadRating)
                view = FilegroupView.Ratings;

            NntpApp.nntp.server.ZalraDorUtil.OpenFilegroup(this, fg, view);
        }

        /// <summary>
        /// The last requested column and direction, kept between Sort events.
        /// </summary>
        private string sortColumn;
        private bool sortDown;

        private void table_Sort(List<Filegroup> list, string column, bool down)
        {
            sortColumn = column;
            sortDown = down;
            Sort(list);
        }
        /// <summary>
        /// Uses the stored state, so table_Sort must set it first.
        /// </summary>
        private void Sort(List<Filegroup> list)
        {
            NntpUtil.SortFilegroups(list, sortColumn, sortDown);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the table's SelectionChanged, Sort and DoubleClickItem events, and the toolbar's
        /// Load event. ctxMenu is a hidden control whose menu strip Open assigns to the table.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolbar = new ThreadButtonBar();
            this.table = new TableFilegroup();
            this.ctxMenu = new ThreadContextControl();
            this.SuspendLayout();
            // 
            // toolbar
            // 
            this.toolbar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.toolbar.Location = new System.Drawing.Point(3, 3);
            this.toolbar.Name = "toolbar";
            this.toolbar.Size = new System.Drawing.Size(959, 36);
            this.toolbar.TabIndex = 1;
            this.toolbar.Load += new System.EventHandler(this.toolbar_Load);
            // 
            // table
            // 
            this.table.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.table.BackColor = System.Drawing.SystemColors.Control;
            this.table.CanChangeSelection = true;
            this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.table.HeaderHeight = 18;
            this.table.ItemHeight = 16;
            this.table.Location = new System.Drawing.Point(3, 40);
            this.table.Name = "table";
            this.table.ScrollBarAlwaysVisible = false;
            this.table.SelectionMode = System.Windows.Forms.SelectionMode.One;
            this.table.Size = new System.Drawing.Size(959, 518);
            this.table.TabIndex = 0;
            this.table.SelectionChanged += this.table_SelectionChanged;
            this.table.Sort += this.table_Sort;
            this.table.DoubleClickItem += this.table_DoubleClickItem;
            // 
            // ctxMenu
            // 
            this.ctxMenu.Location = new System.Drawing.Point(441, 378);
            this.ctxMenu.Name = "ctxMenu";
            this.ctxMenu.Size = new System.Drawing.Size(159, 32);
            this.ctxMenu.TabIndex = 2;
            this.ctxMenu.Visible = false;
            // 
            // FilegroupListPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ctxMenu);
            this.Controls.Add(this.toolbar);
            this.Controls.Add(this.table);
            this.Name = "FilegroupListPanel";
            this.Size = new System.Drawing.Size(965, 558);
            this.ResumeLayout(false);
        }
    }
}
