/*
 * Keeps one shared list of bookmarks and stores it as bookmarks.dat in the config folder. On first
 * construction it moves any old bookmarks.xml into the binary file, then loads it. Add, remove and
 * update each take the instance lock, save the whole list, then raise the specific event followed
 * by BookmarksChanged. Handlers therefore run inside the lock and after the file is written.
 * Readers get copies of the list, and Serialize and Deserialize define the record stream that
 * SerializeUtil writes and reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using NntpApp.util;

namespace NntpApp.nntp.bookmark
{
	public class BookmarkList : SerializeObject
	{
		/// <summary>
		/// Built once when the class is initialized, so the migration and load in the constructor
		/// run at that moment.
		/// </summary>
		public static readonly BookmarkList Instance = new BookmarkList();
		public delegate void BookmarkAddedHandler(Bookmark bookmark);
		private BookmarkAddedHandler bookmarkAdded;
		/// <summary>
		/// The accessors are Synchronized, which locks on this instance, the same monitor as lock
		/// (this). Subscribing therefore waits while a change is being saved and its handlers run.
		/// </summary>
		public event BookmarkAddedHandler BookmarkAdded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				bookmarkAdded += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				bookmarkAdded -= value;
			}
		}
		public delegate void BookmarkRemovedHandler(Bookmark bookmark);
		private BookmarkRemovedHandler bookmarkRemoved;
		public event BookmarkRemovedHandler BookmarkRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				bookmarkRemoved += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				bookmarkRemoved -= value;
			}
		}
		public delegate void BookmarkUpdatedHandler(Bookmark bookmark);
		private BookmarkUpdatedHandler bookmarkUpdated;
		public event BookmarkUpdatedHandler BookmarkUpdated
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				bookmarkUpdated += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				bookmarkUpdated -= value;
			}
		}
		public delegate void BookmarksChangedHandler();
		private BookmarksChangedHandler bookmarksChanged;
		public event BookmarksChangedHandler BookmarksChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				bookmarksChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				bookmarksChanged -= value;
			}
		}
		private string path;
		private List<Bookmark> list = new List<Bookmark>();
		public BookmarkList()
		{
			path = Path.Combine(Program.CfgPath, "bookmarks.dat");
			// Conversion runs before Load, so a list migrated and saved to the .dat file is what
			// Load then reads. Failures in either step are only logged, so constructing the list
			// never throws.
			try
			{
				ConvertOldVersion();
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			try
			{
				Load();
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			// Keeps the field non-null for every later call, whatever the load steps left behind.
			if (list == null)
			{
				list = new List<Bookmark>();
			}
		}
		public void AddBookmark(Bookmark bookmark)
		{
			// Saving comes before the events, so handlers can rely on the file already holding the
			// new bookmark.
			lock (this)
			{
				list.Add(bookmark);
				Save();
				if (bookmarkAdded != null)
				{
					bookmarkAdded(bookmark);
				}
				if (bookmarksChanged != null)
				{
					bookmarksChanged();
				}
			}
		}
		public void RemoveBookmark(Bookmark bookmark)
		{
			lock (this)
			{
				// Removal goes by Bookmark equality. If the bookmark isn't in the list, the file
				// is still rewritten and both events still fire.
				list.Remove(bookmark);
				Save();
				if (bookmarkRemoved != null)
				{
					bookmarkRemoved(bookmark);
				}
				if (bookmarksChanged != null)
				{
					bookmarksChanged();
				}
			}
		}
		/// <summary>
		/// The list isn't touched here: the caller changes the bookmark object first, then calls
		/// this to persist it and notify listeners.
		/// </summary>
		public void UpdateBookmark(Bookmark bookmark)
		{
			lock (this)
			{
				Save();
				if (bookmarkUpdated != null)
				{
					bookmarkUpdated(bookmark);
				}
				if (bookmarksChanged != null)
				{
					bookmarksChanged();
				}
			}
		}
		public List<Bookmark> GetList()
		{
			List<Bookmark> result;
			lock (this)
			{
				// The copy lets callers iterate without holding the lock. The Bookmark objects
				// inside are shared with the live list.
				result = new List<Bookmark>(list);
			}
			return result;
		}
		public List<Bookmark> GetList(BookmarkType type)
		{
			// This local list shadows the field; the loop reads the field through this.list.
			List<Bookmark> list = new List<Bookmark>();
			lock (this)
			{
				foreach (Bookmark bookmark in this.list)
				{
					if (bookmark.TargetType == type)
					{
						list.Add(bookmark);
					}
				}
			}
			return list;
		}
		private void Save()
		{
			lock (this)
			{
				SerializeUtil.Save(this, this.path, true);
			}
		}
		private void Load()
		{
			lock (this)
			{
				SerializeUtil.Load(this, this.path, false);
			}
		}
		private void ConvertOldVersion()
		{
			// Migration is attempted only when the XML file exists. If loading it throws, the
			// exception reaches the constructor's catch and the file is kept, so the next start
			// tries again.
			string xmlPath = Path.Combine(Program.CfgPath, "bookmarks.xml");
			if (!File.Exists(xmlPath))
			{
				return;
			}
			lock (this)
			{
				BookmarkWrapper bookmarkWrapper = (BookmarkWrapper)XmlSerialize.Load(xmlPath, typeof(BookmarkWrapper));
				if (bookmarkWrapper != null && bookmarkWrapper.List != null)
				{
					list = new List<Bookmark>(bookmarkWrapper.List);
				}
			}
			// The file is deleted only after the converted list has been saved, so migration
			// happens once.
			Save();
			File.Delete(xmlPath);
		}
		/// <summary>
		/// Each bookmark is written as a true marker, then link, name and type as int. After that
		/// come a flag plus the filegroup, then a flag plus the newsgroup. A final false ends the
		/// stream.
		/// </summary>
		public void Serialize(BinaryWriter w)
		{
			foreach (Bookmark bookmark in list)
			{
				w.Write(true);
				w.Write(bookmark.Link);
				w.Write(bookmark.Name);
				w.Write((int)bookmark.TargetType);
				if (bookmark.Filegroup != null)
				{
					if (bookmark.Filegroup.Articles != null && bookmark.Filegroup.Articles.Count > 0)
					{
						// A filegroup with articles has them replaced by an empty list before
						// writing. This also empties them on the live bookmark.
						bookmark.Filegroup.Articles = new List<Article>();
					}
					w.Write(true);
					bookmark.Filegroup.Serialize(w);
				}
				else
				{
					w.Write(false);
				}
				if (bookmark.Newsgroup != null)
				{
					w.Write(true);
					bookmark.Newsgroup.Serialize(w);
				}
				else
				{
					w.Write(false);
				}
			}
			w.Write(false);
		}
		/// <summary>
		/// Records are read until the false marker. Streams older than version 101 hold only link,
		/// name and type. For example, at version 100 no group flags are read, and the next boolean
		/// is the following record's marker.
		/// </summary>
		public void Deserialize(BinaryReader r, int version)
		{
			list.Clear();
			while (r.ReadBoolean())
			{
				Bookmark bookmark = new Bookmark();
				bookmark.Link = r.ReadString();
				bookmark.Name = r.ReadString();
				bookmark.TargetType = (BookmarkType)r.ReadInt32();
				if (version >= 101)
				{
					if (r.ReadBoolean())
					{
						bookmark.Filegroup = new Filegroup(r, version, null);
					}
					if (r.ReadBoolean())
					{
						bookmark.Newsgroup = new Newsgroup();
						bookmark.Newsgroup.Deserialize(r, version);
					}
				}
				list.Add(bookmark);
			}
		}
		/// <summary>
		/// Deserialize only tests for 101 or higher, so versions 101 and 102 are read the same way.
		/// </summary>
		public int SerializeVersion()
		{
			return 102;
		}
		public void SerializeClear()
		{
			list.Clear();
		}
		/// <summary>
		/// Root type used only to read the old XML file during migration.
		/// </summary>
		[XmlRoot("BookmarkList")]
		public class BookmarkWrapper
		{
			public Bookmark[] List;
		}
	}
}
