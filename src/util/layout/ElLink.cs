using System.Drawing;
using System.Windows.Forms;

namespace NntpApp.util.layout {
    /// <summary>
    /// Text that can be clicked: Clicked gets the text and Param. It takes ColorTextMouseOver
    /// (unless Transparent) while the mouse is over it.
    /// </summary>
    public class ElLink : ElText {

        public event ClickedDlg Clicked;
        public object Param;
        /// <summary>The link target, for the context menu's "copy link".</summary>
        public string LinkURL;
        public Color ColorTextMouseOver = Color.Red;
        public Cursor Cursor = Cursors.Hand;

        public ElLink(Font font, string text) : base(font, text) {
            ColorTextNormal = Color.Blue;
        }

        internal void OnClicked() {
            if (Clicked != null) {
                Clicked(Text, Param);
            }
        }

        protected override Color GetTextColor(LayoutControl control) {
            if (control.GetMouseOverElement() == this && ColorTextMouseOver != Color.Transparent) {
                return ColorTextMouseOver;
            }
            return base.GetTextColor(control);
        }
    }
}
