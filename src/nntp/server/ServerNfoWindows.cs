using System.IO;
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.server
{
    /// <summary>
    /// Opens a local .nfo or .diz file in the NFO viewer.
    /// </summary>
    public static class ServerNfoWindows
    {
        public static void OpenNfoFile(string path)
        {
            string text = ServerNfo.PreprocessNfoFile(File.ReadAllBytes(path));
            new NfoViewer(FileNameUtil.GetFilenameWithoutFolder(path), text).Show();
        }
    }
}
