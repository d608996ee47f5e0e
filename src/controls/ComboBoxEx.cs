/*
 * Owner-draws each combo box entry as an optional icon followed by text, both supplied by
 * caller-set delegates, with the item's ToString as the text fallback. When the control is
 * disabled, the icon is swapped for a cached grayscale copy.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp.controls {
    public class ComboBoxEx : ComboBox {

        public GetIconDlg GetIcon;
        public GetTextDlg GetText;

		public delegate Image GetIconDlg(object item);
		public delegate string GetTextDlg(object item);

        public ComboBoxEx() {
            this.DrawMode = DrawMode.OwnerDrawFixed;
        }

        protected override void OnDrawItem(DrawItemEventArgs ea) {
            ea.DrawBackground();
            ea.DrawFocusRectangle();

            Rectangle bounds = ea.Bounds;

            try {
                object o = this.Items[ea.Index];

                Image image = null;
                if (GetIcon != null) {
                    image = GetIcon(o);
                } 
                // A disabled combo box shows the grayscale version of each icon.
                if (image != null && !this.Enabled) {
                    image = GraphicsUtil.CreateGrayscaleImageCached(image);
                }
                

                string str = null;
                if (GetText != null) {
                    str = GetText(o);
                } else {
                    str = o.ToString();
                }

                int x = bounds.Left;

                if (image != null) {
                    // The icon is centred in a 16-pixel slot, and the text starts 2 pixels after
                    // that slot. For example, a 12x12 icon in a 20-pixel row draws at offset (2,4)
                    // and the text starts at Left+18. Larger images are clamped to offset 0.
                    int dx = Math.Max(0, (16 - image.Width) / 2);
                    int dy = Math.Max(0, (bounds.Height - image.Height) / 2);
                    ea.Graphics.DrawImage(image, x + dx, bounds.Top + dy, image.Width, image.Height);
                    x += 16 + 2;
                }
                ea.Graphics.DrawString(str, ea.Font, new SolidBrush(ea.ForeColor), x, bounds.Top);
            }catch (Exception e){
                AppLog.Log(e);
            }
            base.OnDrawItem(ea);
        }
    }
}
