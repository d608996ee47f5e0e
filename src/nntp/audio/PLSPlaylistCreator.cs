/*
 * Collects url and title pairs in the order added and writes them as a .pls playlist, either to a
 * given path or to a new temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NntpApp.nntp.audio
{
    /// <summary>
    /// Writes a .pls playlist of files or stream URLs.
    /// </summary>
    public class PLSPlaylistCreator
    {
        private List<string[]> entries = new List<string[]>();

        public void AddEntry(string url, string title)
        {
            entries.Add(new string[] { url, title });
        }

        public void SaveToFile(string path)
        {
            StringBuilder sb = new StringBuilder("[playlist]\r\n");
            for (int i = 0; i < entries.Count; i++)
            {
                // Entries are numbered from 1, and a Length of -1 marks each length as unknown.
                sb.Append("File" + (i + 1) + "=" + entries[i][0] + "\r\n");
                sb.Append("Title" + (i + 1) + "=" + entries[i][1] + "\r\n");
                sb.Append("Length" + (i + 1) + "=-1\r\n");
            }
            sb.Append("NumberOfEntries=" + entries.Count + "\r\nVersion=2\r\n");
            // Written as UTF-8 without a byte-order mark; an empty list still writes the header
            // with NumberOfEntries=0.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        public string GetAsTempFile()
        {
            // The GUID in N format gives each call its own file name; this class never deletes the
            // file.
            string path = Path.Combine(Path.GetTempPath(), "playlist" + Guid.NewGuid().ToString("N") + ".pls");
            SaveToFile(path);
            return path;
        }
    }
}
