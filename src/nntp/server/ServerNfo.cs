using NntpApp.util;
using System.Text;
using System;

namespace NntpApp.nntp.server
{
    /// <summary>
    /// Helper class to allow "pretty print" of .nfo and .diz files.
    /// These usually contain ASCII art with CodePage437 though. We try to detect
    /// correctly if it is Code Page or Ascii.
    /// </summary>
    public static class ServerNfo
    {
        /// <summary>
        /// Resource section "Nfo" (currently unused).
        /// </summary>
        private static XResource resources = new XResource("Nfo");

        /// <summary>
        /// Preprocesses text, fixes line endings and removes trailing white space.
        /// </summary>
        public static string PreprocessNfoFile(byte[] data)
        {
            string res = ConvertNfoToString(data);
            res = RightTrim(res);
            return res;
        }

        /// <summary>
        /// Returns true if file path looks like an .nfo or .diz file.
        /// </summary>
        public static bool IsNfoFile(string path)
        {
            path = path.ToLower();            
            if (path.EndsWith(".nfo") || path.EndsWith(".nfo.txt")
                || path.EndsWith(".diz")) return true;
            return false;
        }

        /// <summary>
        /// Fixes line endings and converts from CodePage into ISO-8859-1 in linear time.
        /// </summary>
        private static string ConvertNfoToString(byte[] data)
        {
            // Each run of bytes without whitespace is decoded as a unit with one encoding, chosen
            // for that run alone. \n becomes \r\n and \r is dropped.
            StringBuilder sb = new StringBuilder();

            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");

            for (int i = 0; i < data.Length; ++i)
            {
                char c = (char)data[i];

                if (c == '\n')
                {
                    sb.Append("\r\n");
                }
                else if (c != '\r')
                {
                    // Control bytes and spaces are copied through unchanged and end a run.
                    if (c <= ' ')
                    {
                        sb.Append(c);     // Tab, space; no conversion
                        continue;
                    }

                    // Non-space text found, find the end:
                    int e = i;
                    for (; e < data.Length; ++e)
                    {
                        if (data[e] <= ' ') break;
                    }

                    // Detect correct encoding
                    if (IsUpperAscii(data, i, e))
                    {
                        sb.Append(CodePage437.Instance.GetString(data, i, e - i));
                    }
                    else
                    {
                        // Most texts use pure ASCII, which ISO-8859-1 decodes as well.
                        sb.Append(latin1.GetString(data, i, e - i));
                    }
                    // The for loop's ++i then continues at the whitespace byte that ended the run.
                    i = e - 1;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns true if non-ascii or non-alphanumeric characters outnumber ascii letters and digits.
        /// </summary>
        private static bool IsUpperAscii(byte[] data, int start, int end)
        {
            int countRight = 0, countSkip = 0;
            for (int i = start; i < end; ++i)
            {
                char c = (char)data[i];
                if (c >= 128 || !Char.IsLetterOrDigit(c))
                {
                    ++countSkip;
                }
                else
                {
                    ++countRight;
                }
            }

            // Ties go to ISO-8859-1. A run of only punctuation, such as "---", is decoded as code
            // page 437.
            return countSkip > countRight;      // use IBM437
        }

        /// <summary>
        /// Removes trailing whitespace of each line. Does not affect preceding text,
        /// i.e. it does not trim(). 
        /// </summary>
        private static string RightTrim(string str)
        {
            StringBuilder sb = new StringBuilder();
            char[] skip = new char[] { ' ', '\t', '\r', '\n' };

            // Every line, including the last, ends with \r\n afterwards.
            foreach (string line in StringUtil.SplitLines(str))
            {
                sb.Append(line.TrimEnd(skip));
                sb.Append("\r\n");
            }

            return sb.ToString();
        }
    }
}
