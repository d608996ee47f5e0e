/*
 * Lists the parts of a video playlist in a small window while a shared VideoServer streams them,
 * and starts VLC on the server's URL once streaming is enabled. Creating a form disposes the
 * previous one, so Instance holds one at a time. The form listens for VideoStream file openings,
 * server state changes and playlist changes, and moves each callback onto the UI thread. Dispose
 * removes those handlers, resets VideoStream and pairs the constructor's PreviewingFiles.Enter
 * with Leave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.forms;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.audio;
using NntpApp.nntp.rar;

namespace NntpApp.nntp.video {
    public class VideoForm : Form {
        private static XResource resources = new XResource("Play Rar Files");

        /// <summary>
        /// The current form; set in the constructor and cleared in Dispose.
        /// </summary>
        public static VideoForm Instance = null;

        private string path;
        private VideoPlaylist playlist;
        /// <summary>
        /// True only between PreviewingFiles.Enter and Leave. Dispose therefore calls Leave once,
        /// and not at all if the constructor never reached Enter.
        /// </summary>
        private bool addedPreview = false;
        /// <summary>
        /// Delegates are kept in fields so Dispose can remove the same instances it added.
        /// </summary>
        private VideoServer.StateChangedHandler myServerStateHandler;
        private VideoPlaylist.ChangedHandler myPlaylistChanged;
        private VideoStream.FileOpenedDlg myFileOpened;

        private TableVideoPlaylistItem tableFiles;
        private ContextMenu ctxMenu;
        private MenuItem miLaunchPlayer;

        private System.ComponentModel.IContainer components = null;

        public VideoForm(string path) {
            // Disposing the old form runs its cleanup before this form registers its own handlers;
            // errors from that are ignored.
            if (VideoForm.Instance != null) {
                try {
                    VideoForm.Instance.Dispose();
                } catch (Exception) {
                }
            }
            VideoForm.Instance = this;

            this.path = path;

            InitializeComponent();

            this.playlist = new VideoPlaylist(this.path);

            VideoStream.Instance.Reset();
            this.myFileOpened = new VideoStream.FileOpenedDlg(FileOpened);
            VideoStream.Instance.FileOpened += this.myFileOpened;

            // Start, the first state check and the subscription run under the server lock, which
            // CheckStartPlayer and Dispose also take. If the first check closed the form, setup
            // stops before subscribing.
            lock (VideoServer.Instance) {
                VideoServer.Instance.Start();
                CheckStartPlayer();
                if (this.IsDisposed) {
                    return;
                }
                this.myServerStateHandler = new VideoServer.StateChangedHandler(CheckStartPlayer);
                VideoServer.Instance.StateChanged += this.myServerStateHandler;
            }

            // The table and VideoStream are both filled from the playlist's items, and
            // tableFiles_DoubleClickItem relies on their indexes matching.
            this.tableFiles.Items = this.playlist.GetItems();
            VideoStream.Instance.SetItems(playlist.GetItems());

            this.myPlaylistChanged = new VideoPlaylist.ChangedHandler(playlist_Changed);
            lock (this.playlist) {
                this.playlist.Changed += this.myPlaylistChanged;
            }

            InitTable();

            this.Icon = ZalraDor.AppIcon;
            this.Text = resources.Title;
            this.miLaunchPlayer.Text = resources["miLaunchPlayer"];

            WinUtil.InitColors(this);
            Show();

            // Enter happens only after the window is shown, and addedPreview records it for
            // Dispose.
            PreviewingFiles.Instance.Enter();
            this.addedPreview = true;
        }

        private void InitTable() {
            Table<VideoPlaylist.Item>.Column colStat = this.tableFiles.AddColumn("status", "", 20);
            colStat.AddImage(new Table<VideoPlaylist.Item>.GetImage(colStatus), 20);
            colStat.MaxWidth = 20;
            colStat.CanSort = false;

            Table<VideoPlaylist.Item>.Column colNum = this.tableFiles.AddColumn("number", "#", 25);
            colNum.AddText(new Table<VideoPlaylist.Item>.GetText(colNumber));
            colNum.CanSort = false;

            Table<VideoPlaylist.Item>.Column colN = this.tableFiles.AddColumn("name", "Name", 100);
            colN.AddTextStyle(new Table<VideoPlaylist.Item>.GetTextStyle(colName));
            colN.CanSort = false;

            this.tableFiles.Localize(resources);
            this.tableFiles.LoadConfig("VideoForm");
        }

        /// <summary>
        /// Rows with an article show that article's icon; other rows show downloaded or incomplete,
        /// depending on whether the file exists.
        /// </summary>
        private Image colStatus(VideoPlaylist.Item item) {
            if (item.Article != null) {
                return Images.Get(NntpUtil.GetArticleIcon(item.Article, true, null));
            }
            if (item.Exists) {
                return Images.Downloaded;
            }
            return Images.Incomplete;
        }

        /// <summary>
        /// Files not yet on disk are drawn in dark gray.
        /// </summary>
        private XTextStyle colName(VideoPlaylist.Item item) {
            XTextStyle style = new XTextStyle();
            style.Text = item.Name;

            if (!item.Exists) {
                style.Color = XColor.DarkGray;
            }

            return style;
        }

        /// <summary>
        /// Shows the RAR part number counted from one, so Part 0 displays as "1". Names with no
        /// part info, or that make GetPartInfo throw, show "-".
        /// </summary>
        private string colNumber(VideoPlaylist.Item item) {
            UnRarUtil.RarPart rar;
            string number;
            try {
                rar = UnRarUtil.GetPartInfo(item.Name);
                if (rar != null) {
                    number = (rar.Part + 1).ToString();
                } else {
                    number = "-";
                }
            } catch (Exception) {
                number = "-";
            }
            return number;
        }

        /// <summary>
        /// Called from the constructor, the server's StateChanged event and the launch menu item,
        /// and calls from other threads are reposted to the UI thread. An error state shows the
        /// error and closes the form. Streaming enabled starts the player, deferred through
        /// BeginInvoke when the form is visible and run directly during construction. Any other
        /// state does nothing until the next change.
        /// </summary>
        private void CheckStartPlayer() {
            if (this.IsDisposed) {
                return;
            }

            if (this.InvokeRequired) {
                this.BeginInvoke(new ThreadStart(CheckStartPlayer));
                return;
            }

            lock (VideoServer.Instance) {
                if (VideoServer.Instance.State == VideoServer.StateEnum.Error) {
                    ShowError(VideoServer.Instance.Error);
                    Close();
                    return;
                }

                if (VideoServer.Instance.State == VideoServer.StateEnum.StreamingEnabled) {
                    if (this.Visible) {
                        if (!this.IsDisposed) {
                            this.BeginInvoke(new ThreadStart(StartPlayer));
                        }
                    } else {
                        StartPlayer();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// A null error shows nothing.
        /// </summary>
        private void ShowError(Exception err) {
            if (err != null) {
                MessageBox.Show(this, String.Format(resources["msgerror"], err.Message), resources["msgerror_title"], MessageBoxButtons.OK,
                                  MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// No URL means nothing is launched. VLC is started only when installed, with the form's
        /// Close passed to the launcher as a callback; launch errors are shown and close the form.
        /// </summary>
        private void StartPlayer() {
            string url = VideoServer.Instance.GetURL();
            if (url == null) {
                return;
            }

            try {
                if (PlayerWindows.VLCPlayerInstalled()) {
                    VLCPlayerUtil.LaunchVLCPlayer(url, new ThreadStart(Close), ".mpg");
                }
            } catch (Exception ex) {
                ShowError(ex);
                Close();
            }
        }

        /// <summary>
        /// Undoes the constructor's registrations with the same locks used to add them.
        /// addedPreview is cleared first, so a repeated Dispose does not call Leave twice.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this.addedPreview) {
                    this.addedPreview = false;
                    PreviewingFiles.Instance.Leave();
                }
                VideoForm.Instance = null;
                VideoStream.Instance.FileOpened -= this.myFileOpened;
                lock (VideoServer.Instance) {
                    if (this.myServerStateHandler != null) {
                        VideoServer.Instance.StateChanged -= this.myServerStateHandler;
                    }
                }
                if (this.myPlaylistChanged != null) {
                    lock (this.playlist) {
                        this.playlist.Changed -= this.myPlaylistChanged;
                    }
                }
                if (this.playlist != null) {
                    this.playlist.Dispose();
                }
                // Reset leaves VideoStream clean for the next form.
                VideoStream.Instance.Reset();
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.tableFiles = new NntpApp.controls.TableVideoPlaylistItem();
            this.ctxMenu = new System.Windows.Forms.ContextMenu();
            this.miLaunchPlayer = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // tableFiles
            // 
            this.tableFiles.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableFiles.BackColor = System.Drawing.SystemColors.Control;
            this.tableFiles.CanChangeSelection = false;
            this.tableFiles.ContextMenu = this.ctxMenu;
            this.tableFiles.HeaderHeight = 18;
            this.tableFiles.ItemHeight = 16;
            this.tableFiles.Location = new System.Drawing.Point(0, 0);
            this.tableFiles.Name = "tableFiles";
            this.tableFiles.ScrollBarAlwaysVisible = false;
            this.tableFiles.SelectionMode = System.Windows.Forms.SelectionMode.One;
            this.tableFiles.Size = new System.Drawing.Size(280, 244);
            this.tableFiles.TabIndex = 0;
            this.tableFiles.DoubleClickItem += new NntpApp.controls.Table<VideoPlaylist.Item>.ClickItemHandler(this.tableFiles_DoubleClickItem);
            // 
            // ctxMenu
            // 
            this.ctxMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
						this.miLaunchPlayer});
            this.ctxMenu.RightToLeft = System.Windows.Forms.RightToLeft.No;
            // 
            // miLaunchPlayer
            // 
            this.miLaunchPlayer.Index = 0;
            this.miLaunchPlayer.Text = "VLC Player starten";
            this.miLaunchPlayer.Click += new System.EventHandler(this.miLaunchPlayer_Click);
            // 
            // VideoForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(280, 246);
            this.Controls.Add(this.tableFiles);
            this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.MaximizeBox = false;
            this.Name = "VideoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RAR Dateien abspielen";
            this.Closed += new System.EventHandler(this.VideoForm_Closed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Closing disposes the form, which runs the cleanup in Dispose.
        /// </summary>
        private void VideoForm_Closed(object sender, EventArgs e) {
            Dispose(true);
        }

        /// <summary>
        /// Raised by the playlist, possibly on another thread; the refresh is queued to the UI
        /// thread without waiting.
        /// </summary>
        private void playlist_Changed() {
            if (!this.IsDisposed) {
                ThreadUtilWindows.RunInMainThreadNoWait(this, delegate {
                    _playlist_Changed();
                } );
            }
        }

        /// <summary>
        /// The lock on this is shared with the double-click and file-opened handlers, so the
        /// table's item list is not replaced while they read it. Errors during the refresh are
        /// swallowed.
        /// </summary>
        private void _playlist_Changed() {
            lock (this) {
                try {
                    if (this.IsDisposed) {
                        return;
                    }
                    List<VideoPlaylist.Item> items = this.playlist.GetItems();
                    this.tableFiles.Items = items;
                    this.tableFiles.Refresh();
                    VideoStream.Instance.SetItems(items);
                } catch {
                }
            }
        }

        /// <summary>
        /// The clicked item's position in the table's list becomes the VideoStream index, and items
        /// no longer in the list are ignored.
        /// </summary>
        private void tableFiles_DoubleClickItem(object objItem, int index, string column) {
            lock (this) {
                VideoPlaylist.Item item = (VideoPlaylist.Item)objItem;
                if (item == null) {
                    return;
                }
                int itemIndex = this.tableFiles.Items.IndexOf(item);
                if (itemIndex == -1) {
                    return;
                }
                VideoStream.Instance.OpenItem(itemIndex);
            }
        }

        /// <summary>
        /// VideoStream reports an opened file, and the selection update is posted to the UI thread.
        /// </summary>
        private void FileOpened(VideoPlaylist.Item file) {
            if (!this.IsDisposed) {
                this.BeginInvoke(new VideoStream.FileOpenedDlg(_FileOpened), new object[] { file });
            }
        }

        /// <summary>
        /// Selects just the opened item so the table marks the item VideoStream opened.
        /// </summary>
        private void _FileOpened(VideoPlaylist.Item file) {
            lock (this) {
                if (this.IsDisposed) {
                    return;
                }
                List<VideoPlaylist.Item> items = new List<VideoPlaylist.Item>();
                items.Add(file);
                this.tableFiles.SetSelection(items);
                this.tableFiles.Refresh();
            }
        }

        /// <summary>
        /// Reruns the state check, so the player launches again only when streaming is enabled.
        /// </summary>
        private void miLaunchPlayer_Click(object sender, EventArgs e) {
            CheckStartPlayer();
        }
    }
}
