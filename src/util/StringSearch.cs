/*
 * Parses a boolean query into a tree of nodes and tests strings against it. Parse lowercases and
 * folds accents, splits the query into tokens, and combines them left to right into And, Or and
 * Not nodes over word leaves. Search applies the same normalization to the text and evaluates the
 * tree, where each word matches as a substring.
 */
using System;
using System.Collections.Generic;

namespace NntpApp.util
{
	/// <summary>
	/// Implements a boolean search on strings
	/// For example "vacation and aloha or beach and not party"
	/// </summary>
	public abstract class StringSearch
	{
		private abstract class StringSearchDual : StringSearch
		{
			protected StringSearch a;
			protected StringSearch b;
			public StringSearchDual(StringSearch a, StringSearch b)
			{
				this.a = a;
				this.b = b;
			}
		}
		private class StringSearchAnd : StringSearchDual
		{
			public StringSearchAnd(StringSearch a, StringSearch b)
				: base(a, b)
			{ }
			protected override bool Contains(string str)
			{
				return a.Contains(str) && b.Contains(str);
			}
		}
		private class StringSearchOr : StringSearchDual
		{
			public StringSearchOr(StringSearch a, StringSearch b)
				: base(a, b)
			{ }
			protected override bool Contains(string str)
			{
				return a.Contains(str) || b.Contains(str);
			}
		}
		private class StringSearchWord : StringSearch
		{
			private string word;
			public StringSearchWord(string word)
			{
				this.word = word;
			}
			protected override bool Contains(string str)
			{
				// Plain substring test: "party" also matches "partygoer".
				return (str != null) && str.Contains(word);
			}
		}
		private class StringSearchNot : StringSearch
		{
			private StringSearch other;
			public StringSearchNot(StringSearch other)
			{
				this.other = other;
			}
			protected override bool Contains(string str)
			{
				return !other.Contains(str);
			}
		}
		public StringSearch()
		{ }

		protected abstract bool Contains(string str);

		public bool Search(string searchText)
		{
			// Empty or null text never matches, so nothing is normalized or evaluated.
			if (StringUtil.IsEmpty(searchText))
				return false;
			return Contains(Normalize(searchText));
		}

		/// <summary>
		/// Parse a text search
		/// For example "vacation and aloha or beach and not party"
		/// </summary>
		public static StringSearch Parse(string search)
		{
			// An empty or blank query has no tokens and yields null, not a search object.
			List<string> tokens = Tokenize(Normalize(search));
			return ParseTokens(tokens, true);
		}

		private static string Normalize(string str)
		{
			str = str.ToLower();
			str = NormalizeUmlauts.Normalize(str);
			return str;
		}
		
		/// <summary>
		/// Parse all tokens
		/// </summary>
		private static StringSearch ParseTokens(List<string> tokens, bool main)
		{
			if (tokens.Count == 0)
				return null;
			// Operators have no precedence and bind left to right: "vacation and aloha or beach
			// and not party" becomes And(Or(And(vacation, aloha), beach), Not(party)).
			string lastop = "and";
			bool not = false;
			StringSearch result = null;
			for (int i = 0; i < tokens.Count; i++)
			{
				string token = tokens[i];
				if (token == "and" || token == "+")
				{
					lastop = "and";
				}
				else if (token == "or")
				{
					lastop = "or";
				}
				else if (token == "not" || token == "-")
				{
					not = true;
				}
				else if (token == ")" && !main)
				{
					break;
				}
				else
				{
					StringSearch next = null;
					// bracket
					if (token == "(")
					{
						int end = -1;
						for (int j = i + 1; j < tokens.Count; j++)
						{
							if (tokens[j] == ")")
							{
								end = j;
								break;
							}
						}
						if (end != -1)
						{
							next = ParseTokens(tokens.GetRange(i + 1, end - i - 1), false);
							// An empty pair "()" yields null, so "(" is not skipped and falls
							// through to be searched as a literal word.
							if (next != null)
								i = end;
						}
					}
					if (next == null)
					{
						// word
						next = new StringSearchWord(token);
					}
					if (not)
					{
						next = new StringSearchNot(next);
					}
					if ( result == null )
					{
						result = next;
					}
					else if ( lastop == "and" )
					{
						result = new StringSearchAnd(result, next);
					}
					else if ( lastop == "or")
					{
						result = new StringSearchOr(result, next);
					}
					not = false;
					// Reset after each operand, so two words with no operator between them are
					// joined by "and"; an operator or "not" at the end of the query has no effect.
					lastop = "and";
				}
			}
			return result;
		}
		private static List<string> Tokenize(string str)
		{
			List<string> result = new List<string>();
			for (int i = 0; i < str.Length; i++)
			{
				char ch = str[i];
				// bracket
				if (ch == '(' || ch == ')' || ch == '+' || ch == '-')
				{
					// These four characters are split off only where a new token starts; inside a
					// word they stay, so "a-b" is one word while "-party" gives "-" and "party".
					result.Add(ch.ToString());
				}
				// kein whitespace?
				else if (ch > ' ')
				{
					// delimited
					if (ch == '"' || ch == '\'')
					{
						// Quoted text becomes one token, spaces included; an unclosed quote takes
						// the rest of the string.
						result.Add(TokenDelimited(str, ref i));
					}
					// normales Wort
					else
					{
						result.Add(TokenWord(str, ref i));
					}
				}
			}
			return result;
		}
		private static string TokenDelimited(string str, ref int start)
		{
			char delimiter = str[start];
			for (int i = start + 1; i < str.Length; i++)
			{
				if (str[i] == delimiter)
				{
					string result = str.Substring(start + 1, i - start - 1);
					// Leaving start on the closing quote lets the caller's loop increment step
					// past it.
					start = i;
					return result;
				}
			}
			string result2 = str.Substring(start + 1);
			start = str.Length;
			return result2;
		}
		private static string TokenWord(string str, ref int start)
		{
			for (int i = start; i < str.Length; i++)
			{
				if (isSeperator(str[i]))
				{
					string result = str.Substring(start, i - start);
					// Leaving start just before the separator lets the caller's increment land on
					// it, so a ")" ending a word is still emitted as its own token.
					start = i-1;
					return result;
				}
			}
			string result2 = str.Substring(start);
			start = str.Length;
			return result2;
		}
		private static bool isSeperator(char ch)
		{
			// Only whitespace, control characters and ")" end a word.
			return ch <= ' ' || ch == ')';
		}
	}
}
