using System;

namespace NntpApp.task
{
    /// <summary>
    /// A file being downloaded is written as "name.tmp" and renamed when it is complete.
    /// </summary>
    public static class TaskDownloadUtil
    {
        public const string IncompleteExtension = ".tmp";

        public static bool IsIncompleteFile(string path)
        {
            return path != null && path.EndsWith(IncompleteExtension, StringComparison.OrdinalIgnoreCase);
        }

        public static string RemoveIncompleteExtension(string path)
        {
            return IsIncompleteFile(path) ? path.Substring(0, path.Length - IncompleteExtension.Length) : path;
        }
    }
}
