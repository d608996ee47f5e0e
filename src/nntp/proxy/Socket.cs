using System.IO;

namespace NntpApp.nntp.proxy
{
	/// <summary>
	/// A connection SocketFactory hands out: the stream to read and write, and Close.
	/// </summary>
	public abstract class Socket
	{
		public abstract Stream GetStream();
		public abstract void Close();
	}
}
