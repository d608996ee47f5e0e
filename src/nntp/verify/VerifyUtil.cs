using System;
using System.IO;
using NntpApp.par;
using NntpApp.util;

namespace NntpApp.nntp.verify
{
	public class VerifyUtil
	{
		private VerifyUtil()
		{
		}

		/// <summary>
		/// PAR1, PAR2 and SFV files, also while they are downloaded.
		/// </summary>
		public static bool IsVerifyFile(string path)
		{
			return Par2Util.IsParFile(FileNameUtil.RemoveIncomplete(path))
				|| FileNameUtil.IsExtension(FileNameUtil.RemoveIncomplete(path), ".sfv");
		}

		public static bool IsVerifyArticle(Article article)
		{
			return IsVerifyFile(NntpUtil.GetFilenameFromSubject(article.Subject));
		}

		public static bool IsParOrPar2Article(Article article)
		{
			return Par2Util.IsParFile(NntpUtil.GetFilenameFromSubject(article.Subject));
		}

		/// <summary>
		/// Identifies the set a verify file belongs to: the recovery set ID of a PAR file, else the
		/// MD5 of the file.
		/// </summary>
		public static string GetFileHash(string path)
		{
			MD5Hash id = Par2Util.GetRecoverySetID(path);
			if (id != null)
				return BitConverter.ToString(id.Data).Replace("-", "").ToLower();
			return MD5Util.GetMD5String(File.ReadAllBytes(path));
		}
	}
}
