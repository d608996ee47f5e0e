using System;
using System.IO;

namespace NntpApp.util
{
	/// <summary>
	/// Der Stream verhält sich wie ein BufferedStream, d.h. mehrere
	/// write() werden zu einem blockweisen Schreiben zusammengefasst,
	/// bis blockSize Bytes erreicht sind.
	/// Zusätzlich ist sichergestellt, dass an _einem_ Stück
	/// geschrieben wird, d.h. es ist genau ein write() am
	/// zugrundeliegenden Stream nötig.
	/// </summary>
	public abstract class BlockWriteStream: Stream
	{
		int bufferFree
		{
			get { return bufferSize - bufferOffset; }
		}
		byte[] buffer;
		int bufferOffset;
		int bufferSize;
		long position;

		public BlockWriteStream(int bufferSize)
		{
			// Zero or negative sizes fall back to 4096.
			if (bufferSize <= 0)
				bufferSize = 4096;
			this.bufferSize = bufferSize;
			buffer = new byte[bufferSize];
			bufferOffset = 0;
		}
		public override void Flush()
		{
			if (bufferOffset > 0) {
				WriteBlock(buffer, 0, bufferOffset);
				position += bufferOffset;
				bufferOffset = 0;
			}
		}
		public override void Write(byte[] buf, int off, int len)
		{
			while (len > 0) {
				// A write of at least one whole block while nothing is buffered goes straight to
				// WriteBlock in one call, so a block can be larger than bufferSize.
				if (len >= bufferSize && bufferOffset == 0) {
					WriteBlock(buf, off, len);
					position += len;
					return;
				}
				int n = Math.Min(len, bufferFree);
				// When the buffer is full, it is pushed out first so the copy below always has
				// room.
				if (n <= 0) {
					Flush();
					continue;
				}
				Array.Copy(buf, off, buffer, bufferOffset, n);
				bufferOffset += n;
				off += n;
				len -= n;
				// Flushing as soon as the buffer fills means every buffered block reaches
				// WriteBlock at exactly bufferSize bytes. Only the last block, written by Flush or
				// Close, can be shorter.
				if (bufferFree <= 0) {
					Flush();
				}
			}
		}
		public override void WriteByte(byte value)
		{
			if (bufferFree <= 0)
				Flush();
			buffer[bufferOffset++] = value;
		}
		public override void Close()
		{
			Flush();
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { return Position; } }
		public override long Position {
			// Counts the bytes already handed to WriteBlock plus those still buffered. Length
			// reports the same value.
			get { return position + bufferOffset; }
			set { throw new NotSupportedException("Position.set"); }
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("Read");
		}
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("Seek");
		}
		public override void SetLength(long value)
		{
			throw new NotSupportedException("SetLength");
		}
		public override int ReadByte()
		{
			throw new NotSupportedException("ReadByte");
		}

		/// <summary>
		/// Schreibt einen Block in den UnterStream
		/// </summary>
		/// <param name="buffer">Datenblock</param>
		/// <param name="offset">offset in den daten</param>
		/// <param name="count">anzahl bytes zum schreiben (vorhandene bufferung muss beachten)</param>
		protected abstract void WriteBlock(byte[] buffer, int offset, int count);
	}
}
