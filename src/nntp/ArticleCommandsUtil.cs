using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// Search queries built from articles.
	/// </summary>
	public static class ArticleCommandsUtil
	{
		/// <summary>
		/// The query that finds the PAR files of an article's set: the quoted base name of an
		/// archive part, else the keywords of its file name. Without an article the first archive
		/// article of the list is used; null when no query can be made.
		/// </summary>
		public static string GetFindParFilesQuery(Article article, List<Article> articles)
		{
			if (article == null && articles != null)
			{
				article = articles.Find(delegate(Article a) { return FileNameUtil.IsArchiveArticle(a); });
			}
			if (article == null)
			{
				return null;
			}
			return FileToSearchQuery.GetSearchQueryForFile(NntpUtil.GetFilenameFromSubject(article.Subject));
		}
	}
}
