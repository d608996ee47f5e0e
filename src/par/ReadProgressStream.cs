/*
 * Wraps a stream and updates a ProgressStatus percentage from the bytes read through it.
 */
using System.IO;
using NntpApp.util;

namespace NntpApp.par
{
	/// <summary>
	/// Inform reader about progress.
	/// </summary>
	public class ReadProgressStream: AdapterStream
	{
		ProgressStatus progress;
		long bytesDone;
		long bytesTotal;

		public ReadProgressStream(Stream stream, ProgressStatus progress, long length)
			: base(stream)
		{
			this.progress = progress;
			this.bytesDone = 0;
			// A non-positive length becomes 1 so the percentage never divides by zero.
			this.bytesTotal = length > 0 ? length : 1;
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			int num = base.Read(buffer, offset, count);
			if (num > 0) {
				bytesDone += num;
				// For example, 250 of 1000 bytes read gives 25.
				progress.Percent = (int)((bytesDone * 100)/bytesTotal);
			}
			return num;
		}
	}
}
