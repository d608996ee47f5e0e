/*
 * Shows one newsgroup's content in a tab strip with five panels: two thread lists, a file list, a
 * thumbnail view and an article list. Open filters out quick repeat calls and hands the work to a
 * background thread. That thread resolves the group, clears every panel on the UI thread, picks a
 * view from the saved per-group setting or else from a server overview, and then posts a switch to
 * the matching tab. SwitchTo rebuilds the visible tab set from the group's counts and flags. Each
 * Init method opens its panel at most once until the next Open resets the flags, and a tab picked
 * by the user is saved as the group's preferred view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Text;
using NntpApp;
using NntpApp.controls;
using static NntpApp.controls.XTabControl;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.nntp.bookmark;


namespace NntpApp.forms
{
    /// <summary>
    /// Besides hosting the tabs, it reports panel activation through TabSelected and exposes the
    /// current group as a bookmark through GetBookmark.
    /// </summary>
    public class GroupContentSwitchPanel : UserControl, TabSelectedListener, BookmarkTab
    {
        private NntpApp.controls.SmallTabControl tabControl;
        private TabPage tabArticles;
        private TabPage tabThumbs;
        private GroupContentPanel groupContentPanel;
        private Container components;
        private ThumbnailPanel thumbnailPanel;
        private TabPage tabThreads;
        private TabPage tabFiles;
        private NewsgroupFilePanel newsgroupFilePanel;
        private TabPage tabThreads2;
        private NewsgroupThreadPanel newsgroupThreadPanel2;
        private NewsgroupThreadPanel newsgroupThreadPanel;

        /// <summary>
        /// Each flag becomes true once its panel has had Open called for the current group; _Open
        /// clears all of them so a new group reopens every panel lazily.
        /// </summary>
        private bool initThreads, initThreads2;
        private bool initArticles;
        private bool initThumbs;
        private bool initFiles;
        private Newsgroup newsgroup;
        
        /// <summary>
        /// Time of the last Open call that was not skipped; MinValue means no open yet, which turns
        /// off the repeat check.
        /// </summary>
        private DateTime lastSelected = DateTime.MinValue;
        /// <summary>
        /// SwitchTo clears this while it rebuilds and selects tabs, so
        /// tabControl_SelectedIndexChanged ignores those changes and does not overwrite the stored
        /// view with a tab the code chose.
        /// </summary>
        private bool listenEvents = true;

        public GroupContentSwitchPanel()
        {
            InitializeComponent();
            
            // Both thread tabs use the same panel type; this flag is what sets them apart, and
            // only the second panel asks for server-side rating order.
            newsgroupThreadPanel.ServerSortRating = false;
            newsgroupThreadPanel2.ServerSortRating = true;

            // Replaces the designer's fixed captions with strings looked up in the "Newsgroup Tab"
            // resource set.
            tabThreads.Text = resources["tabFilegroupLatest"];
            tabThreads2.Text = resources["tabFilegroupTop"];
            tabArticles.Text = resources["tabArticles"];
            tabFiles.Text = resources["tabFiles"];
            tabThumbs.Text = resources["tabImages"];              

            // Colours are applied to the control and to each tab page individually.
            WinUtil.InitColors(this);
            WinUtil.InitColors(tabThreads);
            WinUtil.InitColors(tabThreads2);
            WinUtil.InitColors(tabArticles);
            WinUtil.InitColors(tabFiles);
            WinUtil.InitColors(tabThumbs);

        }

        static XResource resources = new XResource("Newsgroup Tab");
        


        /// <summary>
        /// Repeat calls for a group with the same name are skipped if they arrive 0 to 5 seconds
        /// after the last accepted call. For example, a call 3 s later returns at once, while one 6
        /// s later reloads. lastSelected only moves on accepted calls, so the window is measured
        /// from the last real load. A negative difference, as after a clock change, does not skip.
        /// </summary>
        public void Open(Newsgroup newsgroup)
        {            
            if (newsgroup != null && this.newsgroup != null &&
                this.newsgroup.Name == newsgroup.Name && lastSelected != DateTime.MinValue)
            {
                double dif = (DateTime.Now - lastSelected).TotalSeconds;
                if (dif >= 0 && dif <= 5) return;
            }

            this.newsgroup = newsgroup;
            lastSelected = DateTime.Now;

            // Loading runs off the UI thread because _Open may block on a server request for the
            // group overview.
            ThreadUtil.StartThread("OpenNewsgroup", new System.Threading.ThreadStart(_Open));
        }

        public Newsgroup GetNewsgroup()
        {
            return newsgroup;
        }

        /// <summary>
        /// Runs on a worker thread and touches controls only through the main-thread helpers. Any
        /// exception is logged and the panels are left as they are at that point.
        /// </summary>
        private void _Open()
        {
            try
            {
                if (newsgroup != null && !(newsgroup is CategoryNewsgroup))
                {
                    // Swaps in the instance held by the full group list when one with the same
                    // name exists, so later steps see its counts and flags. Category groups keep
                    // the instance they were opened with.
                    Newsgroup group = NewsgroupList.AllGroups.Find(newsgroup.Name);
                    if (group != null)
                        newsgroup = group;
                }

                // Resetting the flags before the tab switch means the Init call made for the
                // chosen tab will open its panel for the new group.
                initArticles = false;
                initThumbs = false;
                initThreads = false;
                initThreads2 = false;
                initFiles = false;




                // The wait makes sure the old group's content is gone before the view is chosen
                // and the new tab is opened.
                ThreadUtilWindows.RunInMainThreadWait(ZalraDor.Instance, new System.Threading.ThreadStart(
                   delegate
                       {
                           if (!IsDisposed)
                           {
                               groupContentPanel.Clear();
                               thumbnailPanel.Clear();
                               newsgroupThreadPanel.Clear();
                               newsgroupThreadPanel2.Clear();
                               newsgroupFilePanel.Clear();
                           }
                       }));


                // The server is asked only when no view is stored. The answer is saved, so later
                // opens of the same group read it from config.
                string view = GetPreferredView(newsgroup);
                if (view == VIEW_UNKOWN)
                {
                    view = QueryServerForPreferredView(newsgroup);
                    SetPreferredView(newsgroup, view);
                }

                ThreadUtilWindows.RunInMainThreadNoWait(ZalraDor.Instance, new System.Threading.ThreadStart(
                                                                              delegate
                                                                                  {
                                                                                      if (!IsDisposed)
                                                                                      {

                                                                                          // The stored value "files" is what the handler saves
                                                                                          // when the articles tab is picked, so it leads to
                                                                                          // the articles tab. For a category group it does not
                                                                                          // match any later branch and ends in the rating
                                                                                          // thread tab.
                                                                                          if (
                                                                                              view ==
                                                                                              VIEW_FILES
                                                                                              &&
                                                                                              !(newsgroup is
                                                                                                CategoryNewsgroup))
                                                                                          {
                                                                                              // The Init call after each switch is harmless,
                                                                                              // because SwitchTo has already opened that panel and
                                                                                              // the flag stops a second Open.
                                                                                              SwitchToArticles();
                                                                                              InitArticles();
                                                                                          }
                                                                                          else
                                                                                              if (view == VIEW_THUMBS)
                                                                                              {
                                                                                                  SwitchToThumbs();
                                                                                                  InitThumbs();
                                                                                              }
                                                                                              else
                                                                                                  if (
                                                                                                      view ==
                                                                                                      VIEW_DFILES )
                                                                                                  {
                                                                                                      SwitchToDFiles();
                                                                                                      InitDFiles();
                                                                                                  }
                                                                                                  else if (view == VIEW_THREADS)
                                                                                                      {
                                                                                                          SwitchToThreads();
                                                                                                          InitThreads();
                                                                                                      }

                                                                                                      else
                                                                                                      {
                                                                                                          SwitchToThreads2();
                                                                                                          InitThreads2();
                                                                                                      }



                                                                                      }
                                                                                  }));
            }
            catch (Exception e)
            {
                AppLog.Log(e);
            }
        }


        /// <summary>
        /// These strings are what is stored in config under the key "&lt;group name&gt;:view".
        /// </summary>
        const string VIEW_UNKOWN = "unknown";
        const string VIEW_FILES = "files";
        const string VIEW_THUMBS = "thumbs";
        const string VIEW_THREADS = "threads";
        const string VIEW_THREADS2 = "threads2";
        const string VIEW_DFILES = "dfiles";                

        

        /// <summary>
        /// Picks a starting view when none is stored. Thumbnails win over files. With files, the
        /// files-per-thread ratio decides: 30 files in 10 threads gives 3, which is under 4, so the
        /// file list; 50 in 10 gives 5, so the rating thread list. A failed request returns null
        /// from GetGroupOverview and leads to the articles view.
        /// </summary>
        private string QueryServerForPreferredView(Newsgroup newsgroup)
        {
            if (newsgroup is CategoryNewsgroup)
                return VIEW_THREADS2;

            RpcClient.GroupOverview ov = GetGroupOverview(newsgroup);
            if (ov != null && ov.ExistsThumbnails)
            {
                return VIEW_THUMBS;
            }
            else if (ov != null && ov.ExistsFiles)
            {
                // With zero threads the ratio is taken as 0, which avoids a division by zero and
                // selects the file list.
                double rating = ov.NumThreads > 0 ? (double) ov.NumFiles/ov.NumThreads : 0;
                return rating < 4 ? VIEW_DFILES : VIEW_THREADS2;
            }
            else
            {
                return VIEW_FILES;
            }
        }




        // UI //

        private void SwitchToThumbs()
        {
            SwitchTo(tabThumbs);
        }

        private void SwitchToArticles()
        {
            SwitchTo(tabArticles);
        }


        private void SwitchToThreads()
        {
            SwitchTo(tabThreads);
        }

        private void SwitchToThreads2()
        {
            SwitchTo(tabThreads2);
        }

        private void SwitchToDFiles()
        {
            SwitchTo(tabFiles);
        }


        /// <summary>
        /// Rebuilds the tab strip for the current group and selects the given tab, or a substitute
        /// when that tab is not available. Layout is suspended and listenEvents is cleared for the
        /// whole operation, and both are restored in finally even if a step throws.
        /// </summary>
        private void SwitchTo(TabPage tab)
        {
            listenEvents = false;
            tabControl.SuspendLayout();
            try
            {
                bool isCategory = newsgroup is CategoryNewsgroup;
                bool articlesTabMissing = !tabControl.TabPages.Contains(tabArticles);
                // The file tab needs a non-category group with files; the thread tabs need a
                // category or a group with file groups; the articles tab needs a non-category
                // group and a configured account.
                bool enableFileTab = !isCategory && newsgroup != null && newsgroup.NumFiles > 0;
                bool enableThreadsTab = isCategory || newsgroup.NumFileGroups > 0;
                bool enableArticlesTab = !isCategory && AppConfig.Instance.IsAccountConfigured();
                bool enableThumbnailTab = false;

                // A category shows the image tab if any of its subscribed groups has thumbnails; a
                // single group uses its own flag.
                if (newsgroup is CategoryNewsgroup)
                {
                    NewsgroupList.Category category = ((CategoryNewsgroup) newsgroup).Category;

                    List<Newsgroup> groups = NewsgroupList.Subscribed.GetNewsgroupsForCategory(category);

                    foreach (Newsgroup g in groups)
                    {
                        if (g.Thumbnails)
                            enableThumbnailTab = true;
                    }
                }
                else
                    enableThumbnailTab = newsgroup.Thumbnails;

                bool threadsTabActive = tabControl.TabPages.Contains(tabThreads);
                bool thumbTabActive = tabControl.TabPages.Contains(tabThumbs);
                bool fileTabActive = tabControl.TabPages.Contains(tabFiles);
                bool articleTabActive = tabControl.TabPages.Contains(tabArticles);

                // A request for a tab that is switched off for this group is redirected to
                // articles. The next step covers the case where articles is off too.
                if ((tab == tabFiles && !enableFileTab)
                    || (tab == tabThreads && !enableThreadsTab)
                    || (tab == tabThreads2 && !enableThreadsTab)
                    || (tab == tabThumbs && !enableThumbnailTab))
                    tab = tabArticles;

                // The strip is cleared and refilled only when the enabled set differs from what is
                // shown, always in the order threads, rating threads, files, images, articles.
                if (enableThreadsTab != threadsTabActive || isCategory != articlesTabMissing
                    || enableThumbnailTab != thumbTabActive || enableFileTab != fileTabActive ||
                    articleTabActive != enableArticlesTab)
                {
                    tabControl.TabPages.Clear();

                    if (enableThreadsTab)
                    {
                        tabControl.TabPages.Add(tabThreads);
                        tabControl.TabPages.Add(tabThreads2);
                    }
                    if (enableFileTab)
                    {
                        tabControl.TabPages.Add(tabFiles);
                    }
                    if (enableThumbnailTab)
                    {
                        tabControl.TabPages.Add(tabThumbs);
                    }
                    if (enableArticlesTab)
                    {
                        tabControl.TabPages.Add(tabArticles);
                    }
                }

                // When the wanted tab is still missing, the first tab present from threads,
                // articles, images and files is taken. The rating tab is never present without the
                // threads tab, so leaving it out of this list loses nothing.
                if (!tabControl.TabPages.Contains(tab))
                {
                    foreach (TabPage t in new TabPage[] {tabThreads, tabArticles, tabThumbs, tabFiles})
                    {
                        if (tabControl.TabPages.Contains(t))
                        {
                            tab = t;
                            break;
                        }
                    }
                }

                tabControl.SelectedTab = tab;
                // The tab shown can stand in for the one asked for: its own panel is opened too.
                if (tabControl.TabPages.Contains(tab))
                {
                    if (tab == tabArticles) InitArticles();
                    else if (tab == tabThumbs) InitThumbs();
                    else if (tab == tabThreads) InitThreads();
                    else if (tab == tabThreads2) InitThreads2();
                    else InitDFiles();
                }

                // With no enabled tabs the whole panel is hidden rather than showing an empty
                // strip.
                Visible = tabControl.TabPages.Count > 0;
            }
            finally
            {
                listenEvents = true;
                tabControl.ResumeLayout();
            }
        }

        // HELPER //



        private string GetPreferredView(Newsgroup group)
        {
            // Views are stored per group name. An unset category defaults to the rating thread
            // view, so categories never reach the server query.
            string view = AppConfig.Instance.GetString(group.Name + ":view", VIEW_UNKOWN);
            if (view == VIEW_UNKOWN && group is CategoryNewsgroup)
                view = VIEW_THREADS2;
            return view;
        }

        private void SetPreferredView(Newsgroup group, string view)
        {
            AppConfig.Instance.Set(group.Name + ":view", view);
        }

        /// <summary>
        /// Any failure while connecting or fetching, including from the client's disposal, is
        /// swallowed and reported as a null overview.
        /// </summary>
        private RpcClient.GroupOverview GetGroupOverview(Newsgroup group)
        {
            try
            {
                using (RpcClient client = new RpcClient(RpcClient.ServerType.Data))
                {
                    return client.GetGroupOverview(group.Name);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Forwards activation only to the articles, images and file panels; when a thread tab is
        /// selected nothing is forwarded.
        /// </summary>
        public void TabSelected()
        {
            TabPage selected = tabControl.SelectedTab;

            if (selected == tabArticles)
                groupContentPanel.TabSelected();
            else if (selected == tabThumbs)
                thumbnailPanel.TabSelected();
            else if (selected == tabFiles)
                newsgroupFilePanel.TabSelected();
        }

        /// <summary>
        /// Only components created by the designer are disposed here; the child panels are released
        /// through the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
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
        private void InitializeComponent()
        {
            this.tabControl = new NntpApp.controls.SmallTabControl();
            this.tabThreads = new System.Windows.Forms.TabPage();
            this.newsgroupThreadPanel = new NntpApp.forms.NewsgroupThreadPanel();
            this.tabThreads2 = new System.Windows.Forms.TabPage();
            this.newsgroupThreadPanel2 = new NntpApp.forms.NewsgroupThreadPanel();
            this.tabFiles = new System.Windows.Forms.TabPage();
            this.newsgroupFilePanel = new NntpApp.forms.NewsgroupFilePanel();
            this.tabThumbs = new System.Windows.Forms.TabPage();
            this.thumbnailPanel = new NntpApp.forms.ThumbnailPanel();
            this.tabArticles = new System.Windows.Forms.TabPage();
            this.groupContentPanel = new NntpApp.forms.GroupContentPanel();
            this.tabControl.SuspendLayout();
            this.tabThreads.SuspendLayout();
            this.tabThreads2.SuspendLayout();
            this.tabFiles.SuspendLayout();
            this.tabThumbs.SuspendLayout();
            this.tabArticles.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabThreads);
            this.tabControl.Controls.Add(this.tabThreads2);
            this.tabControl.Controls.Add(this.tabFiles);
            this.tabControl.Controls.Add(this.tabThumbs);
            this.tabControl.Controls.Add(this.tabArticles);
            this.tabControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.tabControl.ItemSize = new System.Drawing.Size(49, 18);
            this.tabControl.Location = new System.Drawing.Point(0, 4);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(552, 284);
            this.tabControl.TabIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabThreads
            // 
            this.tabThreads.BackColor = System.Drawing.Color.Transparent;
            this.tabThreads.Controls.Add(this.newsgroupThreadPanel);
            this.tabThreads.Location = new System.Drawing.Point(4, 22);
            this.tabThreads.Name = "tabThreads";
            this.tabThreads.Size = new System.Drawing.Size(544, 258);
            this.tabThreads.TabIndex = 2;
            this.tabThreads.Text = "New";
            this.tabThreads.UseVisualStyleBackColor = true;
            this.tabThreads.Click += new System.EventHandler(this.tabThreads_Click);
            // 
            // newsgroupThreadPanel
            // 
            this.newsgroupThreadPanel.BackColor = System.Drawing.SystemColors.Control;
            this.newsgroupThreadPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.newsgroupThreadPanel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.newsgroupThreadPanel.Location = new System.Drawing.Point(0, 0);
            this.newsgroupThreadPanel.Name = "newsgroupThreadPanel";
            this.newsgroupThreadPanel.Size = new System.Drawing.Size(544, 258);
            this.newsgroupThreadPanel.TabIndex = 0;
            // 
            // tabThreads2
            // 
            this.tabThreads2.BackColor = System.Drawing.Color.Transparent;
            this.tabThreads2.Controls.Add(this.newsgroupThreadPanel2);
            this.tabThreads2.Location = new System.Drawing.Point(4, 22);
            this.tabThreads2.Name = "tabThreads2";
            this.tabThreads2.Size = new System.Drawing.Size(192, 74);
            this.tabThreads2.TabIndex = 4;
            this.tabThreads2.Text = "Rating";
            this.tabThreads2.UseVisualStyleBackColor = true;
            // 
            // newsgroupThreadPanel2
            // 
            this.newsgroupThreadPanel2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
            this.newsgroupThreadPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.newsgroupThreadPanel2.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.newsgroupThreadPanel2.Location = new System.Drawing.Point(0, 0);
            this.newsgroupThreadPanel2.Name = "newsgroupThreadPanel2";
            this.newsgroupThreadPanel2.Size = new System.Drawing.Size(192, 74);
            this.newsgroupThreadPanel2.TabIndex = 1;
            // 
            // tabFiles
            // 
            this.tabFiles.Controls.Add(this.newsgroupFilePanel);
            this.tabFiles.Location = new System.Drawing.Point(4, 22);
            this.tabFiles.Name = "tabFiles";
            this.tabFiles.Size = new System.Drawing.Size(192, 74);
            this.tabFiles.TabIndex = 3;
            this.tabFiles.Text = "Files";
            this.tabFiles.UseVisualStyleBackColor = true;
            // 
            // newsgroupFilePanel
            // 
            this.newsgroupFilePanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
            this.newsgroupFilePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.newsgroupFilePanel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.newsgroupFilePanel.Location = new System.Drawing.Point(0, 0);
            this.newsgroupFilePanel.Name = "newsgroupFilePanel";
            this.newsgroupFilePanel.Size = new System.Drawing.Size(192, 74);
            this.newsgroupFilePanel.TabIndex = 0;
            // 
            // tabThumbs
            // 
            this.tabThumbs.Controls.Add(this.thumbnailPanel);
            this.tabThumbs.Location = new System.Drawing.Point(4, 22);
            this.tabThumbs.Name = "tabThumbs";
            this.tabThumbs.Size = new System.Drawing.Size(192, 74);
            this.tabThumbs.TabIndex = 1;
            this.tabThumbs.Text = "Images";
            this.tabThumbs.UseVisualStyleBackColor = true;
            // 
            // thumbnailPanel
            // 
            this.thumbnailPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
            this.thumbnailPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.thumbnailPanel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.thumbnailPanel.Location = new System.Drawing.Point(0, 0);
            this.thumbnailPanel.Name = "thumbnailPanel";
            this.thumbnailPanel.Size = new System.Drawing.Size(192, 74);
            this.thumbnailPanel.TabIndex = 0;
            // 
            // tabArticles
            // 
            this.tabArticles.Controls.Add(this.groupContentPanel);
            this.tabArticles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.tabArticles.Location = new System.Drawing.Point(4, 22);
            this.tabArticles.Name = "tabArticles";
            this.tabArticles.Size = new System.Drawing.Size(544, 258);
            this.tabArticles.TabIndex = 0;
            this.tabArticles.Text = "Articles";
            this.tabArticles.UseVisualStyleBackColor = true;
            // 
            // groupContentPanel
            // 
            this.groupContentPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(240)), ((System.Byte)(240)));
            this.groupContentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupContentPanel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
            this.groupContentPanel.Location = new System.Drawing.Point(0, 0);
            this.groupContentPanel.Name = "groupContentPanel";
            this.groupContentPanel.Size = new System.Drawing.Size(544, 258);
            this.groupContentPanel.TabIndex = 0;
            // 
            // GroupContentSwitchPanel
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tabControl);
            this.Name = "GroupContentSwitchPanel";
            this.Size = new System.Drawing.Size(552, 288);
            this.tabControl.ResumeLayout(false);
            this.tabThreads.ResumeLayout(false);
            this.tabThreads2.ResumeLayout(false);
            this.tabFiles.ResumeLayout(false);
            this.tabThumbs.ResumeLayout(false);
            this.tabArticles.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Each Init method is idempotent per group: the first call opens the panel with the
        /// current group, and later calls do nothing until _Open clears the flag.
        /// </summary>
        private void InitArticles()
        {
            if (!initArticles)
            {
                initArticles = true;
                groupContentPanel.Open(newsgroup);
            }
        }

        private void InitThumbs()
        {
            if (!initThumbs)
            {
                initThumbs = true;
                thumbnailPanel.Open(newsgroup);
            }
        }

        private void InitThreads()
        {
            if (!initThreads)
            {
                initThreads = true;
                newsgroupThreadPanel.Open(newsgroup);
            }
        }

        private void InitThreads2()
        {
            if (!initThreads2)
            {
                initThreads2 = true;
                newsgroupThreadPanel2.Open(newsgroup);
            }
        }

        private void InitDFiles()
        {
            if (!initFiles)
            {
                initFiles = true;
                // Unlike the other panels, the file panel is opened by group name instead of with
                // the group object.
                newsgroupFilePanel.Open(newsgroup.Name);
            }
        }

        /// <summary>
        /// Handles tab changes made by the user. Changes made inside SwitchTo arrive while
        /// listenEvents is false and are ignored.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!listenEvents)
                return;

            TabPage selected = tabControl.SelectedTab;



            // Choosing the articles tab stores "files" as the view, which _Open maps back to this
            // tab on the next open.
            if (selected == tabArticles)
            {
                DoInit(new System.Threading.ThreadStart(InitArticles));
                SetPreferredView(newsgroup, VIEW_FILES);
                groupContentPanel.TabSelected();
            }
            else if (selected == tabThumbs)
            {
                DoInit(new System.Threading.ThreadStart(InitThumbs));
                SetPreferredView(newsgroup, VIEW_THUMBS);
                thumbnailPanel.TabSelected();
            }
            else if (selected == tabThreads)
            {
                DoInit(new System.Threading.ThreadStart(InitThreads));
                SetPreferredView(newsgroup, VIEW_THREADS);
                newsgroupThreadPanel.TabSelected();
            }
            else if (selected == tabThreads2)
            {
                DoInit(new System.Threading.ThreadStart(InitThreads2));
                SetPreferredView(newsgroup, VIEW_THREADS2);
                newsgroupThreadPanel2.TabSelected();
        }
            else if (selected == tabFiles)
            {
                DoInit(new System.Threading.ThreadStart(InitDFiles));
                SetPreferredView(newsgroup, VIEW_DFILES);
                newsgroupFilePanel.TabSelected();
            }
            
        }



        /// <summary>
        /// Posts the panel opening to this control's UI thread without waiting, so the selection
        /// change returns before the panel loads.
        /// </summary>
        private void DoInit(System.Threading.ThreadStart start)
        {
            ThreadUtilWindows.RunInMainThreadNoWait(this, start);
        }



        #region BookmarkTab Member

        /// <summary>
        /// Category groups and an empty panel give no bookmark. Otherwise the bookmark carries the
        /// group name, a newsgroup link built from it and the group object itself.
        /// </summary>
        public Bookmark GetBookmark()
        {
            if (newsgroup == null || newsgroup is CategoryNewsgroup)
                return null;

            string name = newsgroup.Name;

            return new Bookmark()
                       {
                           Name = name,
                           Link = ZalraDorLink.NewNewsgroupLink(name).ToString(),
                           TargetType = BookmarkType.Newsgroup, Newsgroup = newsgroup
                       };
        }

        #endregion

        private void tabThreads_Click(object sender, EventArgs e)
        {

        }
    }
}
