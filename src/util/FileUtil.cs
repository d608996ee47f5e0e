using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// File helpers.
	/// </summary>
	public static class FileUtil
	{
		public static bool ExistsFile(string path)
		{
			return path != null && File.Exists(path);
		}

		public static string GetFileAsString(string path)
		{
			return File.ReadAllText(path);
		}

		public static void SaveStringToFile(string str, string path)
		{
			File.WriteAllText(path, str);
		}

		public static void SaveBytesToFile(byte[] data, string path)
		{
			File.WriteAllBytes(path, data);
		}

		public static void CreateFolder(string folder)
		{
			Directory.CreateDirectory(folder);
		}

		/// <summary>
		/// Deletes the file if it exists.
		/// </summary>
		public static void Delete(string path)
		{
			if (ExistsFile(path))
				File.Delete(path);
		}

		/// <summary>
		/// Deletes into the recycle bin when the user chose so. False when it failed.
		/// </summary>
		public static bool DeleteRecycleBin(string path)
		{
			try
			{
				if (AppConfig.Instance.GetUseRecycleBin())
					return PlatformSpecific.Instance.DeleteFileUsingRecycleBin(path);
				File.Delete(path);
				return true;
			}
			catch (Exception e)
			{
				AppLog.Log(path, e);
				return false;
			}
		}

		/// <summary>
		/// Removes the folder of fileInFolder when nothing is left in it.
		/// </summary>
		public static void CheckEmptyFolder(string fileInFolder)
		{
			try
			{
				string folder = FileNameUtil.GetFolder(fileInFolder);
				if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
					Directory.Delete(folder);
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
		}

		public static List<string> RemoveNonExistingFiles(List<string> files)
		{
			return files.FindAll(ExistsFile);
		}

		/// <summary>
		/// Extensions are given without the dot, e.g. "mp3".
		/// </summary>
		public static bool IsAnyExtension(string path, string[] extensions)
		{
			string ext = FileNameUtil.GetExtension(path);
			return ext.Length > 1 && Array.IndexOf(extensions, ext.Substring(1)) != -1;
		}
	}
}
