using System;
using System.Diagnostics;
using System.Net.Sockets;

namespace NntpApp.nntp {
	/// <summary>
	/// Measures how long a TCP connect to host:port takes.
	/// </summary>
	public static class TcpPing {
		private const int TimeoutMs = 3000;

		/// <summary>
		/// Returns the connect time in ms, or -1 if the connect fails or takes over 3 seconds.
		/// </summary>
		public static int Ping(string host, int port) {
			Stopwatch watch = Stopwatch.StartNew();
			try {
				using(TcpClient client = new TcpClient()) {
					IAsyncResult ar = client.BeginConnect(host, port, null, null);
					if(!ar.AsyncWaitHandle.WaitOne(TimeoutMs)) {
						return -1;
					}
					client.EndConnect(ar);
					return (int)watch.ElapsedMilliseconds;
				}
			}
			catch(Exception) {
				return -1;
			}
		}
	}
}
