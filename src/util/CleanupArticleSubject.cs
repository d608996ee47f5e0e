using System;
using System.Text.RegularExpressions;

namespace NntpApp.util {
/// <summary>
/// Drops the part counter, e.g. "(01/23)", from a post subject, leaving the subject of the whole file.
/// </summary>
public class CleanupArticleSubject {
	private static readonly Regex PartCounter = new Regex(@"\s*[\(\[]\d+/\d+[\)\]]\s*$");

	private CleanupArticleSubject() {
	}

	public static String Filter(String subject) {
		if (subject == null) {
			return null;
		}
		return PartCounter.Replace(subject.Trim(), "").Trim();
	}
}
}
