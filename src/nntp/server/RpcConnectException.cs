using System;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Wraps a connection-level failure, keeping the original exception as InnerException and
	/// reusing its message; a null error throws on error.Message.
	/// </summary>
	public class RpcConnectException : Exception
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">The underlying error</param>
		public RpcConnectException(Exception error) : base(error.Message, error)
		{
		}
	}
}
