/*
 * Works on split files named base.001 to base.999. It scans the file's folder for names with the
 * same base, compared case-insensitively, and collects their part numbers. It then lists either
 * the gaps or the present parts from 1 up to the highest part found. The missing list holds bare
 * file names, while the present list keeps the folder of the given path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.rar
{
	/**
	 * Joins files like "Loser.S01E15.PROPER.HDTV.XviD-FiNaLe.001"
	 */
	public class JoinFileUtil
	{
		private JoinFileUtil()
		{
		}

		/**
		 * Checks of a file is a split file (filename ends with ".999")
		 */
		public static bool IsSplitFile(string path)
		{
			string ext = FileNameUtil.GetExtension(path);
			if (ext == null || ext.Length != 4)
			{
				return false;
			}
			// The extension must be exactly four characters and compare between ".001" and ".999".
			// For example, ".015" passes and ".1000" fails on length.
			return ext.CompareTo(".001") >= 0 && ext.CompareTo(".999") <= 0;
		}

		/**
		 * @returns missing file names if the total range of existing ones
		 */
		public static List<string> GetMissingFileNames(string path)
		{
			// The base name here excludes the folder, so the missing names come back without a
			// path. For parts {1,2,4} of x.001 the result is ["x.003"]. Parts above the highest
			// found are never reported.
			Set<int> parts = GetParts(path);
			int maxPart = GetMaxPart(parts);
			if (maxPart == -1)
			{
				return new List<string>();
			}

			string basename = GetBaseName(path, false);
			List<string> res = new List<string>();
			for (int i = 1; i <= maxPart; i++)
			{
				if (!parts.Contains(i))
				{
					res.Add(CreateFilename(basename, i));
				}
			}
			return res;
		}

		/**
		 * Gets all available parts
		 */
		public static List<string> GetAllFiles(string path)
		{
			// The base name keeps the folder here, so the results are full paths. For parts
			// {1,2,4} the result is x.001, x.002 and x.004, in ascending order.
			string basename = GetBaseName(path, true);
			Set<int> parts = GetParts(path);
			int maxPart = GetMaxPart(parts);
			if (maxPart == -1)
			{
				return new List<string>();
			}

			List<string> res = new List<string>();
			for (int i = 1; i <= maxPart; i++)
			{
				if (parts.Contains(i))
				{
					res.Add(CreateFilename(basename, i));
				}
			}
			return res;
		}

		private static int GetMaxPart(Set<int> parts)
		{
			// Starts at -1, so an empty set yields -1, and both callers then return an empty list.
			int max = -1;
			foreach (int part in parts)
			{
				max = Math.Max(max, part);
			}
			return max;
		}

		private static Set<int> GetParts(string path)
		{
			Set<int> res = new Set<int>();
			string myBasename = GetBaseName(path, false);
			try
			{
				// Any error listing the folder is swallowed and leaves the set empty or partial.
				foreach (string file in Directory.GetFiles(FileNameUtil.GetFolder(path)))
				{
					string filename = FileNameUtil.GetFilenameWithoutFolder(file);
					if (string.Compare(GetBaseName(filename, false), myBasename, true) == 0)
					{
						int no = GetPartNumber(filename);
						if (no != -1)
						{
							res.Add(no);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return res;
		}

		/**
		 * @return file name without the part number (.001 extension)
		 */
		public static string GetBaseName(string path, bool withFolder)
		{
			if (!withFolder)
			{
				path = FileNameUtil.GetFilenameWithoutFolder(path);
			}
			// Cuts at the last dot only, so "a.b.001" gives "a.b". A name with no dot is returned
			// whole.
			int pos = path.LastIndexOf('.');
			if (pos == -1)
			{
				return path;
			}
			return path.Substring(0, pos);
		}

		/**
		 * @return -1 if the file name is invalid
		 */
		public static int GetPartNumber(string path)
		{
			int pos = path.LastIndexOf('.');
			if (pos == -1)
			{
				return -1;
			}
			// Only 1 to 999 are valid. "x.000", "x.1000" and non-numeric endings all give -1, with
			// -1 as the fallback when parsing fails.
			int res = StringUtil.ToInt(path.Substring(pos + 1), -1);
			if (res <= 0 || res >= 1000)
			{
				return -1;
			}
			return res;
		}

		/// <summary>
		/// Zero-pads to three digits, for example 7 → "007", 42 → "042", 123 → "123".
		/// </summary>
		public static string CreateFilename(string basename, int part)
		{
			string no;
			if (part < 10)
			{
				no = "00" + part;
			}
			else if (part < 100)
			{
				no = "0" + part;
			}
			else
			{
				no = "" + part;
			}
			return basename + "." + no;
		}
	} // class
} // ns
