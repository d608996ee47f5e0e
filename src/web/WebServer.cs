using System;
using System.Net;
using NntpApp.nntp;
using NntpApp.util;
using NntpApp.util.httpd;

namespace NntpApp.web
{
	/// <summary>
	/// The web GUI's HTTP server on the port of the Web settings page, on loopback or, with
	/// network access, on every interface. It is restarted when those settings change. Without a
	/// window (PlatformSpecificLinux) it is the program's only face and runs whatever the setting.
	/// </summary>
	public class WebServer
	{
		public static readonly WebServer Instance = new WebServer();

		private HttpServer server;
		private bool isInit;

		private WebServer()
		{
		}

		public void Init()
		{
			lock (this)
			{
				if (!isInit)
				{
					isInit = true;
					AppEvents.WebserverSettingsChanged += new WebserverSettingsChangedHandler(Restart);
				}
			}
			Restart();
		}

		private void Restart()
		{
			lock (this)
			{
				if (server != null)
				{
					server.Stop();
					server = null;
				}
				if (!AppConfig.Instance.GetWebserverEnabled() && PlatformSpecific.Instance.IsWindowsGUI)
					return;

				HttpServer s = new HttpServer();
				s.AddServlet(ResourceServlet.PathPrefix, new ResourceServlet());
				s.AddServlet(ThumbnailServlet.Prefix, ThumbnailServlet.Instance);
				s.AddServlet(ViewServlet.Prefix, new ViewServlet());
				s.AddServlet(ImageRssServlet.Prefix, new ImageRssServlet());
				s.AddServlet("/", new ZalraDorServlet());
				try
				{
					s.Bind(AppConfig.Instance.GetWebserverNetwork() ? IPAddress.Any : IPAddress.Loopback, AppConfig.Instance.GetWebserverPort());
				}
				catch (Exception e)
				{
					AppLog.Log("WebServer", e);
					return;
				}
				server = s;
				ThreadUtil.StartThread("WebServer", new System.Threading.ThreadStart(s.Run), new ThreadStop(s.Stop));
			}
		}
	}
}
