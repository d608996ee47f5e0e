using System;
using System.Text;

namespace NntpApp.util
{
	/// <summary>
	/// Makes names that come from outside safe to use as a file name in a known folder.
	/// </summary>
	public static class SecurityUtil
	{
		/// <summary>
		/// Replaces folder separators and the characters a file name can't hold with '_' and drops
		/// leading dots, so the name can't leave its folder. Without allowDots every '.' becomes a
		/// space (for folder names).
		/// </summary>
		public static string CheckFilename(string name, bool allowDots)
		{
			StringBuilder sb = new StringBuilder(FileNameUtil.FixDownloadFilename(name));
			if (!allowDots)
				sb.Replace('.', ' ');
			string result = sb.ToString().Trim().TrimStart('.');
			return result.Length == 0 ? "_" : result;
		}
	}
}
