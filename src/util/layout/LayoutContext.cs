using System;
using System.Drawing;

namespace NntpApp.util.layout {
    /// <summary>
    /// The layout position: CurX/CurY is where the next element goes, Left/Right the margins of
    /// the lines.
    /// </summary>
    public class LayoutContext {

        public int CurX;
        public int CurY;
        public int Left;
        public int Right;

        /// <summary>Height of the tallest element on the current line so far.</summary>
        public int LineHeight;

        public readonly Graphics Graphics;
        public readonly Font Font;
        internal int seq;

        public LayoutContext(Graphics g, Font font, int left, int right) {
            Graphics = g;
            Font = font;
            Left = CurX = left;
            Right = right;
        }

        /// <summary>
        /// Moves to the start of the next line; an empty line is one font height tall.
        /// </summary>
        public void NextLine() {
            CurY += LineHeight > 0 ? LineHeight : Font.Height;
            CurX = Left;
            LineHeight = 0;
        }

        /// <summary>
        /// Takes room of the given size on the current line.
        /// </summary>
        internal void Place(int width, int height) {
            CurX += width;
            LineHeight = Math.Max(LineHeight, height);
        }
    }
}
