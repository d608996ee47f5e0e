namespace NntpApp.util.layout {
    /// <summary>
    /// Ends the current line and leaves a gap of the given height.
    /// </summary>
    public class ElVSpace : Element {

        private int height;

        public ElVSpace(int height) {
            this.height = height;
        }

        public override void Layout(LayoutContext ctx) {
            if (ctx.CurX > ctx.Left) {
                ctx.NextLine();
            }
            ctx.CurY += height;
        }
    }
}
