/*
 * Opens a TCP connection to the proxy, sends one SOCKS4 connect request and reads the 8-byte
 * reply. If the reply grants the request, the same TcpClient, now tunnelled to the remote server,
 * is returned. On any failure the client is closed and the exception is rethrown.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NntpApp.util;

namespace NntpApp.nntp.proxy
{
	/// <summary>
	/// SOCKS4 connect through the proxy. The host name is sent as SOCKS4a (address 0.0.0.1)
	/// unless it is an IPv4 address.
	/// </summary>
	public class Socks4
	{
		public static TcpClient Connect(ProxyConfig cfg, string remoteServer, int remotePort, int connectTimeout)
		{
			TcpClient tcp = null;
			try {
				tcp = SocketFactory.NewTcpClient(cfg.ProxyServer, cfg.ProxyPort, connectTimeout);
				NetworkStream stream = tcp.GetStream();

				IPAddress ip;
				// Only an IPv4 address fits SOCKS4's 4-byte field; IPv6 addresses and host names
				// are sent the SOCKS4a way.
				bool isIP = IPAddress.TryParse(remoteServer, out ip) && ip.AddressFamily == AddressFamily.InterNetwork;
				MemoryStream req = new MemoryStream();
				req.WriteByte(0x04); // version
				req.WriteByte(0x01); // connect
				// The port goes big-endian: 119 is sent as 0x00, 0x77.
				req.WriteByte((byte)(remotePort >> 8));
				req.WriteByte((byte)remotePort);
				byte[] addr = isIP ? ip.GetAddressBytes() : new byte[] { 0, 0, 0, 1 };
				req.Write(addr, 0, 4);
				byte[] user = Encoding.ASCII.GetBytes(cfg.ProxyLogin ?? "");
				req.Write(user, 0, user.Length);
				// A null byte ends the user id; in SOCKS4a the host name follows with its own
				// terminating null.
				req.WriteByte(0);
				if (!isIP) {
					byte[] host = Encoding.ASCII.GetBytes(remoteServer);
					req.Write(host, 0, host.Length);
					req.WriteByte(0);
				}
				stream.Write(req.ToArray(), 0, (int)req.Length);
				stream.Flush();

				byte[] reply = new byte[8];
				// Byte 1 of the reply is the status code.
				StreamUtil.ReadFully(stream, reply, 0, reply.Length);
				// 0x5A is "request granted"; 0x5B-0x5D are rejections.
				if (reply[1] != 0x5A)
					throw new IOException("SOCKS4 proxy refused the connection (" + reply[1] + ")");
				return tcp;
			} catch {
				if (tcp != null)
					try { tcp.Close(); } catch {}
				throw;
			}
		}
	}
}
