/*
 * Main application window: it builds the screen layout, restores the saved window size and
 * maximized state, and hosts the content tabs through an XTabControl. It also minimizes to the
 * tray, turns key presses into global shortcuts through a message filter, accepts dropped .nzb
 * files and links, and closes without asking when Windows ends the session. The constructor
 * registers the static Instance and applies config. Load then lays out the window, opens the group
 * list tab, starts background work and subscribes to app events. InitMainLayout is re-run on
 * resize, account change, disclaimer resize and audio status change. The shared isAudioPlayer flag
 * decides whether the bottom strip shows the audio player or the disclaimer.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using System.IO;
using NntpApp;
using NntpApp.nntp;
using NntpApp.nntp.update;
using NntpApp.util;
using NntpApp.controls;
using System.Security.Policy;
using System.Management;

namespace NntpApp.forms
{

/// <summary>
/// Implements IMessageFilter so PreFilterMessage sees messages from the application loop before
/// they are dispatched, including those meant for child controls.
/// </summary>
public class ZalraDor : System.Windows.Forms.Form, IMessageFilter, MainWindow
{
  /// <summary>
  /// The session messages are handled in WndProc and the key messages in PreFilterMessage.
  /// </summary>
  const int WM_QUERYENDSESSION = 0x11;
  const int WM_ENDSESSION = 0x16;
  const int WM_KEYDOWN    = 0x0100;
  const int WM_SYSKEYDOWN = 0x0104;

  /// <summary>
  /// Set by every constructor call, so it points to the most recently created window; the drag-drop
  /// and audio handlers go through it.
  /// </summary>
  public static ZalraDor Instance;
  /// <summary>
  /// Holds the designer icon, or the partner icon when one could be loaded; the tray icon copies
  /// it.
  /// </summary>
  public static Icon AppIcon;
  /// <summary>
  /// Set only when MinimizeToTray actually hides the window and cleared by UndoMinimizeToTray, so a
  /// plain taskbar minimize leaves it false.
  /// </summary>
  bool isMinimizedInTray = false;
  Splashscreen splashscreen;
  /// <summary>
  /// Last window state other than Minimized, recorded on every resize, so leaving the tray restores
  /// Normal or Maximized rather than Minimized.
  /// </summary>
  FormWindowState oldWindowState;
  Size oldWindowSize;
  /// <summary>
  /// Stays false until Load finishes, so resizes caused by construction and the first layout are
  /// not saved to config as the user's window size.
  /// </summary>
  bool listenWindowResize;
  XResource resources;
  /// <summary>
  /// When true, the bottom strip shows the audio player instead of the disclaimer; it changes only
  /// inside the audio status handler.
  /// </summary>
  bool isAudioPlayer = false;
  /// <summary>
  /// When true, closing asks the user first. Exit, the tray Exit item and the session-end messages
  /// clear it so that the close goes through silently.
  /// </summary>
  public bool CloseConfirmation = true;
  ZalraDorMainMenu mainMenu;
  private System.ComponentModel.IContainer components;

  private StatusBarPanel statusBar;
  public OpenFileDialog openNZBFile;
  public XTabControl tabControl;
  public Panel contentPanel;
  public SaveFileDialog saveNzb;
  public SaveFileDialog savePlaylist;

  private ContextMenu ctxMenuBookmarks;
	private MenuItem miOpen;
  private MenuItem miCopyLink;
  private MenuItem miRename;
  private MenuItem miDelete;
  public NotifyIcon trayIcon;
  private ContextMenu trayContextMenu;
  private MenuItem miTrayOpen;
  private MenuItem miTrayPause;
  private MenuItem miTrayLimit;
  private MenuItem miTrayExit;
  private MenuItem menuItem1;
  ZalraDorDisclaimerFrame zalraDorDisclaimer;
  HDividerControl2 hDividerControl1;
  ZalradorToolbar zalradorToolbar;
  HDividerControl2 hDividerControl2;
  DownloadModePanel downloadModePanel;
  AudioPlayerControl audioPlayerControl;
  HDividerControl2 hDividerControlRight;


  /// <summary>
  /// Registers itself as Instance and as WinUtil.MainWindow before InitializeComponent, so code
  /// reached during setup can already find the window. Any exception after the icon step is logged
  /// and the rest of the setup is skipped.
  /// </summary>
  public ZalraDor()
  {
    //
    // Erforderlich für die Unterstützung des Windows Form-Designers
    //
    Instance = this;
    WinUtil.MainWindow = this;
    InitializeComponent();

    AppIcon = this.Icon;
    Icon icnPartner = GetPartnerIcon();
    if (icnPartner != null)
    {
      this.Icon = icnPartner;
      AppIcon = icnPartner;
    }

    try
    {
      resources = new XResource("Main Window");

      // The designer only needs the controls, so config, filters and translations are not applied
      // there.
      if (DesignMode)
        return;

      // Titel setzen
      SetWindowTitle();

      // TabControl initialisieren
      this.tabControl.SetContentArea(this.contentPanel);

      AppCommandsWindows.Init();

      WindowState = (AppConfig.Instance.GetWindowMaximized()) ? 
        FormWindowState.Maximized : FormWindowState.Normal;

      // The saved size is raised to at least 1024x800 and then capped to the primary working area:
      // a saved width of 800 becomes 1024, and a saved 2000 on a 1920-wide screen becomes 1920.
      int w = Math.Max(AppConfig.Instance.GetInt("window.size.width", Width), 1024);
      int h = Math.Max(AppConfig.Instance.GetInt("window.size.height", Height), 800);
      w = Math.Min(w, Screen.PrimaryScreen.WorkingArea.Width);
      h = Math.Min(h, Screen.PrimaryScreen.WorkingArea.Height);
      this.Width = w;
      this.Height = h;

      // Centering happens after the size is final, so the position matches the clamped size.
      CenterToScreen();
      Application.AddMessageFilter(this);

      // The translated filters replace the designer defaults.
      openNZBFile.Filter = resources["NZBFile.filter"];
      saveNzb.Filter = resources["NZBFile.filter"];
      savePlaylist.Filter = resources["PlaylistFile.filter"];

      WinUtil.Translate(resources, this.miOpen, "miOpen");
      WinUtil.Translate(resources, this.miCopyLink, "miCopyLink");
      WinUtil.Translate(resources, this.miRename, "miRename");
      WinUtil.Translate(resources, this.miDelete, "miDelete");
      
      this.miTrayOpen.Text =  resources.TranslateAppName(resources["miTrayOpen"], false);
      this.miTrayPause.Text = resources["miTrayPause"];
      this.miTrayLimit.Text = resources["miTrayLimit"];
      this.miTrayExit.Text =  resources.TranslateAppName(resources["miTrayExit"], false);
      this.trayIcon.Icon = AppIcon;
      this.trayIcon.Text = NntpApp.nntp.server.Partner.Instance.GetAppName();

      // Sets the restore size used after the tray before any Normal-state resize has been
      // recorded.
      this.oldWindowSize = this.Size;

      WinUtil.InitColors(this);
    }
    catch (Exception ex)
    {
      AppLog.Log("Init", ex);
    }
  }


  public Control GetControl()
  {
    return this;
  }

  public Icon GetIcon()
  {
    return this.Icon;
  }

  public Form GetForm()
  {
    return this;
  }

  public bool CheckContainsFocus()
  {
    return ContainsFocus;
  }

  void MainWindow.BringToFront()
  {
    this.BringToFront();
  }


  /// <summary>
  /// Returns null when the partner names no icon, when the resource data is missing or empty, or
  /// when building the Icon throws, because that exception is swallowed.
  /// </summary>
  private Icon GetPartnerIcon()
  {
    var iconName = NntpApp.nntp.server.Partner.Instance.GetIcon();

    if (iconName != null)
    {
      try
      {
        byte[] data = ResourceData.Instance.GetData(iconName);
        if (data != null && data.Length > 0)
          return new Icon(new MemoryStream(data));
      }
      catch
      {
      }
    }

    return null;
  }


  public void SetWindowTitle()
  {
    SetWindowTitle(-1);
  }

  /// <summary>
  /// A negative percent means no prefix; for example, 42 yields "42% - " followed by the title. The
  /// partner title is a format string that receives the version as {0}, and the built-in pattern is
  /// used when it is empty. Errors such as a bad format string are only logged.
  /// </summary>
  public void SetWindowTitle(int percent)
  {
    try
    {
      string windowTitle = NntpApp.nntp.server.Partner.Instance.GetWindowTitle();
      if (StringUtil.IsEmpty(windowTitle))
        windowTitle = "ZalraDor v{0}";

      this.Text = (percent >= 0) ? 
        (percent + "% - ") + string.Format(windowTitle, NntpApp.nntp.server.Partner.Instance.GetVersion())
        : string.Format(windowTitle, NntpApp.nntp.server.Partner.Instance.GetVersion());
    }
    catch (Exception ex)
    {
      AppLog.Log(ex);
    }
  }

  private void ShowSplashscreen()
  {
    try
    {
      if (ZalraDorConfig.GetShowSplashscreen() && NntpApp.util.PlatformSpecific.Instance.IsWindows)
      {
        this.splashscreen = new Splashscreen();
        this.splashscreen.Show();
        this.splashscreen.Refresh();
      }
    }
    catch (Exception ex)
    {
      AppLog.Log(ex);
    }
  }

  /// <summary>
  /// Tabs are matched by reference to their content control. An existing tab is just selected and
  /// keeps its old Dispose flag; only a newly added tab gets the dispose argument.
  /// </summary>
  public XTabControl.Tab SelectTabOrCreate(Control tab, string title, bool dispose)
  {
    foreach (XTabControl.Tab xtab in tabControl.Tabs)
    {
      if (xtab.Content == tab)
      {
        tabControl.SelectTab(xtab);
        return xtab;
      }
    }

    var newTab = tabControl.AddTabAndSelect(title, tab);
    newTab.Dispose = dispose;
    return newTab;
  }

  /// <summary>
  /// Does nothing when no tab holds this control; Invalidate repaints the tab strip so the new
  /// title shows.
  /// </summary>
  public void SetTabTitle(Control tab, string title)
  {
    foreach (XTabControl.Tab xtab in tabControl.Tabs)
    {
      if (xtab.Content == tab)
      {
        xtab.Text = title;
        tabControl.Invalidate();
        return;
      }
    }
  }

  /// <summary>
  /// Like SetTabTitle, it changes nothing when the control is not in any tab.
  /// </summary>
  public void SetTabIcon(Control tab, Image icon)
  {
    foreach (XTabControl.Tab xtab in tabControl.Tabs)
    {
      if (xtab.Content == tab)
      {
        xtab.Image = icon;
        tabControl.Invalidate();
        return;
      }
    }
  }

  /// <summary>
  /// Tab mit dem angegebenen Objekt-Typ wählen
  /// Beispiel
  /// SelectTab(typeof(ChatTab)) wählt den ChatTab Tab
  /// </summary>
  /// <param name="type"></param>
  /// <returns></returns>
  public bool SelectTab(Type type)
  {
    // The first matching tab in tab order wins, and subclasses of the type also match.
    foreach (XTabControl.Tab xtab in tabControl.Tabs)
    {
      if (type.IsInstanceOfType(xtab.Content))
      {
        tabControl.SelectTab(xtab);
        return true;
      }
    }

    return false;
  }

  public bool IsTabOfType(Type type)
  {
    foreach (XTabControl.Tab xtab in tabControl.Tabs)
    {
      if (type.IsInstanceOfType(xtab.Content))
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Tab schliessen
  /// </summary>
  /// <param name="tab"></param>
  public void CloseTab(Control tab)
  {
    // Does nothing when the control is not hosted in a tab.
    foreach (XTabControl.Tab xtab in tabControl.Tabs)
    {
      if (xtab.Content == tab)
      {
        tabControl.CloseTab(xtab);
        return;
      }
    }
  }

  public bool IsChatTabSelected()
  {
    var tab = tabControl.SelectedTab;
    if (tab == null)
      return false;
    return tab.Content is NntpApp.nntp.chat.ChatTab;
  }

  /// <summary>
  /// Aktuellen Tab schliessen
  /// </summary>
  public void CloseCurrentTab()
  {
    if (tabControl.SelectedTab != null)
    {
      tabControl.CloseTab(tabControl.SelectedTab);
    }
  }

  public XTabControl.Tab GetCurrentTab()
  {
    return tabControl.SelectedTab;
  }

  // Überschriebene Dispose-Routine zum Bereinigen der Komponentenliste
  protected override void Dispose(bool disposing)
  {
    if (disposing && components != null)
      components.Dispose();

    base.Dispose(disposing);
  }

  /// <summary>
  /// Erforderliche Methode für die Designerunterstützung.
  /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
  /// </summary>
  private void InitializeComponent()
  {
    components = new System.ComponentModel.Container();
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalraDor));
    this.openNZBFile = new System.Windows.Forms.OpenFileDialog();
    this.contentPanel = new System.Windows.Forms.Panel();
    this.saveNzb = new System.Windows.Forms.SaveFileDialog();
    this.savePlaylist = new System.Windows.Forms.SaveFileDialog();
    this.ctxMenuBookmarks = new System.Windows.Forms.ContextMenu();
    this.miOpen = new System.Windows.Forms.MenuItem();
    this.miCopyLink = new System.Windows.Forms.MenuItem();
    this.miRename = new System.Windows.Forms.MenuItem();
    this.miDelete = new System.Windows.Forms.MenuItem();
    this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
    this.trayContextMenu = new System.Windows.Forms.ContextMenu();
    this.miTrayOpen = new System.Windows.Forms.MenuItem();
    this.miTrayPause = new System.Windows.Forms.MenuItem();
    this.miTrayLimit = new System.Windows.Forms.MenuItem();
    this.menuItem1 = new System.Windows.Forms.MenuItem();
    this.miTrayExit = new System.Windows.Forms.MenuItem();
    this.hDividerControlRight = new NntpApp.controls.HDividerControl2();
    this.downloadModePanel = new NntpApp.forms.DownloadModePanel();
    this.hDividerControl2 = new NntpApp.controls.HDividerControl2();
    this.hDividerControl1 = new NntpApp.controls.HDividerControl2();
    this.zalraDorDisclaimer = new NntpApp.forms.ZalraDorDisclaimerFrame();
    this.tabControl = new NntpApp.controls.XTabControl();
    this.statusBar = new NntpApp.forms.StatusBarPanel();
    this.zalradorToolbar = new NntpApp.forms.ZalradorToolbar();
    this.mainMenu = new NntpApp.forms.ZalraDorMainMenu();
    this.audioPlayerControl = new NntpApp.forms.AudioPlayerControl();
    this.SuspendLayout();
    // 
    // openNZBFile
    // 
    this.openNZBFile.Filter = "NZB Files|*.nzb";
    this.openNZBFile.Multiselect = true;
    this.openNZBFile.RestoreDirectory = true;
    // 
    // contentPanel
    // 
    this.contentPanel.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
      | System.Windows.Forms.AnchorStyles.Left) 
      | System.Windows.Forms.AnchorStyles.Right);
    this.contentPanel.Location = new System.Drawing.Point(0, 188);
    this.contentPanel.Name = "contentPanel";
    this.contentPanel.Size = new System.Drawing.Size(896, 290);
    this.contentPanel.TabIndex = 14;
    // 
    // saveNzb
    // 
    this.saveNzb.Filter = "Newzbin Files|*.nzb";
    this.saveNzb.RestoreDirectory = true;
    // 
    // savePlaylist
    // 
    this.savePlaylist.Filter = "Playlist Files|*.pls";
    this.savePlaylist.RestoreDirectory = true;
    // 
    // ctxMenuBookmarks
    // 
    this.ctxMenuBookmarks.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                   this.miOpen,
                                                                                   this.miCopyLink,
                                                                                   this.miRename,
                                                                                   this.miDelete});
    // 
    // miOpen
    // 
    this.miOpen.Index = 0;
    this.miOpen.Text = "";
    // 
    // miCopyLink
    // 
    this.miCopyLink.Index = 1;
    this.miCopyLink.Text = "";
    // 
    // miRename
    // 
    this.miRename.Index = 2;
    this.miRename.Text = "";
    // 
    // miDelete
    // 
    this.miDelete.Index = 3;
    this.miDelete.Text = "";
    // 
    // trayIcon
    // 
    this.trayIcon.ContextMenu = this.trayContextMenu;
    this.trayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("trayIcon.Icon")));
    this.trayIcon.Text = "ZalraDor";
    this.trayIcon.MouseDown += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseDown);
    // 
    // trayContextMenu
    // 
    this.trayContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this.miTrayOpen,
                                                                                  this.miTrayPause,
                                                                                  this.miTrayLimit,
                                                                                  this.menuItem1,
                                                                                  this.miTrayExit});
    this.trayContextMenu.Popup += new System.EventHandler(this.trayContextMenu_Popup);
    // 
    // miTrayOpen
    // 
    this.miTrayOpen.Index = 0;
    this.miTrayOpen.Text = "ZalraDor öffnen";
    this.miTrayOpen.Click += new System.EventHandler(this.miTrayOpen_Click);
    // 
    // miTrayPause
    // 
    this.miTrayPause.Index = 1;
    this.miTrayPause.Text = "Downloads anhalten";
    this.miTrayPause.Click += new System.EventHandler(this.miTrayPause_Click);
    // 
    // miTrayLimit
    // 
    this.miTrayLimit.Index = 2;
    this.miTrayLimit.Text = "Geschwindigkeit begrenzen";
    this.miTrayLimit.Click += new System.EventHandler(this.miTrayLimit_Click);
    // 
    // menuItem1
    // 
    this.menuItem1.Index = 3;
    this.menuItem1.Text = "-";
    // 
    // miTrayExit
    // 
    this.miTrayExit.Index = 4;
    this.miTrayExit.Text = "ZalraDor beenden";
    this.miTrayExit.Click += new System.EventHandler(this.miTrayExit_Click);
    // 
    // hDividerControlRight
    // 
    this.hDividerControlRight.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
    this.hDividerControlRight.Location = new System.Drawing.Point(684, 71);
    this.hDividerControlRight.Name = "hDividerControlRight";
    this.hDividerControlRight.Size = new System.Drawing.Size(3, 56);
    this.hDividerControlRight.TabIndex = 21;
    // 
    // downloadModePanel
    // 
    this.downloadModePanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
    this.downloadModePanel.BackColor = System.Drawing.SystemColors.Control;
    this.downloadModePanel.Location = new System.Drawing.Point(690, 68);
    this.downloadModePanel.Name = "downloadModePanel";
    this.downloadModePanel.Size = new System.Drawing.Size(200, 58);
    this.downloadModePanel.TabIndex = 20;
    // 
    // hDividerControl2
    // 
    this.hDividerControl2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.hDividerControl2.Location = new System.Drawing.Point(8, 136);
    this.hDividerControl2.Name = "hDividerControl2";
    this.hDividerControl2.Size = new System.Drawing.Size(808, 2);
    this.hDividerControl2.TabIndex = 19;
    // 
    // hDividerControl1
    // 
    this.hDividerControl1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.hDividerControl1.Location = new System.Drawing.Point(4, 44);
    this.hDividerControl1.Name = "hDividerControl1";
    this.hDividerControl1.Size = new System.Drawing.Size(808, 2);
    this.hDividerControl1.TabIndex = 18;
    // 
    // zalraDorDisclaimer
    // 
    this.zalraDorDisclaimer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
      | System.Windows.Forms.AnchorStyles.Right)));
    this.zalraDorDisclaimer.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
    this.zalraDorDisclaimer.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
    this.zalraDorDisclaimer.Location = new System.Drawing.Point(0, 556);
    this.zalraDorDisclaimer.Name = "zalraDorDisclaimer";
    this.zalraDorDisclaimer.Size = new System.Drawing.Size(896, 48);
    this.zalraDorDisclaimer.TabIndex = 17;
    this.zalraDorDisclaimer.FrameSizeChanged += new NntpApp.forms.ZalraDorDisclaimerFrame.SizeChangedHandler(this.zalraDorDisclaimer_FrameSizeChanged);
    // 
    // tabControl
    // 
    this.tabControl.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.tabControl.BackColor = System.Drawing.SystemColors.Control;
    this.tabControl.Location = new System.Drawing.Point(0, 144);
    this.tabControl.Name = "tabControl";
    this.tabControl.Size = new System.Drawing.Size(896, 29);
    this.tabControl.TabIndex = 12;
    // 
    // statusBar
    // 
    this.statusBar.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.statusBar.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
    this.statusBar.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(0)));
    this.statusBar.Location = new System.Drawing.Point(0, 609);
    this.statusBar.Name = "statusBar";
    this.statusBar.Size = new System.Drawing.Size(896, 18);
    this.statusBar.TabIndex = 11;
    // 
    // zalradorToolbar
    // 
    this.zalradorToolbar.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
    this.zalradorToolbar.Location = new System.Drawing.Point(0, 68);
    this.zalradorToolbar.Name = "zalradorToolbar";
    this.zalradorToolbar.Size = new System.Drawing.Size(676, 58);
    this.zalradorToolbar.TabIndex = 16;
    // 
    // mainMenu
    // 
    this.mainMenu.BackColor = System.Drawing.Color.White;
    this.mainMenu.Location = new System.Drawing.Point(0, 0);
    this.mainMenu.Name = "mainMenu";
    this.mainMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
    this.mainMenu.Size = new System.Drawing.Size(896, 24);
    this.mainMenu.TabIndex = 22;
    // 
    // audioPlayerControl
    // 
    this.audioPlayerControl.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
      | System.Windows.Forms.AnchorStyles.Right));
    this.audioPlayerControl.Location = new System.Drawing.Point(0, 489);
    this.audioPlayerControl.Name = "audioPlayerControl";
    this.audioPlayerControl.Size = new System.Drawing.Size(896, 61);
    this.audioPlayerControl.TabIndex = 23;
    // 
    // ZalraDor
    // 
    this.AllowDrop = true;
    this.BackColor = System.Drawing.SystemColors.Control;
    this.ClientSize = new System.Drawing.Size(896, 626);
    this.Controls.Add(this.audioPlayerControl);
    this.Controls.Add(this.contentPanel);
    this.Controls.Add(this.hDividerControlRight);
    this.Controls.Add(this.downloadModePanel);
    this.Controls.Add(this.hDividerControl2);
    this.Controls.Add(this.hDividerControl1);
    this.Controls.Add(this.tabControl);
    this.Controls.Add(this.statusBar);
    this.Controls.Add(this.zalradorToolbar);
    this.Controls.Add(this.mainMenu);
    this.Controls.Add(this.zalraDorDisclaimer);
    this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
    this.MainMenuStrip = this.mainMenu;
    this.Name = "ZalraDor";
    this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    this.Text = "ZalraDor";
    this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
    this.Load += new System.EventHandler(this.ZalraDor_Load);
    this.Closed += new System.EventHandler(this.ZalraDor_Closed);
    this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ZalraDor_DragDrop);
    this.Closing += new System.ComponentModel.CancelEventHandler(this.ZalraDor_Closing);
    this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ZalraDor_DragEnter);
    this.Resize += new System.EventHandler(this.ZalraDor_Resize);
    this.ResumeLayout(false);
    this.PerformLayout();

  }

  /// <summary>
  /// Order matters: the state is recorded first, the size is saved only for Normal state after
  /// Load, then minimize moves the window to the tray. A minimize leaves the stored maximized flag
  /// unchanged, so the next start restores the last Normal or Maximized state. The layout is
  /// rebuilt on every resize.
  /// </summary>
  private void ZalraDor_Resize(object sender, System.EventArgs e)
  {
    if (WindowState != FormWindowState.Minimized)
      oldWindowState = this.WindowState;

    if (this.listenWindowResize && WindowState == FormWindowState.Normal)
    {
      AppConfig.Instance.Set("window.size.width", this.Width);
      AppConfig.Instance.Set("window.size.height", this.Height);
      this.oldWindowSize = this.Size;
    }

    if (WindowState == FormWindowState.Minimized)
      MinimizeToTray();

    if (WindowState == FormWindowState.Normal)
      AppConfig.Instance.SetWindowMaximized(false);

    if (WindowState == FormWindowState.Maximized)
      AppConfig.Instance.SetWindowMaximized(true);

    this.InitMainLayout();
  }

  /// <summary>
  /// Runs the app-wide exit handling before disposing the window.
  /// </summary>
  private void ZalraDor_Closed(object sender, System.EventArgs e)
  {
    if (this.DesignMode)
      return;

    AppEventsWindows.Exit();
    Dispose();
  }

  /// <summary>
  /// Closes without the confirmation dialog.
  /// </summary>
  public void Exit()
  {
    CloseConfirmation = false;
    Close();
  }

  /// <summary>
  /// The splash screen is shown before the slower setup. listenWindowResize is set even when setup
  /// throws, so size saving still starts.
  /// </summary>
  private void ZalraDor_Load(object sender, System.EventArgs ea)
  {
    if (DesignMode)
      return;

    Invalidate();
    ShowSplashscreen();

    try
    {
      InitMainLayout();

      AppCommandsWindows.Instance.OpenGroupListTab();

      // Search Auto Update
      if (NntpApp.util.PlatformSpecific.Instance.IsWindowsGUI)
        UpdateCheck.Instance.Run(UpdateCheckMode.Automatic);

      // Starten der verschiedenen Threads
      NntpApp.nntp.watch.WatchCheckThread.Instance.Init();

      SetWindowTitle();

      // Register ZalraDor: protocol
      PlatformSpecificWindows.RegisterZalraDorProtocol();

      // URLs mit Liste von NZB-Dateien laden
      ZalraDorController.Instance.RunCommands();

      AppEvents.PartnerInfoChanged += new PartnerInfoChangedHandler(AppEvents_PartnerInfoChanged);
      AppEvents.AccountChanged += new AccountChangedHandler(AppEvents_AccountChanged);
      AppEvents.AudioPlayerModeChanged += new AudioPlayerModeChangedHandler(AppEvents_AudioPlayerModeChanged);
      AppEvents.AudioPlayerStatusChanged += new AudioPlayerStatusChangedHandler(AppEvents_AudioPlayerStatusChanged);

      // ZalraDor Fenster holen
      this.TopMost = true;
      WinUtil.BringToFront(this);
      this.TopMost = false;

      StartDelayedNewsgroupWizardCheck();
    }
    catch (Exception ex)
    {
      AppLog.Log("Init", ex);
    }

    this.listenWindowResize = true;
  }

  /// <summary>
  /// The wizard check runs 3 seconds later from a worker thread and is marshalled back to the UI
  /// thread, where that thread waits for it, so Load itself is not delayed.
  /// </summary>
  private void StartDelayedNewsgroupWizardCheck()
  {
    ThreadUtil.StartThread("NewsgroupWizard", new ThreadStart(delegate() {

      Thread.Sleep(TimeSpan.FromSeconds(3));

      ThreadUtilWindows.RunInMainThreadWait(new ThreadStart(delegate() {
        AppCommandsWindows.Instance.CheckOpenNewsgroupWizard();
      }));
    }));
  }

  /// <summary>
  /// Stacks the controls from top to bottom: menu, toolbar with the download-mode panel on its
  /// right, divider, tab strip, then the content panel down to the status bar minus the bottom
  /// strip. With the designer heights (24+58+2+29=113), a status bar at 609 and the default
  /// 80-pixel disclaimer, the content panel is 609-113-80 = 416 high.
  /// </summary>
  private void InitMainLayout()
  {
    try
    {
      int formW = ClientRectangle.Width;
      int statusTop = statusBar.Top;

      int y = 0;

      y += mainMenu.Height;

      hDividerControl1.Visible = false;

      WinUtil.SetBounds(zalradorToolbar, 0, y, formW - this.downloadModePanel.Width, int.MinValue);
      // Starting one pixel left of the toolbar's right edge makes the two controls overlap by one
      // pixel.
      WinUtil.SetBounds(downloadModePanel, zalradorToolbar.Right - 1, y, int.MinValue, int.MinValue);

      // The right divider is shown only when a flatrate is available.
      this.hDividerControlRight.Visible = NntpApp.nntp.server.ServerPermission.FlatrateAvailable;

      WinUtil.SetBounds(hDividerControlRight, downloadModePanel.Left, y - 1,
        int.MinValue, downloadModePanel.Height + 1);

      y += zalradorToolbar.Height;

      WinUtil.SetBounds(hDividerControl2, 0, y, formW, int.MinValue);
      y += hDividerControl2.Height;

      WinUtil.SetBounds(tabControl, 0, y, formW, int.MinValue);
      y += tabControl.Height;

      int bottomHeight = 0;
      int disclaimerH = GetDisclaimerHeight();

      bool showDisclaimer = false;

      if (isAudioPlayer)
      {
        // In audio mode the stored disclaimer height is reset to 0. SetDisclaimerHeight calls
        // InitMainLayout again; that nested call reads 0 and does not recurse further.
        if (disclaimerH > 0)
          SetDisclaimerHeight(0);

        bottomHeight = AudioPlayerControl.DefaultHeight;
      }
      else
      {
        // Outside audio mode the disclaimer is at least 10 pixels high, so a stored height of 0
        // still leaves a thin strip.
        disclaimerH = Math.Max(disclaimerH, 10);
        bottomHeight = disclaimerH;
        showDisclaimer = true;
      }

      WinUtil.SetBounds(this.contentPanel, 0, y, formW, statusTop - y - bottomHeight);
      // Tells the tab control that its content area moved, so the tab content follows the panel.
      tabControl.ContentAreaResized();
      y += contentPanel.Height;

      if (showDisclaimer)
      {
        WinUtil.SetBounds(this.zalraDorDisclaimer, 0, y, formW, disclaimerH);
      }
      else if (isAudioPlayer)
      {
        WinUtil.SetBounds(this.audioPlayerControl, 0, y, formW, bottomHeight);
      }

      zalraDorDisclaimer.Visible = showDisclaimer;
      audioPlayerControl.Visible = isAudioPlayer;
    }
    catch (Exception ex)
    {
      AppLog.Log(ex);
    }
  }

  private void ZalraDor_DragEnter(object sender, DragEventArgs e)
  {
    // Every drag is accepted here; unsupported data is filtered out in DragDrop.
    e.Effect = DragDropEffects.All;
  }

  private void ZalraDor_DragDrop(object sender, DragEventArgs e)
  {
    if (e.Data.GetDataPresent(DataFormats.FileDrop))
    {
      // Only files with the .nzb extension are imported, and other dropped files are skipped.
      foreach (string file in ((string[])e.Data.GetData(DataFormats.FileDrop)))
      {
        if (FileNameUtil.IsExtension(file, ".nzb"))
          AppCommandsWindows.Instance.ImportNewzbinFile(file);
      }
    }
    else
    {
      string url = (string)e.Data.GetData(typeof(string));

      // Text drops are either zalrador: links, checked before opening, or Newzbin URLs. Any other
      // text is ignored.
      if (url != null && url.StartsWith("zalrador:"))
      {
        if (ZalradorLinkUtil.IsValidLink(url))
          ZalradorLinkUtil.OpenLink(ZalraDor.Instance, url, true);
      }
      else if (NntpApp.nntp.newzbin.NewzbinImport.IsNewzbinURL(url))
      {
        NntpApp.nntp.newzbin.NewzbinImport.ImportNewzbin(url);
      }
    }
  }

  void buttonClose_Click(object sender, System.EventArgs e)
  {
    CloseCurrentTab();
  }

  private void ZalraDor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
  {
    // Cancels the close only when confirmation is wanted and the user does not answer Yes.
    if (this.CloseConfirmation && !ConfirmExitApp())
      e.Cancel = true;
  }

  private bool ConfirmExitApp()
  {
    // When the confirm-exit setting is off, it returns true without asking; Yes is the default
    // button.
    if (AppConfig.Instance.GetConfirmExit())
    {
      DialogResult result = MessageBox.Show(this, 
        resources.TranslateAppName(resources["ask_close"], false), 
        resources.TranslateAppName(resources["ask_close_title"], false), 
        MessageBoxButtons.YesNo,
        MessageBoxIcon.Question,
        MessageBoxDefaultButton.Button1);

      return result == DialogResult.Yes;
    }

    return true;
  }

  private int GetDisclaimerHeight()
  {
    // 80 pixels is used until a height has been stored.
    return AppConfig.Instance.GetInt("Disclaimer.height", 80);
  }

  private void SetDisclaimerHeight(int height)
  {
    // The new height is stored and applied at once by re-running the layout.
    AppConfig.Instance.Set("Disclaimer.height", height);
    InitMainLayout();
  }

  private void disclaimerSeperator_ClickClose(object sender, System.EventArgs e)
  {
    // Stores 0, which the layout still shows as a 10-pixel strip outside audio mode.
    SetDisclaimerHeight(0);
  }

  public NntpApp.nntp.bookmark.Bookmark GetCurrentBookmark()
  {
    NntpApp.controls.XTabControl.Tab tab = this.GetCurrentTab();
    if (tab == null)
      return null;

    // Returns null when no tab is selected or when the selected tab is not a bookmark tab.
    if (!(tab.Content is NntpApp.nntp.bookmark.BookmarkTab))
      return null;

    return (tab.Content as NntpApp.nntp.bookmark.BookmarkTab).GetBookmark();
  }

  protected override void WndProc(ref Message m)
  {
    // Auf Beenden der Session von Windows reagieren
    if (m.Msg == WM_QUERYENDSESSION || m.Msg == WM_ENDSESSION)
    {
      // The confirmation is turned off so that a dialog cannot block the logoff or shutdown. Close
      // errors are swallowed, and the message still goes on to the base WndProc.
      this.CloseConfirmation = false;
      try
      {
        if (!this.IsDisposed)
          Close();
      }
      catch
      {

      }
    }

    base.WndProc(ref m);
  }

  private void MinimizeToTray()
  {
    try
    { 
      // With the tray option off, nothing happens here and the window stays minimized on the
      // taskbar.
      if (!AppConfig.Instance.GetMinimizeTray())
        return;

      // The tray icon is shown before the window is hidden, so there is still a way back to the
      // window.
      if (this.trayIcon != null)
        this.trayIcon.Visible = true;

      Visible = false;

      this.isMinimizedInTray = true;
    }
    catch (Exception ex)
    {
      AppLog.Log("MinimizeToTray", ex);
    }
  }

  public bool IsMinimizedInTray
  {
    get { return isMinimizedInTray; }
  }

  public void UndoMinimizeToTray()
  {
    // The tray icon is always hidden; state and size are restored only when the window was
    // actually in the tray.
    this.trayIcon.Visible = false;

    if (IsMinimizedInTray)
    {
      isMinimizedInTray = false;
      Visible = true;
      WindowState = oldWindowState;
      Size = oldWindowSize;
    }
  }

  private void trayContextMenu_Popup(object sender, System.EventArgs e)
  {
    // Each time the menu opens, the check marks are refreshed so they match the current pause and
    // speed-limit state.
    this.miTrayPause.Checked = AppEvents.IsPaused;

    this.miTrayLimit.Checked = AppConfig.Instance.GetBool("SpeedLimit.Enabled", false);
  }

  private void miTrayOpen_Click(object sender, System.EventArgs e)
  {
    UndoMinimizeToTray();
  }

  private void miTrayPause_Click(object sender, System.EventArgs e)
  {
    AppEvents.SetPauseDownloads(!AppEvents.IsPaused);
  }

  private void miTrayLimit_Click(object sender, System.EventArgs e)
  {
    // Uses the check mark set in Popup as the current state and saves the opposite, then reapplies
    // the download speed.
    AppConfig.Instance.SetBool("SpeedLimit.Enabled", !miTrayLimit.Checked);
    AppConfig.Instance.Save();
    AppConfig.Instance.InitDownloadSpeed();
  }

  private void miTrayExit_Click(object sender, System.EventArgs e)
  {
    this.CloseConfirmation = false;
    Close();
  }

  private void trayIcon_MouseDown(object sender, MouseEventArgs e)
  {
    if (e.Button == MouseButtons.Left)
    {
      UndoMinimizeToTray();
    }
  }

  /// <summary>
  /// Used to detect a new press, so an X button that is held down fires only once.
  /// </summary>
  bool extMouseButtonClicked;

  /// <summary>
  /// Reads the live mouse button state on every filtered message. The selected tab's listener is
  /// called only when the state changes from no X button pressed to either one pressed.
  /// </summary>
  void HandleExtMouseButtons()
  {
    try
    {
      MouseButtons button = MouseButtons;

      bool extButton1 = (button & MouseButtons.XButton1) != 0;
      bool extButton2 = (button & MouseButtons.XButton2) != 0;

      if (extButton1 || extButton2)
      {
        if (!this.extMouseButtonClicked)
        {
          this.extMouseButtonClicked = true;

          var tab = this.tabControl.SelectedTab;
          if (tab != null && tab.Content is MouseXButtonListener)
            (tab.Content as MouseXButtonListener).OnMouseXButton(extButton1, extButton2);
        }
      }
      else
      {
        extMouseButtonClicked = false;
      }
    }
    catch (Exception ex)
    {
      AppLog.Log(ex);
    }
  }

  /// <summary>
  /// Returning true consumes the key, so the focused control never sees a handled shortcut. The key
  /// code comes from WParam and the modifiers from ModifierKeys. The Ctrl branch is tested first,
  /// so Ctrl+Alt+W closes the tab through Ctrl, while Ctrl+Alt+S falls through to the Alt branch.
  /// </summary>
  public bool PreFilterMessage(ref Message m)
  {
    HandleExtMouseButtons();

    if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
    {
      Keys keyCode = (Keys)m.WParam.ToInt32();

      // Tasten-Kombinationen:
      // Strg
      // Strg + W         Tab schließen
      // Strg + T         Neuer Suche-Tab
      if ((ModifierKeys & Keys.Control) != 0)
      {
        if      (keyCode == Keys.W) 
        {
          CloseCurrentTab();
          return true;
        }
        else if (keyCode == Keys.T)
        { 
          AppCommandsWindows.Instance.OpenSearchTab();
          return true;
        }
      }

      // Alt
      // Alt+S            Tab Suche öffnen
      // Alt+T            Tab Queue öffnen
      // Alt+F            Tab Abgeschlossene Downloads öffnen
      // Alt+N            Tab Newsgroups öffnen
      // Alt+C            Tab Chat öffnen
      // Alt+P            Downloads anhalten
      // Alt+W            Aktuellen Tab schließen
      // Alt+D            Tab AutoDownload öffnen
      // Alt+M            Minimieren in Tray
      // Alt+E            Einstellungen öffnen
      if ((ModifierKeys & Keys.Alt) != 0)
      {
        if (keyCode == Keys.S)
        {
          AppCommandsWindows.Instance.OpenSearchTab();
          return true;
        }
        else if (keyCode == Keys.T)
        {
          AppCommandsWindows.Instance.OpenQueueTab();
          return true;
        }
        else if (keyCode == Keys.F)
        {
          AppCommandsWindows.Instance.OpenDownloadHistoryTab();
          return true;
        }
        else if (keyCode == Keys.N)
        {
          AppCommandsWindows.Instance.OpenGroupListTab();
          return true;
        }
        else if (keyCode == Keys.C)
        {
          AppCommandsWindows.Instance.OpenChatTab();
          return true;
        }
        else if (keyCode == Keys.P)
        {
          AppEvents.SetPauseDownloads(!AppEvents.IsPaused);
          return true;
        }
        else if (keyCode == Keys.W) 
        {
          CloseCurrentTab();
          return true;
        }
        else if (keyCode == Keys.D)
        { 
          AppCommandsWindows.Instance.OpenAutoDownloadTab();
          return true;
        }
        else if (keyCode == Keys.M)
        { 
          // Alt+M is still consumed when the window is already in the tray.
          if (!IsMinimizedInTray)
            MinimizeToTray();
          return true;
        }
        else if (keyCode == Keys.E)
        { 
          AppCommandsWindows.Instance.ShowSettings();
          return true;
        }
      }

      // F3
      if (keyCode == Keys.F3)
      {
        AppCommandsWindows.Instance.OpenSearchTab();
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// A relative change adds to the stored height: 80 with -20 becomes 60. An absolute change
  /// replaces the height.
  /// </summary>
  private void zalraDorDisclaimer_FrameSizeChanged(bool relative, int value)
  {
    int height = GetDisclaimerHeight();

    if (relative)
    {
      height += value;
    }
    else
    {
      height = value;
    }

    SetDisclaimerHeight(height);
  }

  private void AppEvents_PartnerInfoChanged()
  {
    // The title is set on the UI thread without blocking the thread that raised the event.
    ThreadUtilWindows.RunInMainThreadNoWait(this, new ThreadStart(delegate() {
      SetWindowTitle();
    }));
  }

  private void AppEvents_AccountChanged()
  {
    // Rebuilds the layout, for example because flatrate availability controls the right divider.
    this.InitMainLayout();
  }

  private void AppEvents_AudioPlayerModeChanged(NntpApp.nntp.audio.AudioPlayerObject audio)
  {
    // Skips the update when the window is already disposed, unless the app is in the middle of
    // closing.
    if (ZalraDor.Instance.IsDisposed && !NntpApp.nntp.AppEvents.ClosingApp)
      return;

    ThreadUtilWindows.RunInMainThreadNoWait(new ThreadStart(delegate() {
      if (this.tabControl.SelectedTab != null)
        this.tabControl.SelectedTab.Content.Refresh();
    }));
  }

  private void AppEvents_AudioPlayerStatusChanged(NntpApp.nntp.audio.AudioPlayerInfo info)
  {
    if (ZalraDor.Instance.IsDisposed && !NntpApp.nntp.AppEvents.ClosingApp)
      return;

    ThreadUtilWindows.RunInMainThreadNoWait(new ThreadStart(delegate() {
      if (info.IsPlaying || info.IsPaused)
      {
        this.audioPlayerControl.UpdateAudioInfo(info);

        // The layout is rebuilt only when the mode actually changes, not on every status update
        // while audio is playing.
        if (!isAudioPlayer)
        {
          isAudioPlayer = true;
          this.InitMainLayout();
        }
      }
      else
      {
        if (isAudioPlayer)
        {
          isAudioPlayer = false;
          this.InitMainLayout();
        }
      }
    }));
  }
}
}
