/*
 * Persists a per-extension choice of whether a downloaded file is opened or only downloaded.
 * Entries load from filetypes.dat in the config folder when the singleton is built, and every Set
 * rewrites the whole file through Serialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp
{

	public class FileType: SerializeObject
	{
		public static readonly FileType Instance = new FileType();

		const string CfgFile = "filetypes.dat";

		public enum ActionEnum { Open, Download }

		public class Entry 
		{
			public ActionEnum Action = ActionEnum.Download;
		}

		Map<String, Entry> entries = new Map<string, Entry>();

		private FileType()
		{
			SerializeUtil.Load(this, Path.Combine(Program.CfgPath, CfgFile), false);
		}

		/// <summary>
		/// An unknown extension gets a fresh default Entry (Download) that is not stored, so
		/// changing it has no effect until it is passed to Set.
		/// </summary>
		public Entry Get(String extension)
		{
			extension = Normalize(extension);
			Entry e = entries[extension];
			if (e == null) 
			{
				e = new Entry();
			}
			return e;
		}

		public void Set(String extension, Entry entry)
		{
			lock (this) 
			{
				extension = Normalize(extension);
				entries.Remove(extension);
				entries[extension] = entry;
				Save();
			}
		}

		public List<String> GetExtensions()
		{
			List<String> l;
			lock (this)
			{
				l = new List<string>(entries.Keys);
			}
			return l;
		}

		void Save()
		{
			SerializeUtil.Save(this, Path.Combine(Program.CfgPath, CfgFile), true);
		}

		/// <summary>
		/// Example: " .JPG " becomes "jpg"; null or empty becomes the empty key.
		/// </summary>
		static String Normalize(String ext)
		{
			if (StringUtil.IsEmpty(ext)) return "";
			ext = ext.Trim().ToLower();
			if (ext.StartsWith(".")) ext = ext.Substring(1);
			return ext;
		}

		public void Serialize(BinaryWriter w) 
		{
			w.Write(entries.Count);
			foreach (String key in entries.Keys) 
			{
				w.Write(key);
				Entry e = entries[key];
				w.Write((int)e.Action);
				// Deserialize reads this flag and drops it, so both methods must keep writing and
				// reading the same fields.
				w.Write(true);
			}
		}

		public void Deserialize(BinaryReader r, int version)
		{
			int count = r.ReadInt32();
			for (int i=0; i<count; i++) 
			{
				String key = r.ReadString();
				Entry e = new Entry();
				e.Action = (ActionEnum)r.ReadInt32();
				r.ReadBoolean();
				entries[key] = e;
			}
		}

		public int SerializeVersion()
		{
			return 102;
		}

		public void SerializeClear()
		{
			entries.Clear();
		}

	}

}
