using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NntpApp.controls {
    public class HDividerControl2 : System.Windows.Forms.UserControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Dark line drawn first; the light ColorB line sits one pixel below or to the right of it,
        /// giving a two-pixel etched groove.
        /// </summary>
        private System.Drawing.Color ColorA = Color.FromArgb(172, 172, 172);
        private System.Drawing.Color ColorB = Color.FromArgb(255, 255, 255);

        public HDividerControl2() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.Name = "HDividerControl2";
            this.Size = new System.Drawing.Size(528, 2);
            this.Paint += new PaintEventHandler(HDividerControl2_Paint);
        }
        #endregion

        private void HDividerControl2_Paint(object sender, PaintEventArgs e) {
            // Orientation follows the aspect ratio. A control wider than tall gets horizontal
            // lines, and anything else, including a square, gets vertical ones.
            if (this.Width > this.Height) {
                using (Pen p = new Pen(this.ColorA)) {
                    e.Graphics.DrawLine(p, 0, 0, this.Width, 0);
                }
                using (Pen p = new Pen(this.ColorB)) {
                    e.Graphics.DrawLine(p, 0, 1, this.Width, 1);
                }
            } else {
                using (Pen p = new Pen(this.ColorA)) {
                    e.Graphics.DrawLine(p, 0, 0, 0, this.Height);
                }
                using (Pen p = new Pen(this.ColorB)) {
                    e.Graphics.DrawLine(p, 1, 0, 1, this.Height);
                }
            }
        }
    }
}
