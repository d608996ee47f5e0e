/*
 * Shows two flat toolbar items whose visibility and checked state come only from
 * ServerPermission.FlatrateAvailable and the configured flatrate flag, both read in UpdateMode.
 * UpdateMode runs at construction, after each click, and whenever FlatrateChanged or
 * AccountChanged is raised. Those events are passed through RunInMainThreadNoWait so the items are
 * updated on this control's thread. Exactly one item is checked at any time.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
  /// <summary>
  /// The download mode switch beside the main toolbar: free (flatrate) or high-speed. Its items are
  /// shown only while the flatrate is available, and the active mode is checked.
  /// </summary>
  public class DownloadModePanel : UserControl
  {
    private static XResource resources = new XResource("Toolbar");
    private XToolbarItem bFree;
    private XToolbarItem bHighspeed;

    public DownloadModePanel()
    {
      InitializeComponent();

      toolbar.SetDefaultStyle(XToolbarStyle.Flat);
      bFree = toolbar.AddItem(resources["bFree"], Images.HybridFree, new EventHandler(bFree_Click));
      bHighspeed = toolbar.AddItem(resources["bHighspeed"], Images.HybridHighspeed, new EventHandler(bHighspeed_Click));
      toolbar.BackgroundImage = Images.Background2;
      toolbar.MarginBottom = 7;
      toolbar.ItemSpacing = 18;

      // In design mode this returns before configuration is read or app events are subscribed.
      if (DesignMode)
        return;

      UpdateMode();
      AppEvents.FlatrateChanged += new FlatrateChangedHandler(AppEvents_Changed);
      AppEvents.AccountChanged += new AccountChangedHandler(AppEvents_Changed);
    }

    private void AppEvents_Changed()
    {
      ThreadUtilWindows.RunInMainThreadNoWait(this, delegate { UpdateMode(); });
    }

    private void UpdateMode()
    {
      bool available = ServerPermission.FlatrateAvailable;
      bool activated = AppConfig.Instance.GetFlatrateActivated();
      // When the flatrate is not available both items are hidden, but their checked state is still
      // updated.
      bFree.Visible = bHighspeed.Visible = available;
      bFree.Checked = activated;
      bHighspeed.Checked = !activated;
      // XToolbarItem holds plain fields, so the toolbar does not notice these changes; Invalidate
      // repaints it with the new state.
      toolbar.Invalidate();
    }

    private void bFree_Click(object sender, EventArgs e)
    {
      AppCommands.Instance.SetFlatrateActivated(true, true);
      // The state is read again right away, without waiting for a change event.
      UpdateMode();
    }

    private void bHighspeed_Click(object sender, EventArgs e)
    {
      AppCommands.Instance.SetFlatrateActivated(false, true);
      UpdateMode();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.toolbar = new NntpApp.controls.XToolbar();
      this.SuspendLayout();
      // 
      // toolbar
      // 
      this.toolbar.Dock = System.Windows.Forms.DockStyle.Fill;
      this.toolbar.Location = new System.Drawing.Point(0, 0);
      this.toolbar.Name = "toolbar";
      this.toolbar.Size = new System.Drawing.Size(200, 58);
      this.toolbar.TabIndex = 0;
      // 
      // DownloadModePanel
      // 
      this.Controls.Add(this.toolbar);
      this.Name = "DownloadModePanel";
      this.Size = new System.Drawing.Size(200, 58);
      this.ResumeLayout(false);
    }
    #endregion

    #region Designer Elements
    private IContainer components = null;
    private XToolbar toolbar;
    #endregion
  }
}
