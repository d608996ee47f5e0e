/*
 * Finds links in free text by searching for known prefixes and cutting each link where FindLinkEnd
 * says it stops, then resuming the search after that link.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.util {
    public class LinkUtil {

        private static String[] LinkPrefixes = { "http://", "www.", "https://", "ftp://", "zalrador:", "news:", "ed2k://", "magnet:?" };

        public static List<String> FindLinks(String str) {
            List<String> links = new List<String>();

            while (true) {
                if (StringUtil.IsEmpty(str))
                    break;

                // The earliest match of any prefix wins, so the text before it is dropped and the
                // link starts exactly at the prefix.
                int idxStart = FirstIndexOf(str, LinkPrefixes);
                if (idxStart == -1)
                    break;
                str = str.Substring(idxStart);
                int idxEnd = FindLinkEnd(str, 0);
                if (idxEnd == -1)
                    break;
                String link = str.Substring(0, idxEnd);
                links.Add(link);

                str = str.Substring(idxEnd);
            }

            return links;
        }

        /// <summary>
        /// Returns the index just past a link that starts at idxStart, or -1 for null text or a
        /// start at or past the end. Thread links stop right after the first '.', which closes a
        /// single encoded ID, or before whitespace, control characters or any of &gt;-,:;&lt;().
        /// </summary>
        public static int FindLinkEnd(String str, int idxStart) {
            if (str == null || idxStart >= str.Length)
                return -1;

            bool isDomain = false;
            String tmpStr = str.Substring(idxStart);
            if (tmpStr.StartsWith("zalrador:?t=")) {
                for (int i = idxStart + "zalrador:?t=".Length; i < str.Length; i++) {
                    char ch = str[i];
                    if (ch == '.')
                        return i + 1;
                    if (Char.IsWhiteSpace(ch) || Char.IsControl(ch) || ">-,:;<()".IndexOf(ch) != -1)
                        return i;
                }
            } else if (tmpStr.StartsWith("www.")) {
                idxStart += "www.".Length;
                isDomain = true;
            } else if (tmpStr.StartsWith("http://")) {
                idxStart += "http://".Length;
                isDomain = true;
            }

            // A thread link with no closing '.' also reaches this loop and is scanned from its
            // start.
            for (int i = idxStart; i < str.Length; i++) {
                char ch = str[i];
                if (isDomain) {
                    if (ch == '/')
                        isDomain = false;
                    else if (!IsDomainChar(ch))
                        return i;
                }

                if (Char.IsWhiteSpace(ch) || Char.IsControl(ch))
                    return i;
            }

            return str.Length;
        }

        private static bool IsDomainChar(char ch) {
            return Char.IsLetterOrDigit(ch) || ch == '.' || ch == ':' || ch == '-';
        }

        private static int FirstIndexOf(String txt, String[] findList) {
            int idx = -1;
            foreach (String f in findList) {
                int idxF = txt.IndexOf(f);
                if (idxF != -1) {
                    if (idx == -1 || idxF < idx)
                        idx = idxF;
                }
            }

            return idx;
        }
    }
}
