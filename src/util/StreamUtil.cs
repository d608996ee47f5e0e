/*
 * Static helpers for streams: splitting text into lines, copying all or a bounded number of bytes,
 * filling a buffer, and closing without errors. Copying works in 16 KB chunks. The helpers never
 * close the streams passed to them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NntpApp.util
{
	public class StreamUtil
	{
		private StreamUtil()
		{
		}
		public static string[] SplitLines(Stream stream)
		{
			List<string> list = new List<string>();
			// The reader is never disposed, so the caller's stream stays open. Line breaks are
			// removed from each line.
			StreamReader streamReader = new StreamReader(stream);
			while (true)
			{
				string text = streamReader.ReadLine();
				if (text == null)
				{
					break;
				}
				list.Add(text);
			}
			return list.ToArray();
		}
		public static byte[] ToByteArray(Stream stream)
		{
			MemoryStream ms = new MemoryStream();
			StreamUtil.Copy(stream, ms);
			return ms.ToArray();
		}
		public static void Copy(Stream streamIn, Stream streamOut)
		{
			byte[] array = new byte[16384];
			while (true)
			{
				int read = streamIn.Read(array, 0, array.Length);
				if (read <= 0)
				{
					break;
				}
				streamOut.Write(array, 0, read);
			}
		}
		/// <summary>
		/// Returns the number of bytes actually copied, which is less than asked only when the
		/// input ends. For example, bytes = 20000 reads 16384 and then 3616.
		/// </summary>
		public static long Copy(Stream streamIn, Stream streamOut, long bytes)
		{
			long total = 0L;
			byte[] array = new byte[16384];
			while (bytes > 0L)
			{
				int read = streamIn.Read(array, 0, (int)Math.Min(bytes, array.Length));
				if (read <= 0)
				{
					break;
				}
				streamOut.Write(array, 0, read);
				total += read;
				bytes -= read;
			}
			return total;
		}
		/// <summary>
		/// Null is ignored, and any exception from Close is swallowed.
		/// </summary>
		public static void Close(Stream stream)
		{
			if (stream != null)
			{
				try
				{
					stream.Close();
				}
				catch (Exception)
				{
				}
			}
		}
		/// <summary>
		/// Loops because Read may return fewer bytes than requested. The total is below len only at
		/// end of stream.
		/// </summary>
		public static int ReadFully(Stream stream, byte[] buf, int off, int len)
		{
			int total = 0;
			while (len > 0)
			{
				int read = stream.Read(buf, off, len);
				if (read <= 0)
				{
					break;
				}
				off += read;
				len -= read;
				total += read;
			}
			return total;
		}
	}
}
