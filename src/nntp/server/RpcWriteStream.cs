/*
 * Collects every byte written in memory and passes it to the wrapped stream as one Write when
 * Flush is called. Reading, seeking, Length and Position all throw NotSupportedException.
 */
using System;
using System.IO;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Write-only stream that collects everything written and hands it to the underlying stream
	/// in one piece on Flush.
	/// </summary>
	public class RpcWriteStream : Stream
	{
		Stream stream;
		MemoryStream buffer = new MemoryStream();

		public RpcWriteStream(Stream stream)
		{
			this.stream = stream;
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

		public override void Write(byte[] data, int offset, int count)
		{
			buffer.Write(data, offset, count);
		}

		public override void WriteByte(byte value)
		{
			buffer.WriteByte(value);
		}

		public override void Flush()
		{
			if (buffer.Length > 0)
			{
				// GetBuffer returns the whole internal array, which is usually longer than the
				// data, so the count comes from Length: 5 bytes written into a 256-byte array send
				// only those 5.
				stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
				// Setting the length to zero also moves the position back to zero, so the next
				// writes fill the buffer from the start and are not sent again.
				buffer.SetLength(0);
			}
			// The wrapped stream is flushed even when nothing was buffered.
			stream.Flush();
		}

		public override int Read(byte[] data, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
