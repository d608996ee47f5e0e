namespace NntpApp.util.layout {
    /// <summary>
    /// Narrows the lines by left and right pixels until the matching ElMarginEnd.
    /// </summary>
    public class ElMargin : Element {

        private int left;
        private int right;

        internal int oldLeft;
        internal int oldRight;

        public ElMargin(int margin) : this(margin, margin) {
        }

        public ElMargin(int left, int right) {
            this.left = left;
            this.right = right;
        }

        public override void Layout(LayoutContext ctx) {
            oldLeft = ctx.Left;
            oldRight = ctx.Right;
            ctx.Left += left;
            ctx.Right -= right;
            // Text already on the line stays; what follows starts at the new margin at the least.
            if (ctx.CurX < ctx.Left) {
                ctx.CurX = ctx.Left;
            }
        }
    }
}
