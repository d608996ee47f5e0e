/*
 * Layout element that puts back the left and right margins using the oldLeft and oldRight values
 * held by its paired ElMargin element.
 */
namespace NntpApp.util.layout {
    /// <summary>
    /// Restore left and right margin.
    /// </summary>
    public class ElMarginEnd : Element {

        private ElMargin el;

        public ElMarginEnd(ElMargin el) {
            this.el = el;
        }

        public override void Layout(LayoutContext ctx) {
            ctx.Left = el.oldLeft;
            ctx.Right = el.oldRight;
        }
    }
}
