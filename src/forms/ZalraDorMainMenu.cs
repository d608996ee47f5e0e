/*
 * Builds the main menu bar in code. InitMenu adds the top-level menus and their entries.
 * InitBookmarks adds one entry per saved bookmark and keeps these entries in step with the
 * bookmark list's events. InitEvents ties the pause entry's colour and the watch entry's
 * visibility to application events. AddMenu and AddMenuItem share the curMenu field, so each entry
 * lands under the top-level menu added most recently, and InitMenu must run first because the
 * other setup steps read fields it assigns.
 */
using NntpApp.nntp;
using NntpApp.nntp.bookmark;
using NntpApp.nntp.server;
using NntpApp.nntp.update;
using NntpApp.util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NntpApp.forms
{
    /// <summary>
    /// The menu strip's entries are all created at runtime; InitializeComponent only suspends and
    /// resumes layout.
    /// </summary>
    public class ZalraDorMainMenu : MenuStrip
    {
        /// <summary>
        /// This is shared by all instances, and entry captions are looked up from it by key.
        /// </summary>
        private static XResource resources = new XResource("Main Window");

        /// <summary>
        /// This colour is applied to every entry, separator and bookmark item that this class adds.
        /// </summary>
        private Color MenuBackgroundColor = WinUtil.ColorControlLight;
        /// <summary>
        /// This is the top-level bookmark menu; bookmark entries and their separator are appended
        /// to its drop-down after the fixed entries.
        /// </summary>
        private ToolStripMenuItem miBookmark;
        private ToolStripMenuItem miAddBookmark;
        private ToolStripMenuItem miCopyBookmark;
        private ToolStripMenuItem miPause;
        private ToolStripMenuItem miWatch;
        /// <summary>
        /// This is the top-level menu that AddMenuItem and AddSeperator add to; it stays null until
        /// the first AddMenu call.
        /// </summary>
        private ToolStripMenuItem curMenu;
        private System.ComponentModel.IContainer components;

        public ZalraDorMainMenu()
        {
            InitializeComponent();
            // When DesignMode is true, menus, bookmarks and event subscriptions are all skipped,
            // leaving an empty strip.
            if (!DesignMode)
            {
                // The order matters: InitBookmarks needs miBookmark, and InitEvents needs miPause
                // and miWatch, all of which InitMenu assigns.
                InitMenu();
                InitBookmarks();
                InitEvents();
            }
        }

        private void InitMenu()
        {
            // Each AddMenu call switches curMenu, so the AddMenuItem calls that follow belong to
            // this menu until the next AddMenu.
            AddMenu(resources["miFile"]);
            AddMenuItem(resources["miOpenNZB"], Images.Import, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenNZB();
            });
            AddMenuItem(resources.TranslateAppName(resources["miOpenLink"], false), Images.DocumentInto, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenZalradorLink();
            });
            AddSeperator();
            AddMenuItem(resources.TranslateAppName(resources["miExit"], false), Images.Delete, delegate (object a, EventArgs b)
            {
                ZalraDor.Instance.Exit();
            });

            AddMenu(resources["miServer"]);
            AddMenuItem(resources["miConfigure"], Images.Settings, delegate (object a, EventArgs b)
            {
                NntpApp.nntp.config.ConfigForm.DoShow(NntpApp.nntp.config.ConfigTarget.Account);
            });
            AddMenuItem(resources["manage_newsgroups"], Images.ScrollAdd, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.ManageGroupCategories(null);
            });
            AddMenuItem(resources["miNewsgroupWizard"], Images.NewsgroupWizard, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenNewsgroupWizard();
            });
            miWatch = AddMenuItem(resources["miWatch"], Images.Notification, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenWatchResults(null, false, false);
            });
            // Visibility is set once here and set again on each AccountChanged event in
            // InitEvents.
            miWatch.Visible = AppConfig.Instance.IsAccountConfigured();
            AddMenuItem(resources["miComments"], Images.Comments, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenCommentHistory();
            });

            AddMenu(resources["miDownload"]);
            // The entry is kept so InitEvents can recolour it when the pause state changes.
            miPause = AddMenuItem(resources["miPauseDownloads"], Images.Pause, delegate (object a, EventArgs b)
            {
                AppEvents.TogglePauseDownloads();
            });
            AddMenuItem(resources["miAutoDownload"], Images.DownloadWizard, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenAutoDownloadTab();
            });
            AddMenuItem(resources["miShutdown"], Images.Computer, delegate (object a, EventArgs b)
            {
                // This flips the shutdown flag; the entry itself shows no checked state.
                ShutdownFinished.Instance.SetEnabled(!ShutdownFinished.Instance.Enabled);
            });
            AddMenuItem(resources["miScheduler"], Images.History, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenScheduler();
            });

            miBookmark = AddMenu(resources["miBookmark"]);
            // ZalraDorMainMenu_MenuActivate enables this entry, and the copy entry, only while a
            // current bookmark exists.
            miAddBookmark = AddMenuItem(resources["miBookmarkAdd"], Images.BookmarkAdd, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.AddBookmark(this, ZalraDor.Instance.GetCurrentBookmark());
            });
            AddMenuItem(resources["miBookmarkManage"], Images.Bookmark, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenBookmarkManager();
            });
            miCopyBookmark = AddMenuItem(resources["miCopyLinkBookmark"], Images.Copy, delegate (object a, EventArgs b)
            {
                Bookmark bookmark = ZalraDor.Instance.GetCurrentBookmark();
                // This copies the current bookmark's link; with no current bookmark, the clipboard
                // receives an empty string instead of failing on null.
                WinUtil.SetClipboard(bookmark != null ? bookmark.Link : "");
            });

            AddMenu(resources["miHelp"]);
            AddMenuItem(resources.TranslateAppName(resources["miManual"], true), Images.HelpEarth, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenManual();
            });
            AddMenuItem(resources["miFAQ"], Images.QuestionAnswer, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.ShowFAQ();
            });
            AddMenuItem(resources["miCheckForUpdates"], Images.HelpEarth, delegate (object a, EventArgs b)
            {
                UpdateCheck.Instance.Run(UpdateCheckMode.Menu);
            });
            AddMenuItem(resources.TranslateAppName(resources["miZalrador"], true), Images.HelpEarth, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenHomepage();
            });
            AddMenuItem(resources["miErrorDiagnosis"], Images.GearWarning, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.OpenErrorDiagnosis();
            });
            AddMenuItem(resources.TranslateAppName(resources["miSupport"], true), Images.HelpEarth, delegate (object a, EventArgs b)
            {
                WinUtil.OpenURL(Settings.UrlSupport);
            });
            AddMenuItem(resources.TranslateAppName(resources["miAbout"], false), Images.About, delegate (object a, EventArgs b)
            {
                AppCommandsWindows.Instance.ShowAbout();
            });

            // The Admin menu appears when either flag is set. The first five entries need IsAdmin
            // and Upload needs IsFreezoneAdmin, so a user with only the second flag sees an Admin
            // menu holding just Upload.
            if (Program.IsAdmin || Program.IsFreezoneAdmin)
            {
                AddMenu("Admin");
                if (Program.IsAdmin)
                {
                    AddMenuItem("Server Log", Images.Text, delegate
                    {
                        new ZalraDorLogForm().Show();
                    });
                    AddMenuItem("Action Log", Images.Text, delegate
                    {
                        AppCommandsWindows.Instance.ShowActionLog();
                    });
                    AddMenuItem("Providers", Images.Text, delegate
                    {
                        new ProviderInfoForm().Show();
                    });
                    AddMenuItem("Updates", Images.Text, delegate
                    {
                        new ReleaseManageForm().Show();
                    });
                    AddMenuItem("Accounts", Images.Text, delegate
                    {
                        new AdminAccountForm().Show();
                    });
                }
                if (Program.IsFreezoneAdmin)
                {
                    AddMenuItem("Upload", Images.Text, delegate
                    {
                        new nntp.upload.UploadWebsiteAdminForm().Show();
                    });
                }
            }

            // The handler is subscribed once and re-reads the current bookmark on every
            // activation.
            MenuActivate += new EventHandler(ZalraDorMainMenu_MenuActivate);
        }

        private void InitEvents()
        {
            // Paused shows the pause entry in blue, and unpaused in black. The change goes through
            // RunInMainThreadNoWait with this control, and the handler does not wait for it to
            // run.
            AppEvents.PauseChanged += delegate(bool isPaused)
            {
                ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
                {
                    miPause.ForeColor = isPaused ? Color.Blue : Color.Black;
                });
            };
            // Whether the watch entry is shown is re-checked each time the account changes.
            AppEvents.AccountChanged += delegate {
                ThreadUtilWindows.RunInMainThreadNoWait(this, delegate
                {
                    miWatch.Visible = AppConfig.Instance.IsAccountConfigured();
                });
            };
        }

        private void ZalraDorMainMenu_MenuActivate(object sender, EventArgs e)
        {
            // Returns early at design time, when miAddBookmark and miCopyBookmark were never
            // created.
            if (DesignMode)
            {
                return;
            }
            Bookmark bookmark = ZalraDor.Instance.GetCurrentBookmark();
            miAddBookmark.Enabled = (bookmark != null);
            miCopyBookmark.Enabled = (bookmark != null);
        }

        private ToolStripMenuItem AddMenu(string text)
        {
            // This replaces curMenu, so later AddMenuItem and AddSeperator calls target the new
            // menu.
            curMenu = new ToolStripMenuItem(text);
            this.Items.Add(curMenu);
            return curMenu;
        }

        private ToolStripMenuItem AddMenuItem(string text, Image icon, EventHandler eventHandler)
        {
            // Returns null when no top-level menu exists yet; callers that keep the result, such
            // as miWatch and miPause, would then hold null.
            if (curMenu == null)
            {
                return null;
            }
            ToolStripMenuItem menuItem = new ToolStripMenuItem(text);
            // A null icon or handler is allowed and leaves the item without an image or a click
            // action.
            if (icon != null)
            {
                menuItem.Image = icon;
            }
            if (eventHandler != null)
            {
                menuItem.Click += eventHandler;
            }
            curMenu.DropDownItems.Add(menuItem);
            menuItem.BackColor = MenuBackgroundColor;
            return menuItem;
        }

        private void AddSeperator()
        {
            if (curMenu != null)
            {
                ToolStripSeparator seperator = new ToolStripSeparator();
                seperator.BackColor = MenuBackgroundColor;
                curMenu.DropDownItems.Add(seperator);
            }
        }

        private void InitBookmarks()
        {
            try
            {
                // Existing bookmarks are added before the subscriptions, so each saved bookmark
                // gets one entry at startup.
                foreach (Bookmark bookmark in BookmarkList.Instance.GetList())
                {
                    BookmarkAdded(bookmark);
                }
                BookmarkList.Instance.BookmarkAdded += BookmarkAdded;
                BookmarkList.Instance.BookmarkRemoved += BookmarkRemoved;
                BookmarkList.Instance.BookmarkUpdated += BookmarkUpdated;
            }
            catch (Exception ex)
            {
                // Any failure while listing or subscribing is logged, and the menu still works,
                // possibly with no bookmark entries.
                AppLog.Log(ex);
            }
        }

        // Custom methods

        private void BookmarkAdded(Bookmark bookmark)
        {
            // This runs on the main thread and waits, so the caller returns only after the entry
            // exists.
            ThreadUtilWindows.RunInMainThreadWait(delegate
            {
                // Before the first bookmark entry, a separator is added to split bookmarks from
                // the fixed entries; later additions find bookmark entries present and skip it.
                if (GetBookmarkMenuItems().Count == 0)
                {
                    ToolStripSeparator seperator = new ToolStripSeparator();
                    seperator.BackColor = MenuBackgroundColor;
                    miBookmark.DropDownItems.Add(seperator);
                }

                BookmarkMenuItem menuItem = new BookmarkMenuItem(bookmark);
                menuItem.BackColor = MenuBackgroundColor;
                miBookmark.DropDownItems.Add(menuItem);
            });
        }

        private void BookmarkRemoved(Bookmark bookmark)
        {
            ThreadUtilWindows.RunInMainThreadWait(delegate
                {
                    // Only the first entry whose Bookmark is == to the removed bookmark is taken
                    // out.
                    foreach (BookmarkMenuItem item in GetBookmarkMenuItems())
                    {
                        if (item.Bookmark == bookmark)
                        {
                            miBookmark.DropDownItems.Remove(item);
                            break;
                        }
                    }
                });
        }

        private void BookmarkUpdated(Bookmark bookmark)
        {
            ThreadUtilWindows.RunInMainThreadWait(delegate
            {
                foreach (BookmarkMenuItem item in GetBookmarkMenuItems())
                {
                    if (item.Bookmark == bookmark)
                    {
                        // Only the caption is refreshed from the bookmark's Name; the entry object
                        // stays the same.
                        item.Text = bookmark.Name;
                        break;
                    }
                }
            });
        }

        private List<BookmarkMenuItem> GetBookmarkMenuItems()
        {
            List<BookmarkMenuItem> items = new List<BookmarkMenuItem>();
            // Filtering by type excludes the fixed entries and separators, so only bookmark
            // entries are counted or matched.
            foreach (ToolStripItem item in miBookmark.DropDownItems)
            {
                if (item is BookmarkMenuItem)
                {
                    items.Add((BookmarkMenuItem)item);
                }
            }
            return items;
        }

        // Designer code

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on the disposing path, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ResumeLayout(false);
        }
    }
}
