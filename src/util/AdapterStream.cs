/*
 * A Stream that forwards every member to whatever GetStream returns, so subclasses can override it
 * to pick the target. The parameterless constructor leaves the field null, so that form works only
 * with an override. Close closes the target stream as well.
 */
using System.IO;

namespace NntpApp.util
{
	public class AdapterStream: Stream
	{
		Stream stream;

		public AdapterStream(Stream stream)
		{
			this.stream = stream;
		}

		public AdapterStream() : this(null)
		{
		}

		public override bool CanRead { get { return GetStream().CanRead; } }
		public override bool CanSeek { get { return GetStream().CanSeek; } }
		public override bool CanWrite { get { return GetStream().CanWrite; } }

		public override void Write(byte[] buffer, int offset, int count)
		{
			GetStream().Write(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			GetStream().WriteByte(value);
		}

		public override void Close()
		{
			GetStream().Close();
		}

		public override void Flush()
		{
			GetStream().Flush();
		}

		public override long Length { get { return GetStream().Length; } }

		public override long Position { get { return GetStream().Position; } set { GetStream().Position = value; } }

		public override int Read(byte[] buffer, int offset, int count)
		{
			return GetStream().Read(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return GetStream().Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			GetStream().SetLength(value);
		}

		/// <summary>
		/// Called on every forwarded operation, so an override may return a different stream each
		/// time.
		/// </summary>
		protected virtual Stream GetStream() { return stream; }
	}	
}
