/*
 * Defines the basic Usenet article record: identity, subject, author, date, size, newsgroup and an
 * upload flag. Subclasses override the part methods to model multipart posts. A set of comparers
 * orders article lists for the views. Per-message view state and the download path are not stored
 * on the object; they are read from and written to the shared ArticleStatus store, keyed by
 * MessageID. Binary persistence writes a one-byte type tag, then the fields. DeserializeType reads
 * that tag back to build the matching subclass before reading its fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using NntpApp.util;
using NntpApp.nntp.rar;
using NntpApp.nntp.server;
using NntpApp.nntp.verify;
using NntpApp.nntp.audio;

namespace NntpApp.nntp
{
    public class Article : IComparable<Article>, SerializeObject
    {
        public string MessageID;
        public string Subject;
        public string Author;
        public DateTime Date;
        public int Size;
        /// <summary>
        /// Null is written as an empty string. Only data of version 5 or later reads it back, so
        /// older data leaves it null.
        /// </summary>
        public string Newsgroup;
        private bool isUploadFile = false;

        /// <summary>
        /// These tag bytes are written first by SerializeType and read by DeserializeType to choose
        /// the class to build. Changing a value would make stored data load as a different type.
        /// </summary>
        protected const int TypeArticle = 1;
        protected const int TypeMulipartArticle = 2;
        protected const int TypeServer = 3;


        #region INTERFACE
        /// <summary>
        /// The getter reports true only while both the stored flag and Settings.FreezoneEnabled are
        /// set. The setter stores the flag regardless of the setting.
        /// </summary>
        public bool IsUploadFile
        {
            get { return isUploadFile && Settings.FreezoneEnabled; }
            set { isUploadFile = value; }
        }

        public virtual bool IsComplete()
        {
            return true;
        }

        public virtual bool IsMultipart()
        {
            return false;
        }

        public virtual int CountParts()
        {
            return 1;
        }

        /// <summary>
        /// A plain article is its own single part, so only number 1 yields a result. Any other
        /// number, including 0, gives null.
        /// </summary>
        public virtual Article GetPart(int num)
        {
            if (num != 1)
            {
                return null;
            }
            return this;
        }

        public virtual string ID
        {
            get { return null; }
        }

        /// <summary>
        /// The article's own newsgroup wins when it is non-empty. Otherwise the caller's fallback
        /// is returned unchanged.
        /// </summary>
        public string GetNewsgroup(string newsgroup)
        {
            if (StringUtil.IsNotEmpty(this.Newsgroup))
            {
                return this.Newsgroup;
            }
            return newsgroup;
        }
        #endregion


        #region SORTING
        /// <summary>
        /// Verify articles always sort after all other articles. Among themselves they are ordered
        /// by subject only. Other articles are ordered by subject, then date. Example: a
        /// 200,000-byte verify article sorts after a 5,000-byte ".rar" post whatever their subjects
        /// are.
        /// </summary>
        public class SortSubjectX : IComparer
        {
            public int Compare(object oa, object ob)
            {
                Article a = (Article)oa;
                Article b = (Article)ob;

                if (IsVerify(a))
                {
                    if (!IsVerify(b))
                    {
                        return 1;
                    }
                    return String.Compare(a.Subject, b.Subject);
                }
                else if (IsVerify(b))
                {
                    return -1;
                }

                int ret = String.Compare(a.Subject, b.Subject);
                if (ret != 0)
                {
                    return ret;
                }
                else
                {
                    return a.Date.CompareTo(b.Date);
                }
            }

            /// <summary>
            /// An article counts as a verify article here only at 100,000 bytes or more and when
            /// VerifyUtil also recognizes it.
            /// </summary>
            private bool IsVerify(Article x)
            {
                return x.Size >= 100 * 1000 && VerifyUtil.IsVerifyArticle(x);
            }
        }

        /// <summary>
        /// The ordering itself is left to StringUtil.SortBySeries, with the subject as the key for
        /// each article.
        /// </summary>
        public static void SortBySubject(List<Article> articles)
        {
            StringUtil.SortBySeries<Article>(articles, _GetArticleSubject);
        }

        private static string _GetArticleSubject(Article article)
        {
            return article.Subject;
        }

        /// <summary>
        /// This is the natural order: subject first, then date as the tie-breaker. It dereferences
        /// Subject, so a null subject on this article throws.
        /// </summary>
        public int CompareTo(Article other)
        {
            int ret = Subject.CompareTo(other.Subject);
            if (ret != 0)
            {
                return ret;
            }
            else
            {
                return Date.CompareTo(other.Date);
            }
        }

        public class SortAuthor : IComparer<Article>
        {
            public int Compare(Article a, Article b)
            {
                int ret = a.Author.CompareTo(b.Author);
                if (ret != 0)
                {
                    return ret;
                }
                else
                {
                    return a.Date.CompareTo(b.Date);
                }
            }
        }

        public class SortParts : IComparer<Article>
        {
            public int Compare(Article a, Article b)
            {
                // The part counts are subtracted, so articles with fewer parts come first.
                // Example: 3 parts against 10 gives -7.
                int ret = a.CountParts() - b.CountParts();
                if (ret != 0)
                {
                    return ret;
                }
                else
                {
                    return a.Date.CompareTo(b.Date);
                }
            }
        }

        /// <summary>
        /// Larger articles come first. Equal sizes fall back to ascending date.
        /// </summary>
        public class SortSize : IComparer<Article>
        {
            public int Compare(Article a, Article b)
            {
                if (a.Size > b.Size)
                {
                    return -1;
                }
                else if (a.Size < b.Size)
                {
                    return 1;
                }
                else
                {
                    return a.Date.CompareTo(b.Date);
                }
            }
        }

        public class SortDate : IComparer<Article>
        {
            public int Compare(Article a, Article b)
            {
                return a.Date.CompareTo(b.Date);
            }
        }

        public class SortState : IComparer<Article>
        {
            /// <summary>
            /// When down is true the order of GetState is kept. When it is false the order is
            /// negated. Subject ties are always ascending, whichever way this is set.
            /// </summary>
            bool down;

            public SortState(bool down)
            {
                this.down = down;
            }

            public int Compare(Article a, Article b)
            {
                int ret = a.GetState().CompareTo(b.GetState());
                if (ret != 0)
                {
                    if (!down)
                    {
                        ret = -ret;
                    }
                    return ret;
                }
                else
                {
                    return a.Subject.CompareTo(b.Subject);
                }
            }
        }

        public class SortNewsgroup : DelegateComparer<Article>
        {
            public override IComparable Get(Article article)
            {
                return article.Newsgroup;
            }

            public override IComparable Get2(Article article)
            {
                return article.Subject;
            }
        }

        /// <summary>
        /// Gives 1 for files AudioPlayerUtil treats as audio and 2 for all others. The subject is
        /// supplied through Get2.
        /// </summary>
        public class SortAudio : DelegateComparer<Article>
        {
            public override IComparable Get(Article article)
            {
                return AudioPlayerUtil.IsAudioFile(article) ? 1 : 2;
            }

            public override IComparable Get2(Article article)
            {
                return article.Subject;
            }
        }

        public class SortTransferQueue : DelegateComparer<Article>
        {
            public override IComparable Get(Article article)
            {
                return GetSortOrder(article);
            }

            public override IComparable Get2(Article article)
            {
                return article.Subject;
            }

            /// <summary>
            /// Example ranks: a verify article under 100 KiB gives 1, and one at 100 KiB or more
            /// gives 4. A subject containing ".nfo" under 32 KiB gives 1. Any other subject
            /// containing ".rar" gives 2, and everything else gives 3. The ".nfo" test runs before
            /// the ".rar" test, so a small subject containing both ranks 1.
            /// </summary>
            private int GetSortOrder(Article article)
            {
                string s = article.Subject.ToLower();
                if (VerifyUtil.IsVerifyArticle(article))
                {
                    if (article.Size < 100 * 1024) return 1; else return 4;
                }
                else if (s.IndexOf(".nfo") != -1 && article.Size < 32 * 1024) return 1;
                else if (s.IndexOf(".rar") != -1) return 2;
                else return 3;
            }
        }
        #endregion



        #region VIEW STATE
        /// <summary>
        /// A status is read with create set to false, so checking state never adds an entry to the
        /// store. A missing entry reads as not downloaded.
        /// </summary>
        public bool IsDownloaded
        {
            get
            {
                var status = ArticleStatus.Instance.Get(MessageID, false);
                return status != null && status.ArticleState == ViewState.Download;
            }
        }

        public bool IsRequested
        {
            get
            {
                var status = ArticleStatus.Instance.Get(MessageID, false);
                return status != null && status.ArticleState == ViewState.Requested;
            }
        }

        /// <summary>
        /// Articles without a MessageID have no key in the store, so the call does nothing.
        /// Otherwise the entry is created if needed and written back.
        /// </summary>
        public void SetState(ViewState viewState)
        {
            if (MessageID == null)
            {
                return;
            }

            var status = ArticleStatus.Instance.Get(MessageID, true);
            status.ArticleState = viewState;
            ArticleStatus.Instance.Set(MessageID, status);
        }

        /// <summary>
        /// Both a null MessageID and a missing status entry report New. This lets sorting by state
        /// work for articles that were never touched.
        /// </summary>
        public ViewState GetState()
        {
            if (MessageID == null)
            {
                return ViewState.New;
            }

            var status = ArticleStatus.Instance.Get(MessageID, false);
            if (status == null)
            {
                return ViewState.New;
            }

            return status.ArticleState;
        }

        /// <summary>
        /// The recorded path is returned only while the file still exists on disk. Any failure
        /// during the lookup also yields null rather than throwing.
        /// </summary>
        public string DownloadFile
        {
            get
            {
                try
                {
                    var status = ArticleStatus.Instance.Get(MessageID, false);
                    if (status == null || status.DownloadPath == null || !File.Exists(status.DownloadPath))
                    {
                        return null;
                    }
                    return status.DownloadPath;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            set
            {
                // Recording a path also sets the state to Download, so IsDownloaded and
                // DownloadFile agree after the call.
                var status = ArticleStatus.Instance.Get(MessageID, true);
                status.ArticleState = ViewState.Download;
                status.DownloadPath = value;
                ArticleStatus.Instance.Set(MessageID, status);
            }
        }
        #endregion

        #region MESSAGE ID


        /// <summary>
        /// Passes the list straight to ServerArticle. There, only server articles that still lack
        /// part message IDs are fetched.
        /// </summary>
        public static void PrefetchMessageIDs(List<Article> articles)
        {
            ServerArticle.PrefetchServerArticles(articles);
        }
        #endregion


        #region Serialization
        /// <summary>
        /// The field order here must match Deserialize exactly. Null MessageID, Subject or Author
        /// are not replaced with empty strings here, unlike Newsgroup.
        /// </summary>
        public virtual void Serialize(BinaryWriter w)
        {
            w.Write(MessageID);
            w.Write(Subject);
            w.Write(Author);
            SerializeUtil.WriteDate(w, Date);
            w.Write(Size);
            w.Write(Newsgroup != null ? Newsgroup : "");
            // The effective property value is written. An upload flag set while
            // Settings.FreezoneEnabled is off is therefore stored as false.
            w.Write(IsUploadFile);
        }

        /// <summary>
        /// The version gates the fields added later. Newsgroup is read from version 5 on, and the
        /// upload flag from version 102 on. Older data gets null and false.
        /// </summary>
        public virtual void Deserialize(BinaryReader r, int version)
        {
            MessageID = r.ReadString();
            Subject = r.ReadString();
            Author = r.ReadString();
            Date = SerializeUtil.ReadDate(r);
            Size = r.ReadInt32();

            Newsgroup = version >= 5 ? r.ReadString() : null;
            IsUploadFile = version >= 102 ? r.ReadBoolean() : false;
        }

        public int SerializeVersion()
        {
            return 102;
        }

        /// <summary>
        /// The tag byte goes first so that DeserializeType knows which class to build before
        /// reading the body through the virtual Serialize.
        /// </summary>
        public void SerializeType(BinaryWriter w)
        {
            int t = TypeArticle;
            if (this is ArticleMultipart)
            {
                t = TypeMulipartArticle;
            }
            else if (this is ServerArticle)
            {
                t = TypeServer;
            }

            w.Write((byte)t);
            Serialize(w);
        }

        /// <summary>
        /// The tag byte picks the concrete class, and then that class's own Deserialize reads the
        /// rest. An unknown tag throws instead of guessing, so the stream is not read further.
        /// </summary>
        public static Article DeserializeType(BinaryReader r, int version)
        {
            int type = r.ReadByte();
            Article article;
            if (type == TypeArticle)
            {
                article = new Article();
            }
            else if (type == TypeMulipartArticle)
            {
                article = new ArticleMultipart();
            }
            else if (type == TypeServer)
            {
                article = new ServerArticle();
            }
            else
            {
                throw new Exception("Invalid article type: " + type);
            }

            article.Deserialize(r, version);
            return article;
        }

        /// <summary>
        /// Resets the core fields to empty values and sets the date to the current time. Newsgroup
        /// and the upload flag are left as they are.
        /// </summary>
        public virtual void SerializeClear()
        {
            MessageID = "";
            Subject = "";
            Author = "";
            Date = DateTime.Now;
            Size = 0;
        }
        #endregion
    }
}
