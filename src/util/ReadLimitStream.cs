/*
 * A read-only, forward-only view that exposes at most length bytes of another stream, starting at
 * its current position, so a consumer cannot read past the end of a section. Length reports the
 * limit, and Position counts the bytes consumed so far. Every write, seek or SetLength throws
 * NotSupportedException.
 */
using System;
using System.IO;

namespace NntpApp.util
{
	public class ReadLimitStream : System.IO.Stream
	{
		private Stream	stream;
		private long	length;
		private long	left;
		private bool	allowClose;

		public ReadLimitStream(Stream stream, long length, bool allowClose)
		{
			this.stream		= stream;
			this.length		= length;
			this.left		= length;
			this.allowClose	= allowClose;
		}

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            NotSupported();
        }

        public override void WriteByte(byte value)
        {
            NotSupported();
        }

        public override void Close()
        {
            // Leaves the inner stream open unless the constructor allowed closing it.
            if (allowClose == false)
                return;
            stream.Close();
        }

        public override void Flush()
        {
        }

        public override long Length
        {
            get { return length; }
        }

        public override long Position
        {
            get { return length - left; }
            set { NotSupported(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
			// Example: with a limit of 10 and 7 bytes already read, a request for 5 is cut to 3.
			// Once left reaches 0, every Read returns 0.
			count	= (int)Math.Min(this.left, count);
			if (count <= 0)
				return 0;

			int	read	= stream.Read(buffer, offset, count);
			// A short read from the inner stream reduces left only by the bytes that arrived.
			if (read > 0)
				left -= read;

			return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
			NotSupported();
			return 0;
        }

        public override void SetLength(long value)
        {
			NotSupported();
        }

		private void	NotSupported()
		{
			throw new NotSupportedException();
		}
	}
}
