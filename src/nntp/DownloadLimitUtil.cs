/*
 * Keeps one shared instance that refreshes the account status at most once a minute and reacts
 * when that status reports a download limit. If flatrate is enabled and the account is not a
 * trial, it switches flatrate on once, saves the config, fires the change event and shows the
 * limit info. Otherwise it shows the limit info once per login. Account changes reset the timer so
 * the next UpdateStatus refreshes at once. Both public methods lock on the instance, so their
 * state changes are serialized.
 */
using System;

namespace NntpApp.nntp
{
  /// <summary>
  /// Gets statusupdate from server and informs the user about 
  /// download limits, etc.
  /// </summary>
  public class DownloadLimitUtil
  {
    public readonly static DownloadLimitUtil Instance = new DownloadLimitUtil();

    /// <summary>
    /// Login for which the limit info was last shown; null until first shown, so the first limit
    /// hit always shows it.
    /// </summary>
    private string limitInfoSeenLogin = null;
    private DateTime lastChecked = DateTime.MinValue;

    private DownloadLimitUtil()
    {
      AppEvents.AccountChanged += delegate()
      {
        lastChecked = DateTime.MinValue;
      };
    }

    public void UpdateStatus()
    {
      lock (this)
      {
        // MinValue means never checked or account just changed; otherwise, for example, a call 40
        // seconds after the last refresh does nothing.
        if (lastChecked == DateTime.MinValue || (DateTime.Now - lastChecked).TotalMinutes >= 1.0)
        {
          lastChecked = DateTime.Now;

          AccountStatusUpdater.Instance.UpdateStatusNow();
        }
      }
    }

    public void DownloadLimitReached()
    {
      lock(this)
      {
        try
        {
          if (AccountStatusUpdater.Instance.DownloadLimitReached)
          {
            if (AppConfig.Instance.GetFlatrateEnabled() && !AppConfig.Instance.IsTrialAccount())
            {
              if (!AppConfig.Instance.GetFlatrateActivated())
              {
                AppConfig.Instance.SetFlatrateActivated(true);
                AppConfig.Instance.Save();
                AppEvents.FireFlatrateChanged();

                AppCommands.Instance.ShowDownloadLimitInfo();
              }
            }
            else
            {
              // A new login, or a switch back to another login, shows the info again; repeated
              // calls for the same login stay silent.
              if (limitInfoSeenLogin != AppConfig.Instance.GetLogin())
              {
                limitInfoSeenLogin = AppConfig.Instance.GetLogin();

                AppCommands.Instance.ShowDownloadLimitInfo();
              }
            }
          }
        }
        catch (Exception ex)
        {
          AppLog.Log(ex);
        }
      }
    }
  }
}
