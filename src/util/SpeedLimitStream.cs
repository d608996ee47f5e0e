/*
 * Wraps a stream so that each read reports its byte count to the controller, whose Received may
 * sleep the reading thread. Writes and flushes pass straight through, and seeking, length and
 * position throw NotSupportedException.
 */
using System;
using System.IO;

namespace NntpApp.util
{
	/// <summary>
	/// Passes reads through the speed limit controller; writes are not limited.
	/// </summary>
	public class SpeedLimitStream : Stream
	{
		private Stream					stream;
		private SpeedLimitController	controller;

		public SpeedLimitStream(Stream stream, SpeedLimitController controller)
		{
			this.stream		= stream;
			this.controller	= controller;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int num = stream.Read(buffer, offset, count);
			// The data is already in the buffer, and the sleep only delays handing it back. A read
			// of 0 bytes never waits. With no backlog, a 100000-byte read at a 50 kbyte/s limit
			// waits 2 s.
			controller.Received(num);
			return num;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			stream.Flush();
		}

		public override void Close()
		{
			stream.Close();
			base.Close();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}
	}
}
