namespace NntpApp.nntp.proxy
{
	/// <summary>
	/// The settings dialog names the values in upper case, SocketFactory in Pascal case.
	/// </summary>
	public enum ProxyType
	{
		None = 0, NONE = None,
		Socks4 = 1, SOCKS4 = Socks4,
		Socks5 = 2, SOCKS5 = Socks5,
		Http = 3, HTTP = Http
	}
}
