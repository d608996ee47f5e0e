/*
 * Searches a remote search service for articles that may supply files missing from a par set, and
 * shows them in a file-list tab. The constructor stores its inputs and starts Run on a named
 * background thread, so creating an instance is enough to begin. Run opens a placeholder tab,
 * builds a query from the base name and file-name keywords, tries the search up to three times and
 * filters the hits in two passes. ShowResults then either fills the tab or shows a message and
 * closes it. Errors in either step are logged and not rethrown.
 */
using NntpApp.forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace NntpApp.par
{
    public class FindMoreFiles
    {
        private string parFile;
        private string baseName;
        /// <summary>
        /// This holds the per-file status from the par check and is used both for query keywords
        /// and for matching subjects.
        /// </summary>
        private List<FileDescription> fileDescriptions;
        private long missingBytes;

        public FindMoreFiles(string parFile, string baseName, List<FileDescription> fileDescriptions, long missingBytes)
        {
            this.parFile = parFile;
            this.baseName = baseName;
            this.fileDescriptions = fileDescriptions;
            this.missingBytes = missingBytes;
            // Because the thread starts here, every field is assigned above before Run can read
            // it.
            ThreadUtil.StartThread("FindMoreFiles", Run);
        }

        // Private

        private string ConstructQuery()
        {
            // For example, baseName "MyShow" (six characters) with keywords alpha and beta gives
            // "\"MyShow\" OR (alpha beta)"; with baseName null it gives just "alpha beta".
            List<string> keywordList = FindMoreFilesUtil.FindKeywords(GetFilenames(fileDescriptions), 4);
            StringBuilder result = new StringBuilder();
            // A base name of three characters or fewer is not used as a phrase.
            if (baseName != null && baseName.Length > 3)
            {
                result.Append("\"" + baseName + "\"");
            }
            if (keywordList.Count > 0)
            {
                bool useBrackets = (result.Length > 0);
                if (useBrackets)
                {
                    result.Append(" OR (");
                }
                result.Append(ListUtil.Join(keywordList, " "));
                if (useBrackets)
                {
                    result.Append(")");
                }
            }
            // With neither a usable base name nor keywords, the query falls back to the par file's
            // name, without its extension, as a quoted phrase.
            if (result.Length == 0)
            {
                result.Append("\"" + FileNameUtil.GetFilenameWithoutExtension(parFile) + "\"");
            }
            return result.ToString();
        }

        private void Run()
        {
            try
            {
                // A placeholder group with no articles and an empty newsgroup is opened first, so
                // the tab exists while the search runs; its title also serves as MessageID.
                Filegroup thread = new Filegroup();
                thread.Title = GetThreadTitle();
                thread.Articles = new List<Article>();
                thread.Newsgroup = "";
                thread.MessageID = thread.Title;

                bool wasOpened;
                FilegroupTab tab = AppCommandsWindows.Instance.ShowThreadFiles(thread.Newsgroup, thread, thread.Title, FilegroupView.ThreadFiles, out wasOpened);
                // A null tab ends the work before any query is sent.
                if (tab == null)
                {
                    return;
                }
                List<Article> results;
                WinUtil.SetBusy(tab, true);
                try
                {
                    GetOnlyMissingFiles(fileDescriptions);
                    string query = ConstructQuery();
                    results = FindArticles(query);
                    results = (results != null) ? FilterMatchingArticles(results) : null;

                    // If the tab was closed during the search, the results are dropped.
                    if (tab.IsDisposed)
                    {
                        return;
                    }
                }
                finally
                {
                    // The finally block clears the busy state on every way out, including the
                    // early return and exceptions.
                    WinUtil.SetBusy(tab, false);
                }
                // results is null when every search attempt failed, and ShowResults treats that
                // like an empty result.
                ThreadUtilWindows.RunInMainThreadWait(() => ShowResults(results, thread, tab));
            }
            catch (Exception ex)
            {
                AppLog.Log("FindMoreFiles", ex);
            }
        }

        private void ShowResults(List<Article> articles, Filegroup thread, FilegroupTab tab)
        {
            try
            {
                if (articles != null && articles.Count > 0)
                {
                    thread.Articles = articles;
                    thread.Size = Filegroup.CalculateSize(articles);
                    // The first article's newsgroup is used for the whole group.
                    thread.Newsgroup = articles[0].Newsgroup;
                    tab.Open(thread.Newsgroup, thread, FilegroupView.ThreadFiles);
                }
                else
                {
                    // Null or empty results show a message and close the placeholder tab.
                    MessageBox.Show(ZalraDor.Instance, Resources.Instance.GetString("no_additional_info"), Resources.Instance.GetString("no_additional_title"));
                    ZalraDor.Instance.CloseTab(tab);
                }
            }
            catch (Exception ex)
            {
                AppLog.Log("FindMoreFiles", ex);
            }
        }

        private List<Article> FilterMatchingArticles(List<Article> articles)
        {
            // The first pass looks only at articles not yet downloaded and at files marked Missing
            // or PartMissing. If that finds nothing, a second pass accepts any article that
            // matches any file.
            List<Article> result = FilterMatchingArticles(articles, true);
            if (result.Count == 0)
            {
                result = FilterMatchingArticles(articles, false);
            }
            return result;
        }

        private List<Article> FilterMatchingArticles(List<Article> articles, bool missingOnly)
        {
            List<Article> result = new List<Article>();
            if (missingOnly)
            {
                articles = FilterNotDownloadedArticles(articles);
            }
            foreach (Article article in articles)
            {
                bool match = false;
                // An article matches when its subject contains the base name, or any qualifying
                // file name, as a substring.
                if (baseName != null && article.Subject.IndexOf(baseName) != -1)
                {
                    match = true;
                }
                if (!match)
                {
                    foreach (FileDescription desc in fileDescriptions)
                    {
                        if ((!missingOnly || desc.Status == FileStatus.Missing || desc.Status == FileStatus.PartMissing)
                            && article.Subject.IndexOf(desc.FileName) != -1)
                        {
                            match = true;
                            break;
                        }
                    }
                }
                if (match)
                {
                    result.Add(article);
                }
            }
            return result;
        }

        private List<Article> FilterNotDownloadedArticles(List<Article> articles)
        {
            List<Article> result = new List<Article>();
            foreach (Article article in articles)
            {
                if (!article.IsDownloaded)
                {
                    result.Add(article);
                }
            }
            return result;
        }

        private List<Article> FindArticles(string query)
        {
            // Each of up to three attempts uses a new client. Any exception is swallowed and the
            // next attempt starts, and null is returned after three failures.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    using (RpcClient client = new RpcClient(RpcClient.ServerType.Search))
                    {
                        return client.SearchFiles(query, "ALL", true, true);
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        private string[] GetFilenames(List<FileDescription> descList)
        {
            string[] names = new string[descList.Count];
            int i = 0;
            foreach (FileDescription desc in descList)
            {
                names[i++] = desc.FileName;
            }
            return names;
        }

        /// <summary>
        /// Returns the files not Completed, but returns the whole input list when fewer than five
        /// such files exist; for example, two unfinished files out of twenty gives all twenty.
        /// </summary>
        private List<FileDescription> GetOnlyMissingFiles(List<FileDescription> fileDescriptions)
        {
            List<FileDescription> result = new List<FileDescription>();
            foreach (FileDescription desc in fileDescriptions)
            {
                if (desc.Status != FileStatus.Completed)
                {
                    result.Add(desc);
                }
            }
            if (result.Count < 5)
            {
                result = fileDescriptions;
            }
            return result;
        }

        private List<Article> GetRequiredParArticles(List<Article> articles, long missingBytes)
        {
            if (missingBytes <= 0)
            {
                return new List<Article>();
            }
            List<Article> result = new List<Article>();
            foreach (Article article in articles)
            {
                if (nntp.verify.VerifyUtil.IsParOrPar2Article(article))
                {
                    result.Add(article);
                }
            }
            result.Sort(new Article.SortSize());
            missingBytes = (long)(missingBytes * 1.1);
            List<Article> ret = new List<Article>();
            foreach (Article article in result)
            {
                ret.Add(article);
                missingBytes -= article.Size;
                if (missingBytes <= 0)
                {
                    break;
                }
            }
            return ret;
        }

        private string GetThreadTitle()
        {
            // The title prefers a folder name derived from the par file's location, then the base
            // name, then the par file name without its extension, and is never null.
            if (StringUtil.IsNotEmpty(parFile))
            {
                string result = GetFolderName(parFile);
                if (StringUtil.IsNotEmpty(result))
                {
                    return result;
                }
            }
            string name = (baseName != null) ? baseName : FileNameUtil.GetFilenameWithoutExtension(parFile);
            if (name == null)
            {
                name = "";
            }
            return name;
        }

        private string GetFolderName(string file)
        {
            // For example, download folder D:\Down and folder D:\Down\alt.binaries.x\MyShow give
            // the relative path alt.binaries.x\MyShow; the first part looks like a newsgroup, so
            // MyShow is returned.
            file = FileNameUtil.GetFolder(file);
            string downloadFolder = AppConfig.Instance.GetDownloadFolder();
            if (downloadFolder == null)
            {
                return null;
            }
            // The prefix check ignores case, and folders outside the download folder give null.
            if (!file.ToLower().StartsWith(downloadFolder.ToLower()))
            {
                return null;
            }

            file = file.Substring(downloadFolder.Length, file.Length - downloadFolder.Length);
            // Forward slashes become backslashes, and one leading and one trailing backslash are
            // trimmed before splitting.
            file = file.Replace("/", "\\");
            if (file.StartsWith("\\")) {
                file = file.Substring(1, file.Length - 1);
            }
            if (file.EndsWith("\\")) {
                file = file.Substring(0, file.Length - 1);
            }
            string[] folders = file.Split('\\');
            if (folders.Length == 0)
            {
                return null;
            }

            // If the folder is the download folder itself, the relative path is empty and its
            // single part is not a newsgroup folder, so an empty name comes back and
            // GetThreadTitle moves on to its next choice.
            if (folders.Length >= 1 && !IsNewsgroupFolder(folders[0]))
            {
                return folders[0];
            }
            // A path that is only a newsgroup folder, such as alt.binaries.x, has one part and
            // returns null.
            if (folders.Length >= 2)
            {
                return folders[1];
            }
            return null;
        }

        private bool IsNewsgroupFolder(string name)
        {
            // A name counts as a newsgroup folder when it starts with alt.binaries. or a.b. and
            // contains no space.
            return (name.StartsWith("alt.binaries.") || name.StartsWith("a.b.")) && name.IndexOf(" ") == -1;
        }
    }
}
