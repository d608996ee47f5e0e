using System;
using System.Collections.Generic;
using System.Text;
using NntpApp.nntp.server;
using NntpApp.par;
using NntpApp.util;

namespace NntpApp.nntp.autodl {
    /// <summary>
    /// Searches files that are missing at the moment.
    /// </summary>
    public class DownloadFileSearch {
        /// <summary>
        /// Last search.
        /// </summary>
        private static DateTime LastSearchTime = DateTime.MinValue;

        /// <summary>
        /// Special lock for the next RPC request.
        /// </summary>
        private static Object LastRPCSync = new Object();

        /// <summary>
        /// Some scripts are not working correctly, when the requests are coming too frequently ...
        /// </summary>
        private static DateTime LastRPCRequest = DateTime.MinValue;

        /// <summary>
        /// Seconds to wait between each search.
        /// </summary>
        private static int WaitSecondsBetweenSearches = 15;

        /// <summary>
        /// Seconds to wait between each rpc query.
        /// </summary>
        private static int WaitSecondsRPCRequest = 2;

        /// <summary>
        /// True, when search was successful.
        /// </summary>
        public bool SearchSuccess = false;

        /// <summary>
        /// True, when something new was found during a search.
        /// </summary>
        public bool FoundNewArticles = false;

        /// <summary>
        /// DownloadTask.
        /// </summary>
        private DownloadTask task;

        /// <summary>
        /// All file descriptions.
        /// </summary>
        private List<FileDescription> allFiles;

        /// <summary>
        /// Filenames of all missing files.
        /// </summary>
        private List<FileDescription> missingFiles;

        /// <summary>
        /// Search result database.
        /// </summary>
        private SearchResultDatabase db;

        /// <summary>
        /// Random generator.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Creates a search based on the given DownloadTask.
        /// </summary>
        public DownloadFileSearch(DownloadTask task) {
            this.task = task;
        }

        /// <summary>
        /// This method performs the whole search.
        /// </summary>
        public void Run() {


            try {
                // get missing files
                allFiles = task.ParRepairStatus.FileDescriptions;
                // Only files not yet Complete or Renamed are searched for; every later search step
                // reads this list rather than allFiles.
                missingFiles = RemoveAlreadyExistingFiles(allFiles);

                // load database
                if (task.SearchDatabase == null) {
                    // The database is kept on the task, so results found here carry over to the
                    // next Run of a new DownloadFileSearch for the same task.
                    task.SearchDatabase = new SearchResultDatabase(task);
                }
                db = task.SearchDatabase;

                // log
                task.Log("status_Search");

                // perform search
                SearchKnownThreads();
                // The steps always run in this order: known threads first, then keyword, basename
                // and direct filename queries. Each step returns early on its own, so one empty
                // step never blocks the others.
                SearchKeywords();
                SearchBasename();
                SearchDirectFilenames();

            } finally {
                // set last search time
                LastSearchTime = DateTime.Now;
                // set number of searches, when searching succeeded
                if (SearchSuccess) {
                    // NumSearches only grows when SearchSuccess was set, either by an answered
                    // request or by one of the error codes HandleError treats as final. A failed
                    // connection therefore leaves the backoff unchanged and allows an early retry.
                    task.NumSearches++;
                    task.SearchLastTime = DateTime.Now;
                    // The next search time is read from the count that was just incremented. For
                    // example, the sixth successful search (count 6) schedules the next one 15
                    // minutes later.
                    task.SearchNextTime = DateTime.Now + GetNextWaitTime();
                }
            }
        }

        /// <summary>
        /// Returns seconds to wait before the next search.
        /// </summary>
        public TimeSpan GetWaitTime() {
            DateTime now = DateTime.Now;
            // wait some time between each search (increases performance)
            if (LastSearchTime != DateTime.MinValue) {
                // Global pacing across all tasks: at least WaitSecondsBetweenSearches seconds
                // after the last Run of any instance. If the last search was 5 s ago, 10 s remain.
                TimeSpan waitTime = LastSearchTime + new TimeSpan(0, 0, WaitSecondsBetweenSearches) - now;
                double ws = waitTime.TotalSeconds;
                // A remaining time outside the range (0, 15 s), for instance after the system
                // clock moved backwards, is ignored instead of being returned.
                if (ws > 0 && ws < WaitSecondsBetweenSearches) {
                    return waitTime;
                }
            }

            // wait some time, depending on number of searches.
            if (task.NumSearches > 0 && now > task.SearchLastTime && now < task.SearchNextTime) {
                // The per-task backoff only applies while now lies between the last search and the
                // scheduled next one. A clock that moved back before SearchLastTime disables it.
                return task.SearchNextTime - now;
            }

            // TimeSpan.MinValue means "no wait". Callers have to check for this value rather than
            // for zero.
            return TimeSpan.MinValue;
        }

        /// <summary>
        /// Returns next wait time (when searching is finished).
        /// </summary>
        private TimeSpan GetNextWaitTime() {
            // Backoff by number of completed searches: 1 minute up to 5, 15 minutes up to 10, 1
            // minute up to 20, 4 minutes up to 30, 12 hours up to 40, 1 day up to 50, 5 days up to
            // 60, and 15 days after that.
            int numSearches = task.NumSearches;
            if (numSearches <= 5) {
                return new TimeSpan(0, 1, 0);
            }

            if (numSearches <= 10) {
                return new TimeSpan(0, 15, 0);
            }

            if (numSearches <= 20) {
                return new TimeSpan(0, 1, 0);
            }

            if (numSearches <= 30) {
                return new TimeSpan(0, 4, 0);
            }

            if (numSearches <= 40) {
                return new TimeSpan(12, 0, 0);
            }

            if (numSearches <= 50) {
                return new TimeSpan(24, 0, 0);
            }

            if (numSearches <= 60) {
                return new TimeSpan(24 * 5, 0, 0);
            }

            return new TimeSpan(24 * 15, 0, 0);
        }

        /// <summary>
        /// Performs a keywords-based search.
        /// </summary>
        private void SearchKeywords() {
            // Searching stops once 105 % is available, which leaves room for some surplus before
            // keyword and basename queries are dropped.
            if (task.AvailablePercent >= 105) {
                return;
            }

            // When more than three files are missing, there is a one-in-two chance that keywords
            // come from the missing files only. Otherwise all files are used, which gives broader
            // queries.
            bool searchMissing = missingFiles.Count > 3 && rnd.Next(2) == 0;
            List<FileDescription> files = searchMissing ? missingFiles : allFiles;
            string[] filenames = new string[files.Count];
            for (int i = 0; i < files.Count; i++) {
                filenames[i] = files[i].FileName;
            }

            if (filenames.Length == 0) {
                // nothing missing anymore
                return;
            }

            // find common letters in all filenames
            List<string> keywords = FindMoreFilesUtil.FindKeywords(filenames, 4);

            // With no common keyword of at least four characters, no query is built.
            if (keywords.Count == 0) {
                return;
            }

            string query = ListUtil.Join(keywords, " ");

            // filter hopeless keywords
            if (query == "mp3" || query == "rar") {
                return;
            }

            // search
            Search(query);
        }

        /// <summary>
        /// Performs a basename-based search.
        /// </summary>
        private void SearchBasename() {
            if (task.AvailablePercent >= 105) {
                return;
            }

            string basename = task.BaseName;
            // Basenames shorter than three characters are skipped. The name is quoted so it is
            // searched as a phrase.
            if (StringUtil.IsEmpty(basename) || basename.Length < 3) {
                return;
            }

            // search
            Search("\"" + basename + "\"");
        }

        /// <summary>
        /// Performs a search based on some directly searched filenames.
        /// </summary>
        private void SearchDirectFilenames() {
            // Unlike the other steps, this one keeps running up to exactly 100 % and stops only
            // above it.
            if (task.AvailablePercent > 100) {
                return;
            }

            // At most five rounds, each with up to three filenames. A round that raises
            // AvailablePercent allows another round.
            for (int roundIndex = 0; roundIndex < 5; roundIndex++) {
                int oldAvailablePercent = task.AvailablePercent;

                // find missing files
                List<FileDescription> list = new List<FileDescription>();
                foreach (FileDescription fd in missingFiles) {
                    // Files the database has already located are not queried again.
                    if (!db.IsFileLocated(fd)) {
                        list.Add(fd);
                    }
                }

                // stop searching, when everything is found
                if (list.Count == 0) {
                    return;
                }

                // select random file
                list = SelectRandomFiles(list, 3);
                if (list.Count == 0) {
                    return;
                }

                // get query string
                StringBuilder sb = new StringBuilder();
                foreach (FileDescription fd in list) {
                    if (sb.Length > 0) {
                        sb.Append(" OR ");
                    }
                    string filenameLow = fd.FileNameOriginal.ToLower();
                    // Names are lowercased and quoted, then joined with OR, for example "a.r01" OR
                    // "a.r02".
                    sb.Append("\"" + filenameLow + "\"");
                }
                string query = sb.ToString();

                // search
                Search(query);

                // stop when nothing new was found.
                if (task.AvailablePercent <= oldAvailablePercent) {
                    break;
                }
            }
        }

        /// <summary>
        /// Performs a search of alread known threads.
        /// </summary>
        private void SearchKnownThreads() {
            // The IDs are copied into a list because SelectRandom needs a list to pick from.
            List<long> knownThreadIDs = new List<long>(db.GetKnownThreadIDs());

            if (knownThreadIDs.Count == 0) {
                // nothing was found yet
                return;
            }

            task.Log("log_search_thread");
            try {
                List<Article> list = new List<Article>();
                using (RpcClient client = new RpcClient(RpcClient.ServerType.SearchAnonymous)) {
                    Set<long> loadedThreads = new Set<long>();
                    // Up to five distinct threads, or fewer if fewer are known. Duplicate random
                    // picks are skipped without a request, so the loop only ends once enough
                    // distinct IDs have been drawn.
                    while (loadedThreads.Count < Math.Min(5, knownThreadIDs.Count)) {
                        if (knownThreadIDs.Count == 0) {
                            break;
                        }

                        // get random threadid
                        long randomID = ListUtil.SelectRandom(knownThreadIDs);

                        // prevent reloading a thread
                        if (loadedThreads.Add(randomID)) {
                            // delay request
                            DelayRPCRequest();

                            // retrieve thread
                            Filegroup fileThread;
                            List<Article> files = client.GetThreadFiles(randomID, out fileThread);
                            list.AddRange(files);
                        }
                    }
                    // limit number of performed requests
                    SearchSuccess = true;
                }
                // Results are processed after the client is disposed. A failure in any thread
                // request drops everything collected in this step.
                ProcessSearchResults(list);
            } catch (Exception ex) {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Selects some random files.
        /// </summary>
        private List<FileDescription> SelectRandomFiles(List<FileDescription> list, int num) {
            Set<FileDescription> set = new Set<FileDescription>();
            num = Math.Min(list.Count, num);
            // Ends only after num distinct non-null entries have been drawn. num is capped at the
            // list size, so an empty list returns immediately.
            while (set.Count < num) {
                FileDescription fd = ListUtil.SelectRandom(list);
                if (fd != null && !set.Contains(fd)) {
                    set.Add(fd);
                    continue;
                }
            }
            return new List<FileDescription>(set.GetEntries());
        }

        /// <summary>
        /// Performs a search and processes the results.
        /// </summary>
        private void Search(string query) {
            try {
                task.Log("log_search_query", query);

                // delay request
                DelayRPCRequest();

                List<Article> files;
                using (RpcClient client = new RpcClient(RpcClient.ServerType.SearchAnonymous)) {
                    files = client.SearchFiles(query, "ALL", true, true);
                }

                // limit number of performed requests
                SearchSuccess = true;

                task.Log("log_search_results", files.Count);

                ProcessSearchResults(files);
            } catch (Exception ex) {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Processes obtained search results.
        /// </summary>
        private void ProcessSearchResults(List<Article> articles) {
            if (ListUtil.IsEmpty(articles)) {
                return;
            }

            foreach (Article article in articles) {
                if (db.ProcessArticle(article)) {
                    // The flag stays true once set. One new article is enough for it to remain
                    // true for the rest of this search.
                    FoundNewArticles = true;
                }
            }

            // Progress is updated once per batch, not once per article.
            task.UpdateProgress();
        }

        /// <summary>
        /// Handles search errors.
        /// </summary>
        private void HandleError(Exception e) {
            // Ignore exceptions that have a certain code.
            // This means, that the search must not be executed anymore.
            if (e is RpcException) {
                // These codes count as a completed search, so the backoff still advances. Any
                // other exception is dropped without logging and does not advance it.
                switch (((RpcException)e).ErrorCode) {
                    case 2:
                    case 4:
                    case 5:
                    case 6:
                    case 12:
                        // nothing found -> stop search
                        task.LogError(e);
                        SearchSuccess = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Removes all already existing files from the given list.
        /// </summary>
        private List<FileDescription> RemoveAlreadyExistingFiles(List<FileDescription> fileDescriptions) {
            List<FileDescription> list = new List<FileDescription>();
            foreach (FileDescription fd in fileDescriptions) {
                if (fd.Status != FileStatus.Complete && fd.Status != FileStatus.Renamed) {
                    list.Add(fd);
                }
            }
            return list;
        }

        /// <summary>
        /// Delays the next rpc request.
        /// </summary>
        private void DelayRPCRequest() {
            long waitMillis = 0;
            // The lock only covers reading and stamping the shared time. Sleeping happens outside
            // it, so concurrent callers are not serialized behind a sleeper.
            lock (LastRPCSync) {
                if (LastRPCRequest != DateTime.MinValue) {
                    // Time still left in the 2 s gap, capped at 2 s in case the clock moved
                    // backwards. Example: a previous request 500 ms ago gives a 1500 ms wait.
                    waitMillis = (long)(WaitSecondsRPCRequest * 1000 - (DateTime.Now - LastRPCRequest).TotalMilliseconds);
                    waitMillis = Math.Min(WaitSecondsRPCRequest * 1000, waitMillis);
                }
                // The stamp records when the request was allowed, not when the wait ends. A second
                // caller arriving right after therefore sees a shorter gap.
                LastRPCRequest = DateTime.Now;
            }
            if (waitMillis > 0) {
                System.Threading.Thread.Sleep((int)waitMillis);
            }
        }
    }
}
