/*
 * Measures fuzzy string similarity with 3-grams. A string is reduced to its letters and split into
 * its distinct three-letter substrings plus two-letter start and end markers, kept as a sorted
 * list. Create caches instances by normalized text and clears the whole cache once it holds 5000
 * entries. Equals merges two sorted lists to count shared and unshared grams.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.util {
public class QGram {
	private String text;
	private List<String> list;

	private const int N = 3;
	private static Map<String, QGram> cache = new Map<String, QGram>();

	public static QGram Create(String str) {
		str = NormalizeString(str);
		lock (cache) {
			// The lookup and the insert take the lock separately, so two threads may both build a
			// QGram for the same text, and the later one takes the cache slot.
			QGram q = cache[str];
			if (q != null) {
				return q;
			}
		}
		QGram x = new QGram(str);
		lock (cache) {
			if (cache.Count >= 5000) {
				cache.Clear();
			}
			cache[str] = x;
		}
		return x;
	}

	private QGram(String str) {
		list = Init(str);
		text = str;
	}

	private List<String> Init(String str) {
		Set<String> set = new Set<String>();
		for (int i = 0; i < str.Length - N + 1; i++) {
			set.Add(str.Substring(i, N));
		}
		if (str.Length >= N - 1) {
			// Example: "abcd" gives abc, bcd, %ab and cd%. A two-letter string gets only its two
			// markers, and a one-letter string gets an empty list.
			set.Add("%" + str.Substring(0, 2));
			set.Add(str.Substring(str.Length - N + 1, 2) + "%");
		}
		return set.GetEntriesSortedList();
	}

	private static String NormalizeString(String str) {
		char[] a = new char[str.Length];
		int j = 0;
		foreach (char ch in str) {
			if (Char.IsLetter(ch)) {
				a[j++] = ch;
			}
		}
		return new String(a, 0, j);
	}

	public bool IsIdentical(QGram other) {
		return other == this || other.text == text;
	}

	public int Equals(QGram other, double weightEquals) {
		if (IsIdentical(other)) {
			return 1;
		}

		int and = 0;	// count of equal strings
		int xor = 0;	// count of different strings

		List<String> list1 = this.list;
		List<String> list2 = other.list;
		int i1 = 0;		// index for list1
		int i2 = 0;		// index for list2
		while (true) {
			if (i1 >= list1.Count) {
				xor += list2.Count - i2;
				break;
			}
			if (i2 >= list2.Count) {
				xor += list1.Count - i1;
				break;
			}

			String s1 = list1[i1];
			String s2 = list2[i2];
			// The merge advances past the smaller string, which assumes both lists are sorted in
			// the order String.Compare uses.
			int cmp = String.Compare(s1, s2);
			if (cmp == 0) {
				and++;
				++i1;
				++i2;
			} else if (cmp < 0) {
				xor++;
				++i1;
			} else {
				xor++;
				++i2;
			}
		}
		// Example: 5 shared and 3 unshared grams with weight 2.0 give 7. Identical texts return 1
		// whatever the weight.
		return (int) (and*weightEquals - xor);
	}
}
}
