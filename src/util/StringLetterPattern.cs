/*
 * Reduces a string to its letters, lowercased, and drops digits, spaces and punctuation. For
 * example, "The-Movie 2" becomes "themovie". MatchesPattern reduces only the first argument, so
 * the pattern must already be in reduced form, such as output from GetPattern. Null input gives
 * null from GetPattern and false from MatchesPattern.
 */
using System;
using System.Text;

namespace NntpApp.util
{
	public class StringLetterPattern
	{
		public static string GetPattern(string str)
		{
			if (str == null)
			{
				return str;
			}
			StringBuilder stringBuilder = new StringBuilder();
			char[] array = str.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				char c = array[i];
				char c2 = StringLetterPattern.Normalize(c);
				if (c2 != '\0')
				{
					stringBuilder.Append(c2);
				}
			}
			return stringBuilder.ToString();
		}
		public static bool MatchesPattern(string str, string pattern)
		{
			if (str != null && pattern != null)
			{
				return StringLetterPattern.GetPattern(str) == pattern;
			}
			return false;
		}
		/// <summary>
		/// NUL signals a character to drop. Lowercasing uses the current culture.
		/// </summary>
		private static char Normalize(char ch)
		{
			if (!char.IsLetter(ch))
			{
				return '\0';
			}
			return char.ToLower(ch);
		}
	}
}
