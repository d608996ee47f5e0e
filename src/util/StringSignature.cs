using System;

namespace NntpApp.util {
	/// <summary>
	/// Can be used to quickly compare two strings.
	/// Internally all letters are stored as bits in a 32bit int.
	/// String s1 can only contain s2 if all bits of s2 are set in s1.
	/// This way you can often compare two strings with a single 
	/// int comparison.
	/// </summary>
	public class StringSignature {
		private int hash;
		public int Hash { get { return hash; } }

		public StringSignature(string str) {
			hash = CalcHash(str);
		}

		/// <summary>
		/// True when every letter bit of other is also set in this signature. A false result proves
		/// strA cannot contain strB; a true result proves nothing.
		/// </summary>
		public bool MaybeContains(StringSignature other) {
			return (hash & other.hash) == other.hash;
		}
		/// <summary>
		/// Equal strings always have equal hashes, but different strings can share one (anagrams,
		/// or differences only in case or non-letters).
		/// </summary>
		public bool MaybeEquals(StringSignature other) {
			return hash == other.hash;
		}


		public static bool Contains(string strA, StringSignature sigA, string strB, StringSignature sigB) {
			// Ultra-fast check if match can be impossible
			if(!sigA.MaybeContains(sigB)) {
				return false;
			}
			// Do slow check
			return strA.IndexOf(strB) != -1;
		}
		public static bool Equals(string strA, StringSignature sigA, string strB, StringSignature sigB) {
			// Ultra-fast check if match can be impossible
			if(!sigA.MaybeEquals(sigB)) {
				return false;
			}
			// Do slow check
			return strA == strB;
		}
		public static bool StartsWith(string strA, StringSignature sigA, string strB, StringSignature sigB) {
			// Ultra-fast check if match can be impossible
			if(!sigA.MaybeContains(sigB)) {
				return false;
			}
			// Do slow check
			return strA.StartsWith(strB);
		}
		public static bool EndsWith(string strA, StringSignature sigA, string strB, StringSignature sigB) {
			// Ultra-fast check if match can be impossible
			if(!sigA.MaybeContains(sigB)) {
				return false;
			}
			// Do slow check
			return strA.EndsWith(strB);
		}

		/// <summary>
		/// Sets bit 0-25 for each letter a-z, folding case, so "Abc" and "cab" both give 0x7.
		/// Digits, punctuation and non-ASCII letters add nothing, so an empty or letter-free string
		/// gives 0 and matches everything.
		/// </summary>
		public static int CalcHash(string str) {
			int hash = 0;
			foreach(char chr in str) {
				if(chr >= 'a' && chr <= 'z') {
					hash |= 1 << (chr - 'a');
				}
				else if(chr >= 'A' && chr <= 'Z') {
					hash |= 1 << (chr - 'A');
				}
			}
			return hash;
		}
	}
}
