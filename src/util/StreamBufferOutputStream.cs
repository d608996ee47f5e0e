/*
 * Decouples a fast producer from a slower output stream. Write and WriteByte append to an
 * in-memory buffer under the object's lock. A background thread repeatedly takes the whole buffer
 * and writes it to streamOut outside the lock. Close only sets a flag; the thread first drains
 * what is left, then closes streamOut and sets finished, which WaitUntilFinishedWriting waits for.
 */
using System;
using System.IO;
using System.Threading;

namespace NntpApp.util
{
	/// <summary>
	/// writes written bytes directly to memory 
	/// and a thread writes the data form memory to the output stream
	/// 
	/// this class is used for audio streaming, so the player stream can write continuous and this stream
	/// will try to write to the output stream as fast as possible
	/// </summary>
	public class StreamBufferOutputStream : Stream
	{
		private Stream streamOut;
		private int bufferSizeBytes;
		private MemoryStream buffer;
		/// <summary>
		/// closed is set either by Close or when the writer thread fails; finished is set only when
		/// the writer thread has exited.
		/// </summary>
		private bool closed = false, finished = false;
		/// <summary>
		/// A stored write failure is rethrown to the next writer.
		/// </summary>
		private Exception writeError = null;
		public StreamBufferOutputStream( Stream streamOut, int bufferSizeBytes)
		{
			this.streamOut = streamOut;
			this.bufferSizeBytes = bufferSizeBytes;

			this.buffer = new MemoryStream();

			ThreadUtil.StartThread("BufferStream", new ThreadStart(WriteThread));
		}
		public override void Write(byte[] data, int offset, int count)
		{
			lock (this)
			{
				CheckCanWrite();
				buffer.Write(data, offset, count);
				Monitor.PulseAll(this);
			}
		}
		public override void WriteByte(byte value)
		{
			lock (this)
			{
				CheckCanWrite();
				buffer.WriteByte(value);
				Monitor.PulseAll(this);
			}
		}
		public void WaitUntilFinishedWriting()
		{
			lock (this)
			{
				while (!finished)
					Monitor.Wait(this);
			}
		}
		private void CheckCanWrite()
		{
			while (true)
			{
				if (closed)
				{
					if (writeError != null)
						throw writeError;
					throw new IOException("Stream closed");
				}
				// The limit is checked before appending, so one write can overshoot it: with
				// bufferSizeBytes 1000 and 900 buffered, a 500-byte write still goes in (1400),
				// and the next write waits until the thread empties the buffer.
				if (buffer.Position <= bufferSizeBytes)
					break;
				Monitor.Wait(this);
			}
		}
		private void WriteThread()
		{
			try
			{
				while (true)
				{
					byte[] data;
					lock (this)
					{
						long size = buffer.Position;
						if (size == 0)
						{
							if (closed)
								break;
							Monitor.Wait(this);
							continue;
						}
						// Copying and emptying the buffer under the lock lets producers keep
						// writing while the slow write below runs unlocked.
						data = buffer.ToArray();
						buffer.Position = 0;
						buffer.SetLength(0);
						Monitor.PulseAll(this);
					}
					streamOut.Write(data, 0, data.Length);
				}
			}
			catch (Exception e)
			{
				lock (this)
				{
					closed = true;
					this.writeError = e;
				}
			}
			finally
			{
				try
				{
					// Closing streamOut happens even after an error, and failures here are ignored
					// so finished is still set.
					streamOut.Close();
				}
				catch (Exception)
				{
				}
				lock (this)
				{
					closed = true;
					finished = true;
					Monitor.PulseAll(this);
				}
			}
		}
		public override void Close()
		{
			lock (this)
			{
				// The thread wakes up and finishes writing any buffered data before it exits.
				closed = true;
				Monitor.PulseAll(this);
			}
		}
		public override void Flush()
		{

		}

		public override long Length
		{
			get { return 0L; }
		}
		public override long Position
		{
			get { return 0L; }
			set { NotSupported(); }
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			NotSupported();
			return 0;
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

		private void NotSupported()
		{
			throw new NotSupportedException();
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}
	}
}
