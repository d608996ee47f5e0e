/*
 * Converts between the app's Article objects and NZB file entries. Convert builds one NZB file
 * entry from a multipart article. ImportNewzbinFiles rebuilds multipart articles from parsed NZB
 * entries and opens them as one file group, titled from the NZB file name when that gives a usable
 * title.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.server;

namespace NntpApp.nntp.newzbin {
	public static class NewzbinUtil {
		private static XResource resources = new XResource("NZB File");

		public static NewzbinFile.NFile Convert(Article article, string newsgroup) {
			NewzbinFile.NFile file = new NewzbinFile.NFile();
			file.Date = article.Date;
			file.Groups = new List<string>();
			file.Groups.Add(newsgroup);
			file.Poster = article.Author;
			file.Size = article.Size;
			file.Subject = article.Subject;

			// The subject should contain pre/postfix: (01/23)
			string totalParts = article.CountParts().ToString();
			string curPart = "1";
			while(curPart.Length < totalParts.Length) {
				curPart = "0" + curPart;
			}
			file.Subject = file.Subject + " (" + curPart + "/" + totalParts + ")";

			file.Segments = new List<NewzbinFile.Segment>();
			// Parts that are missing are skipped, while Number keeps the part index, so gaps stay
			// visible in the segment numbers.
			for(int i = 1; i <= article.CountParts(); i++) {
				Article part = article.GetPart(i);
				if(part != null) {
					NewzbinFile.Segment seg = new NewzbinFile.Segment();
					seg.Bytes = part.Size;
					seg.MessageID = part.MessageID;
					seg.Number = i;
					file.Segments.Add(seg);
				}
			}
			return file;
		}

		private delegate void ShowArticlesDlg(string groupName, Filegroup thread, string title);
		public static void ImportNewzbinFiles(List<NewzbinFile.NFile> nzbFiles, string filename) {
			// Find newsgroup name
			string newsgroup = null;
			List<Article> articles = new List<Article>();
			// The newsgroup for the whole group comes from the first file that lists any group.
			foreach(NewzbinFile.NFile file in nzbFiles) {
				if(file.Groups.Count > 0 && newsgroup == null) {
					newsgroup = file.Groups[0];
				}
				ArticleMultipart aMulti = new ArticleMultipart();
				// The size starts at 0; ArticleMultipart.Add adds up the part sizes.
				aMulti.Size = 0;
				aMulti.Subject = CleanupArticleSubject.Filter(file.Subject);
				aMulti.TotalParts = file.Segments.Count;
				aMulti.Author = file.Poster;
				aMulti.Date = file.Date;
				aMulti.Newsgroup = (file.Groups.Count >= 1 ? file.Groups[0] : null);

				foreach(NewzbinFile.Segment seg in file.Segments) {
					Article a = new Article();
					a.Size = seg.Bytes;
					a.Author = aMulti.Author;
					a.Date = file.Date;
					a.Subject = file.Subject + " " + seg.Number;
					// Wraps the segment ID in angle brackets for the article's message ID.
					a.MessageID = "<" + seg.MessageID + ">";
					aMulti.Add(a, seg.Number);
				}
				articles.Add(aMulti);
			}
			// Find the filegroup (included multipart files)
			if(articles.Count > 0) {
				// The first article gives the group its message ID, author and default title.
				Article first = articles[0];
				Filegroup group = new Filegroup();
				group.MessageID = first.MessageID;
				group.Title = first.Subject;
				// The filename parameter is reused for the derived title, which replaces the
				// subject only when it is not null.
				filename = GetTitleFromFilename(FileNameUtil.GetFilenameWithoutExtension(filename));
				if(filename != null) {
					group.Title = filename;
				}
				group.User = first.Author;
				group.CountFiles = articles.Count;
				group.Size = GetSizeOfArticles(articles);
				group.Articles = articles;
				group.Newsgroup = newsgroup;
				AppCommands.Instance.ShowFilegroupFiles(newsgroup, group, group.Title, FilegroupView.Files);
			}
		}
		private static long GetSizeOfArticles(List<Article> articles) {
			long size = 0;
			if(articles != null) {
				foreach(Article a in articles) {
					size += a.Size;
				}
			}
			return size;
		}
		/// <summary>
		/// Converts for example msgid_10_ThisIsMy_File into: ThisIsMy File.
		/// </summary>
		private static string GetTitleFromFilename(string filename) {
			// Extract everything from: msgid_<msgid>_<filename>.nzb
			int pos = FindNewzbinTitleStart(filename);
			if(pos != -1) {
				filename = filename.Substring(pos);
			}
			// For example "msgid_10_ThisIsMy_File" is cut at index 9 and becomes "ThisIsMy File".
			// Results equal to "file" before trimming, empty or up to 3 characters long, or "open"
			// after trimming, give null.
			filename = filename.Replace("_", " ");
			filename = filename.Replace("%20", " ");
			if(filename == "file") {
				filename = null;
			}
			if(StringUtil.IsEmpty(filename) || filename.Length <= 3) {
				filename = null;
			}
			if(filename != null) {
				filename = filename.Trim();
			}
			if(filename == "open") {
				filename = null;
			}
			return filename;
		}

		/// <summary>
		/// Returns the index just after the underscore that closes a run of digits following
		/// "msgid_", so "msgid_10_X" gives 9. It returns -1 when no digit follows the prefix, a
		/// non-digit appears first, or the underscore is the last character.
		/// </summary>
		private static int FindNewzbinTitleStart(string filename) {
			if(!filename.StartsWith("msgid_")) {
				return -1;
			}
			int startMsgid = 6;
			for(int i = startMsgid; i < filename.Length - 1; i++) {
				char c = filename[i];
				if(c == '_' && i > startMsgid) {
					return i + 1;	// pos
				}
				else {
					if(!Char.IsDigit(c)) {
						break;
					}
				}
			}
			return -1;
		}
	}
}
