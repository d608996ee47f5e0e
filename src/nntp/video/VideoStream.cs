using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NntpApp.nntp.audio;
using NntpApp.util;
using SharpCompress.Readers;
using SharpCompress.Readers.Rar;

namespace NntpApp.nntp.video {
/// <summary>
/// The video in the RAR set of the playlist items as one stream. The volumes are read in part
/// order as they arrive; a volume that is not there yet is waited for.
/// </summary>
public class VideoStream {
	public static readonly VideoStream Instance = new VideoStream();

	public delegate void FileOpenedDlg(VideoPlaylist.Item file);
	public event FileOpenedDlg FileOpened;

	public string contentType;
	public long contentLength;

	private List<VideoPlaylist.Item> items = new List<VideoPlaylist.Item>();
	private int startPart;
	/// <summary>
	/// Raised by Close and OpenItem; a volume wait of an older generation gives up.
	/// </summary>
	private int generation;
	private int jumps;
	private RarReader reader;
	private Stream entry;
	private List<Stream> volumes = new List<Stream>();

	private VideoStream() {
	}

	public void Reset() {
		lock (this) {
			Close();
			items = new List<VideoPlaylist.Item>();
			startPart = 0;
			contentType = null;
			contentLength = 0;
		}
	}

	/// <summary>
	/// The first call with the first volume present reads the video's type and length.
	/// </summary>
	public void SetItems(List<VideoPlaylist.Item> items) {
		lock (this) {
			this.items = items;
			if (contentType == null && items.Count > 0 && items[0].Exists) {
				try {
					using (Stream s = File.OpenRead(items[0].Path))
					using (RarReader r = RarReader.Open(new Stream[] { s }, new ReaderOptions())) {
						if (MoveToVideo(r)) {
							contentType = MimeType.GetByFilename(r.Entry.Key);
							contentLength = r.Entry.Size;
						}
					}
				} catch (Exception ex) {
					AppLog.Log(ex);
				}
			}
			Monitor.PulseAll(this);
		}
	}

	/// <summary>
	/// The stream goes on with the given item's volume at the next read.
	/// </summary>
	public void OpenItem(int index) {
		lock (this) {
			if (index >= 0 && index < items.Count) {
				startPart = items[index].Part;
				jumps++;
				Close();
			}
		}
	}

	public int Read(byte[] buffer, int offset, int count) {
		while (true) {
			Stream s;
			int jump;
			lock (this) {
				if (entry == null) {
					Open();
				}
				s = entry;
				jump = jumps;
			}
			try {
				return s.Read(buffer, offset, count);
			} catch (Exception) {
				lock (this) {
					if (jump == jumps) {
						throw;
					}
				}
			}
		}
	}

	public void Close() {
		lock (this) {
			generation++;
			Monitor.PulseAll(this);
			entry = null;
			if (reader != null) {
				reader.Dispose();
				reader = null;
			}
			foreach (Stream s in volumes) {
				s.Close();
			}
			volumes.Clear();
		}
	}

	private void Open() {
		reader = RarReader.Open(Volumes(startPart, generation), new ReaderOptions());
		if (!MoveToVideo(reader)) {
			throw new IOException("no video in the archive");
		}
		entry = reader.OpenEntryStream();
	}

	private static bool MoveToVideo(RarReader r) {
		while (r.MoveToNextEntry()) {
			if (!r.Entry.IsDirectory && Player.SupportedByVLCPlayer(r.Entry.Key, false)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Ends when the stream is closed or reset while it waits.
	/// </summary>
	private IEnumerable<Stream> Volumes(int part, int gen) {
		for (; ; part++) {
			Stream s;
			lock (this) {
				VideoPlaylist.Item item;
				while ((item = items.Find(i => i.Exists && i.Part == part)) == null && gen == generation && items.Count > 0) {
					Monitor.Wait(this, 1000);
				}
				if (item == null || gen != generation) {
					yield break;
				}
				s = File.OpenRead(item.Path);
				volumes.Add(s);
				if (FileOpened != null) {
					FileOpened(item);
				}
			}
			yield return s;
		}
	}
}
}
