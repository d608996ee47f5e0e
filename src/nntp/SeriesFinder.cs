using System.Collections.Generic;
using System.Text.RegularExpressions;
using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// Finds the articles of the series an article belongs to: subjects that differ only in
	/// their numbers, with one counter running through them ("pic 03 of 20"). FoundArticles are
	/// ordered by that counter; MissingInfo names the subjects of the numbers that are missing
	/// up to the highest one found or the total after a '/' or "of".
	/// </summary>
	public class SeriesFinder
	{
		private static readonly Regex Digits = new Regex(@"\d+");

		public List<Article> FoundArticles = new List<Article>();
		public List<string> MissingInfo = new List<string>();

		/// <param name="checkOnly">only tell whether there is a series; the lists stay empty</param>
		public bool Find(List<Article> articles, Article article, bool checkOnly)
		{
			string subject = article.Subject;
			MatchCollection key = Digits.Matches(subject);
			List<Article> candidates = new List<Article>();
			foreach (Article a in articles)
			{
				if (a.Subject != null && StringUtil.EqualsIgnoringDigits(a.Subject, subject) && Digits.Matches(a.Subject).Count == key.Count)
					candidates.Add(a);
			}
			// the counter is the first number that differs between the subjects
			int idx = -1;
			for (int i = 0; i < key.Count && idx == -1; i++)
			{
				foreach (Article a in candidates)
				{
					if (Number(Digits.Matches(a.Subject)[i]) != Number(key[i]))
						idx = i;
				}
			}
			if (idx == -1)
				return false;
			if (checkOnly)
				return true;

			SortedDictionary<long, Article> byNumber = new SortedDictionary<long, Article>();
			long total = 0;
			foreach (Article a in candidates)
			{
				MatchCollection m = Digits.Matches(a.Subject);
				long n = Number(m[idx]);
				if (!byNumber.ContainsKey(n))
					byNumber[n] = a;
				if (idx + 1 < m.Count && Regex.IsMatch(a.Subject.Substring(m[idx].Index + m[idx].Length, m[idx + 1].Index - m[idx].Index - m[idx].Length), @"^\s*(/|of)\s*$"))
					total = System.Math.Max(total, Number(m[idx + 1]));
			}
			FoundArticles.AddRange(byNumber.Values);
			long last = total;
			foreach (long n in byNumber.Keys)
				last = System.Math.Max(last, n);
			Match counter = key[idx];
			for (long n = 1; n <= last && MissingInfo.Count < 1000; n++)
			{
				if (!byNumber.ContainsKey(n))
					MissingInfo.Add(subject.Substring(0, counter.Index) + n.ToString().PadLeft(counter.Length, '0') + subject.Substring(counter.Index + counter.Length));
			}
			return true;
		}

		private static long Number(Match m)
		{
			long n;
			return long.TryParse(m.Value, out n) ? n : -1;
		}
	}
}
