/*
 * Wraps a native audio channel handle. Playback, position, length and volume calls forward to
 * static Bass methods with this channel. Release goes through Free, which runs the subclass's
 * _Free. BassStream is the stream kind: it is created from a file or URL and released with
 * StreamFree.
 */
using System;

namespace NntpApp.util.bass
{
	public abstract class BassChannel: BassHandle, IDisposable
	{
		private bool isDisposed = false;

		public BassChannel(int handle): base(handle)
		{
		}
		protected abstract void _Free();

		public void Play()
		{
			Bass.ChannelPlay(this);
		}
		public void Stop()
		{
			Bass.ChannelStop(this);
		}
		public void Pause()
		{
			Bass.ChannelPause(this);
		}
		public void Free()
		{
			// The flag is set under the lock, so Free, Dispose and the finalizer together run
			// _Free at most once. Errors from _Free are swallowed.
			lock (this) {
				if (isDisposed)
					return;
				isDisposed = true;
			}
			try {
				_Free();
			} catch {}
		}
		public void SetPosition(TimeSpan position)
		{
			// Seconds are converted to a byte offset by Bass, because positions are set in bytes.
			long pos = Bass.ChannelSecondsToBytes(this, position.TotalSeconds);
			Bass.ChannelSetPosition(this, pos);
		}
		public TimeSpan GetPosition()
		{
			long pos = Bass.ChannelGetPosition(this);
			return TimeSpan.FromSeconds(Bass.ChannelBytesToSeconds(this, pos));
		}
		public TimeSpan GetLength()
		{
			long length = Bass.ChannelGetLength(this);
			return TimeSpan.FromSeconds(Bass.ChannelBytesToSeconds(this, length));
		}
		public BassActive IsActive()
		{
			return Bass.ChannelIsActive(this);
		}
		public void FadeOut(TimeSpan time)
		{
			Bass.ChannelSlideAttribute(this, BassAttribute.Volume, 0, time);
		}
		public void FadeIn(TimeSpan time, float volume)
		{
			Bass.ChannelSlideAttribute(this, BassAttribute.Volume, volume, time);
		}
		public void SetVolume(float volume)
		{
			Bass.ChannelSetVolume(this, volume);
		}
		public float GetVolume()
		{
			return Bass.ChannelGetVolume(this);
		}

		public void Dispose()
		{
			Free();
		}
		/// <summary>
		/// Frees the native channel during finalization if the owner never called Dispose or Free.
		/// </summary>
		~BassChannel()
		{
			Dispose();
		}
	}

	public class BassStream: BassChannel
	{
		public BassStream(int handle)
			: base(handle)
		{
		}
		public static BassStream CreateFile(string path)
		{
			return Bass.StreamCreateFile(path);
		}
		public static BassStream CreateURL(string url)
		{
			return Bass.StreamCreateURL(url);
		}
		public long GetFilePosition(BassFilePos mode)
		{
			return Bass.StreamGetFilePosition(this, mode);
		}
		protected override void _Free()
		{
			Bass.StreamFree(this);
		}
	}
}
