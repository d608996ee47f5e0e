using System;
using System.Text.RegularExpressions;

namespace NntpApp.util {
/// <summary>
/// Turns a post subject into search words: the file name if the subject quotes one, without
/// its extensions, counters and punctuation.
/// </summary>
public class SubjectToKeywords {
	private SubjectToKeywords() {
	}

	public static String Convert(String subject) {
		String text = CleanupArticleSubject.Filter(subject ?? "");
		Match quoted = Regex.Match(text, "\"([^\"]+)\"");
		if (quoted.Success) {
			text = quoted.Groups[1].Value;
		}
		text = Regex.Replace(text, @"(\.(part\d+|vol\d+\+\d+|[a-z0-9]{1,4}))+$", "", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"[\(\[]\d+/\d+[\)\]]|\byenc\b", " ", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"[^\w]+|_+", " ");
		return StringUtil.CondenseSpaces(text).Trim();
	}
}
}
