/*
 * Proxy type, server, port and login; port defaults to 1080, the strings to empty.
 */
namespace NntpApp.nntp.proxy
{
	public class ProxyConfig
	{
		public ProxyType ProxyType;
		public string ProxyServer = "";
		public int ProxyPort = 1080;

		public string ProxyLogin = "";
		public string ProxyPassword = "";
	}
} // ns
