/*
 * Static string helpers: blank tests, lenient number parsing, truncation, line splitting,
 * whitespace condensing, replacement, and comparisons that treat digit runs as numbers. The series
 * section sorts with CompareDigits, then regroups entries whose non-digit characters hash alike.
 * As a result, names that differ only in their numbers end up next to each other, in numeric
 * order.
 */
namespace NntpApp.util
{
	using System;
	using System.Collections.Generic;
	using System.Text;

	public class StringUtil
	{
#region Misc

		private StringUtil()
		{
		}


		/// <summary>
		/// Blank means null, empty, or made only of characters up to and including the space, which
		/// covers tabs, CR and LF. The first-character test returns early for typical text.
		/// </summary>
		public static bool IsEmpty(string str) 
		{
			if (str == null || str.Length == 0)
				return true;

			if (str[0] > ' ')
				return false;

			foreach (char ch in str)
			{
				if (ch > ' ')
					return false;
			}
			return true;
		}


		public static bool IsNotEmpty(string str)
		{
			return !StringUtil.IsEmpty(str);
		}

		public static bool GetInt(string str, out int result)
		{
			if (!IsNumber(str))
			{
				result = 0;
				return false;
			}
			try 
			{
				result = Convert.ToInt32(str);
				return true;
			}
			catch (Exception)
			{
				result = 0;
				return false;
			}
		}


		public static bool GetLong(string str, out long result)
		{
			if (!IsNumber(str))
			{
				result = 0;
				return false;
			}
			try 
			{
				result = Convert.ToInt64(str);
				return true;
			}
			catch (Exception)
			{
				result = 0;
				return false;
			}
		}

		public static long ToLong(string str, long defaultValue)
		{
			if (!IsNumber(str))
				return defaultValue;

			try 
			{
				return Convert.ToInt64(str);
			}
			catch (Exception)
			{
				return defaultValue;
			}		
		}

		/// <summary>
		/// Accepts only digits, '+' and '-', in any position and count, without checking format.
		/// Input such as "1-2" or "+", and overflow, fail later in Convert, and the callers then
		/// return 0 or the default.
		/// </summary>
		static bool IsNumber(string str)
		{
			if (str == null || str.Length == 0)
				return false;
			foreach (char ch in str)
			{
				if (ch < '0' || ch > '9')
				{
					if (ch != '-' && ch != '+')
						return false;
				}
			}
			return true;
		}

		public static int ToInt(string str, int defaultValue)
		{
			if (!IsNumber(str))
				return defaultValue;

			try 
			{
				return Convert.ToInt32(str);
			}
			catch (Exception)
			{
				return defaultValue;
			}		
		}		

		public static string ToTitleCase(string str)
		{
			StringBuilder strB = new StringBuilder();
			bool nextUpper = true;
			foreach (char ch in str)
			{
				if (nextUpper)
					strB.Append(Char.ToUpper(ch));
				else
					strB.Append(ch);
				// A character is uppercased when the one before it is not a letter. For example,
				// "o'neil-smith 2nd" becomes "O'Neil-Smith 2Nd".
				nextUpper = !Char.IsLetter(ch);
			}
			return strB.ToString();
		}
				
		/// <summary>
		/// Adds the separator before every element after the first, even empty ones. Join instead
		/// skips it while its output is still empty, so for {"", "a"} with "," Merge gives ",a" and
		/// Join gives "a".
		/// </summary>
		public static string Merge(string[] list, string seperator)
		{
			StringBuilder sb = new StringBuilder();
			for (int i=0; i<list.Length; i++)
			{
				string str = list[i];
				if (seperator != null && i > 0)
					sb.Append(seperator);
				sb.Append(str);
			}
			return sb.ToString();
		}		

		public static string Left(string str, int maxLen)
		{
			if (str == null || str.Length <= maxLen)
				return str;

			// Reached only when str is longer than maxLen, so a non-positive maxLen returns an
			// empty string instead of reaching Substring.
			if (maxLen <= 0)
				return "";

			return str.Substring(0, maxLen);
		}

		public static string Left(string str, int maxLen, string apppendIfShortened)
		{
			if (str == null || str.Length <= maxLen)
				return str;

			if (maxLen <= 0)
				return "";

			// The suffix is added only when the string is cut, so the result can be longer than
			// maxLen.
			return str.Substring(0, maxLen) + apppendIfShortened;
		}

		public static string Right(string str, int maxLen)
		{
			if (str == null || str.Length <= maxLen)
				return str;

			if (maxLen <= 0)
				return "";

			return str.Substring(str.Length - maxLen, maxLen);
		}

		public static string[] SplitLines(string str)
		{
			List<string> list = new List<string>();
			int start = 0;
			int end = str.Length;
			for (int i=0; i<end; i++)
			{
				char ch = str[i];
				// CR, LF and CRLF each end a line, with CRLF counted once. A final terminator adds
				// no empty line, but blank lines in between are kept: "a\r\nb\n" gives {a, b} and
				// "a\n\nb" gives {a, "", b}.
				if (ch == '\r' || ch == '\n')
				{
					list.Add(str.Substring(start, i - start));
					if (ch == '\r' && i < end-1 && str[i+1] == '\n')
						i++;
					start = i + 1;
				}
			}
			if (start < str.Length)
				list.Add(str.Substring(start));

			return list.ToArray();
		}

		public static string CondenseSpaces(string str)
		{
			// The output is never longer than the input, so a buffer of str.Length is enough.
			char[] chars = new char[str.Length];
			int pos = 0;
			bool hasChar = false;
			foreach (char ch in str)
			{
				// Every run of characters up to the space becomes one space. Leading runs are
				// dropped because hasChar starts false, and a trailing run is kept. For example, "
				// a \t b  " gives "a b ".
				if (ch <= ' ')
				{
					if (hasChar)
					{
						chars[pos++] = ' ';
						hasChar = false;
					}
				}
				else
				{
					chars[pos++] = ch;
					hasChar = true;
				}
			}
			return new string(chars, 0, pos);
		}      
		
		public static string ReplaceAll(string str, string oldStr, string newStr)
		{
			// An empty replacement is treated as null, so matches are simply removed.
			if (newStr != null && newStr.Length == 0)
				newStr = null;
			StringBuilder sb = new StringBuilder();
			int pos = 0;
			while (true)
			{
				int i = str.IndexOf(oldStr, pos);
				if (i == -1)
					break;
				sb.Append(str.Substring(pos, i-pos));
				if (newStr != null)
					sb.Append(newStr);
				pos = i + oldStr.Length;
			}
			if (pos < str.Length)
				sb.Append(str.Substring(pos, str.Length-pos));
			return sb.ToString();
		}

		/// <summary>
		/// Vergleicht strings, wobei Zahlen als Zahlen bewertet werden.<br/>
		/// Zwei Strings bestehen hierbei aus den folgenden Blöcken , wobei jeweils verglichen wird:<br/> 
		/// Folge von Nicht-Ziffern; Folge von Ziffern; ....
		/// </summary>
		public static int CompareStringNumbers(string a, string b)
		{
			int posA = 0;
			int posB = 0;
			while (true)
			{
				// Running out of a first means a is a prefix of b, or equal to it, so a sorts
				// first or the two tie.
				if (posA == a.Length)
				{
					if (posB != b.Length)
						return -1;
					return 0;
				}
				char chA = a[posA++];
				if (posB == b.Length)
				{
					return 1;
				}
				char chB = b[posB++];
				if (chA != chB)
				{
					// beide sind endeutig anders
					// 1) Sind beide ziffern?
					if (Char.IsDigit(chA) && Char.IsDigit(chB))
					{
						while (posA > 1 && Char.IsDigit(a[posA-2])) posA--;
						while (posB > 1 && Char.IsDigit(b[posB-2])) posB--;
						long numA = ExtractNum(a,ref posA);
						long numB = ExtractNum(b,ref posB);
						int diff = (int) (numA - numB);
						if (diff != 0)
						{
							return diff;
						}
					}
					else
					{
						// nope, also direkt vergleichen
						int cmp = chA - chB;
						if (cmp != 0)
							return cmp;
					}
				}
			}
		}

		/// <summary>
		/// Extracts a number (but assumes that the current char is already parsed)
		/// </summary>
		private static long ExtractNum(string str, ref int idx)
		{
			// idx points one past the first digit, which is read from idx-1. On return, idx is
			// past the whole digit run.
			long num = str[idx-1]-'0';
			while (idx < str.Length)
			{
				char ch = str[idx];
				if (!Char.IsDigit(ch))
					break;
				num = (num*10) + (ch-'0');
				idx++;
			}
			return num;
		}

		public static string Min(string a, string b) 
		{ 
			if (a == null)
				return b; 
			if (b == null)
				return a;
			// CompareTo is culture-sensitive. A null argument counts as missing, so the other one
			// is returned.
			if (a.CompareTo(b) > 0)
				return b;
			return a; 
		}

		public static string Max(string a, string b) 
		{ 
			if (a == null)
				return b; 
			if (b == null)
				return a; 
			if (a.CompareTo(b) < 0)
				return b;
			return a; 
		}

		public delegate bool CharMatcher(char ch);
		
		public static List<string> Tokenize(string str, CharMatcher match)
		{
			List<string> res = new List<string>();
			for (int i=0; i<str.Length; i++)
			{
				if (match(str[i]))
				{
					int start = i;
					int end = i;
					for (++i; i<str.Length; i++)
					{
						if (!match(str[i]))
							break;
						end = i;
					}
					// Steps back so the outer loop's increment lands on the first non-matching
					// character. The result holds each maximal matching run: with a digit matcher,
					// "a12b3" gives {"12", "3"}.
					i--;
					res.Add(str.Substring(start, end-start+1));
				}
			}
			return res;
		}

		public static string Join(string[] array, string seperator)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string str in array)
			{
				if (sb.Length > 0)
					sb.Append(seperator);
				sb.Append(str);
			}
			return sb.ToString();
		}

		public static string TwoDigits(int num)
		{
			// Negative numbers are returned unpadded: -5 gives "-5", 7 gives "07", and 123 stays
			// "123".
			if (num < 0)
				return num.ToString();
			if (num == 0)
				return "00";
			if (num < 10)
				return "0" + num.ToString();
			return num.ToString();
		}

		/// <summary>
		/// Berechnet ein einzigartigen Hashcode fuer den Namen einer Serie
		/// </summary>
		private static ulong GetLetterHashcode(string str)
		{
			if (str == null)
				return 0;

			ulong hash = 5381;
			ulong cntLetters = 0;
			foreach (char ch in str)
			{
				// Digits are skipped, so "Show S01E02" and "Show S01E03" get the same hash. The
				// count of non-digit characters is added at the end.
				if (!Char.IsDigit(ch))
				{
					hash = hash * 33 + ch;
					cntLetters++;
				}
			}

			hash += cntLetters;
			return hash;
		}
#endregion Misc
		
#region SortSeries		

		public delegate string GetString<T>(T obj);

		public static void SortBySeries<T>(List<T> list, GetString<T> getStr)
		{
			// Sorting comes first, so each group keeps the sorted order inside it. Groups are
			// built below in order of first appearance, and a missing Map key reads as null.
			list.Sort(new _SortSeriesComp<T>(getStr));

			/* damit man immer das Schema einer Serie durchgehen kann, 
			 * werden gruppiert nach den gleichen buchstaben */
			List<List<T>> groups = new List<List<T>>();
			
			Map<ulong, List<T>> hashCodeToGroup = new Map<ulong, List<T>>();
			foreach (T entry in list)
			{
				ulong hashCode = GetLetterHashcode(getStr(entry));
				List<T> group = hashCodeToGroup[hashCode];
				if (group == null)
				{
					hashCodeToGroup[hashCode] = group = new List<T>();
					groups.Add(group);
				}
				group.Add(entry);
			}

			// The list is refilled in place, one group after another.
			list.Clear();
			foreach (List<T> group in groups)
			{	// durch gruppen iterieren
				list.AddRange(group);
			}
		}

		/// <summary>
		/// Adapts the key selector to IComparer so List.Sort can order entries by CompareDigits
		/// applied to their keys.
		/// </summary>
		private class _SortSeriesComp<T> : System.Collections.Generic.IComparer<T>
		{
			private GetString<T> getStr;
			
			public _SortSeriesComp(GetString<T> getStr)
			{
				this.getStr = getStr;
			}
			
			public int Compare(T x, T y)
			{
				return CompareDigits(getStr(x), getStr(y));
			}
		}

		private static int CompareDigits(string strA, string strB)
		{
			if (strA == strB)
				return 0;

			int idxA = 0;
			int idxB = 0;
			while (true)
			{
				string partA = TokenizeDigits(strA, ref idxA);
				string partB = TokenizeDigits(strB, ref idxB);

				if (partA == null)
				{
					if (partB != null) 
						return -1;
					return 0;
				}
				if (partB == null)
					return 1;

				// Digit runs of different lengths compare by length, so "ep9" sorts before "ep10".
				// Runs of the same length, and text runs, compare with CompareTo, so "09" still
				// precedes "10".
				if (Char.IsDigit(partA,0) && Char.IsDigit(partB,0) && partA.Length != partB.Length)
					return partA.Length.CompareTo(partB.Length);

				int cmp = partA.CompareTo(partB);
				if (cmp != 0)
					return cmp;
			}
		}

		/// <summary>
		/// Returns the maximal run of digits or of non-digits that starts at idx, and moves idx
		/// past it. Returns null once idx reaches the end.
		/// </summary>
		private static string TokenizeDigits(string str, ref int idx)
		{
			if (idx >= str.Length)
				return null;
			
			int start = idx;
			if (Char.IsDigit(str, idx))
			{
				idx++; // skip current
				while (idx < str.Length)
				{
					if (!Char.IsDigit(str, idx))
						return str.Substring(start, idx-start);
					idx++;
				}
			}
			else
			{
				idx++;
				while (idx < str.Length)
				{
					if (Char.IsDigit(str, idx))
						return str.Substring(start, idx-start);
					idx++;
				}
			}
			return str.Substring(start);
		}

		public static bool EqualsIgnoringDigits(string strA, string strB)
		{
			int lenA = strA.Length;
			int lenB = strB.Length;

			int idxA = 0;
			int idxB = 0;
			while (true)
			{
				// Digits are skipped in both strings before every character comparison, so "ep01x"
				// equals "ep2x". Two strings match when their non-digit characters do.
				while (idxA < lenA)
				{
					if (!Char.IsDigit(strA[idxA]))
						break;
					idxA++;
				}
				while (idxB < lenB)
				{
					if (!Char.IsDigit(strB[idxB]))
						break;
					idxB++;
				}

				if (idxA >= lenA)
					return idxB >= lenB;

				if (idxB >= lenB)
					return false;

				if (strA[idxA++] != strB[idxB++])
					return false;
			}
		}

		public static bool IsIdeogramChar(char ch)
		{
			return ch >= 0x4e00 && ch <= 0x9Fff;
		}
		
		public static string Reverse(string str)
		{
			if (str == null || str.Length == 0)
				return str;

			int len = str.Length;
			char[] ch2 = new char[len];
			for (int i=0; i<len; i++)
			{
				ch2[i] = str[len-1-i];
			}
			return new string(ch2);
		}

#endregion SortSeries
	}
}
