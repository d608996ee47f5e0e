using System;
using System.IO;
using NntpApp.util;

namespace NntpApp.par
{
	public class Par2Util
	{

		private Par2Util()
		{
		}
		/// <summary>
		/// Does path point to a PAR2 file?
		/// </summary>
		public static bool IsPar2File(string path)
		{
			if (path == null)
				return false;
			// The incomplete-download marker is removed before the extension test, so a partial
			// PAR2 is still recognised.
			path = FileNameUtil.RemoveIncomplete(path.ToLower());
			return path.ToLower().EndsWith(".par2");
		}
		/// <summary>
		/// Does path point to a PAR1 file?
		/// </summary>
		public static bool IsPar1File(string path)
		{
			// Detects PAR1 names by their 4-character tail: ".par", or ".pNN"/".qNN" with two
			// digits; e.g. "a.p07" or "a.q12".
			if (path == null || path.Length < 4)
				return false;
			if (path[path.Length - 4] != '.' )
				return false;
			char d0 = path[path.Length - 3];
			char d1 = path[path.Length - 2];
			char d2 = path[path.Length - 1];
			// .par
			if ((d0 == 'p' || d0 == 'P') && 
				(d1 == 'a' || d1 == 'A') && 
				(d2 == 'r' || d2 == 'R'))
				return true;
			// .p01
			return (d0 == 'p' || d0 == 'P' || d0 == 'q' || d0 == 'Q') && 
				(char.IsDigit(d1) && char.IsDigit(d2));
		}
		/// <summary>
		/// Does path point to a PAR file?
		/// </summary>
		public static bool IsParFile(string path)
		{
			return IsPar2File(path) || IsPar1File(path);
		}
		/// <summary>
		/// Extracts the base filename, removing ".par2" and ".vol..." extensions
		/// </summary>
		public static string GetPar2Basename(string filename)
		{
			filename = FileNameUtil.RemoveIncomplete(filename);
			// For example "set.vol03+04.par2" becomes "set.vol03+04", then "set".
			if (filename.ToLower().EndsWith(".par2"))
				filename = filename.Substring(0, filename.Length - ".par2".Length);
			int i = filename.LastIndexOf('.');
			if (i != -1)
			{
				string volNNN = filename.Substring(i + 1);
				if (IsVolNN(volNNN))
					filename = filename.Substring(0, i);
			}
			return FixBasename(filename);
		}
		/// <summary>
		/// Extracts the base filename, removing ".p01"/".par"/... extensions
		/// </summary>
		public static string GetPar1Basename(string filename)
		{
			filename = FileNameUtil.RemoveIncomplete(filename);
			// Removes the fixed 4-character extension; only valid for names that pass IsPar1File.
			return FixBasename(filename.Substring(0, filename.Length - 4));
		}
		private static string FixBasename(string str)
		{
			str = str.Trim();
			str = RemoveNum(str);
			str = NntpApp.task.TaskDownloadUtil.RemoveIncompleteExtension(str);
			return str;
		}
		/// <summary>
		/// "hello (12)" -> "hello"
		/// </summary>
		private static string RemoveNum(string str)
		{
			// Only strips an all-digit suffix such as "(12)"; "hello (ab)" and "hello (1a)" are
			// kept. An empty "()" is also stripped.
			if (!str.EndsWith(")"))
				return str;
			int i = str.LastIndexOf('(');
			if (i == -1)
				return str;
			for (int j = i + 1; j < str.Length - 1; j++)
			{
				if (!char.IsDigit(str, j))
					return str;
			}
			return str.Substring(0, i).Trim();
		}
		/// <summary>
		/// Extracts the base filename, removing ".cfv"/".sfv"/".par2"/".vol..." extensions
		/// </summary>
		public static string GetBasename(string filename)
		{
			if (IsPar2File(filename))
				return GetPar2Basename(filename);
			if (IsPar1File(filename))
				return GetPar1Basename(filename);
			return FixBasename(FileNameUtil.GetFilenameWithoutExtension(filename));
		}

		private static bool IsVolNN(string str)
		{
			if (!str.ToLower().StartsWith("vol"))
				return false;
			str = str.Substring("vol".Length);
			foreach (char ch in str)
			{
				// Allows tails such as "vol000+01", "vol3-5" or "vol_1".
				if ("_-+0123456789 ".IndexOf(ch) == -1)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Read the recovery set ID of a PAR file
		/// </summary>
		public static MD5Hash GetRecoverySetID(string parFile)
		{
			// Any read error, or a file that is not a PAR file, yields null rather than an
			// exception.
			try
			{
				if (IsPar2File(parFile))
				{
					return Par2Reader.GetRecoverySetID(parFile);
				}
				else if (Par2Util.IsPar1File(parFile))
				{
					Par1File par1File = Par1Reader.ReadFile(parFile, null);
					if (par1File != null)
						return par1File.RecoverySetID;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
		/// <summary>
		/// Rename a file and don't overwrite another file
		/// 
		/// Does not rename if srcFile == dstFile
		/// If the dstFile already exists and differs from srcFile the old file is moved to dstFile.1
		/// </summary>
		public static void RenameFile(string srcFile, string dstFile)
		{
			if (srcFile == dstFile)
				return;
			try
			{
				// rename file2 to file2.1 if it exists
				if (string.Compare(srcFile, dstFile, true) != 0 &&
					FileUtil.ExistsFile(dstFile))
				{
					// Tries dstFile.1 up to dstFile.999; if all are taken, the move below fails.
					for (int i = 1; i < 1000; i++)
					{
						string newDstFile = dstFile + '.' + i;
						if (!FileUtil.ExistsFile(newDstFile))
						{
							RenameFile(dstFile, newDstFile);
							break;
						}
					}
				}
				long sizeSrc = new FileInfo(srcFile).Length;
				File.Move(srcFile, dstFile);
				// Checks that the move really happened and the size is unchanged.
				if (!File.Exists(dstFile) || new FileInfo(dstFile).Length != sizeSrc)
					throw new Errors.RenameFileException(srcFile);
			}
			catch (Errors.RenameFileException e)
			{
				// Rethrown as is so that it is not wrapped again below.
				throw e;
			}
			catch (Exception e)
			{
				throw new Errors.RenameFileException(srcFile, e);
			}
		}
	}
}
