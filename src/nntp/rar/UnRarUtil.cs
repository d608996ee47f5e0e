using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using NntpApp.util;

namespace NntpApp.nntp.rar
{
	/// <summary>
	/// Names of RAR volumes, in three schemes: "name.part01.rar", "name.part02.rar", ...;
	/// "name.rar", "name.r00", "name.r01", ...; and "name.001", "name.002", ...
	/// </summary>
	public class UnRarUtil
	{
		private static readonly Regex[] Schemes = {
			new Regex(@"^(.*)\.part(\d+)\.rar$", RegexOptions.IgnoreCase),
			new Regex(@"^(.*)\.(rar|r\d\d)$", RegexOptions.IgnoreCase),
			new Regex(@"^(.*)\.(\d\d\d)$", RegexOptions.IgnoreCase)
		};

		private UnRarUtil()
		{
		}

		/// <summary>
		/// A volume: Part counts from 0 for the first one.
		/// </summary>
		public class RarPart
		{
			public string BaseName;
			public int Part;
			private string folder;
			private int scheme;
			private int digits;

			public RarPart(string folder, int scheme, string baseName, string number)
			{
				this.folder = folder;
				this.scheme = scheme;
				BaseName = baseName;
				digits = number.Length - (scheme == 1 ? 1 : 0);
				if (scheme == 1)
					Part = number.ToLower() == "rar" ? 0 : int.Parse(number.Substring(1)) + 1;
				else
					Part = int.Parse(number) - 1;
			}

			/// <summary>
			/// Is filename a volume of the same set?
			/// </summary>
			public bool FileMatches(string filename)
			{
				RarPart other = GetPartInfo(filename);
				return other != null && other.scheme == scheme && string.Compare(other.BaseName, BaseName, true) == 0;
			}

			public string GetFile(int part)
			{
				string suffix;
				if (scheme == 0)
					suffix = ".part" + (part + 1).ToString().PadLeft(digits, '0') + ".rar";
				else if (scheme == 1)
					suffix = part == 0 ? ".rar" : ".r" + (part - 1).ToString("00");
				else
					suffix = "." + (part + 1).ToString("000");
				return Path.Combine(folder, BaseName + suffix);
			}
		}

		/// <summary>
		/// null when the name is no RAR volume name.
		/// </summary>
		public static RarPart GetPartInfo(string path)
		{
			string name = FileNameUtil.GetFilenameWithoutFolder(path);
			for (int i = 0; i < Schemes.Length; i++)
			{
				Match m = Schemes[i].Match(name);
				if (m.Success)
					return new RarPart(Path.GetDirectoryName(path), i, m.Groups[1].Value, m.Groups[2].Value);
			}
			return null;
		}

		public static string GetBaseName(string path)
		{
			RarPart part = GetPartInfo(path);
			return part == null ? null : part.BaseName;
		}

		public static string RemoveExtension(string filename)
		{
			RarPart part = GetPartInfo(filename);
			return part == null ? filename : part.BaseName;
		}

		public static bool IsRarFile(string path)
		{
			RarPart part = GetPartInfo(path);
			return part != null && (!Schemes[2].IsMatch(FileNameUtil.GetFilenameWithoutFolder(path)) || FileHasRarHeader(path));
		}

		public static bool FileHasRarHeader(string path)
		{
			try
			{
				using (Stream s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					byte[] b = new byte[6];
					return StreamUtil.ReadFully(s, b, 0, 6) == 6 && System.Text.Encoding.ASCII.GetString(b) == "Rar!\x1a\x07";
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// The first volume of the set (whether it exists or not), null for no RAR name.
		/// </summary>
		public static string FindFirstPart(string path)
		{
			List<string> files = GetAllFiles(path);
			if (files.Count > 0 && GetPartInfo(files[0]).Part == 0)
				return files[0];
			RarPart part = GetPartInfo(path);
			return part == null ? null : part.GetFile(0);
		}

		/// <summary>
		/// The volumes of the set that exist, in order.
		/// </summary>
		public static List<string> GetAllFiles(string path)
		{
			RarPart part = GetPartInfo(path);
			List<string> files = new List<string>();
			if (part != null)
			{
				foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(path))))
				{
					if (part.FileMatches(file))
						files.Add(file);
				}
			}
			files.Sort(delegate(string a, string b) { return GetPartInfo(a).Part.CompareTo(GetPartInfo(b).Part); });
			return files;
		}

		/// <summary>
		/// The names of volumes missing below the last one there.
		/// </summary>
		public static List<string> GetMissingParts(string path)
		{
			Set<int> parts = new Set<int>();
			RarPart last = null;
			foreach (string file in GetAllFiles(path))
			{
				last = GetPartInfo(file);
				parts.Add(last.Part);
			}
			List<string> missing = new List<string>();
			for (int i = 0; last != null && i < last.Part; i++)
			{
				if (!parts.Contains(i))
					missing.Add(FileNameUtil.GetFilenameWithoutFolder(last.GetFile(i)));
			}
			return missing;
		}

		/// <summary>
		/// The archive's folder, or a folder named after the set there when it holds several files.
		/// Ends with a separator.
		/// </summary>
		public static string SuggestFolder(string path, int numFiles)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(path));
			if (numFiles > 1)
				folder = Path.Combine(folder, RemoveExtension(FileNameUtil.GetFilenameWithoutFolder(path)));
			return folder + Path.DirectorySeparatorChar;
		}
	}
}
