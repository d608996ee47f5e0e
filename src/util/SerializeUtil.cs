/*
 * Persists SerializeObject instances to binary files laid out as an Int32 version, the object's
 * own payload, and the string "[EOF]". Save writes the file and can then copy it to a ".bak"
 * sibling; it logs failures instead of throwing. Load tries the file, then the backup, and can
 * fall back to an embedded resource with the same file name. It clears the object after each
 * failed attempt. Helpers read and write nullable strings, dates as ticks, and string-keyed maps
 * of type-tagged values.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using NntpApp.nntp;

namespace NntpApp.util
{
	public class SerializeUtil
	{
		public static void	Save(SerializeObject obj, string path, bool createBackup)
		{
			AppLog.Log(string.Format("Writing file: {0}", path));

			try
			{
				string folder	= FileNameUtil.GetFolder(path);
				if (Directory.Exists(folder) == false)
					Directory.CreateDirectory(folder);

				// FileShare.None keeps other processes from opening the file while it is partly
				// written.
				Stream	stream	= new BufferedStream(File.Open(path, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None));
				try
				{
					BinaryWriter	writer	= new BinaryWriter(stream);
					writer.Write(obj.SerializeVersion());
					obj.Serialize(writer);
					writer.Write(MAGIC_END);
					writer.Flush();
					stream.SetLength(stream.Position);
				}
				finally
				{
					stream.Close();
					
				}

				// The backup is taken only after the new file was written and closed. A failure
				// while copying is logged and leaves the saved file intact.
				if (createBackup)
				{
					try
					{
						string	backupPath	= path + EXT_BACKUP;
						if (File.Exists(backupPath))
							File.Delete(backupPath);
						File.Copy(path, backupPath, true);
					}
					catch (Exception ex)
					{
						AppLog.Log(ex);
					}
				}
			} 
			catch (Exception e)
			{
				// Save never throws; failures are only logged.
				AppLog.Log("Save", e);
			}
		}

		public static void	Load(SerializeObject obj, string path, bool searchResourceFile)
		{
			if (_Load(obj, path, searchResourceFile))
				return;
			// Clearing discards anything a partial Deserialize left behind before the backup is
			// read. If both attempts fail, the object ends up cleared.
			obj.SerializeClear();

			if (_Load(obj, path + EXT_BACKUP, searchResourceFile))
				return;
			obj.SerializeClear();
		}

		private static bool _Load(SerializeObject obj, string path, bool searchResourceFile)
		{
			try
			{
				Stream	stream	= OpenFile(path, searchResourceFile);
				if (stream == null)
				{
					return false;
				}
				
				try
				{
					BinaryReader	reader	= new BinaryReader(stream);
					// The stored version is passed along so Deserialize can interpret the payload
					// layout of that version.
					int	version	= reader.ReadInt32();
					obj.Deserialize(reader, version);
					string	magicEnd	= reader.ReadString();
					// An end marker other than "[EOF]" fails the load. A stream that ends early
					// throws instead, which the catch below also turns into a failure.
					if (! (magicEnd.Equals(MAGIC_END)))
						return false;
					return true;
				}
				finally
				{
					stream.Close();
				}
			}
			catch (Exception e)
			{
				// Errors are reported and converted to false so that Load moves on to the backup.
				AppEvents.Error(e);
				return false;
			}
		}

		private static Stream OpenFile(string path, bool searchResourceFile)
		{
			// search in filesystem
			if (File.Exists(path))
				return new BufferedStream(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read), 1024 * 256); // 256KB buffer

			// search in embedded resources
			if (searchResourceFile)
			{
				// Embedded resources are looked up by file name alone, without the folder.
				byte[]	data	= FindInResourceFile(path);
				if (data != null)
				{
					return new MemoryStream(data, false );
				}
			}
			return null;
		}

		private static byte[] FindInResourceFile(string path)
		{
		    return ResourceData.Instance.GetData(FileNameUtil.GetFilenameWithoutFolder(path));
		}



		private const string	EXT_BACKUP	= ".bak";
		private const string	MAGIC_END	= "[EOF]";


		public static DateTime ReadDate(BinaryReader r)
		{
			long tick	= r.ReadInt64();
			try
			{
				// A tick count that DateTime rejects throws here, is logged, and yields
				// DateTime.Now instead.
				if (tick > DateTime.MinValue.Ticks || tick < DateTime.MaxValue.Ticks)
					return new DateTime(tick);
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
			}
			return DateTime.Now;
		}

		public static void WriteDate(BinaryWriter w, DateTime date)
		{
			w.Write(date.Ticks);
		}

		/// <summary>
		/// Pairs with WriteStringNull: both null and empty strings come back as null.
		/// </summary>
		public static string ReadStringNull(BinaryReader r)
		{
			string	str = r.ReadString();
			if (str.Length == 0)
				str = null;
			return str;
		}

		public static void WriteStringNull(BinaryWriter w, string str)
		{
			if (str == null)
				str = "";
			w.Write(str);
		}

		/// <summary>
		/// Each entry is preceded by true, and the map ends with false, which ReadMap uses as its
		/// loop condition.
		/// </summary>
		public static void		WriteMap(BinaryWriter w, Map<string, Object> hash)
		{
			foreach (string key in hash.Keys)
			{
				object	value	= hash[key];
				w.Write(true);
				w.Write(key);
				WriteTypeEntry(w, value);
			}
			w.Write(false);
		}
		
		private static void	WriteTypeEntry(BinaryWriter w, object value)
		{
			if (value == null)
				w.Write("null");
			else if (value is string)
			{
				// Each value is prefixed by a type tag string that ReadTypeEntry switches on.
				w.Write("s");
				w.Write((string)value);
			}
			else if (value is int)
			{
				w.Write("i");
				w.Write((int)value);
			}
			else if (value is long)
			{
				w.Write("l");
				w.Write((long)value);
			}
			else if (value is DateTime)
			{
				w.Write("date");
				SerializeUtil.WriteDate(w, (DateTime)value);
			}
			else if (value is bool)
			{
				w.Write("b");
				w.Write((bool)value);
			}
			else if (value is Map<string, Object>)
			{
				w.Write("map");
				WriteMap(w, (Map<string, Object>)value);
			}
			else if (value is IEnumerable)
			{
				// String is tested earlier because it is also IEnumerable. Any other collection is
				// written element by element, with the same true/false framing as maps.
				w.Write("list");
				foreach (object obj in (IEnumerable)value)
				{
					w.Write(true);
					WriteTypeEntry(w, obj);
				}
				w.Write(false);
			}
			else
			{
				throw new Exception("Unsupported type: " + value.GetType().ToString());
			}
		}
		
		private static object	ReadTypeEntry(BinaryReader r)
		{
			string	type	= r.ReadString();

			if (type == "s")
				return r.ReadString();
			else if (type == "i")
				return r.ReadInt32();
			else if (type == "l")
				return r.ReadInt64();
			else if (type == "date")
				return SerializeUtil.ReadDate(r);  
			else if (type == "b")
				return r.ReadBoolean();
			else if (type == "null")
				return null;
			else if (type == "map")
				return ReadMap(r);
			else if (type == "list")
			{
				// Lists always come back as List<Object>, whatever collection type was written.
				List<Object> list	= new List<Object>();
				while (r.ReadBoolean() == true)
					list.Add(ReadTypeEntry(r));
				return list;
			}
			
			throw new Exception("Unknown type");
		}
		
		public static Map<string, Object>	ReadMap(BinaryReader r)
		{
			Map<string, Object>	hash	= new Map<string, Object>();
			while (r.ReadBoolean() == true)
			{
				string	key		= r.ReadString();
				object	value	= ReadTypeEntry(r);
				
				// A repeated key keeps the last value read.
				hash[key] = value;
			}
			return hash;
		}
	}
}
