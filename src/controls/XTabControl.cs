/*
 * Draws a row of tabs along the bottom of this control and shows one content control per tab,
 * placed over a separate content-area control. LayoutTabs recomputes tab positions on every paint,
 * PaintTab draws each tab from image sets for the normal, hover and selected states, and the mouse
 * handlers use the last painted layout to select or close tabs. SelectTab and CloseTab share a
 * history list, so closing the selected tab selects the most recently selected remaining tab.
 * SetContentArea has to be called before any tab is selected, because selection and resizing copy
 * that control's bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.controls
{
    public class XTabControl : UserControl
    {
        /// <summary>
        /// Signature of TabsChanged, which AddTab raises after adding a tab and CloseTab raises
        /// while the closed tab is still in Tabs.
        /// </summary>
        public delegate void TabsChangedHandler();

        /// <summary>
        /// Shared by all instances; each state has a left, middle and right image, and PaintTab
        /// tiles the middle one between the two edges.
        /// </summary>
        private static Image imgSelLeft = ImagesControls.TabSelLeft;
        private static Image imgSelMiddle = ImagesControls.TabSelMiddle;
        private static Image imgSelRight = ImagesControls.TabSelRight;
        private static Image imgOverLeft = ImagesControls.TabOverLeft;
        private static Image imgOverMiddle = ImagesControls.TabOverMiddle;
        private static Image imgOverRight = ImagesControls.TabOverRight;
        private static Image imgLeft = ImagesControls.TabLeft;
        private static Image imgMiddle = ImagesControls.TabMiddle;
        private static Image imgRight = ImagesControls.TabRight;

        /// <summary>
        /// Close-button images for unselected, hovered and selected tabs; imgBackground is tiled
        /// across the bottom of the control on every paint.
        /// </summary>
        private static Image imgNormClose = ImagesControls.TabNormClose;
        private static Image imgOverClose = ImagesControls.TabOverClose;
        private static Image imgSelClose = ImagesControls.TabSelClose;
        private static Image imgBackground = ImagesControls.TabBackground;

        /// <summary>
        /// One tab entry; Bounds and BoundsCloseBox are recomputed during painting and are not
        /// meant to be set by callers.
        /// </summary>
        public class Tab
        {
            public string Text;
            /// <summary>
            /// When null, PaintTab shortens the text with GraphicsUtil.ShortenText and ".."
            /// instead.
            /// </summary>
            public TableShortenAlgorithm TextShortenAlgorithm;
            public Control Content;
            public Image Image;    // maybe null
            /// <summary>
            /// Only CloseTab reads this flag; Dispose(bool) of the control disposes the content of
            /// every tab still in Tabs whatever its value.
            /// </summary>
            public bool Dispose = true; // if false, hides and keeps content

            // layout for painting:
            public Rectangle Bounds = Rectangle.Empty;
            /// <summary>
            /// Stays empty until the tab is first painted, so until then IsOverCloseButton is false
            /// for the tab.
            /// </summary>
            public Rectangle BoundsCloseBox = Rectangle.Empty;
        }

        /// <summary>
        /// Subscribers are invoked without arguments and must read Tabs themselves.
        /// </summary>
        public event TabsChangedHandler TabsChanged;
        /// <summary>
        /// List order is the left-to-right painting order; adding through AddTab keeps the content
        /// hidden and raises TabsChanged.
        /// </summary>
        public List<Tab> Tabs = new List<Tab>();
        /// <summary>
        /// Upper limit for the width LayoutTabs gives each tab when the strip has spare room.
        /// </summary>
        public int MaxWidthPerTab = 240;
        /// <summary>
        /// Each tab appears here at most once, because SelectTab removes it before appending it.
        /// </summary>
        private List<Tab> history = new List<Tab>(); // LIFO of previously selected tabs. used when current tab is closed.
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set by every MouseDown and read by the DoubleClick that follows it; it stays false only
        /// when the left button went down on a tab outside its close box, so only those double
        /// clicks close a tab.
        /// </summary>
        private bool ignoreDoubleClick;

        /// <summary>
        /// Null when no tab is selected, for example after the last tab in history is closed.
        /// </summary>
        public Tab SelectedTab;

        /// <summary>
        /// Tab under the pointer, kept up to date by MouseMove and cleared by MouseLeave; clicks
        /// are handled against this tab rather than by hit-testing again.
        /// </summary>
        private Tab mouseOverTab;
        private bool overClose;

        /// <summary>
        /// Hidden placeholder whose Bounds the selected tab's content copies.
        /// </summary>
        private Control contentArea;

        public XTabControl()
        {
            // Paint redraws the whole strip, so double buffering and painting only in WM_PAINT
            // avoid visible flicker.
            SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            InitializeComponent();
        }

        /// <summary>
        /// Hides the placeholder; its Bounds are then read by SelectTab, Parent_Resize and
        /// ContentAreaResized.
        /// </summary>
        public void SetContentArea(Control content)
        {
            content.Visible = false;
            this.contentArea = content;
        }

        /// <summary>
        /// Appends the tab without selecting it and parents its content to this control's own
        /// parent, so the content sits beside the strip. Any exception is swallowed, so with null
        /// content the tab is still in Tabs and is returned.
        /// </summary>
        public Tab AddTab(string text, Control content)
        {
            Tab tab = new Tab();
            tab.Text = text;
            tab.Content = content;
            Tabs.Add(tab);
            try
            {
                content.Visible = false;
                tab.Content.Parent = this.Parent;
                Invalidate();
                if (TabsChanged != null) TabsChanged();
            }
            catch { }
            return tab;
        }

        /// <summary>
        /// AddTab followed by SelectTab; since the new tab is never the current one, it always ends
        /// up selected unless SelectTab fails and logs.
        /// </summary>
        public Tab AddTabAndSelect(string text, Control control)
        {
            Tab newTab = AddTab(text, control);
            SelectTab(newTab);
            return newTab;
        }
        
        public void SelectTab(Tab tab)
        {
            // Does nothing for null, for the current tab or for a tab not in Tabs.
            if (tab == null || tab == SelectedTab || !Tabs.Contains(tab))
            {
                return;
            }
            try
            {
                // The new content is sized and shown before the old content is hidden, so the
                // content area never shows as empty.
                tab.Content.Bounds = contentArea.Bounds;
                tab.Content.Visible = true;
                if (SelectedTab != null && SelectedTab.Content != null)
                {
                    try
                    {
                        SelectedTab.Content.Hide(); // Prevent flickering when changing tabs
                    }
                    catch { }
           
                }
                SelectedTab = tab;
                // Content implementing TabSelectedListener is told only after SelectedTab already
                // points at it.
                if (tab.Content is TabSelectedListener) ((TabSelectedListener)tab.Content).TabSelected();
                
                // Moves the tab to the end of history; for example [A, B, C] becomes [B, C, A]
                // when A is selected.
                history.Remove(tab);
                history.Add(tab);
                Invalidate();
            }
            catch (Exception ex)
            {
                // A failure is only logged, so SelectedTab may stay unchanged if an early step
                // throws.
                AppLog.Log(ex);
            }
        }
        
        /// <summary>
        /// Removing the tab from history first keeps it from being chosen as its own replacement;
        /// for example, with history [A, B, C] and C selected, closing C selects B. Tabs that were
        /// never selected are not in history and are never chosen; with history empty, SelectedTab
        /// becomes null.
        /// </summary>
        public void CloseTab(Tab tab)
        {
            history.Remove(tab);
            if (TabsChanged != null) TabsChanged();
            if (SelectedTab == tab)
            {
                if (history.Count > 0)
                {
                    SelectTab(history[history.Count - 1]);
                }
                else
                {
                    SelectedTab = null;
                }
            }
            // Refresh paints the strip synchronously, so it is updated before the closed content
            // is hidden and disposed.
            Tabs.Remove(tab);
            Refresh();
            // Both branches hide the closed content and repaint the newly selected content; only
            // this branch also disposes it.
            if (tab.Dispose)
            {
                tab.Content.Visible = false;
                if (SelectedTab != null && SelectedTab.Content != null)
                {
                    try
                    {
                        SelectedTab.Content.Refresh();
                    }
                    catch { }
                }
                try
                {
                    tab.Content.Dispose();
                }
                catch { }
            }
            else
            {
                tab.Content.Visible = false;
                if (SelectedTab != null && SelectedTab.Content != null)
                {
                    try
                    {
                        SelectedTab.Content.Refresh();
                    }
                    catch { }
                }
            }
        }
        
        /// <summary>
        /// Disposes the content of every remaining tab, catching each failure separately so one
        /// failure does not stop the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Tab tab in Tabs)
                {
                    try
                    {
                        tab.Content.Dispose();
                    }
                    catch { }
                }

                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The default height of 30 matches the fixed tab height used by LayoutTabs.
        /// </summary>
        void InitializeComponent()
        {
            this.Name = "XTabControl";
            this.Size = new Size(672, 30);
            this.Resize += new EventHandler(this.XTabControl_Resize);
            this.Load += new EventHandler(this.XTabControl_Load);
            this.CursorChanged += new EventHandler(this.XTabControl_CursorChanged);
            this.MouseUp += new MouseEventHandler(this.XTabControl_MouseUp);
            this.Paint += new PaintEventHandler(XTabControl_Paint);
            this.DoubleClick += new EventHandler(XTabControl_DoubleClick);
            this.MouseMove += new MouseEventHandler(XTabControl_MouseMove);
            this.MouseLeave += new EventHandler(XTabControl_MouseLeave);
            this.MouseDown += new MouseEventHandler(XTabControl_MouseDown);
        }

        /// <summary>
        /// Unselected tabs are drawn first and the selected tab last, so its widened shape covers
        /// its neighbours' edges. A gray line closes the bottom edge, and failures are logged
        /// instead of being thrown out of Paint.
        /// </summary>
        void XTabControl_Paint(object sender, PaintEventArgs ea)
        {
            try
            {
                Graphics g = ea.Graphics;

                LayoutTabs();

                PaintImageTiled(g, 0, this.Height - imgBackground.Height - 1, this.Width, imgBackground);

                foreach (Tab tab in Tabs)
                {
                    if (tab == SelectedTab) continue;
                    PaintTab(g, tab);
                }
                foreach (Tab tab in Tabs)
                {
                    if (tab == SelectedTab)
                    {
                        PaintTab(g, tab);
                    }
                }
                g.DrawLine(Pens.Gray, new Point(0, this.Height - 1), new Point(this.Width - 1, this.Height - 1));
            }
            catch (Exception ex)
            {
                AppLog.Log("XTabControl.Paint", ex);
            }
        }

        /// <summary>
        /// The selected state takes priority over hover, because isMouseOver is false for the
        /// selected tab.
        /// </summary>
        private void PaintTab(Graphics g, Tab tab)
        {
            bool isSelected = (SelectedTab == tab);
            bool isMouseOver = (!isSelected && mouseOverTab == tab);

            Image imgLeft, imgRight, imgMiddle;
            Color colText;
            if (isSelected)
            {
                imgLeft = XTabControl.imgSelLeft;
                imgRight = XTabControl.imgSelRight;
                imgMiddle = XTabControl.imgSelMiddle;
                colText = Color.FromArgb(0x00, 0x00, 0x00);
            }
            else if (isMouseOver)
            {
                imgLeft = XTabControl.imgOverLeft;
                imgRight = XTabControl.imgOverRight;
                imgMiddle = XTabControl.imgOverMiddle;
                colText = Color.FromArgb(0x00, 0x00, 0x32);
            }
            else
            {
                imgLeft = XTabControl.imgLeft;
                imgRight = XTabControl.imgRight;
                imgMiddle = XTabControl.imgMiddle;
                colText = Color.FromArgb(0x66, 0x66, 0x66);
            }

            // The hover close image is used only while the pointer is over this tab's own close
            // box.
            Image imgClose = isSelected ? imgSelClose : imgNormClose;
            if (overClose && mouseOverTab == tab)
            {
                imgClose = imgOverClose;
            }

            // The drawing rectangle sits one pixel above Bounds.
            Rectangle rect = new Rectangle(tab.Bounds.Left, tab.Bounds.Top - 1, tab.Bounds.Width, tab.Bounds.Height);
            // The selected tab is widened to overlap its neighbours: with Bounds left 100 and
            // width 80 it is drawn from 99 to 182. The first tab gets adjustLeft 1 instead, so
            // with left 0 it is drawn from 1 to 82 and stays inside the control.
            if (isSelected)
            {
                int adjustLeft = -1;
                if (Tabs.Count > 0 && tab == Tabs[0]) adjustLeft = 1;
                rect = new Rectangle(rect.Left + adjustLeft, rect.Top, rect.Width + 2 - adjustLeft, rect.Height);
            }
            // Draw left edge
            g.DrawImage(imgLeft, rect.Left, rect.Bottom - imgLeft.Height, imgLeft.Width, imgLeft.Height);

            // Draw middle, repeated as needed
            PaintImageTiled(g, rect.Left + 3, rect.Bottom - imgMiddle.Height, rect.Width - 6, imgMiddle);

            // Draw right edge
            g.DrawImage(imgRight, rect.Right - imgRight.Width, rect.Bottom - imgRight.Height, imgRight.Width, imgRight.Height);

            // Close button
            int closeTop = rect.Top + 10;
            // The close button is placed 20 pixels in from the right of Bounds, not of the widened
            // rectangle, so it does not move when the tab is selected.
            int closeLeft = tab.Bounds.Right - 20;
            tab.BoundsCloseBox = new Rectangle(closeLeft, closeTop, imgClose.Width, imgClose.Height);
            // Enlarges the clickable area by 7 pixels on each side, so a 10 by 10 image gives a 24
            // by 24 target. It is stored while painting, so hit testing always uses the last
            // painted position.
            tab.BoundsCloseBox.Inflate(7, 7);
            g.DrawImage(imgClose, closeLeft, closeTop);

            // Draw logo icon
            int x = tab.Bounds.Left + 5;
            int y = rect.Top + 10;
            if (tab.Image != null)
            {
                // The icon is drawn at most 16 by 16 pixels, and the text is moved 18 pixels right
                // to make room for it.
                int w = Math.Min(16, tab.Image.Width);
                int h = Math.Min(16, tab.Image.Height);
                g.DrawImage(tab.Image, x, y - 1, w, h);
                x += 18;
            }

            // Draw text
            Font font = Font;
            // Leaves 24 pixels for the close button: an unselected tab with Bounds left 0, width
            // 120 and no icon gets x = 5 and textWidth = 120 - 5 - 24 = 91.
            int textWidth = rect.Right - x - 24;
            if (isSelected) textWidth -= 2;
            // Null text is treated as empty before shortening.
            string text = tab.Text ?? "";
            if (tab.TextShortenAlgorithm != null)
            {
                text = tab.TextShortenAlgorithm(g, font, textWidth, text);
            }
            else
            {
                text = GraphicsUtil.ShortenText(g, font, textWidth, text, "..", true);
            }
            using (Brush br = new SolidBrush(colText))
            {
                g.DrawString(text, font, br, x, y);
            }
        }

        /// <summary>
        /// Gives every tab an equal share of the width minus 10, capped at MaxWidthPerTab, all 30
        /// pixels high and aligned to the bottom. With Width 610 and four tabs each gets 150
        /// pixels, and with two tabs 300 is capped to 240. Positions accumulate as doubles, so
        /// rounding does not build up: three tabs across 100 start at 0, 33 and 66. The tab count
        /// is replaced by 1 when zero, so the division is safe.
        /// </summary>
        void LayoutTabs()
        {
            int width = this.Width - 10;
            
            double tabWidth = (double)width / (Tabs.Count > 0 ? Tabs.Count : 1);
            if (tabWidth > MaxWidthPerTab)
            {
                tabWidth = MaxWidthPerTab;
            }
            int height = 30;
            int top = Height - height;
            double curx = 0d;
            foreach (Tab tab in Tabs)
            {
                tab.Bounds = new Rectangle((int)curx, top, (int)tabWidth, height);
                curx += tabWidth;
            }
        }

        // Paint an image as needed to cover the entire width.
        private static void PaintImageTiled(Graphics g, int x, int y, int width, Image img)
        {
            // Each pass draws one copy and moves right; the last copy is scaled into the remaining
            // width, so width 25 with a 10-pixel image draws 10, 10 and 5. A width of zero or less
            // draws nothing.
            while (width > 0)
            {
                int w = Math.Min(width, img.Width);
                g.DrawImage(img, x, y, w, img.Height);
                x += w;
                width -= w;
            }
        }


        /// <summary>
        /// Draws a vertical gradient one horizontal line at a time by interpolating each RGB
        /// channel. With red going from 0 to 100 over a height of 4, the lines get 0, 25, 50 and
        /// 75, so colB itself is never drawn. Heights of 1 or less draw nothing.
        /// </summary>
        private static void DrawShaded(Graphics g, Rectangle rect, Color colA, Color colB)
        {
            if (rect.Height <= 1) return;

            double incr = (double)(colB.R - colA.R) / (double)rect.Height;
            double incrG = (double)(colB.G - colA.G) / rect.Height;
            double incrB = (double)(colB.B - colA.B) / rect.Height;

            for (int i = 0; i < rect.Height; i++)
            {
                Color col = Color.FromArgb(
                        (int)(colA.R + incr * i),
                        (int)(colA.G + incrG * i),
                        (int)(colA.B + incrB * i));
                Pen pen = new Pen(col, 1);
                g.DrawLine(pen, rect.Left, i + rect.Top, rect.Right, i + rect.Top);
                pen.Dispose();
            }

        }

        /// <summary>
        /// Returns the first tab whose last laid-out Bounds contains the point, or null.
        /// </summary>
        private Tab GetTabAt(int x, int y)
        {
            foreach (Tab tab in Tabs)
            {
                if (tab.Bounds.Contains(x, y))
                {
                    return tab;
                }
            }
            return null;
        }

        void XTabControl_Resize(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Subscribed in XTabControl_Load; keeps the selected content matching the content area
        /// when the parent resizes.
        /// </summary>
        void Parent_Resize(object sender, EventArgs e)
        {
            if (SelectedTab != null)
            {
                SelectedTab.Content.Bounds = contentArea.Bounds;
            }            
        }

        /// <summary>
        /// Repaints only when the hovered tab or the over-close state changes, not on every pointer
        /// movement.
        /// </summary>
        void XTabControl_MouseMove(object sender, MouseEventArgs e)
        {
            Tab tab = GetTabAt(e.X, e.Y);
            bool ovr = IsOverCloseButton(e.X, e.Y);
            if (tab != mouseOverTab)
            {
                this.overClose = ovr;
                mouseOverTab = tab;
                Refresh();
            }
            else if (ovr != overClose)
            {
                overClose = ovr;
                Refresh();
            }
        }

        /// <summary>
        /// overClose is left as it is, which does not matter because PaintTab uses it only together
        /// with mouseOverTab.
        /// </summary>
        void XTabControl_MouseLeave(object sender, EventArgs e)
        {
            if (mouseOverTab != null)
            {
                mouseOverTab = null;
                Refresh();
            }
        }

        /// <summary>
        /// A left click on the close box closes the hovered tab and a left click elsewhere on it
        /// selects it; middle and right clicks close it. Only a left click that selects a tab
        /// clears ignoreDoubleClick.
        /// </summary>
        void XTabControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ignoreDoubleClick = true;
                if (mouseOverTab != null)
                {
                    if (IsOverCloseButton(e.X, e.Y))
                    {
                        CloseTab(mouseOverTab);
                    }
                    else
                    {
                        ignoreDoubleClick = false;
                        SelectTab(mouseOverTab);
                    }
                }
            }
            else if (e.Button == MouseButtons.Middle || e.Button == MouseButtons.Right)
            {
                ignoreDoubleClick = true;
                if (mouseOverTab != null)
                {
                    CloseTab(mouseOverTab);
                }
            }
            else
            {
                ignoreDoubleClick = true;
            }
        }

        /// <summary>
        /// Only the hovered tab's close box is tested.
        /// </summary>
        private bool IsOverCloseButton(int x, int y)
        {
            return (mouseOverTab != null && mouseOverTab.BoundsCloseBox.Contains(x, y));
        }

        /// <summary>
        /// Parent events are subscribed only if a parent exists when the control loads.
        /// </summary>
        private void XTabControl_Load(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                Parent.Resize += new EventHandler(Parent_Resize);
                Parent.CursorChanged += new EventHandler(Parent_CursorChanged);

            }
        }

        /// <summary>
        /// For callers that move or resize the content area without the parent resizing; failures
        /// are swallowed.
        /// </summary>
        public void ContentAreaResized()
        {
            if (SelectedTab != null)
            {
                try
                {
                    SelectedTab.Content.Bounds = contentArea.Bounds;
                }
                catch { }
            }            
        }

        /// <summary>
        /// Copies this control's cursor to every tab's content and to the content area, ignoring
        /// any that fail.
        /// </summary>
        void XTabControl_CursorChanged(object sender, EventArgs e)
        {
            foreach (Tab tab in Tabs)
            {
                try
                {
                    tab.Content.Cursor = this.Cursor;
                } catch {}
            }
            try
            {
                contentArea.Cursor = this.Cursor;
            }
            catch { }
        }

        /// <summary>
        /// Setting Cursor raises CursorChanged, which passes the parent's cursor on to all tab
        /// contents.
        /// </summary>
        void Parent_CursorChanged(object sender, System.EventArgs e)
        {
            this.Cursor = this.Parent.Cursor;
        }

        /// <summary>
        /// Does nothing when no tab is selected.
        /// </summary>
        public void CloseCurrentTab()
        {
            Tab tabToClose = SelectedTab;
            if (tabToClose != null)
            {
                CloseTab(tabToClose);
            }
        }

        /// <summary>
        /// Closes the hovered tab unless the preceding MouseDown set the flag, then clears the flag
        /// for the next gesture.
        /// </summary>
        void XTabControl_DoubleClick(object sender, EventArgs e)
        {
            if (!ignoreDoubleClick && mouseOverTab != null)
            {
                CloseTab(mouseOverTab);
            }
            ignoreDoubleClick = false;
        }

        /// <summary>
        /// Clears the flag so that a later double click is judged only by its own MouseDown.
        /// </summary>
        void XTabControl_MouseUp(object sender, MouseEventArgs e)
        {
            ignoreDoubleClick = false;
        }

        #region TabSelectedListener class members
        /// <summary>
        /// Content controls can implement this to be told, through SelectTab, each time their tab
        /// becomes the selected tab.
        /// </summary>
        public interface TabSelectedListener
        {
            void TabSelected();
        }

        #endregion
    }
}
