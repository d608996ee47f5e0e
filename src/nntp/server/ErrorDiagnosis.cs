/*
 * Runs a diagnostic sequence on a worker thread and reports each finding through OnMessage. In
 * order it notes configuration settings, tests each added server connection, checks for a newer
 * version, checks the account status and selects a test group over NNTP. The run ends with a final
 * success message. A failed required server or an account status other than OK ends the run early,
 * without that message. The cancel flag is checked between steps. Finished is raised after any
 * normal or early end, but not after a cancel. Both events are raised on the worker thread.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp.proxy;
using NntpApp.nntp.update;
using NntpApp.util;

namespace NntpApp.nntp.server
{
  public class ErrorDiagnosisMessage
  {
    public ErrorType ErrorType;
    public string Text;
  }
  
  public class ErrorDiagnosis
  {
    /// <summary>
    /// One host and port to probe; a failed Required server ends the diagnosis.
    /// </summary>
    class TestServer
    {
      public string Server;
      public int Port;
      public bool Required;

      public TestServer(string server, int port, bool required)
      {
        this.Server = server;
        this.Port = port;
        this.Required = required;
      }
    }

    static XResource resources = new XResource("Error Diagnosis");

    public delegate void MessageDlg(ErrorDiagnosisMessage msg);
    public event MessageDlg OnMessage;

    public delegate void FinishedDlg();
    public event FinishedDlg Finished;

    /// <summary>
    /// Read by the worker thread without locking, so servers are meant to be added before Start.
    /// </summary>
    private List<TestServer> testServers = new List<TestServer>();

    public ErrorDiagnosis()
    {
    }

    public void Start()
    {
      util.ThreadUtil.StartThread("ErrorDiagnosis", Run);
    }

    public void Cancel()
    {
      cancel = true;
    }

    public void AddTestServer(string server, int port, bool required)
    {
      testServers.Add(new TestServer(server, port, required));
    }

    /// <summary>
    /// Set from the caller's thread and read by the worker, hence volatile; a cancel takes effect
    /// at the next check, not mid-step.
    /// </summary>
    private volatile bool cancel;

    void Run()
    {
      try
      {
        if (cancel)
          return;

        TestConfig();


        foreach (TestServer ts in testServers)
        {
          if (cancel)
            return;

          bool reachable = TestConnection(ts.Server, ts.Port);
          // An unreachable optional server is only reported and the next one is still tested.
          if (!reachable && ts.Required)
            return;
        }

        if (cancel)
          return;

        TestBetaVersion();
      
        if (cancel)
          return;

        // Without an OK account status the NNTP test and the final success message are skipped.
        if (!TestAccountStatus())
          return;
        if (cancel)
          return;

        TestNntp();

        AddMsg(ErrorType.Success, resources["finished"]);
      }
      catch (Exception ex)
      {
        AddMsg(ErrorType.Error, ex.ToString());
      }
      finally
      {
        // Finished is skipped on cancel, and any exception thrown by a handler is swallowed.
        if (!cancel && Finished != null)
        {
          try { Finished(); }
          catch (Exception) { }
        }
      }
    }

    private bool TestConnection(string server, int port)
    {
      try
      {
        // Opening and then closing a socket is the whole test; any connect failure lands in the
        // catch and is reported with the server and port.
        Socket s = SocketFactory.Instance.Connect(server, port,
          false, 5, false, null, SSLFlagsEnum.None);
        s.GetStream().Close();
        s.Close();

        AddMsg(ErrorType.Success, resources["success_connectiontest", server, port]);
        return true;
      }
      catch (Exception ex)
      {
        // The resource text uses "$" for line breaks.
        AddMsg(ErrorType.Error, resources["error_connectiontest", server, port, ex.Message].Replace("$", "\n"));
        return false;
      }
    }

    private bool TestAccountStatus()
    {
      try
      {
        RpcClient rpc = new RpcClient();
        long numAccount;
        bool websiteActive;
        AccountStatusEnum status = rpc.GetAccountStatus(out numAccount, out websiteActive);
        // An expired trial is reported with the same text as a disabled account.
        if (status == AccountStatusEnum.TrialExpired)
          status = AccountStatusEnum.Disabled;

        // OK maps to Success, DownloadLimit to Warning and every other status to Error, but only
        // OK lets the run continue.
        ErrorType errorType = ErrorType.Error;
        if (status == AccountStatusEnum.OK)
          errorType = ErrorType.Success;
        else if (status == AccountStatusEnum.DownloadLimit)
          errorType = ErrorType.Warning;

        AddMsg(errorType, resources.TranslateAppName(resources["accountstatus_" + status], false));

        return status == AccountStatusEnum.OK;
      }
      catch (Exception ex)
      {
        AddMsg(ErrorType.Error, resources.TranslateAppName(resources["error_accountstatus", ex.Message], false));
        return false;
      }
    }

    private void TestNntp()
    {
      try
      {
        // With no servers configured no group is selected, yet nntp_success is still reported.
        NewsServer server = GetTestServer();
        if (server != null)
        {
          using (NntpProtocol p = new NntpProtocol(server))
          {
            p.SelectGroup("alt.binaries.test", true);
          }
        }

        AddMsg(ErrorType.Success, resources["nntp_success"]);
      }
      catch (Exception ex)
      {
        AddMsg(ErrorType.Error, resources["nntp_error", ex.Message]);
      }
    }

    private NewsServer GetTestServer()
    {
      // Prefers the first server that has ClientHeaders set and is not an upload server, else the
      // first in the list.
      List<NewsServer> list = NewsServerList.Instance.GetList(false, false, false);
      if (list.Count == 0)
        return null;

      foreach (NewsServer server in list)
      {
        if (server.ClientHeaders && !server.UploadServer)
          return server;
      }

      return list[0];
    }

    private void TestBetaVersion()
    {
      try
      {
        using (RpcClient rpc = new RpcClient(RpcClient.ServerType.Update))
        {
          // A newer beta is only Info, a newer other release is a Warning; an older version or a
          // failed check adds no message, and failures are only logged.
          UpdateVersionInfo ui = rpc.UpdateCheck(UpdateCheckMode.UserRequest);
          if (ui != null)
          {
            if (ui.IsNewerThanCurrentVersion)
            {
              if (ui.ReleaseType == ReleaseType.Beta)
              {
                AddMsg(ErrorType.Info, resources.TranslateAppName(resources["new_version_beta", ui.Version], false));
              }
              else
              {
                AddMsg(ErrorType.Warning, resources.TranslateAppName(resources["new_version", ui.Version], false));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        AppLog.Log(ex);
      }
    }

    private void TestConfig()
    {
      if (AppConfig.Instance.ProxyConfig.ProxyType != ProxyType.None)
        AddMsg(ErrorType.Info, resources["info_proxyserver", AppConfig.Instance.ProxyConfig.ProxyServer]);

      if (AppEvents.IsPaused)
        AddMsg(ErrorType.Info, resources["info_pause"]);

      if (AppConfig.Instance.GetBool("SpeedLimit.Enabled", false))
        AddMsg(ErrorType.Info, resources["info_speedlimit"]);

      // Eight or more connections adds an informational note.
      if (AppConfig.Instance.GetNntpConnections() >= 8)
        AddMsg(ErrorType.Info, resources["info_connections"]);

      if (AppConfig.Instance.GetFlatrateActivated())
      {
        AddMsg(ErrorType.Info, resources["info_flatrate"]);

        if (!AppConfig.Instance.GetFlatrateOptional())
          AddMsg(ErrorType.Info, resources["info_flatrate_optional"]);
      }
    }

    private void AddMsg(ErrorType errorType, string text)
    {
      // Without an OnMessage subscriber every message is dropped.
      if (OnMessage != null)
      {
        ErrorDiagnosisMessage msg = new ErrorDiagnosisMessage();
        msg.ErrorType = errorType;
        msg.Text = text;
        OnMessage(msg);
      }
    }
  }
}
