/*
 * Decides whether a RAR archive may be treated as complete by checking it against verify files
 * (par2, par, csv, sfv) found in its folder or in the download history. Each verify file that
 * lists the archive is moved next to it, and its archive entries are checked for presence and
 * size. On any failed check, the PAR2 repair opens for the most reliable failing verify file and
 * the result is false. Otherwise the result is true if a verify file gave size information or the
 * archive totals under 10 MB; in any other case the user chooses whether to search for par2 files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using NntpApp.util;
using NntpApp.nntp.server;
using NntpApp.nntp.verify;
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.par;

namespace NntpApp.nntp.rar {
	public class CheckRarComplete {
		private static XResource resources = new XResource("Check Rar Complete");


		private CheckRarComplete() {
		}

		public static bool VerifyPARFilesForRar(string filename) {
			string folder = FileNameUtil.GetFolder(filename);
			List<string> pars = GetParFilesForRar(filename);

			bool hasParComplete = false;
			bool hasParIncomplete = false;

			string parIncompleteName = null;
			int parIncompleteVerifyPriority = 0;

			// An exception for one verify file is logged and the loop continues with the next one.
			foreach (string listedParFile in pars) {
				string parFile = listedParFile;
				try {
					List<VerifyFileInfo> fileInfos = VerifyManager.ListFiles(parFile);
					if (!VerifyFileListContains(fileInfos, filename)) {
						continue;
					}
					parFile = MoveParToFolder(parFile, folder);
					foreach (VerifyFileInfo fileInfo in fileInfos) {
						// Only archive files
						if (!FileNameUtil.IsArchiveFile(fileInfo.Filename)) {
							continue;
						}

						 // Archive file with size check -> completed verify
						if (fileInfo.IsSize) {
							hasParComplete = true;
						}

						// The first failure is always recorded; a later one replaces it only with
						// a strictly lower priority number, so an .sfv failure (4) followed by a
						// .par2 failure (1) ends with the .par2 file. Either way, the break skips
						// the rest of this verify file's entries.
						if (!QuickVerify(fileInfo, folder)) {
							hasParIncomplete = true;
							int priority = GetVerifyPriority(parFile);
							if (priority >= parIncompleteVerifyPriority && parIncompleteName != null) {
								break;
							}
							parIncompleteName = parFile;
							parIncompleteVerifyPriority = priority;
							break;
						}
					}
				}
				catch (Exception exp) {
					AppLog.Log(exp);
				}
			}

			if (hasParIncomplete) {
				Par2RepairManager.Instance.Open(parIncompleteName, null);
				return false;
			}

			if (hasParComplete) {
				return true;
			}

			// 10*1024*1024 is 10,485,760 bytes; if the volumes cannot be read, the total is 0 or
			// partial, and the archive is accepted as complete.
			if (GetRarTotalSize(filename) < 10*1024*1024) {
				return true;
			}

			DialogResult res = MessageBox.Show(ZalraDor.Instance,
				resources.GetString("err_NoPar").Replace("$", "\n"),
				resources.GetString("err_NoPar_title"),
				MessageBoxButtons.YesNo, MessageBoxIcon.Question
			);

			// Yes starts the par2 search and returns false, No accepts the archive, and any other
			// result returns false.
			if (res == DialogResult.Yes) {
				SearchParFilesForRar(filename);
				return false;
			} else if (res == DialogResult.No) {
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Returns the path to use from then on. The file is not moved if it is missing, already in
		/// the same folder (case-insensitive), or already present at the destination. Any exception
		/// returns the original path. The destination is built by plain concatenation, so dstFolder
		/// is expected to end with a path separator.
		/// </summary>
		private static string MoveParToFolder(string parFile, string dstFolder) {
			try {
				if (!File.Exists(parFile)) {
					return parFile;
				}
				string srcFolder = FileNameUtil.GetFolder(parFile);
				if (srcFolder.ToLower() == dstFolder.ToLower()) {
					return parFile;
				}
				string dstFile = dstFolder + FileNameUtil.GetFilenameWithoutFolder(parFile);
				if (File.Exists(dstFile)) {
					return dstFile;
				}

				File.Move(parFile, dstFile);
				return dstFile;
			}
			catch (Exception) {
				return parFile;
			}
		}

		private static void SearchParFilesForRar(string filename) {
			string baseName = UnRarUtil.GetBaseName(filename);
			if (baseName != null) {
				// For a base name such as movie, the query is "movie" ".par2", with both terms
				// quoted.
				string search = "\"" + baseName + "\" \".par2\"";
				string searchLink = "" + ZalraDorLink.NewSearchFileLink(search, "ALL");
				ZalradorLinkUtil.OpenLink(ZalraDor.Instance, searchLink, false);
			}
		}

		/// <summary>
		/// Compares file names only, ignoring folders and case.
		/// </summary>
		private static bool VerifyFileListContains(List<VerifyFileInfo> fileInfos, string filename) {
			filename = FileNameUtil.GetFilenameWithoutFolder(filename).ToLower();
			foreach (VerifyFileInfo fileInfo in fileInfos) {
				if (fileInfo.Filename.ToLower() == filename) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Collects candidates from the archive's folder and from all files in the download
		/// history. An exception keeps whatever was already added, and duplicates are removed
		/// before returning.
		/// </summary>
		private static List<string> GetParFilesForRar(string rarFile) {
			string baseName = UnRarUtil.GetBaseName(rarFile);
			if (baseName == null) {
				return new List<string>();
			}
			baseName = baseName.ToLower();

			List<string> pars = new List<string>();

			try {
				string folder = FileNameUtil.GetFolder(rarFile);
				pars.AddRange(_GetParFilesForRar(baseName, Directory.GetFiles(folder)));
				pars.AddRange(_GetParFilesForRar(baseName, DownloadHistory.Instance.GetAllFiles(true)));
			} catch (Exception) { }

			return ListUtil.RemoveDuplicates(pars);
		}

		private static List<string> _GetParFilesForRar(string baseName, System.Collections.IEnumerable list) {
			baseName = GetStartBaseName(baseName);
			List<string> pars = new List<string>();
			foreach (string file in list) {
				if (!VerifyUtil.IsVerifyFile(file)) {
					continue;
				}
				string filename = FileNameUtil.GetFilenameWithoutFolder(file);
				if (filename.ToLower().StartsWith(baseName)) {
					pars.Add(file);
				}
			}
			return pars;
		}

		/// <summary>
		/// Shortens the name to half its length but no fewer than 4 characters, so that verify
		/// files named slightly differently still match: "holiday.photos" (14) becomes "holiday"
		/// (7), while "ab" stays "ab" because 4 is not less than 2.
		/// </summary>
		private static string GetStartBaseName(string baseName) {
			int length = Math.Max(4, baseName.Length / 2);
			if (length < baseName.Length) {
				baseName = baseName.Substring(0, length);
			}
			return baseName;
		}

		/// <summary>
		/// A missing file fails. The size is compared only when the entry has size information with
		/// a positive size, and any exception also fails.
		/// </summary>
		private static bool QuickVerify(VerifyFileInfo fileInfo, string folder) {
			try {
				string file = Path.Combine(folder, fileInfo.Filename);
				if (!File.Exists(file)) {
					return false;
				}
				if (fileInfo.IsSize && fileInfo.Size > 0) {
					long length = new FileInfo(Path.Combine(folder, fileInfo.Filename)).Length;
					if (fileInfo.Size != length) {
						return false;
					}
				}
				return true;
			}
			catch (Exception exp) {
				AppLog.Log(exp);
				return false;
			}
		}

		/// <summary>
		/// Sums all volumes of the archive; if one volume fails, the sum up to that point is
		/// returned.
		/// </summary>
		private static long GetRarTotalSize(string filename) {
			long size = 0;
			try {
				foreach (string volume in UnRarUtil.GetAllFiles(filename)) {
					size += new FileInfo(volume).Length;
				}
			}
			catch (Exception exp) {
				AppLog.Log(exp);
			}
			return size;
		}

		/// <summary>
		/// Get Verify Priority as integer.
		/// The lower the number, the more reliable is the verify
		/// </summary><returns>
		/// 1 := *.par2
		/// 2 := *.par
		/// 3 := *.csv
		/// 4 := *.sfv
		/// 5 := Other
		/// </returns>
		private static int GetVerifyPriority(string filename) {
			filename = filename.ToLower();
			// This is a suffix test on the whole lowercased path with no dot, so a name such as
			// "notepar" also gets priority 2.
			if (filename.EndsWith("par2")) {
				return 1;
			} else if (filename.EndsWith("par")) {
				return 2;
			} else if (filename.EndsWith("csv")) {
				return 3;
			} else if (filename.EndsWith("sfv")) {
				return 4;
			} else {
				return 5;
			}
		}
	}
}
