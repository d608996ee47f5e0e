/*
 * Turns a post subject into a short title. It splits the subject into words and separators, drops
 * repeated words and a fixed list of filler and file-type words, and joins what is left with
 * spaces. A separator before a kept word becomes " - ". If the result is shorter than 10
 * characters, the trimmed subject is returned instead.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace NntpApp.util {
public class SubjectToTitle {
	private static String[] STOPWORDS = new String[] {
		"attn", "req", "request", "re", "repost", "fill", "fills", "full", "yenc", "vol", "par", "pars", "cd", "tia", "file", "files", "post", "please", "pls",
		"requested", "fullpost", "mp", "txt", "pdf", "zip", "rar", "jpg", "jpeg", "gif", "html", "exe", "rp", "np", "part", "track", "complete",
		"rtf", "htm", "nfo", "plz", "all", "ebook", "mbytes", "mbyte", "unabridged", "rip", "kbps", "abridged", "unabr", "thx", "mono", "size", "reg", "divx", "powerposter",
		"abr", "kbs", "khz", "bitrate", "dvdrip", "xvid", "svcd", "bytes", "audiobooks", "irc", "myrip", "unab", "nmr", "lit", "doc", "ver", "kbytes", "nzb", "vbr",
		"stereo", "dvd", "posted", "poster", "day", "of", "k", "h", "per", "m", "u", "x", "p", "v", "seg", "for"
	};

	private SubjectToTitle() {
	}

	public static String Convert(String subject) {
		StringBuilder sb = new StringBuilder();
		bool hyphen = false;
		List<String> words = Tokenize(subject);
		foreach (String word in words) {
			// The flag is cleared only when " - " is emitted, so a separator before the first kept
			// word carries over to the next one.
			if (word == "-") {
				hyphen = true;
			} else if (!IsStopWord(word)) {
				if (sb.Length > 0) {
					if (hyphen) {
						sb.Append(" - ");
						hyphen = false;
					} else {
						sb.Append(" ");
					}
				}
				sb.Append(word);
			}
		}
		// Example: "Re: abc.rar" leaves only "abc", which is under 10 characters, so "Re: abc.rar"
		// is returned.
		if (sb.Length < 10) {
			return subject.Trim();
		}
		return sb.ToString();
	}

	private static bool IsStopWord(String word) {
		word = word.Trim().ToLower();
		foreach (String s in STOPWORDS) {
			if (s == word) {
				return true;
			}
		}
		return false;
	}

	private static List<String> Tokenize(String subject) {
		List<String> w = TokenizeWords(subject);
		List<String> r = new List<String>();
		Map<String, bool> found = new Map<String, bool>();
		String tmp;
		foreach (String x in w) {
			tmp = x.ToLower();
			if (tmp == "-") {
				r.Add(tmp);
			} else if (!found.ContainsKey(tmp) || tmp.Length == 1) {
				r.Add(x);
				found[tmp] = true;
			}
		}
		return r;
	}

	private static bool IsWordChar(char ch) {
		return (ch >= 'a' && ch <= 'z') ||
			(ch >= 'A' && ch <= 'Z') ||
			(ch >= (char) 128 || ch == '\'');
	}

	private static List<String> TokenizeWords(String str) {
		List<String> r = new List<String>();
		for (int i = 0; i < str.Length; i++) {
			char ch = str[i];
			if (IsWordChar(ch)) {
				int start = i;
				int last = i;
				for (++i; i < str.Length; ++i) {
					if (!IsWordChar(str[i])) {
						break;
					}
					last = i;
				}
				// Steps back so the outer loop's increment lands on the first non-word char, which
				// may be a separator.
				--i;
				r.Add(str.Substring(start, last - start + 1));
			} else if (ch == '-' || ch == ',' || ch == ';') {
				r.Add("-");
			}
		}
		return r;
	}
}
}
