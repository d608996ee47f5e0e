/*
 * Fed from two sources. AppStatusChanged events set the status label, and a one-second timer polls
 * ServerStatus for the account status, time left, speed with its color, and the progress percent.
 * Null texts are shown as empty labels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.forms
{
  /// <summary>
  /// Status bar of the main window. It shows the last application status text, and once a second
  /// the account status, time left and speed from ServerStatus; the progress percent goes into
  /// the window title.
  /// </summary>
  public class StatusBarPanel : UserControl
  {
    /// <summary>
    /// Starting at -1 makes the first tick set the window title for any percent other than -1.
    /// </summary>
    private int lastPercent = -1;
    private AppStatusChangedHandler myAppStatusChanged;

    public StatusBarPanel()
    {
      InitializeComponent();
      // In design mode nothing is subscribed and the timer never starts.
      if (DesignMode)
        return;

      myAppStatusChanged = new AppStatusChangedHandler(AppEvents_AppStatusChanged);
      AppEvents.AppStatusChanged += myAppStatusChanged;
      timer.Start();
    }

    private void AppEvents_AppStatusChanged(object sender, string text)
    {
      // The label is set through RunInMainThreadNoWait rather than directly in the handler, and
      // the handler does not wait for the update to finish.
      ThreadUtilWindows.RunInMainThreadNoWait(this, delegate {
        labelStatus.Text = text == null ? "" : text;
      });
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      try
      {
        ServerStatus.Statistics stats = ServerStatus.Instance.GetStatistics();
        labelAccount.Text = stats.AccountStatus == null ? "" : stats.AccountStatus;
        labelTimeLeft.Text = stats.TimeLeftText == null ? "" : stats.TimeLeftText;
        labelSpeed.Text = stats.SpeedText == null ? "" : stats.SpeedText;
        labelSpeed.ForeColor = WinUtil.ToColor(stats.SpeedColor);

        // The title is only rewritten when the percent changes.
        if (stats.ProgressPercent != lastPercent && ZalraDor.Instance != null)
        {
          // lastPercent only advances once the title has been set, so while the main window
          // instance is null the change is retried on a later tick.
          lastPercent = stats.ProgressPercent;
          ZalraDor.Instance.SetWindowTitle(lastPercent);
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed so that the timer keeps ticking.
        AppLog.Log("StatusBar", ex);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The handler is null only for a design-mode instance. Removing it stops the static event
        // from calling into a disposed panel.
        if (myAppStatusChanged != null)
          AppEvents.AppStatusChanged -= myAppStatusChanged;
        if (components != null)
          components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.labelStatus = new System.Windows.Forms.Label();
      this.labelAccount = new System.Windows.Forms.Label();
      this.labelTimeLeft = new System.Windows.Forms.Label();
      this.labelSpeed = new System.Windows.Forms.Label();
      this.timer = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // labelStatus
      // 
      this.labelStatus.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelStatus.Location = new System.Drawing.Point(0, 0);
      this.labelStatus.Name = "labelStatus";
      this.labelStatus.Size = new System.Drawing.Size(596, 18);
      this.labelStatus.TabIndex = 0;
      this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.labelStatus.UseMnemonic = false;
      // 
      // labelAccount
      // 
      this.labelAccount.AutoSize = true;
      this.labelAccount.Dock = System.Windows.Forms.DockStyle.Right;
      this.labelAccount.Location = new System.Drawing.Point(596, 0);
      this.labelAccount.Name = "labelAccount";
      this.labelAccount.Padding = new System.Windows.Forms.Padding(8, 2, 8, 0);
      this.labelAccount.Size = new System.Drawing.Size(100, 18);
      this.labelAccount.TabIndex = 1;
      this.labelAccount.UseMnemonic = false;
      // 
      // labelTimeLeft
      // 
      this.labelTimeLeft.AutoSize = true;
      this.labelTimeLeft.Dock = System.Windows.Forms.DockStyle.Right;
      this.labelTimeLeft.Location = new System.Drawing.Point(696, 0);
      this.labelTimeLeft.Name = "labelTimeLeft";
      this.labelTimeLeft.Padding = new System.Windows.Forms.Padding(8, 2, 8, 0);
      this.labelTimeLeft.Size = new System.Drawing.Size(100, 18);
      this.labelTimeLeft.TabIndex = 2;
      // 
      // labelSpeed
      // 
      this.labelSpeed.AutoSize = true;
      this.labelSpeed.Dock = System.Windows.Forms.DockStyle.Right;
      this.labelSpeed.Location = new System.Drawing.Point(796, 0);
      this.labelSpeed.Name = "labelSpeed";
      this.labelSpeed.Padding = new System.Windows.Forms.Padding(8, 2, 8, 0);
      this.labelSpeed.Size = new System.Drawing.Size(100, 18);
      this.labelSpeed.TabIndex = 3;
      // 
      // timer
      // 
      this.timer.Interval = 1000;
      this.timer.Tick += new System.EventHandler(this.timer_Tick);
      // 
      // StatusBarPanel
      // 
      this.Controls.Add(this.labelStatus);
      this.Controls.Add(this.labelAccount);
      this.Controls.Add(this.labelTimeLeft);
      this.Controls.Add(this.labelSpeed);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.Name = "StatusBarPanel";
      this.Size = new System.Drawing.Size(896, 18);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    #region Designer Elements
    private IContainer components;
    private Label labelStatus;
    private Label labelAccount;
    private Label labelTimeLeft;
    private Label labelSpeed;
    private Timer timer;
    #endregion
  }
}
