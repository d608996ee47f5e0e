using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NntpApp.nntp.rar;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.nntp.video {
/// <summary>
/// The volumes of the RAR set of a file, in part order, as they appear in its folder while they
/// download. A thread looks at the folder every second and raises Changed, inside the lock on
/// this object, when the list differs.
/// </summary>
public class VideoPlaylist : IDisposable {
	public delegate void ChangedHandler();
	public event ChangedHandler Changed;

	public class Item {
		public string Name;
		public bool Exists;
		public Article Article;
		public string Path;
		public int Part;
	}

	private string path;
	private List<Item> items;
	private volatile bool disposed;

	public VideoPlaylist(string path) {
		this.path = Path.GetFullPath(path);
		items = Scan();
		ThreadUtil.StartThread("VideoPlaylist", new ThreadStart(Run));
	}

	public List<Item> GetItems() {
		lock (this) {
			return new List<Item>(items);
		}
	}

	public void Dispose() {
		disposed = true;
	}

	private void Run() {
		while (!disposed) {
			Thread.Sleep(1000);
			List<Item> scan = Scan();
			lock (this) {
				if (!disposed && !Same(scan, items)) {
					items = scan;
					if (Changed != null) {
						Changed();
					}
				}
			}
		}
	}

	private static bool Same(List<Item> a, List<Item> b) {
		if (a.Count != b.Count) {
			return false;
		}
		for (int i = 0; i < a.Count; i++) {
			if (a[i].Name != b[i].Name || a[i].Exists != b[i].Exists) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A volume that is still downloading carries the incomplete extension and does not exist yet.
	/// </summary>
	private List<Item> Scan() {
		List<Item> list = new List<Item>();
		string name = Path.GetFileName(path);
		UnRarUtil.RarPart set = UnRarUtil.GetPartInfo(name);
		try {
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path))) {
				string partName = TaskDownloadUtil.RemoveIncompleteExtension(Path.GetFileName(file));
				UnRarUtil.RarPart part = UnRarUtil.GetPartInfo(partName);
				if (set == null ? partName != name : part == null || !set.FileMatches(partName)) {
					continue;
				}
				Item item = list.Find(i => i.Name == partName);
				if (item == null) {
					item = new Item();
					item.Name = partName;
					item.Path = Path.Combine(Path.GetDirectoryName(path), partName);
					item.Part = part == null ? 0 : part.Part;
					list.Add(item);
				}
				item.Exists |= !TaskDownloadUtil.IsIncompleteFile(file);
			}
		} catch (IOException) {
		}
		list.Sort((a, b) => a.Part - b.Part);
		return list;
	}
}
}
