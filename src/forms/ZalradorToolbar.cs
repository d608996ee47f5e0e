/*
 * A flat toolbar of ten buttons whose clicks call matching commands on
 * AppCommandsWindows.Instance. The constructor adds the items in their on-screen order and keeps
 * references to only two of them. The pause button and the buy button change at run time.
 * Application-wide events keep them in step: PauseChanged is passed on to the UI thread and sets
 * the pause button's checked state. AccountChanged shows the buy button only for a trial account.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms {
    public class ZalradorToolbar : System.Windows.Forms.UserControl {
		private static XResource resources = new XResource("Toolbar");
        /// <summary>
        /// Kept so CheckBuyVisible can show or hide this item after construction.
        /// </summary>
        XToolbarItem bBuy;
        /// <summary>
        /// Kept so SetPaused can change its checked state; no other item's state changes after
        /// construction.
        /// </summary>
        XToolbarItem bPause;
        XToolbar toolbar;
        System.ComponentModel.IContainer components;

        public ZalradorToolbar() {
            // PauseChanged may be raised on any thread, so the handler posts SetPaused to the main
            // thread without waiting. The raising thread never blocks on the UI.
            PauseChangedHandler OnPauseChanged = delegate(bool isPaused) {
                ThreadUtilWindows.RunInMainThreadNoWait(this, delegate {
                    SetPaused(isPaused);
                });
            };

            // The toolbar field is created here, so every AddItem call below depends on this
            // running first.
            InitializeComponent();

            toolbar.SetDefaultStyle(XToolbarStyle.Flat);
            toolbar.AddItem(resources["bNewsgroups"],  Images.ToolbarNewsgroups,  new EventHandler(bNewsgroups_Click));
            toolbar.AddItem(resources["bUpload"],      Images.ToolbarUpload,      new EventHandler(bUpload_Click));
            toolbar.AddItem(resources["bSearch"],      Images.ToolbarSearch,      new EventHandler(bSearch_Click));
            toolbar.AddItem(resources["bTransfer"],    Images.ToolbarTransferlist,new EventHandler(bTransfer_Click));
            toolbar.AddItem(resources["bAutoDownload"],Images.ToolbarWizard,      new EventHandler(bAutoDownload_Click));
            bPause = toolbar.AddItem(resources["bPause"],       Images.ToolbarPause,       new EventHandler(bPause_Click));
            toolbar.AddItem(resources["bFiles"],       Images.ToolbarFiles,       new EventHandler(bFiles_Click));
            toolbar.AddItem(resources["bChat"],        Images.ToolbarChat,        new EventHandler(bChat_Click));
            toolbar.AddItem(resources["bSettings"],    Images.ToolbarSettings,    new EventHandler(bSettings_Click));
            bBuy = toolbar.AddItem(resources["bBuy"],           Images.ToolbarOrder,       new EventHandler(bBuy_Click));
            toolbar.BackgroundImage = Images.Background2;
            
			// Layout values in pixels for the space under the items and the gap between items.
			toolbar.MarginBottom = 7;
            toolbar.ItemSpacing = 18;
            // Must come after bBuy is assigned above; it sets the starting visibility before any
            // AccountChanged event arrives.
            CheckBuyVisible();
            AppEvents.AccountChanged += new AccountChangedHandler(this.AppEvents_AccountChanged);
            // Subscribed last, so a pause change can only reach SetPaused once bPause exists.
            AppEvents.PauseChanged += OnPauseChanged;
        }

        private void AppEvents_AccountChanged() {
            CheckBuyVisible();
        }

        private void CheckBuyVisible() {
            // Visible only while the configured account is a trial account; Invalidate makes the
            // toolbar redraw with the item added or removed.
            this.bBuy.Visible = AppConfig.Instance.IsTrialAccount();
            toolbar.Invalidate();
        }

        private void bFree_Click(object sender, EventArgs e) {
            AppCommands.Instance.SetFlatrateActivated(true, true);
        }

        private void bHighspeed_Click(object sender, EventArgs e) {
            AppCommands.Instance.SetFlatrateActivated(false, true);
        }

		protected override void Dispose( bool disposing ) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Redraws only when the state really changes, so repeated events with the same value cost
        /// nothing.
        /// </summary>
        void SetPaused(bool paused) {
            if (bPause.Checked != paused) {
                bPause.Checked = paused;
                toolbar.Invalidate();
            }
		}

        private void InitializeComponent() {
            this.toolbar = new NntpApp.controls.XToolbar();
            this.SuspendLayout();
            // 
            // toolbar
            // 
            this.toolbar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolbar.Location = new System.Drawing.Point(0, 0);
            this.toolbar.Name = "toolbar";
            this.toolbar.Size = new System.Drawing.Size(840, 80);
            this.toolbar.TabIndex = 0;
            // 
            // ZalradorToolbar
            // 
            this.Controls.Add(this.toolbar);
            this.Name = "ZalradorToolbar";
            this.Size = new System.Drawing.Size(840, 80);
            this.ResumeLayout(false);

        }

        void dockSite3_Paint(object sender, PaintEventArgs e) {
            Image img = Images.Background2;
            if (img != null)
                e.Graphics.DrawImage(img, this.ClientRectangle);
        }

        private void bNewsgroups_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenGroupListTab();
        }

        private void bUpload_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenUploadTab();
        }

        private void bSearch_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenSearchTab();
        }

        /// <summary>
        /// Only asks for a toggle. The button's checked state is updated only by SetPaused when the
        /// resulting PauseChanged event arrives, not here.
        /// </summary>
        private void bPause_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.TogglePaused();
        }

        private void bTransfer_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenQueueTab();
        }

        private void bFiles_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenDownloadHistoryTab();
        }

        private void bAutoDownload_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenAutoDownloadTab();
        }

        private void bBuy_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenBuy();
        }

        private void bSettings_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.ShowSettings();
        }

        private void bChat_Click(object sender, EventArgs e) {
            AppCommandsWindows.Instance.OpenChatTab();
        }

	}
}
