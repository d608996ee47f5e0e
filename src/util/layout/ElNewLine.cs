namespace NntpApp.util.layout {
    /// <summary>
    /// A line break; one right after another leaves an empty line.
    /// </summary>
    public class ElNewLine : Element {

        public ElNewLine() {
            ToTextStr = "\r\n";
        }

        public override void Layout(LayoutContext ctx) {
            ctx.NextLine();
        }
    }
}
