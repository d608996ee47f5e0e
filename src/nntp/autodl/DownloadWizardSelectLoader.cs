/*
 * Builds the list of downloadable sets for a group of filegroups on a background thread. For each
 * filegroup it collects the articles, fetching them and missing par files from the search service
 * when needed. It then downloads the smallest par files within a size budget and reads the file
 * list each one describes. Par files with the same hash are merged into one DownloadItem. After
 * each new item the display names are recomputed and ItemsChanged receives a copy of the list.
 * Finished is raised once when all filegroups are done, even after an error.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.nntp.verify;
using NntpApp.par;

namespace NntpApp.nntp.autodl
{
    public class DownloadWizardSelectLoader
    {
        public delegate void FinishedDlg();
        public event FinishedDlg Finished;

        public delegate void ItemsChangedDlg(List<DownloadItem> items);
        public event ItemsChangedDlg ItemsChanged;

        /// <summary>
        /// One downloadable set described by a par file. Hash identifies the set, and PathParFiles
        /// collects every downloaded par file with that hash.
        /// </summary>
        public class DownloadItem
        {
            public string Hash;
            public string Name;
            public int NumFiles = 0;
            public long Size = 0;
            public List<VerifyFileInfo> Files = new List<VerifyFileInfo>();

            public List<string> PathParFiles = new List<string>();

            public Filegroup Filegroup;
            public string FilegroupName;

            public bool Freezone;

            public DownloadTask Task;
        }

        public class SortName : DelegateComparer<DownloadItem>
        {
            public override IComparable Get(DownloadItem item)
            {
                return item.Name;
            }
        } ;

        /// <summary>
        /// The field initialiser creates this resource once, when the class is first used.
        /// </summary>
        private static XResource resources = new XResource("Download Wizard Select");

        private List<DownloadItem> items = new List<DownloadItem>();

        /// <summary>
        /// Checked between filegroups and between articles. A download already running completes,
        /// and the loader stops right after it.
        /// </summary>
        private volatile bool cancel = false;

        private bool threadRunning = false;

        private List<Filegroup> filegroups;

        public DownloadWizardSelectLoader(List<Filegroup> filegroups)
        {
            this.filegroups = filegroups;
        }

        public void Cancel()
        {
            cancel = true;
        }

        public void Start()
        {
            try
            {
                // threadRunning is never reset, so each instance runs its thread at most once and
                // later calls do nothing.
                if (!threadRunning)
                {
                    threadRunning = true;
                    ThreadUtil.StartThread("DownloadWizardSelectLoader", Run);
                }
            }
            catch (Exception exc)
            {
            	AppLog.Log("DownloadWizardSelectLoader (1)", exc);
            }
        }

        private void Run()
        {
            try
            {
                try
                {
                    foreach (Filegroup thread in filegroups)
                    {
                        Run(thread);
                    }
                }
                catch (Exception exc)
                {
                    AppLog.Log("DownloadWizardSelectLoader (2)", exc);
                }
            }
            finally
            {
                // Finished is raised in the finally block so listeners learn that loading ended,
                // even after an exception or a cancel.
                try
                {
                    if (Finished != null)
                        Finished();
                }
                catch (Exception exc)
                {
                    AppLog.Log(exc);
                }
            }
        }

        private void Run(Filegroup thread)
        {
            try
            {
                if (cancel)
                    return;

                // thread is passed by reference because the search service may return a
                // replacement filegroup, which the rest of this method then uses.
                List<Article> articles = GetThreadArticles(ref thread);
                if (articles == null || articles.Count == 0 || thread == null)
                {
                    return;
                }

                articles = new List<Article>(articles);
                articles.Sort(new Article.SortSize());
                // Article.SortSize sorts largest first, so the reversed list starts with the
                // smallest par file; the loop below stops at the first that no longer fits, since
                // every later one is at least as large.
                articles.Reverse();

                // The budget is in bytes. The first par file is taken unless it is over 3 MiB
                // (3145728); after one has been processed, files stop once one exceeds what is
                // left. Example: a first file of 800000 bytes is taken and leaves -300000, so the
                // next one ends the loop if the first was processed successfully.
                long parBudget = 500000;

                int numParFiles = 0;

                foreach (Article article in articles)
                {
                    if (cancel)
                        return;

                    if (VerifyUtil.IsParOrPar2Article(article))
                    {
                        if (article.Size > parBudget && (numParFiles > 0 || article.Size > 3 * 1024 * 1024))
                            break;

                        parBudget -= article.Size;

                        string path = NntpUtil.DownloadFile(article, thread, NntpClient.Priority.High);
                        if (cancel)
                            return;
                        if (path != null)
                        {
                            // Only par files whose contents could be read are counted. If the
                            // first one fails, numParFiles stays 0 and a later one under 3 MiB may
                            // still be downloaded.
                            if (ProcessParFile(thread, article, path))
                                numParFiles++;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
            	AppLog.Log("DownloadWizardSelectLoader (3)", exc);
            }
        }

        private bool ProcessParFile(Filegroup thread, Article article, string path)
        {
            try
            {
                if (!FileUtil.ExistsFile(path))
                    return false;

                List<VerifyFileInfo> files = VerifyManager.ListFiles(path);
                if (files == null || files.Count == 0)
                    return false;

                files.Sort(new VerifyFileInfo.SortFilename());

                // Items are matched by par-file hash, so a second par file from the same set only
                // adds its path and creates no new item.
                string hash = VerifyUtil.GetFileHash(path);
                foreach (DownloadItem item in items)
                {
                    if (item.Hash == hash)
                    {
                        item.PathParFiles.Add(path);
                        return true;
                    }
                }

                DownloadItem item2 = new DownloadItem();
                item2.Hash = hash;
                item2.Files = files;
                item2.NumFiles = files.Count;
                item2.Size = 0;
                foreach (VerifyFileInfo info in files)
                {
                    item2.Size += info.Size;
                }
                item2.PathParFiles.Add(path);
                item2.Filegroup = thread;
                item2.FilegroupName = FixFilegroupName(thread.Title);
                item2.Name = thread.Title;
                // Freezone is taken from the filegroup's FlagUpload flag.
                item2.Freezone = thread != null ? thread.FlagUpload : false;
                items.Add(item2);

                UpdateTaskNames();

                // Listeners get a copy, so later additions to items do not change the list they
                // received.
                if (!cancel && ItemsChanged != null)
                    ItemsChanged(new List<DownloadItem>(items));

                return true;
            }
            catch (Exception exc)
            {
            	AppLog.Log("DownloadWizardSelectLoader (4)", exc);
                return false;
            }
        }

        private List<Article> GetThreadArticles(ref Filegroup thread)
        {
            List<Article> ret = new List<Article>();

            if (thread.Articles != null)
                ret.AddRange(thread.Articles);

            // The search service is only asked when the filegroup brought no articles and has a
            // positive ID. It allows up to three attempts, and the first one that throws no
            // exception ends the loop.
            if (ret.Count == 0 && thread.FilegroupID > 0)
            {
                for (int k = 0; k < 3; k++)
                {
                    try
                    {
                        using (RpcClient client = RpcClient.SearchAnonymous())
                        {
                            List<Article> files = new List<Article>();
                            Filegroup changed_thread;
                            files = client.GetThreadFiles(thread.FilegroupID, out changed_thread);
                            if (changed_thread != null)
                                thread = changed_thread;
                            if (files != null)
                                ret.AddRange(files);
                            // The fetched list is stored on the filegroup, so later calls see its
                            // Articles already filled.
                            thread.Articles = ret;
                            break;
                        }
                    }
                    catch (Exception exc)
                    {
                        AppLog.Log(exc);
                    }
                }
            }

            // When the list has articles but no par files, par files found by a search are
            // appended to the existing articles.
            if (ret.Count > 0 && !ContainsAnyParFiles(ret))
            {
                List<Article> parFiles = FindParFiles(ret);
                if (parFiles.Count >= 1)
                {
                    List<Article> oldRet = ret;
                    ret = new List<Article>(oldRet.Count + parFiles.Count);
                    ret.AddRange(oldRet);
                    ret.AddRange(parFiles);
                }
            }

            return ret;
        }

        private bool ContainsAnyParFiles(List<Article> articles)
        {
            return ListUtil.ContainsAny(articles, delegate(Article a) { return IsParFile(a); } );
        }

        private bool IsParFile(Article article)
        {
            return VerifyUtil.IsParOrPar2Article(article);
        }

        private List<Article> FindParFiles(List<Article> articles)
        {
            try
            {
                // Archive articles are tried in the first pass and other articles in the second.
                // In each pass only the first article that yields a query is searched, and the
                // first non-empty par result is returned. An error or no result gives an empty
                // list.
                for (int m = 1; m <= 2; m++)
                {
                    bool archivePass = m == 1;

                    foreach (Article article in articles)
                    {
                        if (archivePass == FileNameUtil.IsArchiveArticle(article))
                        {
                            string par_query = ArticleCommandsUtil.GetFindParFilesQuery(article, articles);
                            if (par_query != null)
                            {
                                using (RpcClient client = RpcClient.SearchAnonymous())
                                {
                                    List<Article> par_files = client.SearchFiles(par_query, "ALL", true, true);
                                    par_files = ListUtil.Filter<Article>(par_files, delegate(Article a) { return IsParFile(a); });
                                    if (par_files.Count >= 1)
                                        return par_files;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                AppLog.Log(exc);
            }
            return new List<Article>();
        }

        /// <summary>
        /// Groups par basenames by filegroup. When a filegroup has a single set, that set is named
        /// after the filegroup, cut to 50 characters. When it has several, each name is cut to 40
        /// characters and followed by a suffix that tells the sets apart, such as " (CD 2)". The
        /// work runs under a lock on this instance.
        /// </summary>
        public void UpdateTaskNames()
        {
            lock (this)
            {
                // build list of par file names for each filegroup
                Map<Filegroup, List<string>> parFilesPerFilegroup = new Map<Filegroup, List<string>>();
                foreach (DownloadItem item in items)
                {
                    List<string> list = parFilesPerFilegroup[item.Filegroup];
                    // A null lookup means this filegroup has no list yet, so one is created and
                    // stored.
                    if (list == null)
                        parFilesPerFilegroup[item.Filegroup] = list = new List<string>();
                    if (item.PathParFiles.Count >= 1)
                    {
                        string path = item.PathParFiles[0];
                        list.Add(Par2Util.GetBasename(FileNameUtil.GetFilenameWithoutFolder(path)));
                        list.Sort();
                    }
                }

                // set task names
                foreach (DownloadItem item in items)
                {
                    List<string> list = parFilesPerFilegroup[item.Filegroup];
                    string filegroupName = item.FilegroupName;
                    if (list.Count <= 1)
                    {
                        // The name is first passed through SecurityUtil.CheckFilename, then cut,
                        // then trimmed at both ends.
                        item.Name = StringUtil.Left(SecurityUtil.CheckFilename(filegroupName, false), 50).Trim();
                    }
                    else
                    {
                        string path = item.PathParFiles[0];
                        string baseName = Par2Util.GetBasename(FileNameUtil.GetFilenameWithoutFolder(path));
                        item.Name = StringUtil.Left(SecurityUtil.CheckFilename(filegroupName, false), 40).Trim() + " (" + GetParShort(list, baseName) + ")";
                    }
                }
            }        
        }

        private string FixFilegroupName(string title)
        {
            // Each tag is replaced with a space rather than removed, so the words on either side
            // stay apart; the ends are trimmed later in UpdateTaskNames.
            title = title.Replace(" (German)", " ");
            title = title.Replace(" (MVCD)", " ");
            title = title.Replace(" (xViD)", " ");
            title = title.Replace(" (ratDVD)", " ");
            title = title.Replace(" (2 CD)", " ");
            title = title.Replace(" (3 CD)", " ");
            title = title.Replace(" (DivX)", " ");
            return title;
        }

        /// <summary>
        /// Gives "CD n" when the basenames differ only in one series character, otherwise the full
        /// basename. Example: "movie.cd1" and "movie.cd2" differ at index 8, so "movie.cd2" becomes
        /// "CD 2".
        /// </summary>
        private string GetParShort(List<string> baseNames, string baseName)
        {
            int idx = FindSeriesIdx(baseNames);
            if (idx == -1)
                return baseName;
            
            char ch = baseName[idx];

            return "CD " + GetSeriesNumber(ch);
        }

        /// <summary>
        /// Compares each basename to the first, ignoring case. All must have the same length and
        /// differ at one single position, and both characters there must be in "12345abc".
        /// Otherwise the result is -1, as it also is when every name is identical.
        /// </summary>
        private int FindSeriesIdx(List<string> baseNames)
        {
            if (baseNames.Count == 0)
                return -1;

            string str = baseNames[0].ToLower();
            int strLen = str.Length;
            int diffIdx = -1;

            for (int k = 1; k < baseNames.Count; k++)
            {
                string str2 = baseNames[k].ToLower();
                if (str2.Length != strLen)
                    return -1;
                 for (int i = 0; i < strLen; i++)
                {
                    if (str2[i] != str[i])
                    {
                        if (!IsValidSeriesChar(str2[i]))
                            return -1;
                        if (!IsValidSeriesChar(str[i]))
                            return -1;
                        if (diffIdx == -1)
                            diffIdx = i;
                        else if (diffIdx != i)
                            return -1;
                    }
                }
            }

            return diffIdx;
        }

        /// <summary>
        /// Case is handled here because the character comes from the unlowered basename. Letters a
        /// to c map to 1 to 3, and anything unlisted gives 0.
        /// </summary>
        private int GetSeriesNumber(char ch)
        {
            if (ch == '1' || ch == 'a' || ch == 'A')
                return 1;
            if (ch == '2' || ch == 'b' || ch == 'B')
                return 2;
            if (ch == '3' || ch == 'c' || ch == 'C')
                return 3;
            if (ch == '4')
                return 4;
            if (ch == '5')
                return 5;
            return 0;
        }

        private bool IsValidSeriesChar(char ch)
        {
            const string validChars = "12345abc";

            return validChars.IndexOf(ch) != -1;
        }

        /// <summary>
        /// Empty inputs count as missing. Both present gives "basename - filegroup"; otherwise
        /// whichever one exists is returned, and "unnamed" when neither does.
        /// </summary>
        private string GetTaskName(string filegroupName, string parFileName)
        {
            if (StringUtil.IsEmpty(filegroupName))
                filegroupName = null;
            if (parFileName != null)
                parFileName = Par2Util.GetBasename(FileNameUtil.GetFilenameWithoutFolder(parFileName));
            if (StringUtil.IsEmpty(parFileName))
                parFileName = null;
            if (parFileName != null && filegroupName != null)
                return parFileName + " - " + filegroupName;
            if (filegroupName != null)
                return filegroupName;
            if (parFileName != null)
                return parFileName;
            return "unnamed";
        }
    }
}
