using System.IO;
using System.Net.Sockets;

namespace NntpApp.nntp.proxy
{
	/// <summary>
	/// A TCP connection with the stream layered on it (TLS, buffering, speed limit). A read or
	/// write that stalls for a minute fails.
	/// </summary>
	public class TcpSocket : Socket
	{
		private TcpClient client;
		private Stream stream;

		public TcpSocket(TcpClient client, Stream stream)
		{
			this.client = client;
			this.stream = stream;
			client.ReceiveTimeout = 60000;
			client.SendTimeout = 60000;
		}

		public override Stream GetStream()
		{
			return stream;
		}

		public override void Close()
		{
			try { stream.Close(); } catch {}
			try { client.Close(); } catch {}
		}
	}
}
