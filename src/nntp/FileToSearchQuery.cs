/*
 * Builds a search string for a local file path. For archive files the part info is read first, and
 * its base name is returned in double quotes as an exact phrase. If the file is not an archive,
 * the lookup throws, or it finds no part, the file name is reduced to lowercase keywords instead.
 * Returns null when neither route yields any text.
 */
namespace NntpApp.nntp
{
	using System;
	using System.Text;

	using NntpApp.nntp.rar;
	using NntpApp.util;

	public class FileToSearchQuery
	{
		private FileToSearchQuery()
		{
		}

		public static string GetSearchQueryForFile(string path)
		{
			if (path == null)
				return null;

			string str = null;
			if (FileNameUtil.IsArchiveFile(path))
			{
				// Any exception from reading the part info is swallowed, so the keyword fallback
				// below still runs.
				try 
				{
					UnRarUtil.RarPart part = UnRarUtil.GetPartInfo(path);
					if (part != null)
						str = "\"" + part.BaseName + "\"";
				}
				catch {}
			}

			if (str == null)
			{
				str = ExtractKeywords(path);
			}

			return str;
		}

        private static string ExtractKeywords(string file)
        {
            if (StringUtil.IsEmpty(file))
                return null;

            file = FileNameUtil.GetFilenameWithoutFolder(file).ToLower();
            // Splitting on punctuation, brackets and every digit, then dropping one-letter pieces
            // and the listed tokens, turns "My_Show.S01E02.part3.rar" into "my show": the pieces
            // "s", "e", "part", "rar" and the empty strings are all discarded.
            string[] parts = file.Split(" .[]-_\"'()0123456789".ToCharArray());

            StringBuilder keywords = new StringBuilder();
            foreach (string str in parts)
            {
                string trimmed = str.Trim();
                if (trimmed.Length <= 1 || trimmed == "mp" || trimmed == "rar" || trimmed == "par" || trimmed == "part")
                    continue;

                if (keywords.Length > 0)
                    keywords.Append(" ");
                keywords.Append(trimmed);
            }

            if (keywords.Length == 0)
                return null;

            return StringUtil.CondenseSpaces(keywords.ToString());
        }
    }
}
