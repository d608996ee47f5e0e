using System.Drawing;

namespace NntpApp.util.layout {
    /// <summary>
    /// An image in the flow of the text, followed by spacing pixels; with ownLine it stands
    /// on a line of its own. VAlign places it against the height of a text line.
    /// </summary>
    public class ElImage : Element {

        private Image image;
        private bool ownLine;
        private int spacing;
        private Rectangle bounds;

        public VAlignEnum VAlign = VAlignEnum.Top;

        public ElImage(Image image, bool ownLine, int spacing) {
            this.image = image;
            this.ownLine = ownLine;
            this.spacing = spacing;
        }

        public override void Layout(LayoutContext ctx) {
            if (image == null) {
                return;
            }
            if ((ownLine || ctx.CurX + image.Width > ctx.Right) && ctx.CurX > ctx.Left) {
                ctx.NextLine();
            }
            int y = ctx.CurY;
            int textHeight = ctx.Font.Height;
            if (VAlign == VAlignEnum.Middle) {
                y += (textHeight - image.Height) / 2;
            } else if (VAlign == VAlignEnum.Bottom) {
                y += textHeight - image.Height;
            }
            bounds = new Rectangle(ctx.CurX, y, image.Width, image.Height);
            ctx.Place(image.Width + spacing, y - ctx.CurY + image.Height);
            if (ownLine) {
                ctx.NextLine();
            }
        }

        internal override void Paint(Graphics g, LayoutControl control) {
            if (image != null) {
                g.DrawImage(image, bounds);
            }
        }

        internal override bool Contains(Point p) {
            return bounds.Contains(p);
        }
    }
}
