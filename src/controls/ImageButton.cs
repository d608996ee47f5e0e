/*
 * Image-based push button drawn from up to four caller-supplied images, each with its own offset.
 * The mouse handlers drive a three-state machine (Normal, MouseOver, Click) through SetState,
 * which repaints only on an actual change. OnPaint picks the image by priority: the IsEnabled flag
 * first, then the state, then IsActive. ButtonClicked fires on a left-button release while the
 * button is still in Click state. Dragging outside before release therefore cancels the click
 * unless the pointer comes back inside first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NntpApp.nntp;

namespace NntpApp.controls {
    public class ImageButton : System.Windows.Forms.UserControl {

        private enum ButtonState {
            Normal,
            MouseOver,
            Click
        }

        public event System.EventHandler ButtonClicked;

        /// <summary>
        /// A missing state image falls back to ImageNormal in OnPaint. If ImageNormal is also null,
        /// nothing is drawn.
        /// </summary>
        public Image ImageNormal;
        public Image ImageMouseOver;
        public Image ImageClick;
        public Image ImageDisabled;
        /// <summary>
        /// The offset always comes from the selected state, even when that state's image is null
        /// and ImageNormal is drawn instead.
        /// </summary>
        public Point OffsetNormal = new Point(0, 0);
        public Point OffsetMouseOver = new Point(0, 0);
        public Point OffsetClick = new Point(0, 0);
        public Point OffsetDisabled = new Point(0, 0);
        
        /// <summary>
        /// True from a left press on the button until release, leave or re-entry. It lets MouseMove
        /// restore Click when the pointer returns inside.
        /// </summary>
        bool mouseDown = false;

        bool isActive = false;   // If button clicked(active)
        /// <summary>
        /// An active button shows the mouse-over image as a lasting highlight whenever no disabled,
        /// hover or press look takes priority.
        /// </summary>
        public bool IsActive {
            get { return isActive; }
            set {
                if (isActive != value) {
                    isActive = value;
                    this.Invalidate();
                }
            }
        }

        bool isEnabled = true;
        /// <summary>
        /// This is separate from Control.Enabled. When false, presses are ignored and the disabled
        /// image or offset is painted, but MouseLeave still resets the state.
        /// </summary>
        public bool IsEnabled {
            get { return isEnabled; }
            set { 
                if (isEnabled != value) {
                    isEnabled = value;
                    this.Invalidate();
                }
            }
        }

        ButtonState state = ButtonState.Normal;

        private System.ComponentModel.Container components = null;

        public ImageButton() {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Draw transparent image
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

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
            this.SuspendLayout();
            // 
            // ImageButton
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "ImageButton";
            this.Size = new System.Drawing.Size(16, 16);
            this.MouseDown += new MouseEventHandler(ImageButton_MouseDown);
            this.MouseMove += new MouseEventHandler(ImageButton_MouseMove);
            this.MouseEnter += new EventHandler(ImageButton_MouseEnter);
            this.MouseLeave += new EventHandler(ImageButton_MouseLeave);
            this.MouseUp += new MouseEventHandler(ImageButton_MouseUp);
            this.ResumeLayout(false);
        }
        #endregion


        protected override void OnPaint(PaintEventArgs e) {

            if (DesignMode) {
                e.Graphics.DrawRectangle(Pens.Black, 0, 0, this.Width - 1, this.Height - 1);
                return;
            }

            Image image = ImageNormal;
            Point offset = OffsetNormal;

            if (!isEnabled) {
                if (ImageDisabled != null)
                    image = ImageDisabled;
                offset = OffsetDisabled;
            } else if (state == ButtonState.MouseOver) {
                if (ImageMouseOver != null)
                    image = ImageMouseOver;
                offset = OffsetMouseOver;
            } else if (state == ButtonState.Click) {
                if (ImageClick != null)
                    image = ImageClick;
                offset = OffsetClick;
            } else if (isActive) {
                if (ImageMouseOver != null)
                    image = ImageMouseOver;
                offset = OffsetMouseOver;
            }
            if (image != null) {
                    e.Graphics.DrawImage(image, offset.X, offset.Y, image.Width, image.Height);
            }
        }
        
        private void ImageButton_MouseDown(object sender, MouseEventArgs e) {
            if (isEnabled) {
                // A press is accepted only from Normal or MouseOver, and only with the left
                // button.
                if (state == ButtonState.Normal || state == ButtonState.MouseOver) {
                    if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                        mouseDown = true;
                        SetState(ButtonState.Click);
                    }
                }
            }
        }

        private void ImageButton_MouseEnter(object sender, EventArgs e) {
            // Entering always clears mouseDown, so a press that began elsewhere does not arm the
            // button.
            mouseDown = false;
            if (isEnabled) {
                if (state == ButtonState.Normal) {
                    SetState(ButtonState.MouseOver);
                }
            }
        }

        private void ImageButton_MouseLeave(object sender, EventArgs e) {
            mouseDown = false;
            // Leaving resets to Normal even when the button is disabled, so no hover or click look
            // lingers.
            SetState(ButtonState.Normal);
        }

        private void ImageButton_MouseUp(object sender, MouseEventArgs e) {
            if (isEnabled) {
                if (state == ButtonState.Click) {
                    if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                        mouseDown = false;
                        // Handler exceptions are logged and swallowed, so the state still returns
                        // to MouseOver afterwards.
                        try
                        {
                            if (ButtonClicked != null)
                            {
                                ButtonClicked(this, e);
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLog.Log(ex);
                        }
                        SetState(ButtonState.MouseOver);
                    }
                }
            }
        }

        private void ImageButton_MouseMove(object sender, MouseEventArgs e) {
            // Coordinates can fall outside while the mouse is captured during a press. The Click
            // look is dropped, but mouseDown is kept, so moving back inside restores Click.
            if (IsOutside(e.X, e.Y)) {
                if (state == ButtonState.Click) {
                    SetState(ButtonState.Normal);
                }
                return;
            }

            if (!isEnabled)
                return;

            if (mouseDown) {
                SetState(ButtonState.Click);
            }
        }

        private bool IsOutside(int x, int y) {
            return x < 0 || x >= this.Width || y < 0 || y >= this.Height;
        }

        /// <summary>
        /// Every state change goes through here. Invalidating only on a real change avoids a
        /// repaint on each mouse move.
        /// </summary>
        private void SetState(ButtonState newState) {
            if (state != newState) {
                state = newState;
                this.Invalidate();
            }
        }
    }
}
