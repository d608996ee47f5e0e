using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.par
{
	public class FindMoreFilesUtil
	{
		private FindMoreFilesUtil()
		{
		}

		/// <summary>
		/// The words (runs of letters and digits, lower case) of at least minLength chars that all
		/// names hold, in the order of the first name.
		/// </summary>
		public static List<string> FindKeywords(string[] names, int minLength)
		{
			List<string> result = new List<string>();
			if (names.Length == 0)
				return result;
			List<Set<string>> words = new List<Set<string>>();
			foreach (string name in names)
				words.Add(new Set<string>(Split(name)));
			foreach (string word in Split(names[0]))
			{
				if (word.Length < minLength || result.Contains(word))
					continue;
				if (words.TrueForAll(delegate(Set<string> set) { return set.Contains(word); }))
					result.Add(word);
			}
			return result;
		}

		private static List<string> Split(string name)
		{
			List<string> words = new List<string>();
			int start = -1;
			for (int i = 0; i <= name.Length; i++)
			{
				bool letter = i < name.Length && char.IsLetterOrDigit(name[i]);
				if (letter && start == -1)
					start = i;
				if (!letter && start != -1)
				{
					words.Add(name.Substring(start, i - start).ToLower());
					start = -1;
				}
			}
			return words;
		}
	}
}
