using System;
using System.IO;
using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// File name helpers. Both '/' and '\' separate folders; extensions are given with the dot.
	/// </summary>
	public static class FileNameUtil
	{
		private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".jpe", ".gif", ".png", ".bmp" };
		private static readonly string[] DangerousExtensions = { ".exe", ".com", ".bat", ".cmd", ".scr", ".pif", ".vbs", ".vbe", ".js", ".jse", ".wsf", ".msi", ".lnk", ".hta", ".cpl" };

		private static int LastSeparator(string path)
		{
			return Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
		}

		public static string GetFilenameWithoutFolder(string path)
		{
			return path.Substring(LastSeparator(path) + 1);
		}

		/// <summary>
		/// The folder with its trailing separator; "" when there is none.
		/// </summary>
		public static string GetFolder(string path)
		{
			return path.Substring(0, LastSeparator(path) + 1);
		}

		public static string GetFilenameWithoutExtension(string path)
		{
			string name = GetFilenameWithoutFolder(path);
			int i = name.LastIndexOf('.');
			return i == -1 ? name : name.Substring(0, i);
		}

		/// <summary>
		/// ".rar" for "a.RAR"; "" when there is none.
		/// </summary>
		public static string GetExtension(string path)
		{
			string name = GetFilenameWithoutFolder(path);
			int i = name.LastIndexOf('.');
			return i == -1 ? "" : name.Substring(i).ToLower();
		}

		public static bool IsExtension(string path, string extension)
		{
			return path != null && path.ToLower().EndsWith(extension.ToLower());
		}

		public static bool IsImageFile(string path)
		{
			return Array.IndexOf(ImageExtensions, GetExtension(path)) != -1;
		}

		public static bool IsDangerousType(string extension)
		{
			return extension != null && Array.IndexOf(DangerousExtensions, extension.ToLower()) != -1;
		}

		/// <summary>
		/// RAR volumes: ".rar" and ".r00" to ".r99"; split parts ".000" to ".999".
		/// </summary>
		public static bool IsArchiveFile(string path)
		{
			return IsArchiveExtension(GetExtension(path));
		}

		private static bool IsArchiveExtension(string ext)
		{
			return ext == ".rar" || (ext.Length == 4 && (ext[1] == 'r' || Char.IsDigit(ext[1])) && Char.IsDigit(ext[2]) && Char.IsDigit(ext[3]));
		}

		/// <summary>
		/// An archive extension anywhere in the subject that no letter or digit follows.
		/// </summary>
		public static bool IsArchiveArticle(Article article)
		{
			string subject = article.Subject.ToLower();
			for (int i = subject.IndexOf('.'); i != -1 && i + 4 <= subject.Length; i = subject.IndexOf('.', i + 1))
			{
				if (IsArchiveExtension(subject.Substring(i, 4)) && (i + 4 == subject.Length || !Char.IsLetterOrDigit(subject[i + 4])))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Replaces the characters that can't stand in a file name.
		/// </summary>
		public static string FixDownloadFilename(string name)
		{
			char[] chars = name.Trim().ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] < ' ' || "\\/:*?\"<>|".IndexOf(chars[i]) != -1)
					chars[i] = '_';
			}
			return new string(chars);
		}

		public static string RemoveIncomplete(string path)
		{
			return task.TaskDownloadUtil.RemoveIncompleteExtension(path);
		}

		/// <summary>
		/// The full path of name in folder, as "name (2).ext" and so on when it exists.
		/// </summary>
		public static string MakeUnique(string folder, string name)
		{
			int dot = name.LastIndexOf('.');
			string baseName = dot == -1 ? name : name.Substring(0, dot);
			string ext = dot == -1 ? "" : name.Substring(dot);
			string path = Path.Combine(folder, name);
			for (int n = 2; File.Exists(path) || Directory.Exists(path); n++)
			{
				path = Path.Combine(folder, baseName + " (" + n + ")" + ext);
			}
			return path;
		}
	}
}
