/*
 * Builds, parses and writes the app's own links, which point at threads, file lists, searches,
 * newsgroups, views or account details. The factory methods and ParseLink set a private target
 * kind and the public fields that kind needs, and the Is... properties and ToString read them
 * back. Numeric IDs travel in a compact text form: EncodeNumList turns a sorted, deduplicated ID
 * list into base-32 deltas, EncodeRLE shortens runs of single-digit deltas, and DecodeRLE with
 * DecodeNumList reverse both steps. ToString writes the same query keys that ParseLink reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NntpApp.util;

namespace NntpApp.nntp {
    /// <summary>
    /// The app's own link format, "zalrador:?" plus a query string. It covers threads, files,
    /// searches, newsgroups, views and account setup.
    /// </summary>
    public class ZalraDorLink {

        /// <summary>
        /// Digit alphabet for base-32 numbers, so index 0 is 'a' and 31 is 'F'. EncodeRLE also uses
        /// a character's index here as a repeat count, which caps runs at 31.
        /// </summary>
        private const String EncodeChars = "abcdefghijklmnopqrstuvwxyzABCDEF";

        enum TargetEnum {
            Thread,
            File,
            SearchFile,
            SearchThread,
            SearchImage,
            Newsgroup,
            View,
            ConfigAccount
        }

        private TargetEnum target;

        /// <summary>
        /// Assigned only by the ID constructor; file links may hold many IDs, while thread links
        /// get exactly one from their factories.
        /// </summary>
        private long[] ids;

        public String SearchText;
        public String SearchCategory;

        public String Newsgroup;

        public bool StartDownload;

        public bool Thumbnails;

        public String Title;

        public String View;

        public String User;
        public String Password;

        /// <summary>
        /// For view links made by ParseLink this is the whole query map, so it also holds the "v"
        /// key, which ToString skips.
        /// </summary>
        public Map<String, String> ViewParams;

        public Filegroup Filegroup;

        private ZalraDorLink(TargetEnum target, long[] ids) {
            this.target = target;
            this.ids = ids;
        }

        private ZalraDorLink(TargetEnum target, String searchText, String searchCategory) {
            this.target = target;
            this.SearchText = searchText;
            this.SearchCategory = searchCategory;
        }

        private ZalraDorLink(TargetEnum target) {
            this.target = target;
        }

        public bool IsThreadLink {
            get { return target == TargetEnum.Thread; }
        }

        public bool IsFileLink {
            get { return target == TargetEnum.File; }
        }

        public bool IsSearchThread {
            get { return target == TargetEnum.SearchThread; }
        }

        public bool IsSearchFile {
            get { return target == TargetEnum.SearchFile; }
        }

        public bool IsSearchImage {
            get { return target == TargetEnum.SearchImage; }
        }

        public bool IsSearch {
            get { return target == TargetEnum.SearchFile || target == TargetEnum.SearchThread || target == TargetEnum.SearchImage; }
        }

        public bool IsNewsgroup {
            get { return target == TargetEnum.Newsgroup; }
        }

        public bool IsView {
            get { return target == TargetEnum.View; }
        }

        public bool IsConfigAccount {
            get { return target == TargetEnum.ConfigAccount; }
        }

        public long[] IDs {
            get { return ids; }
        }

        public long ID {
            get {
                if (ids.Length > 0)
                    return ids[0];
                return -1;
            }
        }

        #region factory methods

        /// <summary>
        /// Returns null for an empty ID list, since ToString could not write such a link.
        /// </summary>
        public static ZalraDorLink NewFileLink(long[] ids, bool startDownload) {
            if (ids.Length == 0)
                return null;
            ZalraDorLink link = new ZalraDorLink(TargetEnum.File, ids);
            link.StartDownload = startDownload;
            return link;
        }

        public static ZalraDorLink NewThreadLink(long id, bool startDownload) {
            ZalraDorLink link = new ZalraDorLink(TargetEnum.Thread, new long[] { id });
            link.StartDownload = startDownload;
            link.Thumbnails = false;
            return link;
        }

        /// <summary>
        /// Thumbnail thread links never start a download; ToString writes them with the img flag,
        /// newsgroup and title instead of dl.
        /// </summary>
        public static ZalraDorLink NewThumbnailThreadLink(long id, String newsgroup, String title) {
            ZalraDorLink link = new ZalraDorLink(TargetEnum.Thread, new long[] { id });
            link.StartDownload = false;
            link.Thumbnails = true;
            link.Newsgroup = newsgroup;
            link.Title = title;
            return link;
        }

        public static ZalraDorLink NewSearchFileLink(String search, String category) {
            return new ZalraDorLink(TargetEnum.SearchFile, search, category);
        }

        public static ZalraDorLink NewSearchThreadLink(String search, String category) {
            return new ZalraDorLink(TargetEnum.SearchThread, search, category);
        }

        public static ZalraDorLink NewSearchImageLink(String search) {
            // Image searches carry an empty category, and ToString leaves the c key out for them.
            return new ZalraDorLink(TargetEnum.SearchImage, search, "");
        }

        public static ZalraDorLink NewSearchAuthorLink(String author, String category) {
            return NewSearchThreadLink(NntpUtil.GetUploaderQuery(author), category);
        }

        public static ZalraDorLink NewNewsgroupLink(String newsgroup) {
            ZalraDorLink link = new ZalraDorLink(TargetEnum.Newsgroup);
            link.Newsgroup = newsgroup;
            return link;
        }

        public static ZalraDorLink NewViewLink(String view, Map<String, String> viewParams) {
            ZalraDorLink link = new ZalraDorLink(TargetEnum.View);
            link.View = view;
            link.ViewParams = viewParams;
            return link;
        }

        public static ZalraDorLink NewConfigAccountLink(String user, String password) {
            ZalraDorLink link = new ZalraDorLink(TargetEnum.ConfigAccount);
            link.User = user;
            link.Password = password;
            return link;
        }

        #endregion factory methods

        /// <summary>
        /// Returns null for empty input, a missing "zalrador:?" prefix, or a query that matches no
        /// link kind. Keys are tried in a fixed order, f, t, qt, n, v, then user with password, so
        /// a query holding both f and t becomes a file link.
        /// </summary>
        public static ZalraDorLink ParseLink(String link) {
            if (StringUtil.IsEmpty(link))
                return null;

            link = link.Trim();

            if (!link.StartsWith("zalrador:?"))
                return null;
            link = link.Substring("zalrador:?".Length);
            Map<String, String> queryMap = QueryStringParser.Parse(link, Encoding.UTF8);
            bool dl = queryMap.ContainsKey("dl");
            if (queryMap.ContainsKey("f")) {
                long[] ids = DecodeNumList(queryMap["f"]);
                // A list that yields no IDs, such as one starting with a character outside the
                // format, gives null rather than an empty link.
                if (ids.Length == 0)
                    return null;
                return NewFileLink(ids, dl);
            } else if (queryMap.ContainsKey("t")) {
                long[] ids = DecodeNumList(queryMap["t"]);
                if (ids.Length == 0)
                    return null;
                // All three of img, ng and title are needed for a thumbnail link; otherwise only
                // the first decoded ID is kept and the dl flag applies.
                if (queryMap.ContainsKey("img") && queryMap.ContainsKey("ng") && queryMap.ContainsKey("title"))
                    return NewThumbnailThreadLink(ids[0], queryMap["ng"], queryMap["title"]);
                else
                    return NewThreadLink(ids[0], dl);
            } else if (queryMap.ContainsKey("qt")) {
                String type = queryMap["qt"];
                String query = queryMap["q"];
                String category = queryMap["c"];
                // File and thread searches need both q and c, image searches need only q, and any
                // other qt value gives null.
                if (("f" == type) && query != null && category != null)
                    return NewSearchFileLink(query, category);
                else if (("t" == type) && query != null && category != null)
                    return NewSearchThreadLink(query, category);
                else if (("i" == type) && query != null)
                    return NewSearchImageLink(query);
                else
                    return null;
            } else if (queryMap.ContainsKey("n")) {
                return NewNewsgroupLink(queryMap["n"]);
            } else if (queryMap.ContainsKey("v")) {
                return NewViewLink(queryMap["v"], queryMap);
            } else if (queryMap.ContainsKey("user") && queryMap.ContainsKey("password")) {
                return NewConfigAccountLink(queryMap["user"], queryMap["password"]);
            }

            return null;
        }

        /// <summary>
        /// Writes the link in the form ParseLink reads. Returns null for a kind with no form, a
        /// thread link with more than one ID, or a file link with no IDs.
        /// </summary>
        public override String ToString() {
            if (this.IsThreadLink) {
                if (ids.Length > 1)
                    return null;
                if (this.Thumbnails)
                    return "zalrador:?t=" + EncodeNumList(ids) + "&img&ng=" + URLEncoding.Encode(this.Newsgroup) + "&title=" + URLEncoding.Encode(this.Title);
                else {
                    String link = "zalrador:?t=" + EncodeNumList(ids);
                    if (this.StartDownload)
                        link += "&dl";
                    return link;
                }
            } else if (this.IsFileLink) {
                // File IDs come out sorted and without duplicates, so parsing the result may give
                // a shorter, reordered list: [150, 100, 100] is written as "de.bs." and read back
                // as [100, 150].
                if (ids.Length == 0)
                    return null;
                String link = "zalrador:?f=" + EncodeNumList(ids);
                if (this.StartDownload)
                    link += "&dl";
                return link;
            } else if (this.IsSearchThread)
                return "zalrador:?q=" + URLEncoding.Encode(this.SearchText) + "&qt=t&c=" + URLEncoding.Encode(this.SearchCategory);
            else if (this.IsSearchFile)
                return "zalrador:?q=" + URLEncoding.Encode(this.SearchText) + "&qt=f&c=" + URLEncoding.Encode(this.SearchCategory);
            else if (this.IsSearchImage)
                return "zalrador:?q=" + URLEncoding.Encode(this.SearchText) + "&qt=i";
            else if (this.IsNewsgroup)
                return "zalrador:?n=" + URLEncoding.Encode(this.Newsgroup);
            else if (this.IsView) {
                String link = "zalrador:?v=" + URLEncoding.Encode(this.View);
                if (this.ViewParams != null) {
                    foreach (String key in this.ViewParams.Keys) {
                        // The v key is written first, so it is skipped here; keys with an empty
                        // value are written bare, like dl.
                        if (key == "v")
                            continue;
                        String value = this.ViewParams[key];
                        link += "&" + URLEncoding.Encode(key);
                        if (!StringUtil.IsEmpty(value))
                            link += "=" + URLEncoding.Encode(value);
                    }
                }
                return link;
            } else if (this.IsConfigAccount)
                return "zalrador:?user=" + URLEncoding.Encode(this.User) + "&password=" + URLEncoding.Encode(this.Password);
            return null;
        }

        #region URL encode / decode

        /// <summary>
        /// Reads what EncodeNumList writes: letters gather a base-32 number that '.' ends and adds
        /// to the running total, a digit adds its own value at once, and ':' resets the total to
        /// zero. Each addition emits the total as the next ID, so "de.3bp." gives 100, then 103,
        /// then 150.
        /// </summary>
        private static long[] DecodeNumList(String str) {
            List<long> ids = new List<long>();
            str = DecodeRLE(str);
            StringBuilder buf = new StringBuilder();
            long lastId = 0;
            // Any other character ends parsing and keeps the IDs read so far; ParseLink treats an
            // empty result as invalid.
            foreach (char ch in str) {
                if (EncodeChars.IndexOf(ch) != -1)
                    buf.Append(ch);
                else if (ch == '.') {
                    if (buf.Length > 0) {
                        lastId += DecodeNum(buf.ToString());
                        ids.Add(lastId);
                        buf.Length = 0;
                    }
                } else if (ch == ':') {
                    lastId = 0;
                    buf.Length = 0;
                } else if (ch >= '0' && ch <= '9') {
                    lastId += ch - '0';
                    ids.Add(lastId);
                    buf.Length = 0;
                } else
                    break;
            }
            // A last number without a closing '.' still counts.
            if (buf.Length > 0) {
                lastId += DecodeNum(buf.ToString());
                ids.Add(lastId);
            }

            return ids.ToArray();
        }

        /// <summary>
        /// Returns null for a null or empty list. The smallest ID is written in full with a closing
        /// '.', then each further ID as its difference from the previous one: 1 to 9 as one digit,
        /// 10 or more as a base-32 number plus '.'. For [100, 103, 150] that is "de.", then "3",
        /// then "bp." for 47.
        /// </summary>
        private static String EncodeNumList(long[] ids) {
            if (ids == null || ids.Length == 0)
                return null;

            List<long> sortedIds = new List<long>(ids);
            sortedIds.Sort();

            StringBuilder buf = new StringBuilder();

            long lastId = sortedIds[0];
            buf.Append(EncodeNum(lastId));
            buf.Append(".");

            for (int i = 1; i < sortedIds.Count; i++) {
                long id = sortedIds[i];
                long diff = id - lastId;
                if (diff == 0)
                    continue;

                if (diff < 10)
                    buf.Append(diff);
                else {
                    buf.Append(EncodeNum(id - lastId));
                    buf.Append(".");
                }

                lastId = id;
            }

            // Runs of equal digits are then shortened, so the five IDs 100 to 104 become "de.1111"
            // and then "de.e1".
            return EncodeRLE(buf.ToString());
        }

        /// <summary>
        /// Writes a number in base 32 with the most significant digit first; 0 and every negative
        /// number give "a". For 100 the remainders 4 then 3 give "ed", reversed to "de".
        /// </summary>
        private static String EncodeNum(long num) {
            if (num <= 0)
                return "" + EncodeChars[0];

            StringBuilder buf = new StringBuilder();
            while (num > 0) {
                buf.Append(EncodeChars[(int)(num % 32)]);
                num /= 32;
            }

            return Reverse(buf.ToString());
        }

        private static long DecodeNum(String str) {
            long num = 0;
            foreach (char ch in str) {
                int idx = EncodeChars.IndexOf(ch);
                if (idx != -1)
                    num = num * 32 + idx;
            }

            return num;
        }

        private static String Reverse(String str) {
            StringBuilder buf = new StringBuilder();
            for (int i = str.Length - 1; i >= 0; i--)
                buf.Append(str[i]);
            return buf.ToString();
        }

        /// <summary>
        /// Replaces each run of two to 31 equal digits from 1 to 9 with the letter whose alphabet
        /// index is the run length, followed by the digit. Other characters and single digits are
        /// copied as they are. A run of 40 ones becomes "F1" plus "j1", for 31 and 9.
        /// </summary>
        private static String EncodeRLE(String str) {
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < str.Length; i++) {
                char ch = str[i];
                if (ch >= '1' && ch <= '9') {
                    int count = GetCharCount(str, i);
                    if (count == 1)
                        buf.Append(ch);
                    else {
                        buf.Append(EncodeChars[count]);
                        buf.Append(ch);
                        // Jumps to the run's last digit; the loop's own step then moves past it.
                        i += count - 1;
                    }
                } else
                    buf.Append(ch);
            }

            return buf.ToString();
        }

        private static int GetCharCount(String str, int idx) {
            char ch = str[idx];
            int count = 1;
            for (int i = idx + 1; i < str.Length; i++) {
                if (ch != str[i])
                    break;
                count++;
                // Stops at 31, the largest count one alphabet letter can hold.
                if (count >= 31)
                    break;
            }
            return count;
        }

        /// <summary>
        /// Undoes EncodeRLE: an alphabet letter right before a digit is read as that digit's repeat
        /// count, so the letter is removed and the digit written that many times. The count is
        /// cleared after use and by any character outside the alphabet, so "de.e1" gives "de.1111".
        /// </summary>
        private static String DecodeRLE(String str) {
            StringBuilder buf = new StringBuilder();
            int count = -1;
            for (int i = 0; i < str.Length; i++) {
                char ch = str[i];
                if (ch >= '1' && ch <= '9' && count != -1) {
                    buf.Length--;
                    for (int j = 0; j < count; j++)
                        buf.Append(ch);
                    count = -1;
                } else {
                    buf.Append(ch);
                    count = EncodeChars.IndexOf(ch);
                }
            }

            return buf.ToString();
        }

        #endregion URL encode / decode
    }
}
