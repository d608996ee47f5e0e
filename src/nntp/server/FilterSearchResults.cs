using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.server {
    /// <summary>
    /// Filters search results.
    /// </summary>
    public class FilterSearchResults {
        private bool filterErotica;
        private Map<string, bool> includeNewsgroups = new Map<string, bool>();

        public FilterSearchResults() {
            // The erotic setting is read once. Changing it later has no effect on an existing
            // filter.
            filterErotica = AppConfig.Instance.GetFilterErotic();
        }

        /// <summary>
        /// True, when the given article should be included in the result list.
        /// </summary>
        public bool IncludeArticle(Article article) {
            return IncludeNewsgroup(article.Newsgroup);
        }

        /// <summary>
        /// True, when the given article should be included in the result list.
        /// </summary>
        public bool IncludeFilegroup(Filegroup thread) {
            return IncludeNewsgroup(thread.Newsgroup);
        }

        /// <summary>
        /// Filters the given list of articles.
        /// </summary>
        public List<Article> FilterArticles(List<Article> articles) {
            List<Article> result = new List<Article>();
            foreach (Article article in articles) {
                if (IncludeArticle(article)) {
                    result.Add(article);
                }
            }
            return result;
        }

        /// <summary>
        /// Filters the given list of filegroups.
        /// </summary>
        public List<Filegroup> FilterFilegroups(List<Filegroup> filegroups) {
            List<Filegroup> result = new List<Filegroup>();
            foreach (Filegroup filegroup in filegroups) {
                if (IncludeFilegroup(filegroup)) {
                    result.Add(filegroup);
                }
            }
            return result;
        }

        /// <summary>
        /// True, when the given newsgroup shold be included in the result list.
        /// </summary>
        public bool IncludeNewsgroup(String newsgroup) {
            if (newsgroup == null) {
                // Articles without a newsgroup are always included.
                return true;
            }
            if (includeNewsgroups.ContainsKey(newsgroup)) {
                // Decisions are cached per newsgroup name, so each name is checked only once per
                // filter instance.
                return includeNewsgroups[newsgroup];
            }

            bool result = true;

            // erotic filter
            if (filterErotica && NntpUtil.IsEroticNewsgroup(newsgroup)) {
                result = false;
            }

            // remember
            includeNewsgroups[newsgroup] = result;

            return result;
        }
    }
}
