/*
 * Folds accented and special letters in a string to plain ASCII letter strings, one character at a
 * time, using a table built once when the type loads. StringSearch uses it so that search text and
 * queries compare equal regardless of accents. Characters not in the table pass through unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace NntpApp.util
{
	public class NormalizeUmlauts
	{
		/// <summary>
		/// Built once by the static initializer and only read afterwards, so Normalize never
		/// changes it.
		/// </summary>
		private static Dictionary<char, string> lookupUmlauts = InitLookupUmlauts();
		public static string Normalize(string word)
		{
			// Eight spare slots leave room for the two-letter replacements, which make the result
			// longer than the input; the builder grows beyond that if needed.
			StringBuilder result = new StringBuilder(word.Length + 8);
			char ch;
			foreach (char current in word)
			{
				ch = current;
				// Every key in the table is 192 or higher, so the cheap range check skips the
				// dictionary lookup for plain ASCII. Mapped characters of either case come out as
				// lowercase letters, while unmapped characters keep their case.
				if (ch >= 192 && lookupUmlauts.ContainsKey(ch))
					result.Append(lookupUmlauts[ch]);
				else
					result.Append(ch);
			}
			return result.ToString();
		}
		static private Dictionary<char, string> InitLookupUmlauts()
		{
			// Each AddLookup call maps a group of character codes to one replacement string.
			Dictionary<char, string> lookup = new Dictionary<char, string>();
			AddLookup(lookup, "a",
				(char)192, (char)193, (char)194, (char)195, (char)197,
				(char)224, (char)225, (char)226, (char)227, (char)229,
				(char)256, (char)257, (char)258, (char)259, (char)260,
				(char)261, (char)461, (char)462, (char)506, (char)507,
				(char)7840, (char)7841, (char)7842, (char)7843, (char)7844,
				(char)7845, (char)7846, (char)7847, (char)7848, (char)7849,
				(char)7850, (char)7851, (char)7852, (char)7853, (char)7854,
				(char)7855, (char)7856, (char)7857, (char)7858, (char)7859,
				(char)7860, (char)7861, (char)7862, (char)7863);
			// Some groups map to two letters instead of one, so one input character can produce
			// two output characters.
			AddLookup(lookup, "ae",
				(char)196, (char)198, (char)228, (char)230, (char)508,
				(char)509);
			AddLookup(lookup, "c",
				(char)199, (char)231, (char)262, (char)263, (char)264,
				(char)265, (char)266, (char)267, (char)268, (char)269);
			AddLookup(lookup, "d",
				(char)208, (char)240, (char)270, (char)271, (char)272,
				(char)273);
			AddLookup(lookup, "e",
				(char)200, (char)201, (char)202, (char)203, (char)232,
				(char)233, (char)234, (char)235, (char)274, (char)275,
				(char)276, (char)277, (char)278, (char)279, (char)280,
				(char)281, (char)282, (char)283, (char)399, (char)601,
				(char)7864, (char)7865, (char)7866, (char)7867, (char)7868,
				(char)7869, (char)7870, (char)7872, (char)7873, (char)7874,
				(char)7875, (char)7876, (char)7877, (char)7878, (char)7879);
			AddLookup(lookup, "f",
				(char)402);
			AddLookup(lookup, "g",
				(char)284, (char)285, (char)286, (char)287, (char)288,
				(char)289, (char)290, (char)291);
			AddLookup(lookup, "h",
				(char)292, (char)293, (char)294, (char)295);
			AddLookup(lookup, "i",
				(char)204, (char)205, (char)206, (char)207, (char)236,
				(char)237, (char)238, (char)239, (char)296, (char)297,
				(char)298, (char)299, (char)300, (char)301, (char)302,
				(char)303, (char)304, (char)305, (char)463, (char)464,
				(char)7880, (char)7881, (char)7882, (char)7883);
			AddLookup(lookup, "ij",
				(char)306, (char)307);
			AddLookup(lookup, "j",
				(char)308, (char)309);
			AddLookup(lookup, "k",
				(char)310, (char)311, (char)312);
			AddLookup(lookup, "l",
				(char)313, (char)314, (char)315, (char)316, (char)317,
				(char)318, (char)319, (char)320, (char)321, (char)322);
			AddLookup(lookup, "n",
				(char)209, (char)241, (char)323, (char)324, (char)325,
				(char)326, (char)327);
			AddLookup(lookup, "o",
				(char)210, (char)211, (char)212, (char)213, (char)216,
				(char)242, (char)243, (char)244, (char)245, (char)248,
				(char)416, (char)417, (char)465, (char)466, (char)510,
				(char)511, (char)7884, (char)7886, (char)7887, (char)7888,
				(char)7889, (char)7890, (char)7891, (char)7892, (char)7893,
				(char)7894, (char)7895, (char)7896, (char)7897, (char)7898,
				(char)7899, (char)7900, (char)7901, (char)7902, (char)7903,
				(char)7904, (char)7905, (char)7906, (char)7907);
			AddLookup(lookup, "oe",
				(char)214, (char)246);
			AddLookup(lookup, "p",
				(char)222, (char)254);
			AddLookup(lookup, "s",
				(char)348, (char)349, (char)350, (char)351, (char)352,
				(char)353, (char)383);
			// A single code can expand as well, here to a doubled letter.
			AddLookup(lookup, "ss",
				(char)223);
			AddLookup(lookup, "t",
				(char)354, (char)355, (char)356, (char)357, (char)358,
				(char)359);
			AddLookup(lookup, "u",
				(char)217, (char)218, (char)219, (char)249, (char)250,
				(char)251, (char)360, (char)361, (char)362, (char)363,
				(char)364, (char)365, (char)366, (char)367, (char)368,
				(char)369, (char)370, (char)371, (char)431, (char)432,
				(char)467, (char)468, (char)469, (char)470, (char)471,
				(char)472, (char)473, (char)474, (char)475, (char)476,
				(char)7908, (char)7909, (char)7910, (char)7911, (char)7912,
				(char)7913, (char)7914, (char)7915, (char)7916, (char)7917,
				(char)7918, (char)7919, (char)7920, (char)7921);
			AddLookup(lookup, "ue",
				(char)220, (char)252);
			AddLookup(lookup, "w",
				(char)372, (char)373, (char)7808, (char)7809, (char)7810,
				(char)7811, (char)7812, (char)7813);
			AddLookup(lookup, "y",
				(char)221, (char)253, (char)255, (char)374, (char)375,
				(char)376, (char)7922, (char)7923, (char)7924, (char)7925,
				(char)7926, (char)7927, (char)7928, (char)7929);
			AddLookup(lookup, "z",
				(char)377, (char)378, (char)379, (char)380, (char)381,
				(char)382);
			return lookup;
		}
		/// <summary>
		/// The indexer assignment overwrites rather than throws, so a code listed in two groups
		/// ends up with the replacement from the later call.
		/// </summary>
		private static void AddLookup(Dictionary<char, string> lookup, string dst, params int[] src)
		{
			foreach (int i in src)
				lookup[(char)i] = dst;
		}
	}
}
