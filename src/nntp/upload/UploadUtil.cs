/*
 * Background helpers for managing uploads over RPC: per-upload actions with retries, paged list
 * queries, link validation and matching links against upload websites. All uploads in one action
 * share a single thread and a single upload-server client, which is replaced after a failure. The
 * callback is called once for each upload. Queries use the login or no-login server type as asked.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp.server;

namespace NntpApp.nntp.upload
{
  public class UploadUtil
  {
    public delegate void ActionFinishedDlg(Upload upload, bool success);
    private delegate void RunActionDlg(RpcClient rpc, Upload upload);

    public delegate void QueryFinishedDlg(List<Upload> uploads, bool success, int numTotalResults);

    #region Actions

    public static void DeleteUploads(List<Upload> uploads, ActionFinishedDlg finished)
    {
      // Up to 3 attempts per upload, waiting 500 ms after each failure.
      RunUploadAction(uploads, "DeleteUploads", 3, 500,
          delegate(RpcClient rpc, Upload upload)
          {
            UploadRPC.DeleteUpload(rpc, upload.ID);
          }, finished);
    }

    public static void ChangeUploadState(List<Upload> uploads, string newState, string newStateParam,
      ActionFinishedDlg finished)
    {
      // Up to 5 attempts per upload, waiting 500 ms after each failure.
      RunUploadAction(uploads, "ChangeUploadState", 5, 500,
          delegate(RpcClient rpc, Upload upload)
          {
            UploadRPC.SetUploadState(rpc, upload.ID, newState, newStateParam);
          },
          finished);
    }

    public static void ToggleAutoUpload(List<Upload> list, ActionFinishedDlg finished)
    {
      if (list == null || list.Count == 0) return;

      // Enables if any upload has auto-upload off; so a mixed selection turns all on, and an
      // all-on selection turns all off.
      bool enable = false;
      foreach (Upload upload in list)
      {
        if (!upload.FlagAutoUpload)
          enable = true;
      }

      RunUploadAction(list, "AutoUpload", 3, 500,
        delegate (RpcClient rpc, Upload upload)
        {
          // Uploads already in the target state need no call and count as success.
          if (upload.FlagAutoUpload == enable) return;

          UploadRPC.SetAutoUpload(rpc, upload.ID, enable);
          // The local flag changes only after the RPC call returned.
          upload.FlagAutoUpload = enable;
        },
        finished);
    }

    private static void RunUploadAction(List<Upload> uploads, string name, int attempts, int waitError, 
      RunActionDlg run, ActionFinishedDlg finished)
    {
      // For a null or empty list no thread starts and finished is never called.
      if (uploads == null || uploads.Count == 0) return;

      util.ThreadUtil.StartThread(name,
        delegate
        {
          RpcClient rpc = null;

          foreach (Upload upload in uploads)
          {
            bool success = false;
            for (int i = 0; i < attempts; i++)
            {
              try
              {
                if (rpc == null)
                  rpc = new RpcClient(RpcClient.ServerType.Upload);

                run(rpc, upload);
                success = true;
                break;
              }
              catch (Exception ex)
              {
                AppLog.Log(ex);

                if (rpc != null)
                {
                  rpc.Dispose();
                  rpc = null;
                }
                // Waits after every failed attempt, including the last, before reporting that
                // upload.
                System.Threading.Thread.Sleep(waitError);
              }
            }

            // Called on the worker thread, in list order.
            finished(upload, success);
          }

          if (rpc != null)
          {
            rpc.Dispose();
            rpc = null;
          }
        });
    }
    #endregion

    #region Queries

    public static void QueryUploads(string query, long ID, int offset, int count, bool login,
      QueryFinishedDlg finished)
    {
      util.ThreadUtil.StartThread("QueryUploads",
        delegate
        {
          try
          {
            List<Upload> allList;
            int numTotalResults;

            using (RpcClient rpc = new RpcClient(
              login ? RpcClient.ServerType.UploadLogin : RpcClient.ServerType.UploadNoLogin))
            {
              // offset and count page the results; numTotalResults is the full count reported by
              // the server.
              allList = UploadRPC.GetUploadList(rpc, query, ID, offset, count, out numTotalResults);
            }

            finished(allList, true, numTotalResults);
          }
          catch (Exception ex)
          {
            // Any failure reports an empty list, false and zero totals.
            finished(new List<Upload>(), false, 0);
            AppLog.Log(ex);
          }
        });
    }
    #endregion

    #region Util

    public static bool IsValidUploadLink(string link)
    {
      return IsValidUploadLink(link, true);
    }

    public static bool IsValidUploadLink(string link, bool requirePath)
    {
      if (link == null) return false;

      if (Program.IsFreezoneAdmin && link.StartsWith("ftp://")) return true;

      if (link.StartsWith("http://"))
      {
        if (link.Length > 7 && link.Contains("."))
        {
          if (!requirePath || link.IndexOf('/', 7) != -1)
            return true;
        }
      }
      return false;
    }

    public static bool DoesLinkMatchWebsites(string link, List<UploadWebsite> list)
    {
      if (list != null)
      {
        foreach (UploadWebsite website in list)
        {
          if (DoesLinkMatchWebsite(link, website))
            return true;
        }
      }
      return false;
    }

    public static bool DoesLinkMatchWebsite(string link, UploadWebsite website)
    {
      try
      {
        if (util.StringUtil.IsEmpty(website.LinkMatch))
          return false;

        // LinkMatch holds space-separated patterns checked in order; the first one that matches
        // decides, and a leading "!" makes that match return false. If none match, or an error is
        // logged, the result is false.
        string[] patterns = website.LinkMatch.Split(' ');
        if (patterns.Length == 0)
          return false;

        foreach (string match in patterns)
        {
          string cur = match.Trim();
          bool expected = true;
          if (cur.StartsWith("!"))
          {
            expected = false;
            cur = cur.Substring(1);
          }

          if (UrlMatcher.Matches(link, cur))
            return expected;
        }
      }
      catch (Exception ex)
      {
        AppLog.Log(ex);
      }
      return false;
    }
    #endregion
  }
}
