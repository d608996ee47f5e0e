using System.Collections.Generic;
using System.Drawing;

namespace NntpApp.util.layout {
    /// <summary>
    /// A piece of a LayoutControl's flowing content. Layout places it from the context's
    /// position and moves that on. ToTextStr, where set, is the text copied out for it.
    /// </summary>
    public abstract class Element {

        public string ToTextStr;

        /// <summary>
        /// Position of the element in reading order, for selections; set by LayoutControl
        /// before Layout.
        /// </summary>
        internal int seq;

        public abstract void Layout(LayoutContext ctx);

        internal virtual void Paint(Graphics g, LayoutControl control) {
        }

        internal virtual bool Contains(Point p) {
            return false;
        }

        /// <summary>
        /// Text of the part inside the selection [from, to] of reading positions, or null.
        /// </summary>
        internal virtual string GetText(int from, int to) {
            return seq > from && seq <= to ? ToTextStr : null;
        }

        /// <summary>
        /// The last reading position at or before p, or -1.
        /// </summary>
        internal virtual int GetPositionBefore(Point p) {
            return -1;
        }
    }
}
