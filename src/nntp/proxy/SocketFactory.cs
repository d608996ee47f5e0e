/*
 * Opens TCP connections to news servers, either directly or through a SOCKS4, SOCKS5 or HTTP
 * proxy, and wraps each one in a stream stack. Connect picks the route from the proxy settings
 * held in AppConfig. NewSocket then layers optional SSL, 32 KB buffering and an optional speed
 * limit over the network stream, and returns a TcpSocket. Any failure is logged with server:port
 * and rethrown. Each layer closes what it has already built before passing the error on, so a
 * failed connect leaves no open client or stream behind.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using NntpApp.nntp.proxy;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.proxy
{
	/**
	 * @threads any
	 */
	public sealed class SocketFactory
	{
		/// <summary>
		/// Single shared instance; the constructor is private, so callers always go through this
		/// field.
		/// </summary>
		public readonly static SocketFactory Instance = new SocketFactory();

		// The proxy settings the settings dialog edits and AppConfig saves.
		public ProxyConfig ProxyConfig
		{
			// Read from AppConfig on every access, so a proxy change made in settings applies to
			// the next Connect without rebuilding the factory.
			get { return AppConfig.Instance.ProxyConfig; }
		}

		private SocketFactory()
		{
		}

		public Socket Connect(string server, int port, bool speedLimit, int connectTimeout, bool ssl,
			string sslName, SSLFlagsEnum sslFlags)
		{
			try
			{
				// With this test switch set, every connect fails before any socket is opened, and
				// the catch below logs it like a real network error.
				if (ClientTest.Instance.TestNoNet)
				{
					throw new IOException("Test: No network");
				}

				if (this.ProxyConfig.ProxyType == ProxyType.None)
				{
					return NewSocket(server, NewTcpClient(server, port, connectTimeout),
						speedLimit, ssl, sslName, sslFlags);
				}
				if (this.ProxyConfig.ProxyType == ProxyType.Socks4)
				{
					return NewSocket(server, Socks4.Connect(this.ProxyConfig, server, port, connectTimeout),
						speedLimit, ssl, sslName, sslFlags);
				}
				if (this.ProxyConfig.ProxyType == ProxyType.Socks5)
				{
					return NewSocket(server, Socks5.Connect(this.ProxyConfig, server, port, connectTimeout),
						speedLimit, ssl, sslName, sslFlags);
				}
				if (this.ProxyConfig.ProxyType == ProxyType.Http)
				{
					return NewSocket(server, SocksHttpConnect.Connect(this.ProxyConfig, server, port, connectTimeout),
						speedLimit, ssl, sslName, sslFlags);
				}
				// Reached by any ProxyType value other than the four handled above.
				throw new IOException("Unknown proxy type");
			}
			catch (Exception e)
			{
				// `throw;` rethrows the original exception with its stack trace, so callers see
				// the real failure after it has been logged.
				AppLog.Log(server + ":" + port, e);
				throw;
			}
		}

		/// <summary>
		/// Stack order matters: SSL sits directly on the network stream, the buffer sits on the
		/// decrypted data, and the speed limiter is outermost, so it throttles the bytes the caller
		/// actually reads and writes.
		/// </summary>
		private Socket NewSocket(string server, TcpClient client, bool speedLimit, bool ssl,
			string sslName, SSLFlagsEnum sslFlags)
		{
			try
			{
				Stream stream = client.GetStream();
				try
				{
					// setup SSL layer
					if (ssl)
					{
						stream = CreateSSL(server, stream, sslName, sslFlags);
					}

					// 32 * 1024 = 32768 bytes of buffering each way.
					stream = new NntpApp.util.XBufferedStream(stream, 32 * 1024, 32 * 1024, true);
					if (speedLimit)
					{
						stream = new SpeedLimitStream(stream, SpeedLimitController.Instance);
					}

					return new TcpSocket(client, stream);
				}
				catch
				{
					// errors before here
					try
					{
						// If this cleanup fails it is swallowed, so the original error is the one
						// rethrown. The outer catch then still closes the client.
						stream.Close();
					}
					catch
					{
					}
					throw;
				}
			}
			catch
			{
				// errors before here
				try
				{
					client.Close();
				}
				catch
				{
				}
				throw;
			}
		}

		public static TcpClient NewTcpClient(string server, int port, int connectTimeout)
		{
			return new TcpClient(server, port);
		}

		//
		// private
		//

		private static Stream CreateSSL(string server, Stream stream, string sslName, SSLFlagsEnum sslFlags)
		{
			AppLog.Log("SSL: " + server + ": New SSL connection");

			// Passing false for leaveInnerStreamOpen means closing the SslStream also closes the
			// network stream under it.
			SslStream sslStream = new SslStream(stream, false,
				new RemoteCertificateValidationCallback(delegate(object sender,
				X509Certificate certificate,
				X509Chain chain,
				SslPolicyErrors sslPolicyErrors)
				{
					return SSLCertificateCallback(server, sender, certificate, chain, sslPolicyErrors, sslFlags);
				}
			));
			try
			{
				// sslName is the host name checked against the certificate. server is used only
				// for log lines and the validation callback, so the two can differ.
				sslStream.AuthenticateAsClient(sslName);

				// check success
				if (!sslStream.IsEncrypted)
				{
					throw new IOException("SSL connection failed");
				}

				// write ssl info
				AppLog.Log("SSL: " + server + ":   KeyExchange: " + sslStream.KeyExchangeAlgorithm + " (" + sslStream.KeyExchangeStrength + " bits)");
				AppLog.Log("SSL: " + server + ":   Cipher: " + sslStream.CipherAlgorithm + " (" + sslStream.CipherStrength + " bits)");

				return sslStream;
			}
			catch
			{
				// errors before here
				try
				{
					// Closing here also closes the inner stream, because of the false passed to
					// the constructor.
					sslStream.Close();
				}
				catch
				{
				}
				throw;
			}
		}

		/// <summary>
		/// Logs the certificate subject, policy errors and chain problems, then decides.
		/// IgnoreAllErrors accepts everything. Otherwise a name mismatch fails unless IgnoreName is
		/// set, and chain errors or a missing certificate fail unless IgnoreRoot is set. For
		/// example, flags IgnoreName with error NameMismatch returns true, but the same flags with
		/// ChainErrors return false.
		/// </summary>
		private static bool SSLCertificateCallback(string server, object sender, X509Certificate certificate,
			X509Chain chain, SslPolicyErrors sslPolicyErrors, SSLFlagsEnum sslFlags)
		{
			// log
			if (certificate != null)
			{
				AppLog.Log("SSL: " + server + ":   Certificate: " + certificate.Subject);
			}
			if (sslPolicyErrors != SslPolicyErrors.None)
			{
				AppLog.Log("SSL: " + server + ":   Policy status: " + sslPolicyErrors);
			}
			foreach (X509ChainStatus cs in chain.ChainStatus)
			{
				if (cs.Status != X509ChainStatusFlags.NoError)
				{
					AppLog.Log("SSL: " + server + ":   Chain status: " + cs.Status);
				}
			}

			// check accepted errors
			if ((sslFlags & SSLFlagsEnum.IgnoreAllErrors) == SSLFlagsEnum.None)
			{
				if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 &&
					(sslFlags & SSLFlagsEnum.IgnoreName) == SSLFlagsEnum.None)
				{
					return false;
				}

				if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0 ||
					((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0))
				{
					if ((sslFlags & SSLFlagsEnum.IgnoreRoot) == SSLFlagsEnum.None)
					{
						return false;
					}
				}
			}
			return true;
		}
	} // class
} // ns
