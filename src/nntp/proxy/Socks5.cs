/*
 * Opens a TCP connection to a remote host through a SOCKS5 proxy. It connects to the proxy, offers
 * no authentication or username/password, logs in if the proxy picks the latter, then requests a
 * CONNECT to the host by domain name. The returned TcpClient's stream is positioned after the
 * proxy's reply, ready for traffic to the remote server. On any failure the stream and client are
 * closed and the exception is rethrown.
 */
using System;
using System.Net.Sockets;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.proxy
{
	public class Socks5
	{
		private static XResource resources = new XResource("Socks5");

		public Socks5()
		{
		}

		public static TcpClient Connect(ProxyConfig cfg, string remoteServer, int remotePort, int connectTimeout)
		{
			TcpClient tcp = null;
			NetworkStream stream = null;
			try {
				tcp = SocketFactory.NewTcpClient(cfg.ProxyServer, cfg.ProxyPort, connectTimeout);
				stream = tcp.GetStream();

				int negotiatedAuthenticationMethod = NegotiateAuthentication(stream);
				// Per the method list sent in NegotiateAuthentication, 0x00 needs no login step;
				// any other method than 0x02 is rejected.
				if (negotiatedAuthenticationMethod != 0x00) {
					if (negotiatedAuthenticationMethod == 0x02)
						LoginByUsernameAndPassword(stream, cfg);
					else
						throw new IOException(resources["err_auth"]);
				}
				SendConnectRequest(stream, remoteServer, remotePort);

				return tcp;
			} catch {
				if (stream != null)
					try { stream.Close(); } catch {}
				if (tcp != null)
					try { tcp.Close(); } catch {}
				throw;
			}
		}

		private static void LoginByUsernameAndPassword(Stream stream, ProxyConfig cfg)
		{
			// Username/password login requires both values to be non-empty.
			if (cfg.ProxyLogin.Length == 0 || cfg.ProxyPassword.Length == 0)
				throw new IOException(resources["err_auth_req"]);

			// Layout: subnegotiation version, login length, login, password length, password. Each
			// char is cast to a single byte, so the lengths count chars.
			byte[] tmp = new byte[3 + cfg.ProxyLogin.Length + cfg.ProxyPassword.Length];
			int pos = 0;
			tmp[pos++] = 0x01;
			tmp[pos++] = (byte) cfg.ProxyLogin.Length;
			foreach (char c in cfg.ProxyLogin)
				tmp[pos++] = (byte)c;;
			tmp[pos++] = (byte) cfg.ProxyPassword.Length;
			foreach (char c in cfg.ProxyPassword)
				tmp[pos++] = (byte)c;
			stream.Write(tmp, 0, tmp.Length);
			stream.Flush();

			tmp = new byte[2];
			stream.Read(tmp, 0, tmp.Length);
			// The status reply's first byte is accepted as either 0x01 or 0x05. A nonzero second
			// byte means the credentials were refused.
			if (tmp[0] != 0x01 && tmp[0] != 0x05)
				throw new IOException(resources["err_protocol"]);
			if (tmp[1] != 0x00)
				throw new IOException(resources["err_account"]);
		}

		private static int NegotiateAuthentication(Stream stream)
		{
			byte[] tmp = new byte[4];
			tmp[0] = 0x05; // Socks Version
			tmp[1] = 0x02; // Anzahl Authentifizierungsmethoden
			tmp[2] = 0x00; // keine Authentifizierung
			tmp[3] = 0x02; // Username + Password
			stream.Write(tmp, 0, tmp.Length);
			stream.Flush();

			tmp = new byte[2];
			stream.Read(tmp, 0, tmp.Length);
			if (tmp[0] != 0x05)
				throw new IOException(resources["err_protocol"]);
			int negotiatedAuthenticationMethod = tmp[1] & 0xFF;
			// 0xFF means the proxy accepted none of the offered methods.
			if (negotiatedAuthenticationMethod == 0xFF)
				throw new IOException(resources["err_auth"]);
			return negotiatedAuthenticationMethod;
		}

		private static void SendConnectRequest(Stream stream, string remoteServer, int remotePort)
		{
			// 7 counts four header bytes, the name-length byte and two port bytes. A 10-character
			// host gives 17 bytes.
			int len = 7 + remoteServer.Length;
			byte[] tmp = new byte[len];
			int pos = 0;
			tmp[pos++] = 0x05; // Socks Version
			tmp[pos++] = 0x01; // TCP-Connect
			tmp[pos++] = 0x00; //
			tmp[pos++] = 0x03; // Adresstyp: DomainName
			tmp[pos++] = (byte) remoteServer.Length; // Länge des DomainNamens
			foreach (char e in remoteServer)
				tmp[pos++] = (byte) e;
			// Port in big-endian order. For example, 563 = 2*256 + 51 is sent as 0x02, 0x33.
			tmp[pos++] = (byte) (remotePort >> 8);// Port hoeherwertige Byte
			tmp[pos++] = (byte) (remotePort);// Port niederwertige Byte
			stream.Write(tmp, 0, tmp.Length);
			stream.Flush();

			// Reads version, reply code, reserved byte, address type, and the first address byte.
			// For a domain name, that byte is its length.
			tmp = new byte[5];
			stream.Read(tmp, 0, tmp.Length);
			if (tmp[0] != 0x05)
				throw new IOException(resources["err_protocol"]);
			int reply = tmp[1];
			// Reply codes 1 to 8 each map to their own localized message key, err_1 through err_8.
			if (reply >= 0x01 && reply <= 0x08)
				throw new IOException(resources["err_" + reply]);
			else if (reply != 0x00)
				throw new IOException(resources["err_protocol"]);
			// Reads and discards the rest of the bound-address part of the reply: the address
			// bytes not read yet plus the two port bytes.
			int num = 1;
			int t = tmp[3];
			// For example, an IPv4 reply still has 3 address bytes plus 2 port bytes unread, which
			// is 1 + 4 = 5.
			if (t == 0x01) // 4 bytes IpV4
				num += 4;
			if (t == 0x03) // name bytes after the length byte
				num += (tmp[4] & 0xFF) + 1;
			if (t == 0x04) // 16 bytes IpV6
				num += 16;
			tmp = new byte[num];
			stream.Read(tmp, 0, tmp.Length);
		}
	}
}
