/*
 * Opens a TCP connection to a remote host through an HTTP proxy using the CONNECT method. Basic
 * proxy authentication is added when a login or password is set. Connect writes the request,
 * checks the status line and skips header lines up to the blank line; after that the returned
 * client is a raw tunnel to the target. On any failure the stream and client are closed and the
 * exception is rethrown.
 */
namespace NntpApp.nntp.proxy
{
	using System;
	using System.IO;
	using System.Net.Sockets;
	using System.Text;
	using NntpApp.util;

	public class SocksHttpConnect
	{
		public static TcpClient Connect(ProxyConfig cfg, string remoteServer, int remotePort /*1..65535*/, int connectTimeout)
		{
			TcpClient tcpClient = null;
			NetworkStream ns = null;
			try 
			{
				tcpClient = SocketFactory.NewTcpClient(cfg.ProxyServer, cfg.ProxyPort, connectTimeout);
				ns = tcpClient.GetStream();

				string msg = "CONNECT " + remoteServer + ":" + remotePort + " HTTP/1.0\r\n";
				if (StringUtil.IsNotEmpty(cfg.ProxyLogin) || StringUtil.IsNotEmpty(cfg.ProxyPassword))
					msg += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(cfg.ProxyLogin + ":" + cfg.ProxyPassword)) + "\r\n";
				msg += "\r\n";
				byte[] data = Encoding.ASCII.GetBytes(msg);
				ns.Write(data, 0, data.Length);

				string line = ReadLine(ns);
				if (line == null || line.IndexOf("HTTP/") == -1)
					throw new IOException("Invalid response by proxy: " + line);
				// A status line is accepted when it contains both "HTTP/" and "200" anywhere in
				// its text.
				if (line.IndexOf("200") == -1)
					throw new IOException("Proxy Statuscode not 200: " + line);
				do 
				{
					line = ReadLine(ns);
					if (line == null)
						throw new IOException("Connection closed");

				} while(StringUtil.IsNotEmpty(line));

				return tcpClient;
			} 
			catch 
			{
				if (ns != null) { try {ns.Close();} catch {} }
				if (tcpClient != null) { try {tcpClient.Close();} catch {} }
				throw;
			}
		}

		/// <summary>
		/// Reads one byte at a time so nothing after the header block is consumed from the tunnel.
		/// A CR ends the line and the next byte is discarded as its LF. Returns null only when the
		/// stream ends before any byte of the line arrives.
		/// </summary>
		private static string ReadLine(NetworkStream stream)
		{
			StringBuilder sb = new StringBuilder();
			for(;;)
			{
				int x = stream.ReadByte();
				if (x == -1)
				{
					if (sb.Length == 0)
						return null;
					break;
				}
				if (x == '\r')
				{
					stream.ReadByte(); // skip LF
					break;
				}
				sb.Append( (char)x );
			}
			return sb.ToString();
		}
	}
}
