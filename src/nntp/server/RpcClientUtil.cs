/*
 * Runs one RPC action on a new named thread, retrying on failure, and reports the outcome to a
 * callback.
 */
using System;
using NntpApp.util;

namespace NntpApp.nntp.server
{
  public class RpcClientUtil
  {
    public delegate void RunActionDlg(RpcClient rpc);
    public delegate void ActionFinishedDlg(bool success);

    /// <summary>
    /// One client is reused across attempts; finished runs on the worker thread and gets true only
    /// if run returned without throwing.
    /// </summary>
    public static void Call(string name, RpcClient.ServerType serverType,
      int attempts, int errorWaitMillis, RunActionDlg run, ActionFinishedDlg finished)
    {
      util.ThreadUtil.StartThread(name,
        delegate
        {
          RpcClient rpc = null;

          bool success = false;
          for (int i = 0; i < attempts; i++)
          {
            try
            {
              if (rpc == null)
                rpc = new RpcClient(serverType);

              run(rpc);
              success = true;
            }
            catch (RpcException ex)
            {
              // An RpcException ends retrying at once, with success false.
              AppLog.Log(ex);
              break;
            }
            catch (Exception ex)
            {
              // Any other failure disposes the client so the next attempt creates a fresh one.
              // Example: with attempts 3 and every attempt failing, it sleeps twice and then
              // reports false.
              AppLog.Log(ex);

              if (rpc != null)
              {
                rpc.Dispose();
                rpc = null;
              }
              // No wait after the last attempt.
              if (i < attempts - 1)
                System.Threading.Thread.Sleep(errorWaitMillis);
              continue;
            }
            // Reached only after a successful run.
            break;
          }

          if (rpc != null)
          {
            rpc.Dispose();
            rpc = null;
          }

          try
          {
            finished(success);
          }
          catch (Exception ex)
          {
            AppLog.Log(ex);
          }
        });
    }
  }
}
