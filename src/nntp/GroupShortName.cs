/*
 * Fits a dotted newsgroup name into a pixel width by measuring candidate strings with the given
 * Graphics and font. It first tries the full name, then cuts one more leading component at a time
 * down to its first letter. If nothing fits, it ellipsizes the last component alone. The two
 * static TableShortenAlgorithm instances wrap these methods.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using NntpApp.util;
using NntpApp.util.layout;
using NntpApp.controls;

namespace NntpApp.nntp
{
    public static class GroupShortName
    {
        /// <summary>
        /// Replaces the alt.binaries. prefix with a.b. before running the normal shortening.
        /// </summary>
        public static string ShortenGroupName2(
          Graphics g,
          Font font,
          int width,
          string name)
        {
            if (name.StartsWith("alt.binaries."))
                name = "a.b." + name.Substring("alt.binaries.".Length);
            
            return ShortenGroupName(g, font, width, name);
        }

        public static string ShortenGroupName(
            Graphics g, 
            Font font, 
            int width, 
            string name) {

            // A zero or negative width returns an empty string without measuring anything.
            if (width <= 0)
                return "";

            SizeF sizeF = 
                g.MeasureString(name, font);

            if(sizeF.Width <= width)
                return name;

            string[] split = name.Split('.');

            // The last component is never abbreviated. For example, alt.binaries.pictures first
            // tries a.binaries.pictures, then a.b.pictures.
            for (int i = 0; i < split.Length - 1; i++)
            {
                string shortenedName = Shorten(split, i);

                sizeF =
                   g.MeasureString(shortenedName, font);

                if (sizeF.Width <= width)
                    return shortenedName;
            }
            
            // If no abbreviation fits, only the last component is kept and cut to the width by
            // GraphicsUtil, using a ".." marker.
            string endName = split[split.Length - 1];

            return GraphicsUtil.ShortenText(g, font, width, endName, "..", true);
        }

        private static string Shorten(string[] split, int shortIdx) {
            
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < split.Length; i++) {
                if (i > 0)
                    sb.Append(".");
                string str = split[i];

                // Components up to and including shortIdx are reduced to their first character.
                // Empty components produced by doubled dots stay empty.
                if (i <= shortIdx && str.Length >= 1) {
                    sb.Append(str[0]);
                } else {
                    sb.Append(str);
                }
            }
            return sb.ToString();
        }

        public static readonly TableShortenAlgorithm ShortenGroupNameInst = 
            new TableShortenAlgorithm(ShortenGroupName);

        public static readonly TableShortenAlgorithm ShortenGroupName2Inst =
            new TableShortenAlgorithm(ShortenGroupName2);

        /// <summary>
        /// Shorten 'alt.binaries' into 'a.b'
        /// </summary>
        public static string ShortenAB(string name)
        {
            // A null name passes through unchanged, and so does a name without the prefix.
            if (name != null && name.StartsWith("alt.binaries."))
                name = "a.b." + name.Substring("alt.binaries.".Length);

            return name;
        }
    }
}
