using System.IO;

namespace NntpApp.util
{
	/// <summary>
	/// Leaves the wrapped stream open on Close; it is only flushed.
	/// </summary>
	public class NoCloseStream: AdapterStream
	{
		public NoCloseStream(Stream stream) : base(stream)
		{
		}

		public override void Close()
		{
			Flush();
		}
	}
}
