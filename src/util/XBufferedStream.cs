/*
 * Buffers reads and writes over one inner stream independently: reads are served from a read-ahead
 * buffer refilled on demand, and writes collect until Flush, Close or a Write that would overflow
 * sends them. Requests at least a buffer's size bypass the copy.
 */
using System;
using System.IO;

namespace NntpApp.util
{
	/// <summary>
	/// Buffers reads and writes of a duplex stream (such as a socket) separately, so a pending
	/// write never mixes with data read ahead. Flush sends the written bytes.
	/// </summary>
	public class XBufferedStream : Stream
	{
		private Stream	stream;
		private byte[]	readBuf;
		private int		readPos;
		private int		readLen;
		private byte[]	writeBuf;
		private int		writeLen;
		private bool	allowClose;

		public XBufferedStream(Stream stream, int readBufferSize, int writeBufferSize, bool allowClose)
		{
			this.stream		= stream;
			this.readBuf	= new byte[readBufferSize];
			this.writeBuf	= new byte[writeBufferSize];
			this.allowClose	= allowClose;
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

		/// <summary>
		/// Bytes already buffered are returned before the inner stream is touched, so with 4 bytes
		/// left and a count of 100 the call returns 4.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (readPos >= readLen)
			{
				if (count >= readBuf.Length)
					return stream.Read(buffer, offset, count);
				readPos = 0;
				readLen = stream.Read(readBuf, 0, readBuf.Length);
				// At the end of the inner stream the buffer is left empty and 0 is returned.
				if (readLen <= 0)
				{
					readLen = 0;
					return 0;
				}
			}
			int num = Math.Min(count, readLen - readPos);
			Buffer.BlockCopy(readBuf, readPos, buffer, offset, num);
			readPos += num;
			return num;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// Pending bytes go out first to keep the output in order: a 1024-byte buffer holding
			// 1000 bytes, plus a count of 100, writes the 1000 and then buffers the 100.
			if (writeLen + count > writeBuf.Length)
				FlushWrite();
			if (count >= writeBuf.Length)
			{
				stream.Write(buffer, offset, count);
				return;
			}
			Buffer.BlockCopy(buffer, offset, writeBuf, writeLen, count);
			writeLen += count;
		}

		private void FlushWrite()
		{
			if (writeLen > 0)
			{
				stream.Write(writeBuf, 0, writeLen);
				writeLen = 0;
			}
		}

		public override void Flush()
		{
			FlushWrite();
			stream.Flush();
		}

		public override void Close()
		{
			try
			{
				// Flush errors are ignored so that the inner stream is still closed when
				// allowClose is set.
				Flush();
			}
			catch (Exception)
			{
			}
			if (allowClose)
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
