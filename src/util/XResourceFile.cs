namespace NntpApp.util
{
	using System;
    using System.Text;

    using NntpApp.nntp;

	/// <summary>
	/// Resource Datei.
	/// </summary>
	public class XResourceFile
	{
        private XResourceFile()
        {
        }

        /// <summary>
        /// Parses "[section]" headers, "key = value" and "key -&gt; otherKey" lines. On any error
        /// it logs and returns an empty map.
        /// </summary>
        public static Map<string, Map<string, string>> Load(string file)
        {
            Map<string, Map<string, string>> sections = new Map<string, Map<string, string>>();

            byte[] resourceData;
            Encoding encoding;
            string str;
            string[] lines;

            // Read data with proper encoding
            try 
            {
                // read data
                resourceData = ResourceData.Instance.GetData(file);

                // get the encoding
                encoding = GetEncoding(resourceData);

                // read all text
                str = encoding.GetString(resourceData);

                // create a dictionary which contains all keys/values for the section "General"
                Map<string, string> keyPairs = new Map<string, string>(); // configuration file entries
                // Stays bound to the untitled first section, so "->" lookups only resolve against
                // keys defined before any header.
                Map<string, string> currentKeyPairs = keyPairs; // use the currently parsed configuration file entries. "General" is also parsed
                string currentSection = "";

                lines = StringUtil.SplitLines(str);
                foreach (string current in lines)
                {
                    // remove trailing spaces
                    string line = current.Replace("\t", " ").Trim();

                    // is this an empty line?
                    if (StringUtil.IsEmpty(line))
                    {
                        // ignore this line...
                        continue;
                    }
                    else if (line.StartsWith("#"))
                    {
                        // ignore this line...
                        continue;
                    }
                    // we entered a section
                    else if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        // push the current section information to the stack
                        sections[currentSection] = keyPairs;

                        // start a new section
                        currentSection = line.Substring(1, line.Length - 2);
                        // A section that appears again continues its earlier map rather than
                        // starting over.
                        keyPairs = sections[currentSection];
                        // there is no section, use a new one...
                        if (keyPairs == null)
                        {
                            // The Map indexer is taken to return null for a missing key.
                            keyPairs = new Map<string, string>();
                        }
                    }
                    // parts of the section
                    else if (line.IndexOf('=') != -1)
                    {
                        int idx = line.IndexOf('=');

                        string key = line.Substring(0, idx).Trim();
                        string val = line.Substring(idx + 1).Trim();

                        keyPairs[key] = val;
                    }
                    else
                    {
                        // Lines with neither '=' nor "->" are ignored without notice.
                        int idx = line.IndexOf("->");
                        if (idx != -1)
                        {
                            string key = line.Substring(0, idx).Trim();
                            string val = line.Substring(idx + 2).Trim();

                            // already translated?
                            string trans = currentKeyPairs[val];
                            // When no earlier translation exists, the key maps to the literal text
                            // on the right.
                            if (trans != null)
                                val = trans;

                            keyPairs[key] = val;
                        }
                    }
                }
                // push the current section information to the stack
                sections[currentSection] = keyPairs;

                return sections;
            }
            catch (Exception ex)
            {
                AppLog.Log("Error loading resource file '" + file + "'", ex);
                return new Map<string, Map<string, string>>();
            }// try
        }

        /// <summary>
        /// Uses the first line's printable non-'#' bytes as an encoding name, for example "# utf-8"
        /// becomes "utf-8". Any failure gives UTF-8.
        /// </summary>
        private static Encoding GetEncoding(byte[] data)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in data)
                {
                    if (b == 13 || b == 10)
                        break;

                    if (b != '#' && b > 32)
                    {
                        sb.Append((char) b);
                    }
                }
                string str = sb.ToString();
                if (StringUtil.IsEmpty(str))
                    return Encoding.UTF8;

                return Encoding.GetEncoding(str);//ASCII, UTF8, Unicode, BigEndianUnicode, GetEncoding(int codepage) 
            }
            catch (Exception)
            {
                return Encoding.UTF8;
            }
        }
	}
}
