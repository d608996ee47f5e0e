/*
 * Runs a local HTTP server on the loopback address for video and file streaming, using a single
 * shared instance. Start launches Run on a background thread and waits on the instance monitor for
 * the state to leave Starting. SetState changes the state, wakes all waiters and raises
 * StateChanged, so Start, GetPort and listeners all follow the same transitions. Run binds the
 * first free port from 42000 to 42005 and then blocks serving requests.
 */
using NntpApp.nntp.audio;
using NntpApp.util;
using NntpApp.util.httpd;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;

namespace NntpApp.nntp.video
{
	public class VideoServer
	{
		/// <summary>
		/// Error and StreamingEnabled are aliases with the same values as Failed and Running, so
		/// they compare equal to them.
		/// </summary>
		public enum StateEnum
		{
			NotRunning,
			Starting,
			Failed,
			Running,
			Error = Failed,
			StreamingEnabled = Running
		}
		public delegate void StateChangedHandler();
		/// <summary>
		/// Both ends are inclusive, so six ports are tried.
		/// </summary>
		private const int PortRangeStart = 42000;
		private const int PortRangeEnd = 42005;
		private HttpServer server;
		public static readonly VideoServer Instance = new VideoServer();
		private VideoServer.StateEnum state;
		/// <summary>
		/// Holds the last bind or run exception. It is set even when a later port binds
		/// successfully.
		/// </summary>
		public Exception Error;
		private VideoServer.StateChangedHandler stateChanged;
		public VideoServer.StateEnum State
		{
			get
			{
				VideoServer.StateEnum result;
				lock (this)
				{
					result = this.state;
				}
				return result;
			}
		}
		public event VideoServer.StateChangedHandler StateChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.stateChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.stateChanged -= value;
			}
		}
		private int port = PortRangeStart;
		private VideoServer()
		{
		}
		public bool Start()
		{
			lock (this)
			{
				if (this.state == VideoServer.StateEnum.NotRunning || this.state == VideoServer.StateEnum.Failed)
				{
					this.SetState(VideoServer.StateEnum.Starting);
					ThreadUtil.StartThread("VideoServer", new ThreadStart(this.Run), new ThreadStop(this.StopThread));
					// Wait releases the lock so the thread's SetState can take it. After 500 ms
					// without Running, Start returns false even if the server comes up later.
					System.Threading.Monitor.Wait(this, 500);
				}
				return this.state == VideoServer.StateEnum.Running;
			}
		}
		public string GetURL()
		{
			return "http://localhost:" + this.GetPort() + "/stream";
		}
		public int GetPort()
		{
			int result;
			lock (this)
			{
				if (this.state == VideoServer.StateEnum.Starting)
				{
					// Waits up to one second while the port scan may still be changing the port,
					// then returns whatever value it has.
					System.Threading.Monitor.Wait(this, 1000);
				}
				result = this.port;
			}
			return result;
		}
		private void Run()
		{
			try
			{
				this.server = new HttpServer();
				this.server.AddServlet("/stream", VideoServlet.Instance);
				this.server.AddServlet("/file", FileStreamServlet.Instance);
				bool bound = false;
				// Reset on every run, so a restart after Failed scans the range from the
				// beginning.
				this.port = PortRangeStart;
				while (this.port <= PortRangeEnd)
				{
					try
					{
						this.server.Bind(IPAddress.Loopback, this.port);
						bound = true;
						break;
					}
					catch (Exception ex)
					{
						// A failed bind is remembered and the loop moves on to the next port.
						this.Error = ex;
					}
					this.port++;
				}
				if (bound)
				{
					this.SetState(VideoServer.StateEnum.Running);
					this.server.Run();
				}
				else
				{
					this.SetState(VideoServer.StateEnum.Failed);
				}
			}
			catch (Exception error)
			{
				lock (this)
				{
					this.Error = error;
					this.SetState(VideoServer.StateEnum.Failed);
				}
			}
		}
		private void StopThread()
		{
			if (this.server != null)
			{
				this.server.Stop();
			}
		}
		/// <summary>
		/// Nothing happens when the state is unchanged, so listeners only hear real transitions.
		/// Handlers run inside the lock.
		/// </summary>
		private void SetState(VideoServer.StateEnum state)
		{
			lock (this)
			{
				if (this.state != state)
				{
					this.state = state;
					System.Threading.Monitor.PulseAll(this);
					if (this.stateChanged != null)
					{
						this.stateChanged();
					}
				}
			}
		}
	}
}
