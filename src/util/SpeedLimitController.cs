using System;
using System.Threading;
using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// Counts the bytes all download connections receive and, while the speed limit is on
	/// ("SpeedLimit.Enabled"), holds readers back so that together they stay under the limit.
	/// </summary>
	public class SpeedLimitController
	{
		public static readonly SpeedLimitController Instance = new SpeedLimitController();

		private long		totalBytes;
		private DateTime	nextFree = DateTime.MinValue;

		private SpeedLimitController()
		{
		}

		public bool IsEnabled()
		{
			return AppConfig.Instance.GetSpeedLimitEnabled() && GetBytesPerSecond() > 0;
		}

		/// <summary>
		/// The limit in bytes per second; unit 0 is kbit/s (125 bytes), otherwise kbyte/s.
		/// </summary>
		public int GetBytesPerSecond()
		{
			int value = AppConfig.Instance.GetSpeedLimitValue();
			return value * (AppConfig.Instance.GetSpeedLimitUnit() == 0 ? 125 : 1000);
		}

		public long GetTotalBytes()
		{
			return Interlocked.Read(ref totalBytes);
		}

		/// <summary>
		/// Called after bytes were read; sleeps until they fit into the limit.
		/// </summary>
		public void Received(int bytes)
		{
			Interlocked.Add(ref totalBytes, bytes);
			if (bytes <= 0 || !IsEnabled())
				return;
			TimeSpan wait;
			lock (this)
			{
				DateTime now = DateTime.Now;
				if (nextFree < now)
					nextFree = now;
				nextFree = nextFree.AddSeconds(bytes / (double)GetBytesPerSecond());
				wait = nextFree - now;
			}
			if (wait > TimeSpan.Zero)
				Thread.Sleep(wait);
		}
	}
}
