/*
 * Tests whether a URL matches a pattern in which "*" matches any run of characters. Both strings
 * are split into scheme, host and path, with query and fragment dropped. The two must give the
 * same number of pieces, and each piece is compared case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace NntpApp.nntp.upload
{
    public class UrlMatcher
    {
        public static bool Matches(string testUrl, string matchUrl)
        {
            // Split into protocol, host, etc.
            List<string> test = SplitUrl(testUrl);
            List<string> match = SplitUrl(matchUrl);

            // A URL with a scheme never matches a pattern without one, because the piece counts
            // differ.
            if (test.Count != match.Count || test.Count == 0) return false;

            for (int i = 0; i < test.Count; i++)
            {
                if (!MatchesSub(test[i].ToLower(), match[i].ToLower())) return false;
            }

            return true;
        }

        private static bool MatchesSub(string test, string match)
        {
            if (test == match) return true;

            // A "*" tries the rest of the pattern at every position of the test string; reaching a
            // later "*" through recursion makes it work anywhere in the pattern.
            if (match.Length > 0 && match[0] == '*')
            {
                match = match.Substring(1);
                if (match.Length == 0) return true;

                // Try from all positions
                for (int i = 0; i < test.Length; i++)
                {
                    if (MatchesSub(test.Substring(i), match)) return true;
                }

                return false;
            }

            return test.Length > 0 && match.Length > 0
                && test[0] == match[0] && MatchesSub(test.Substring(1), match.Substring(1));
        }

        private static List<string> SplitUrl(string url)
        {
            List<string> res = new List<string>();

            // Abtrennen
            int i = url.IndexOf(':');
            if (i == -1)
            {
                res.Add(url); return res;
            }
            res.Add(url.Substring(0, i + 1));
            url = url.Substring(i + 1);

            i = url.IndexOf('?');
            if (i != -1) url = url.Substring(0, i);
            i = url.IndexOf('#');
            if (i != -1) url = url.Substring(0, i);

            if (!url.StartsWith("//"))
            {
                res.Add(url); return res;
            }

            i = url.IndexOf('/', 2);
            if (i == -1)
            {
                res.Add(url); res.Add("/"); return res;
            }

            res.Add(url.Substring(0, i));
            res.Add(url.Substring(i));
            return res;
        }
    }
}
