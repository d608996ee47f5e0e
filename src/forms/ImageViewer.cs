/*
 * Shows one image at a time, scaled down to fit the screen, and steps through an ImageViewerList
 * by keyboard, mouse buttons, wheel, toolbar or a timed slideshow. Navigation calls only ask
 * ImageList to move. The list reports back through OnOpen and OnWait, whose handlers switch to the
 * main thread and call OpenImage, which swaps the bitmap, sizes the picture and centres the
 * window. Toggling fullscreen reopens the current file with new bounds and then notifies
 * FullscreenModeChanged subscribers. A background SlideshowThread waits on the form's own monitor,
 * and SlideshowContinue, IsSlideshow and SlideshowLastImage are read and written under that lock.
 * Closing stops the thread, cancels preloading and frees the shown image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	public class ImageViewer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Raised with the new state after every fullscreen toggle.
		/// </summary>
		public delegate void FullscreenListener(bool isFullscreen);
		private delegate void OpenImageDlg(string path, string title, int idxCurrent, int idxTotal);

		private FullscreenListener fullscreenListeners;

		/// <summary>
		/// Synchronized accessors lock on the form instance, which is also the monitor the
		/// slideshow thread waits on.
		/// </summary>
		public event FullscreenListener FullscreenModeChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { fullscreenListeners += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { fullscreenListeners -= value; }
		}

		
		/// <summary>
		/// OpenImage reads this to choose between borderless, screen-sized bounds and a window
		/// sized to the image.
		/// </summary>
		private bool IsFullScreen;
		private bool IsSlideshow;
		/// <summary>
		/// Set to true when the list delivers an image and cleared by the slideshow thread before
		/// each advance. The thread therefore never moves on twice before the previous image has
		/// arrived.
		/// </summary>
		private bool SlideshowContinue;
		/// <summary>
		/// Created on the first slideshow start and then reused; Cancel is called on it when the
		/// form closes.
		/// </summary>
		private SlideshowThread SlideshowThreadInst;
		
		public readonly ImageViewerList ImageList = new ImageViewerList();
		/// <summary>
		/// Recorded on mouse down so that the double-click handlers close the window only for a
		/// left double click.
		/// </summary>
		private MouseButtons LastClickButton = MouseButtons.Left;
		/// <summary>
		/// Start of the current slideshow countdown; the thread skips the wait entirely when this
		/// is DateTime.MinValue.
		/// </summary>
		private DateTime SlideshowLastImage = DateTime.Now;

		private int currentIdx;
		/// <summary>
		/// Stored so that ToggleFullscreen can reopen the current image with the same counter text.
		/// </summary>
		private int currentIdxTotal;
		/// <summary>
		/// The first image is centred on the working area; later ones keep the window's current
		/// centre.
		/// </summary>
		private bool isFirstImage = true;
		/// <summary>
		/// Stays "" until an image is opened; DeleteImage compares it before and after advancing.
		/// </summary>
		private string currentPath = "";
		private double widthToHeight;

		private NntpApp.controls.XToolbarItem bPrevious;
		private NntpApp.controls.XToolbarItem bNext;
		private NntpApp.controls.XToolbarItem bFullscreen;
		private NntpApp.controls.XToolbarItem bSlideshow;
		private PictureBox pictureBox;
		private System.ComponentModel.IContainer components;
		private ContextMenu contextMenu;
		private MenuItem miFullscreen;
		private MenuItem miClose;
		private System.Windows.Forms.Label labelInfo;
		private System.Windows.Forms.PictureBox pictureBoxProgress;
		private NntpApp.controls.CloseButton closeButton;
		private System.Windows.Forms.Panel topPanel;
		private NntpApp.controls.HDividerControl2 hDividerControl;
		private NntpApp.controls.XToolbar toolbar;
		private System.Windows.Forms.MenuItem miDelete;

		public ImageViewer()
			: this(null, null)
		{}
		
		/// <summary>
		/// The call order matters: InitToolbar creates bPrevious and bNext before
		/// UpdatePreviousNextEnabled uses them. Fullscreen is restored before the first image so
		/// that the image is laid out in the right mode. The list events are wired only after the
		/// initial image is opened.
		/// </summary>
		public ImageViewer(string path, string title)
		{
			Program.SetLanguage();
			InitializeComponent();
			this.Icon = ZalraDor.AppIcon;

			miFullscreen.Text = resources["miFullscreen"];
			miDelete.Text = resources["miDelete"];
			miClose.Text = resources["miClose"];
			
			InitToolbar();
			
			UpdatePreviousNextEnabled();
			
			if (AppConfig.Instance.GetImageFullscreen())
			{
				ToggleFullscreen();
			}

			if (path != null)
				OpenImage(path, title);

			ImageList.OnOpen += new ImageViewerList.OpenDlg(ImageList_OnOpen);
			ImageList.OnWait += new ImageViewerList.WaitDlg(ImageList_OnWait);
			
			WinUtil.InitColors(this);
		}

		private void InitToolbar()
		{
			toolbar.ItemSpacing = 5;
			toolbar.BoundsSpacing = 1;
			bPrevious = toolbar.AddItem(resources["bPrevious"], Images.ArrowLeftGreen, new EventHandler(this.CmdPrevious));
			bNext = toolbar.AddItem(resources["bNext"], Images.ArrowRightGreen, new EventHandler(this.CmdNext));
			// The arrow image is drawn after the label, so the "next" arrow sits on the right.
			bNext.Style = NntpApp.controls.XToolbarStyle.ImageAfterText;

			bFullscreen = toolbar.AddItem(resources["bFullscreen"], Images.Window, new EventHandler(this.CmdFullscreen));
			bFullscreen.BeginGroup = true;
			bSlideshow = toolbar.AddItem(resources["bSlideshow"], Images.Image, new EventHandler(this.CmdSlideshow));
		}

		/// <summary>
		/// The list may call this from any thread, so the work is posted to the main form without
		/// waiting. A null path still sets SlideshowContinue and pulses the monitor, so a waiting
		/// slideshow thread rechecks its state, but the countdown restarts only for a real image.
		/// </summary>
		private void ImageList_OnOpen(string path, int idxCurrent, int idxTotal)
		{
			ThreadUtilWindows.RunInMainThreadNoWait(ZalraDor.Instance, new ThreadStart(delegate
			{
				currentIdx = idxCurrent;
				currentIdxTotal = idxTotal;

				// neues bild: slideshow-countdown starten
				lock (this)
				{
					if (path != null)
						SlideshowLastImage = DateTime.Now;
					SlideshowContinue = true;
					Monitor.PulseAll(this);
				}

				WinUtil.SetBusy(this, false);
				pictureBoxProgress.Visible = false;
				OpenImage(path, null, idxCurrent, idxTotal);
			}));
		}

		/// <summary>
		/// Means the requested image is not ready yet: a busy cursor and spinner are shown, and the
		/// label shows only the position. For example, item 3 of 10 gives "3/10", and a single
		/// image gives an empty label. The handler is skipped if the window has closed or is hidden
		/// before the posted delegate runs.
		/// </summary>
		private void ImageList_OnWait(int idxCurrent, int idxTotal)
		{
			ThreadUtilWindows.RunInMainThreadNoWait(ZalraDor.Instance, new ThreadStart(delegate
			{
				if (!IsDisposed && Visible)
				{
					WinUtil.SetBusy(this, true);
					pictureBoxProgress.Visible = true;
					string text = "";
					if (idxTotal > 1 && idxCurrent >= 1)
						text = idxCurrent + "/" + idxTotal;
					labelInfo.Text = text;
				}
			}));
		}
		
		public void OpenImage(string path, string title)
		{
			// Passing 1 of 1 keeps the counter prefix out of the label.
			OpenImage(path, title, 1, 1);
		}

		/// <summary>
		/// The file is loaded only if FileTypeIdentifier reports an image type; otherwise the old
		/// picture stays although currentPath has already changed. Any load or display error is
		/// swallowed, and the window is shown either way.
		/// </summary>
		public void OpenImage(string path, string title, int idxCurrent, int idxTotal)
		{
			try
			{
				currentPath = path;

				// check file type
				if (FileTypeIdentifier.IsImageType(FileTypeIdentifier.GetFileType(path)))
				{
					// A decoded copy: Mono paints a JPEG straight from FromFile black after the first one.
					Image img;
					// Copying into a new Bitmap and disposing the FromFile image releases the
					// file, which GDI+ otherwise keeps locked; this is what lets DeleteImage
					// remove the file.
					using (Image file = Image.FromFile(path))
						img = new Bitmap(file);
					
					try
					{
						OpenImage(img, title, idxCurrent, idxTotal);
					}
					catch
					{
						// If display fails, the copy is never taken over by the PictureBox, so it
						// is freed here.
						try { img.Dispose(); } catch{}// Fehler beim Anzeigen egal
					}
				}
			}
			catch{}

			// unabhängig vom Ergebnis Fenster anzeigen
			try
			{
				if (!Visible)
					Show();
			}
			catch{}
		}

		/// <summary>
		/// Takes ownership of img. The old image is disposed only after the PictureBox points to
		/// the new one, so it is never painted after disposal.
		/// </summary>
		public void OpenImage(Image img, string title, int idxCurrent, int idxTotal)
		{
			// Altes Bild freigeben
			Image oldImage = pictureBox.Image;
			pictureBox.Image = img;
			if (oldImage != null)
			{
				try { oldImage.Dispose(); }
				catch{}// Fehler beim Anzeigen egal
			}

			// Height of the title bar plus the top and bottom frame; the extra 24 used below is
			// the toolbar strip.
			int CAPTIONHEIGHT = SystemInformation.CaptionHeight  + SystemInformation.FrameBorderSize.Height*2;
			// A zero height is treated as 1 to avoid dividing by zero.
			widthToHeight = ((double)img.Width) / (img.Height > 0 ? img.Height : 1);
			
			int sw, sh;
			if (IsFullScreen)
			{
				sw = SystemInformation.PrimaryMonitorSize.Width;
				sh = SystemInformation.PrimaryMonitorSize.Height-24;
			}
			else
			{
				sw = SystemInformation.WorkingArea.Width;
				sh = SystemInformation.WorkingArea.Height-CAPTIONHEIGHT-24;
			}
			int cx = SystemInformation.WorkingArea.Width/2;
			int cy = SystemInformation.WorkingArea.Height/2;
			// A windowed image after the first keeps the window's centre. Its limit is twice the
			// distance to the nearest working-area edge, for example centre x 500 on a 1920-wide
			// area gives sw = min(500, 1420)*2 = 1000.
			if (!IsFullScreen && !isFirstImage)
			{
				// Mittelpunkt = Mittelpunkt des fensters
				cx = (this.Left+this.Right)/2;
				cy = (this.Top+this.Bottom)/2;
				
				// Monitor-Größe = größter möglicher Quadrant
				sw = Math.Min(cx, SystemInformation.WorkingArea.Width-cx)*2;
				sh = Math.Min(cy, SystemInformation.WorkingArea.Height-cy)*2 - CAPTIONHEIGHT - 24;
			}

			int w = img.Width;
			int h = img.Height;
			
			// Auf zumindest einer Seite am Bildschirm ranpassen
			if (w > sw)
			{
				w = sw;
				h = (int)(sw/widthToHeight);
			}
			if (h > sh)
			{
				h = sh;
				w = (int)(sh*widthToHeight);
			}
			
			// PictureBox anpassen
			this.SuspendLayout();
			if (IsFullScreen)
			{
				// Centred in the maximized form and pushed down 12, half of the 24-pixel bar. The
				// close button is shown because there is no title bar.
				WinUtil.SetBounds(pictureBox, (this.Width-w)/2, (this.Height-h)/2 + 12, w, h);
				this.closeButton.Visible = true;
			}
			else
			{
				pictureBox.SuspendLayout();
				// The picture sits under the 24-pixel top bar. The form's outer bounds add the
				// caption and bar heights and are centred on cx and cy.
				WinUtil.SetBounds(pictureBox, 0, 24, w, h);
				// Position anpassen
				this.SetBounds(cx - w/2, cy - (h+CAPTIONHEIGHT+24)/2, w, h+CAPTIONHEIGHT+24);
				pictureBox.ResumeLayout();
				this.closeButton.Visible = false;
			}

			// Stretches the top panel and divider to the form's new width.
			WinUtil.SetBounds(this.topPanel, 0, 0, this.Width, int.MinValue);
			WinUtil.SetBounds(this.hDividerControl, 0, int.MinValue, this.Width, int.MinValue);
			this.ResumeLayout();

			if (title == null)
				title = FileNameUtil.GetFilenameWithoutFolder(this.currentPath);
			this.Text = title;
			string infoString = title;
			// Adds the position prefix only for real multi-image lists, for example "3/10 -
			// name.jpg".
			if (idxTotal > 1 && idxCurrent >= 1)
			{
				infoString = idxCurrent + "/" + idxTotal + " - " + infoString;
			}
			labelInfo.Text = infoString;
			
			UpdatePreviousNextEnabled();
			isFirstImage = false;
			
			// Fenster anzeigen
			if (!Visible)
				Show();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Releases components only on an explicit dispose, then lets the base Form dispose its
			// controls.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageViewer));
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.miFullscreen = new System.Windows.Forms.MenuItem();
			this.miDelete = new System.Windows.Forms.MenuItem();
			this.miClose = new System.Windows.Forms.MenuItem();
			this.labelInfo = new System.Windows.Forms.Label();
			this.pictureBoxProgress = new System.Windows.Forms.PictureBox();
			this.closeButton = new NntpApp.controls.CloseButton();
			this.topPanel = new System.Windows.Forms.Panel();
			this.toolbar = new NntpApp.controls.XToolbar();
			this.hDividerControl = new NntpApp.controls.HDividerControl2();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxProgress)).BeginInit();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox
			// 
			this.pictureBox.BackColor = System.Drawing.Color.Black;
			this.pictureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox.Location = new System.Drawing.Point(0, 24);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(680, 368);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			this.pictureBox.DoubleClick += new System.EventHandler(this.pictureBox_DoubleClick);
			this.pictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																																							 this.miFullscreen,
																																							 this.miDelete,
																																							 this.miClose});
			this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
			// 
			// miFullscreen
			// 
			this.miFullscreen.Index = 0;
			this.miFullscreen.Text = "Vollbild Modus";
			this.miFullscreen.Click += new System.EventHandler(this.miFullscreen_Click);
			// 
			// miDelete
			// 
			this.miDelete.Index = 1;
			this.miDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
			this.miDelete.Text = "Bild löschen";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// miClose
			// 
			this.miClose.Index = 2;
			this.miClose.Text = "Fenster schließen";
			this.miClose.Click += new System.EventHandler(this.miClose_Click);
			// 
			// labelInfo
			// 
			this.labelInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelInfo.BackColor = System.Drawing.Color.Transparent;
			this.labelInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.labelInfo.Location = new System.Drawing.Point(336, 0);
			this.labelInfo.Name = "labelInfo";
			this.labelInfo.Size = new System.Drawing.Size(818, 21);
			this.labelInfo.TabIndex = 5;
			this.labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelInfo.UseMnemonic = false;
			this.labelInfo.DoubleClick += new System.EventHandler(this.labelInfo_DoubleClick);
			// 
			// pictureBoxProgress
			// 
			this.pictureBoxProgress.BackColor = System.Drawing.Color.Transparent;
			this.pictureBoxProgress.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxProgress.Image")));
			this.pictureBoxProgress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBoxProgress.Location = new System.Drawing.Point(308, 4);
			this.pictureBoxProgress.Name = "pictureBoxProgress";
			this.pictureBoxProgress.Size = new System.Drawing.Size(20, 18);
			this.pictureBoxProgress.TabIndex = 6;
			this.pictureBoxProgress.TabStop = false;
			this.pictureBoxProgress.Visible = false;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.closeButton.BackColor = System.Drawing.SystemColors.Control;
			this.closeButton.Location = new System.Drawing.Point(585, 4);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(16, 16);
			this.closeButton.TabIndex = 7;
			this.closeButton.Visible = false;
			this.closeButton.ButtonClicked += new System.EventHandler(this.closeButton_ButtonClicked);
			this.closeButton.KeyDown += new System.Windows.Forms.KeyEventHandler(this.closeButton_KeyDown);
			// 
			// topPanel
			// 
			this.topPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.topPanel.BackColor = System.Drawing.SystemColors.Control;
			this.topPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("topPanel.BackgroundImage")));
			this.topPanel.Controls.Add(this.closeButton);
			this.topPanel.Controls.Add(this.pictureBoxProgress);
			this.topPanel.Controls.Add(this.labelInfo);
			this.topPanel.Controls.Add(this.toolbar);
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(602, 24);
			this.topPanel.TabIndex = 8;
			this.topPanel.DoubleClick += new System.EventHandler(this.topPanel_DoubleClick);
			// 
			// toolbar
			// 
			this.toolbar.BackColor = System.Drawing.Color.Transparent;
			this.toolbar.BoundsSpacing = 2;
			this.toolbar.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolbar.ItemSpacing = 10;
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.MarginBottom = 5;
			this.toolbar.MarginLeft = 10;
			this.toolbar.MarginRight = 5;
			this.toolbar.MarginTop = 3;
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(301, 24);
			this.toolbar.TabIndex = 10;
			this.toolbar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolbar_KeyDown);
			// 
			// hDividerControl
			// 
			this.hDividerControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.hDividerControl.Enabled = false;
			this.hDividerControl.Location = new System.Drawing.Point(0, 23);
			this.hDividerControl.Name = "hDividerControl";
			this.hDividerControl.Size = new System.Drawing.Size(608, 2);
			this.hDividerControl.TabIndex = 9;
			// 
			// ImageViewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(602, 376);
			this.ContextMenu = this.contextMenu;
			this.Controls.Add(this.hDividerControl);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.topPanel);
			this.ForeColor = System.Drawing.Color.Black;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImageViewer";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.ImageViewer_Load);
			this.Closed += new System.EventHandler(this.ImageViewer_Closed);
			this.DoubleClick += new System.EventHandler(this.ImageViewer_DoubleClick);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ImageViewer_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ImageViewer_Closing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ImageViewer_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxProgress)).EndInit();
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void pictureBox_DoubleClick(object sender, System.EventArgs e)
		{
			if (LastClickButton == MouseButtons.Left)
			{
				this.Close();
			}
		}

		/// <summary>
		/// Disposes the form as soon as it has closed, so a closed viewer is not reused.
		/// </summary>
		private void ImageViewer_Closed(object sender, System.EventArgs e)
		{
			Dispose(true);
		}

		/// <summary>
		/// Arrow keys would otherwise be used for focus movement before KeyDown sees them, so they
		/// are handled here. Bare Shift, Control and Alt presses are swallowed, and Escape closes
		/// the window.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Up)
			{
				GoPrevious();
				return true;
			}
			else if (keyData == Keys.Down)
			{
				GoNext();
				return true;
			}
			else
			{
				switch (keyData)
				{
					case Keys.Shift:
					case Keys.Control:
					case Keys.Alt:
						return true;
				}
			}
			
			// else
			if (keyData == Keys.Left)
			{
				GoPrevious();
				return true;
			}
			else if (keyData == Keys.Right)
			{
				GoNext();
				return true;
			}
			else if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			
			return base.ProcessDialogKey (keyData);
		}

		/// <summary>
		/// Also reached from the toolbar and close button through their KeyDown handlers. Enter,
		/// F11, F and Space all toggle fullscreen.
		/// </summary>
		private void ImageViewer_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left || e.KeyCode == Keys.PageUp)
			{
				e.Handled = true;
				GoPrevious();
			}
			else if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right || e.KeyCode == Keys.PageDown)
			{
				e.Handled = true;
				GoNext();
			}
			else if (e.KeyCode == Keys.Home)
			{
				e.Handled = true;
				GoStart();
			}
			else if (e.KeyCode == Keys.End)
			{
				e.Handled = true;
				GoEnd();
			}
			else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.F11 || e.KeyCode == Keys.F || e.KeyCode == Keys.Space)
			{
				e.Handled = true;
				ToggleFullscreen();
			}
			else if (e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				Close();
			}
		}

		/// <summary>
		/// Scrolling up goes to the previous image and scrolling down to the next; a zero delta
		/// does nothing.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (e.Delta > 0)
				GoPrevious();
			if (e.Delta < 0)
				GoNext();
		}
		
		private void GoPrevious()
		{
			GoPrevious(true);
		}
		
		/// <summary>
		/// Any manual step stops the slideshow. A ping sounds at the start of the list, but the
		/// list is still asked to navigate. With Shift, Control or Alt held, the list jumps by
		/// series instead of by image.
		/// </summary>
		private void GoPrevious(bool checkModifiers)
		{
			ImageList.PreloadingStart();
			CancelSlideshow();
			if (!ImageList.IsPrevious())
			{
				WinUtil.PlayPingSound();
			}
			if (checkModifiers && IsModifierKeyPressed())
			{
				ImageList.NavigatePreviousSeries();
			}
			else
			{
				ImageList.NavigatePrevious();
			}
			UpdatePreviousNextEnabled();
		}
		
		private bool IsModifierKeyPressed()
		{
			Keys modifierKeys = Control.ModifierKeys;
			return 
				(modifierKeys & Keys.Shift) != 0 ||
				(modifierKeys & Keys.Control) != 0 ||
				(modifierKeys & Keys.Alt) != 0;
			
		}
		
		/// <summary>
		/// Used by the slideshow thread: it keeps the slideshow running and ignores modifier keys,
		/// so a held key cannot make it skip a series.
		/// </summary>
		private void GoNextContinueSlideshow()
		{
			GoNext(true, false);
		}

		private void GoNext()
		{
			GoNext(false, true);
		}

		/// <summary>
		/// Mirrors GoPrevious. The continueSlideshow flag decides whether the slideshow is
		/// cancelled, and checkModifiers decides whether a held modifier key triggers a series
		/// jump.
		/// </summary>
		private void GoNext(bool continueSlideshow, bool checkModifiers)
		{
			ImageList.PreloadingStart();
			if (!continueSlideshow)
				CancelSlideshow();
			if (!ImageList.IsNext())
			{
				WinUtil.PlayPingSound();
			}
			if (checkModifiers && IsModifierKeyPressed())
			{
				ImageList.NavigateNextSeries();
			}
			else
			{
				ImageList.NavigateNext();
			}
			UpdatePreviousNextEnabled();
		}
		
		private void GoStart()
		{
			ImageList.PreloadingStart();
			CancelSlideshow();
			ImageList.NavigateStart();
			UpdatePreviousNextEnabled();
		}
		
		private void GoEnd()
		{
			ImageList.PreloadingStart();
			CancelSlideshow();
			ImageList.NavigateEnd();
			UpdatePreviousNextEnabled();
		}
		
		/// <summary>
		/// Called from the slideshow thread when the list runs out, so a slideshow that has
		/// finished leaves fullscreen.
		/// </summary>
		private void CancelFullscreen()
		{
			if (IsFullScreen)
				ToggleFullscreen();
		}
		
		/// <summary>
		/// The mode is saved in AppConfig so that the next viewer opens the same way. The current
		/// file is then reopened from disk, so OpenImage lays it out for the new mode before
		/// listeners are told.
		/// </summary>
		private void ToggleFullscreen()
		{
			if (IsFullScreen)
			{
				IsFullScreen = false;
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
				this.WindowState = System.Windows.Forms.FormWindowState.Normal;
				pictureBox.Dock = System.Windows.Forms.DockStyle.None;
			}
			else
			{
				IsFullScreen = true;
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
				this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
				pictureBox.Dock = System.Windows.Forms.DockStyle.None;
			}
			bFullscreen.Checked = IsFullScreen;
			AppConfig.Instance.SetImageFullscreen(IsFullScreen);

			OpenImage(this.currentPath, null, currentIdx, currentIdxTotal);
			
			if (fullscreenListeners != null)
				fullscreenListeners(IsFullScreen);
		}
		
		private void miFullscreen_Click(object sender, System.EventArgs e)
		{
			ToggleFullscreen();
		}

		private void miClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void contextMenu_Popup(object sender, System.EventArgs e)
		{
			miFullscreen.Checked = IsFullScreen;
		}

		private void miDelete_Click(object sender, System.EventArgs e)
		{
			DeleteImage();
		}

		/// <summary>
		/// Asks for confirmation first. The path is remembered and the viewer advances; if
		/// currentPath is then empty or unchanged, there is no other image and the window closes.
		/// Only then is the file removed from the list and sent to the recycle bin.
		/// </summary>
		private void DeleteImage()
		{
			if (MessageBox.Show(this, resources["msgbox_delete"], resources["msgbox_delete_title"], MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			
			if (StringUtil.IsNotEmpty(this.currentPath))
			{
				string tmpPath = this.currentPath;
				GoNext();
				if (this.currentPath == "" || this.currentPath == tmpPath)
					Close();
				this.ImageList.RemoveFile(tmpPath);
				FileUtil.DeleteRecycleBin(tmpPath);
			}
		}

		/// <summary>
		/// Middle click closes the window, and the two extra mouse buttons step through the list.
		/// </summary>
		private void pictureBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			LastClickButton = e.Button;
			if (e.Button == MouseButtons.Middle)
			{
				Close();
			}
			else if (e.Button == MouseButtons.XButton1)
			{
				// Thumb-back button
				GoNext();
			}
			else if (e.Button == MouseButtons.XButton2)
			{
				// Thumb-forward button
				GoPrevious();
			}
		}
		
		/// <summary>
		/// Flips the slideshow flag on. SlideshowContinue is set to false so that the thread waits
		/// until OnOpen delivers the first image before its countdown runs.
		/// </summary>
		public void StartSlideshow()
		{
			ToggleSlideshow(true);
			
			SlideshowContinue = false;
			ImageList.NavigateFirstMissingFile();
			ImageList.OpenSelected();
		}
		
		private void CmdPrevious(object sender, System.EventArgs e)
		{
			GoPrevious();
		}
		
		private void CmdNext(object sender, System.EventArgs e)
		{
			GoNext();
		}
		
		private void CmdFullscreen(object sender, System.EventArgs e)
		{
			ToggleFullscreen();
		}
		
		private void CmdSlideshow(object sender, System.EventArgs e)
		{
			ToggleSlideshow(true);
		}

		/// <summary>
		/// Enables each arrow from the list's current position and repaints the toolbar.
		/// </summary>
		public void UpdatePreviousNextEnabled()
		{
			bPrevious.Enabled = ImageList.IsPrevious();
			bNext.Enabled = ImageList.IsNext();
			toolbar.Invalidate();
		}
		
		/// <summary>
		/// When switched on, restarts the countdown, creates the thread on first use and pulses it.
		/// When switched off, only the flag and button change; the thread sees IsSlideshow false
		/// and goes back to waiting.
		/// </summary>
		private void ToggleSlideshow(bool waitFirstImage)
		{
			IsSlideshow = !IsSlideshow;
			bSlideshow.Checked = IsSlideshow;
			
			if (IsSlideshow)
			{
				ImageList.PreloadingStart();
				
				lock (this)
				{
					if (waitFirstImage)
						SlideshowLastImage = DateTime.Now;
					else
						SlideshowLastImage = DateTime.MinValue;
					SlideshowContinue = true;
					if (SlideshowThreadInst == null)
						SlideshowThreadInst = new SlideshowThread(this);
					Monitor.PulseAll(this);
				}
			}
		}
		
		private void CancelSlideshow()
		{
			if (IsSlideshow)
				ToggleSlideshow(false);
		}
		
		private void ImageViewer_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			LastClickButton = e.Button;
			if (e.Button == MouseButtons.Middle)
			{
				Close();
			}
			else if (e.Button == MouseButtons.XButton1)
			{
				// Thumb-back button
				GoNext();
			}
			else if (e.Button == MouseButtons.XButton2)
			{
				// Thumb-forward button
				GoPrevious();
			}
		}

		/// <summary>
		/// Same button mapping as pictureBox_MouseDown.
		/// </summary>
		private void barTopDockSite_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			LastClickButton = e.Button;
			if (e.Button == MouseButtons.Middle)
			{
				Close();
			}
			else if (e.Button == MouseButtons.XButton1)
			{
				// Thumb-back button
				GoNext();
			}
			else if (e.Button == MouseButtons.XButton2)
			{
				// Thumb-forward button
				GoPrevious();
			}
		}

		private void closeButton_ButtonClicked(object sender, System.EventArgs e)
		{
			Close();
		}

		private void barTopDockSite_DoubleClick(object sender, System.EventArgs e)
		{
			if (LastClickButton == MouseButtons.Left)
			{
				this.Close();
			}
		}

		private void ImageViewer_DoubleClick(object sender, System.EventArgs e)
		{
			if (LastClickButton == MouseButtons.Left)
			{
				this.Close();
			}
		}

		private void ImageViewer_Load(object sender, System.EventArgs e)
		{
			using (Graphics g = this.CreateGraphics())
			{
				WinUtil.FixLayout(g, toolbar, pictureBoxProgress, labelInfo);

				labelInfo.Width = 2000; // weil rechts überstehen darf bei langen Texten...
			}
		}

		/// <summary>
		/// Each cleanup step has its own try, so a failure in one step does not skip the rest.
		/// </summary>
		private void ImageViewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Slideshow-Thread beenden
			try
			{
				if (SlideshowThreadInst != null)
					SlideshowThreadInst.Cancel();
			}
			catch{}// evtl stream geschloss en
			
			// zurechtgeladene Bilder abbrechen
			try
			{
				ImageList.PreloadingCancel();
			}
			catch{}
			
			// Bild in pictureBox freigeben
			try
			{
				if (pictureBox.Image != null)
					pictureBox.Image.Dispose();
			}
			catch{}
			
			// Uhrsymbol rechts oben der Caption -> aus
			try
			{
				pictureBoxProgress.Visible = false;
			}
			catch{}
		}

		private void toolbar_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			ImageViewer_KeyDown(sender, e);
		}

		private void closeButton_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			ImageViewer_KeyDown(sender, e);
		}

		/// <summary>
		/// A double click on the top bar toggles fullscreen, whereas a left double click on the
		/// picture closes the window.
		/// </summary>
		private void topPanel_DoubleClick(object sender, System.EventArgs e)
		{
			CmdFullscreen(sender, e);
		}

		private void labelInfo_DoubleClick(object sender, System.EventArgs e)
		{
			CmdFullscreen(sender, e);
		}

		/// <summary>
		/// Starts its thread in the constructor and runs until Cancel is called or an exception
		/// ends it.
		/// </summary>
		private class SlideshowThread
		{
			private ImageViewer frm;
			private volatile bool cancel;
			
			public SlideshowThread(ImageViewer frm)
			{
				this.frm = frm;
				ThreadUtil.StartThread("Slideshow", new ThreadStart(this.Run));
			}

			/// <summary>
			/// Sets the flag under the form's lock and pulses, so a Run blocked in Monitor.Wait
			/// wakes and returns.
			/// </summary>
			public void Cancel()
			{
				lock (frm)
				{
					cancel = true;
					Monitor.PulseAll(frm);
				}
			}
				
			/// <summary>
			/// Each pass sleeps until the slideshow is on and an image has arrived, then waits out
			/// the rest of the configured delay. For example, a 5000 ms setting with 1200 ms
			/// already elapsed waits 3800 ms, and 50 ms or less left means no wait. Monitor.Wait
			/// releases the lock, so the UI thread can pulse or change the state meanwhile.
			/// </summary>
			private void Run()
			{
				try
				{
					while (true)
					{
						bool doNextImage = false;
						lock (frm)
						{
							if (cancel)
								return;
							if (!frm.SlideshowContinue || !frm.IsSlideshow)
							{
								Monitor.Wait(frm);
								continue;
							}
							if (frm.SlideshowLastImage != DateTime.MinValue)
							{
								int millis = (int)(DateTime.Now - frm.SlideshowLastImage).TotalMilliseconds;
								millis = AppConfig.Instance.GetSlideshowWaitTime() - millis;
								if (millis > 50)
									Monitor.Wait(frm, millis);
							}
							if (!frm.SlideshowContinue || cancel)
								continue;
							
							// nächstes Bild öffnen
							doNextImage = !cancel && frm.SlideshowContinue && frm.IsSlideshow;
							// Cleared here and set again only by ImageList_OnOpen, so the next
							// advance waits for the new image.
							if (doNextImage)
								frm.SlideshowContinue = false; // debounce
						}
						
						// Navigation runs on the UI thread through BeginInvoke, outside the lock,
						// so the main thread is never waited on while the lock is held.
						if (doNextImage)
						{
							if (frm.ImageList.IsNext())
							{
								try
								{
									ZalraDor.Instance.BeginInvoke(new ThreadStart(frm.GoNextContinueSlideshow));
								}
								catch{}
							}
							else
							{
								try
								{
									// Ende der Slideshow
									ZalraDor.Instance.BeginInvoke(new ThreadStart(frm.CancelSlideshow));
								}
								catch{}
								try
								{
									ZalraDor.Instance.BeginInvoke(new ThreadStart(frm.CancelFullscreen));
								}
								catch{}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Any exception ends the thread; it is logged under "Slideshow".
					AppLog.Log("Slideshow", ex);
				}
			}
		}

		/// <summary>
		/// Shared by all viewers; the constructor, toolbar and delete prompt read their texts from
		/// it by key.
		/// </summary>
		private static XResource resources = new XResource("Image Viewer");
	}
}
