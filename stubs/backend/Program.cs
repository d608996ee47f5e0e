// Start of the backend stand-in (see BackendServer.cs):
//   mono Backend.exe PORT [NNTP_HOST [NNTP_PORT]]
// listens on 127.0.0.1:PORT and lists the news server NNTP_HOST:NNTP_PORT (127.0.0.1:119).
// Point the program at it with ZALRADOR_BACKEND=127.0.0.1:PORT.
using System;
using System.Net;
using System.Threading;

namespace NntpApp.Stubs.Backend
{
	static class BackendMain
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Backend.exe PORT [NNTP_HOST [NNTP_PORT]]");
				return 1;
			}
			BackendServer server = new BackendServer(args.Length > 1 ? args[1] : "127.0.0.1", args.Length > 2 ? int.Parse(args[2]) : 119);
			server.Start(IPAddress.Loopback, int.Parse(args[0]));
			Console.WriteLine("Backend stand-in on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
