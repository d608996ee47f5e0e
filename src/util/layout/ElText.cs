/*
 * Lays out a string as word fragments on the shared LayoutContext, recording each fragment's
 * rectangle and a sequence number taken from ctx.seq. Painting, hit-testing, copying selected text
 * and mapping a point to a position then use those records. Layout must run first, since the other
 * methods only read the fragment list it rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace NntpApp.util.layout {
    /// <summary>
    /// Text that flows and wraps at spaces; "\n" in it breaks the line. Spaces are kept as
    /// written, so fixed-pitch text keeps its columns.
    /// </summary>
    public class ElText : Element {

        public delegate void ClickedDlg(string text, object param);

        public readonly Font Font;
        public readonly string Text;
        /// <summary>Empty means the control's text colour.</summary>
        public Color ColorTextNormal = Color.Empty;
        public Color ColorBackNormal = Color.Transparent;
        /// <summary>Pixels the text is drawn lower than the line.</summary>
        public int OffsetY;
        public HAlignEnum HAlign = HAlignEnum.Left;

        internal class Fragment {
            public string Text;
            public Rectangle Bounds;
            /// <summary>
            /// Gives the fragment's order across all elements of one layout; selection and GetText
            /// compare ranges of these numbers.
            /// </summary>
            public int Seq;
        }

        internal List<Fragment> fragments = new List<Fragment>();

        private static readonly StringFormat format = CreateFormat();

        private static StringFormat CreateFormat() {
            StringFormat f = (StringFormat)StringFormat.GenericTypographic.Clone();
            // Trailing spaces must count in the width because every word carries the spaces after
            // it; NoWrap keeps a measured word on one line.
            f.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            return f;
        }

        public ElText(Font font, string text) {
            this.Font = font;
            // A null text is stored as "", so Layout never splits null.
            this.Text = text != null ? text : "";
        }

        internal static int Measure(Graphics g, Font font, string s) {
            return (int)Math.Ceiling(g.MeasureString(s, font, PointF.Empty, format).Width);
        }

        public override void Layout(LayoutContext ctx) {
            fragments.Clear();
            Graphics g = ctx.Graphics;
            int height = Font.Height;
            // "\r\n" counts as one break, and NextLine is called once for each line after the
            // first.
            string[] lines = Text.Replace("\r\n", "\n").Split('\n');
            for (int l = 0; l < lines.Length; l++) {
                if (l > 0) {
                    ctx.NextLine();
                }
                string line = lines[l];
                // Alignment applies only to single-line text that fits in the remaining width, and
                // Math.Max never moves the start left: with Left 0, Right 200, CurX 10 and width
                // 50, Right starts at 150 and Center at 75.
                if (HAlign != HAlignEnum.Left && lines.Length == 1) {
                    int w = Measure(g, Font, line);
                    if (ctx.CurX + w <= ctx.Right) {
                        ctx.CurX = Math.Max(ctx.CurX, HAlign == HAlignEnum.Right ? ctx.Right - w : ctx.Left + (ctx.Right - ctx.Left - w) / 2);
                    }
                }
                foreach (string word in SplitWords(line)) {
                    int w = Measure(g, Font, word);
                    // A word that does not fit goes to the next line, unless it starts a line.
                    if (ctx.CurX + w > ctx.Right && ctx.CurX > ctx.Left) {
                        ctx.NextLine();
                    }
                    Fragment f = new Fragment();
                    f.Text = word;
                    f.Bounds = new Rectangle(ctx.CurX, ctx.CurY, w, height);
                    f.Seq = ++ctx.seq;
                    fragments.Add(f);
                    // The height passed to Place includes OffsetY, so lowered text still gets room
                    // below it.
                    ctx.Place(w, height + OffsetY);
                }
            }
        }

        /// <summary>
        /// Words with the spaces that follow them.
        /// </summary>
        private static List<string> SplitWords(string line) {
            List<string> words = new List<string>();
            int start = 0;
            for (int i = 1; i <= line.Length; i++) {
                // A boundary falls where a non-space follows a space, so each word keeps its
                // trailing spaces and leading spaces form a word of their own: "  ab  cd" gives "
                // ", "ab  ", "cd". An empty line gives no words and no fragments.
                if (i == line.Length || (line[i] != ' ' && line[i - 1] == ' ')) {
                    words.Add(line.Substring(start, i - start));
                    start = i;
                }
            }
            return words;
        }

        protected virtual Color GetTextColor(LayoutControl control) {
            return ColorTextNormal.IsEmpty ? control.ForeColor : ColorTextNormal;
        }

        internal override void Paint(Graphics g, LayoutControl control) {
            Color color = GetTextColor(control);
            using (Brush brush = new SolidBrush(color)) {
                foreach (Fragment f in fragments) {
                    // Fragments wholly outside control.PaintArea are skipped; the bottom test adds
                    // OffsetY because the text is drawn that much lower.
                    if (f.Bounds.Bottom + OffsetY < control.PaintArea.Top || f.Bounds.Top > control.PaintArea.Bottom) {
                        continue;
                    }
                    bool selected = control.IsSelected(f.Seq);
                    Color back = selected ? SystemColors.Highlight : ColorBackNormal;
                    if (back != Color.Transparent) {
                        using (Brush b = new SolidBrush(back)) {
                            g.FillRectangle(b, f.Bounds.X, f.Bounds.Y + OffsetY, f.Bounds.Width, f.Bounds.Height);
                        }
                    }
                    g.DrawString(f.Text, Font, selected ? SystemBrushes.HighlightText : brush, f.Bounds.X, f.Bounds.Y + OffsetY, format);
                }
            }
        }

        internal override bool Contains(Point p) {
            foreach (Fragment f in fragments) {
                if (f.Bounds.Contains(p)) {
                    return true;
                }
            }
            return false;
        }

        internal override string GetText(int from, int to) {
            StringBuilder sb = new StringBuilder();
            foreach (Fragment f in fragments) {
                if (f.Seq >= from && f.Seq <= to) {
                    sb.Append(f.Text);
                }
            }
            if (sb.Length == 0) {
                return null;
            }
            // A non-null ToTextStr replaces the copied text whenever any fragment is in range.
            return ToTextStr != null ? ToTextStr : sb.ToString();
        }

        internal override int GetPositionBefore(Point p) {
            int pos = -1;
            foreach (Fragment f in fragments) {
                // Fragments come in increasing Seq, so pos ends as the last one that is wholly
                // above the point, or that starts at or above it and at or left of it; -1 means
                // none.
                if (f.Bounds.Bottom <= p.Y || (f.Bounds.Top <= p.Y && f.Bounds.Left <= p.X)) {
                    pos = f.Seq;
                }
            }
            return pos;
        }
    }
}
