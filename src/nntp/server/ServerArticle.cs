/*
 * Represents an article listed by the RPC server, identified by FileID. The message IDs of its
 * parts are loaded from the server on demand. FetchParts loads one article when a part is
 * requested, and PrefetchServerArticles loads many in batches of 50. Both fill Parts through
 * InitMessageIDs, which also sets LoadedParts. Each part is a plain article copying the parent's
 * metadata. Serialization extends the base layout with the server fields and, once loaded, the
 * parts, each with its own version.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NntpApp.util;

namespace NntpApp.nntp.server
{
    public class ServerArticle : Article
    {
        public long FileID;
        public long ThreadID;
        public int TotalParts;
        public bool Complete;
        private bool LoadedParts;
        /// <summary>
        /// Keyed by part number as reported by the server.
        /// </summary>
        private Map<int, ServerArticlePart> Parts = new Map<int, ServerArticlePart>();


        #region CONSTRUCTOR
        /// <summary>
        /// Articles start as complete. Only SetIsComplete, or data of version 4 or later, changes
        /// this.
        /// </summary>
        public ServerArticle()
            : base()
        {
            Complete = true;
        }
        #endregion


        #region INTERFACE
        public override bool IsComplete()
        {
            return Complete;
        }

        /// <summary>
        /// The ID is "u" followed by FileID. Example: FileID 42 gives "u42".
        /// </summary>
        public override String ID
        {
            get
            {
                return "u" + FileID;
            }
        }

        public void SetIsComplete(bool isComplete)
        {
            Complete = isComplete;
        }

        public override bool IsMultipart()
        {
            return TotalParts > 1;
        }

        public override int CountParts()
        {
            return TotalParts;
        }

        /// <summary>
        /// A single-part article returns itself without contacting the server. Otherwise the parts
        /// are fetched once, and whatever Parts holds for the number is returned.
        /// </summary>
        public override Article GetPart(int number)
        {
            if (TotalParts == 1 && number == 1)
            {
                return this;
            }
            FetchParts();
            return Parts[number];
        }

        private void FetchParts()
        {
            lock (this)
            {
                // The fetch runs under the lock, so a concurrent caller waits until Parts is filled
                // and does not fetch twice. A fetch that fails all three tries is never retried.
                if (LoadedParts)
                {
                    return;
                }
                // The flag is set before the attempts, so failure in all three still counts as
                // loaded.
                LoadedParts = true;
                if (TotalParts == 1)
                {
                    return;
                }
                for (int i = 0; i < 3; i++)
                {
                    // The account configuration decides which server type each try connects to.
                    RpcClient rpc = new RpcClient(
                        AppConfig.Instance.IsAccountConfigured()
                        ? RpcClient.ServerType.LoggedIn : RpcClient.ServerType.LoggedOut);
                    try
                    {
                        List<ServerPart> parts = rpc.GetParts(FileID);
                        InitMessageIDs(parts);
                        break;
                    }
                    catch (Exception ee)
                    {
                        AppEvents.Error(ee);
                    }
                    finally
                    {
                        rpc?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// True only for multipart articles whose parts have not been loaded or attempted yet.
        /// These are the articles the batch prefetch selects.
        /// </summary>
        public bool NeedsMessageIDs()
        {
            return !LoadedParts && TotalParts > 1;
        }

        /// <summary>
        /// Each part copies author, date, subject, newsgroup and the upload flag from the parent,
        /// and takes its own message ID and size. A repeated part number overwrites the earlier
        /// entry.
        /// </summary>
        public void InitMessageIDs(List<ServerPart> parts)
        {
            lock (this)
            {
                LoadedParts = true;
                foreach (ServerPart part in parts)
                {
                    ServerArticlePart sa = new ServerArticlePart();
                    sa.MessageID = part.MessageID;
                    sa.Size = part.Size;
                    sa.Author = Author;
                    sa.Date = Date;
                    sa.Subject = Subject;
                    sa.Newsgroup = Newsgroup;
                    sa.IsUploadFile = IsUploadFile;
                    Parts[part.PartNum] = sa;
                }
            }
        }

        public static void PrefetchServerArticles(List<Article> articles)
        {
            try
            {
                List<ServerArticle> arc = new List<ServerArticle>();
                foreach (Article article in articles)
                {
                    if (article is ServerArticle)
                    {
                        ServerArticle sa = (ServerArticle)article;
                        if (sa.NeedsMessageIDs())
                        {
                            arc.Add(sa);
                        }
                    }
                }
                if (arc.Count == 0)
                {
                    return;
                }

                // The list is sent in batches of at most 50. Example: 120 articles go as 50, 50
                // and 20. Finished batches are removed, so a retry after a failure resumes with
                // the articles still left. There are at most three attempts in total.
                for (int i = 0; i < 3 && arc.Count > 0; i++)
                {
                    try
                    {
                        RpcClient rpc = new RpcClient(
                            AppConfig.Instance.IsAccountConfigured()
                            ? RpcClient.ServerType.LoggedIn : RpcClient.ServerType.LoggedOut);
                        try
                        {
                            while (arc.Count > 0)
                            {
                                int numToFetch = Math.Min(arc.Count, 50);
                                long[] fileIDs = new long[numToFetch];
                                for (int j = 0; j < numToFetch; j++)
                                {
                                    fileIDs[j] = arc[j].FileID;
                                }
                                Map<long, List<ServerPart>> fileIdsToParts = rpc.GetPartsBatch(fileIDs);

                                for (int j = 0; j < numToFetch; j++)
                                {
                                    ServerArticle sa = arc[j];
                                    List<ServerPart> parts =
                                        fileIdsToParts[sa.FileID];
                                    // Articles missing from the reply are still removed from the
                                    // list. They keep LoadedParts false, so a later FetchParts can
                                    // load them.
                                    if (parts != null)
                                    {
                                        sa.InitMessageIDs(parts);
                                    }
                                }

                                arc.RemoveRange(0, numToFetch);
                            }
                            break;
                        }
                        finally
                        {
                            rpc?.Dispose();
                        }
                    }
                    catch (Exception ee)
                    {
                        AppEvents.Error(ee);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion


        #region SERIALIZE
        /// <summary>
        /// This layout differs from the base class: FileID and ThreadID sit between Size and
        /// Newsgroup. Deserialize must read in the same order.
        /// </summary>
        public override void Serialize(BinaryWriter w)
        {
            w.Write(MessageID);
            w.Write(Subject);
            w.Write(Author);
            SerializeUtil.WriteDate(w, Date);
            w.Write(Size);
            w.Write(FileID);
            w.Write(ThreadID);
            w.Write(Newsgroup);
            w.Write(TotalParts);
            w.Write(Complete);
            w.Write(IsUploadFile);

            w.Write(LoadedParts);
            // Each part is written as a true marker, the part number, the part's own version and
            // its body. A final false ends the list.
            if (LoadedParts)
            {
                foreach (int num in Parts.Keys)
                {
                    w.Write(true);
                    w.Write(num);
                    Article art = Parts[num];
                    w.Write(art.SerializeVersion());
                    art.Serialize(w);
                }
                w.Write(false);
            }
        }

        public override void Deserialize(BinaryReader r, int version)
        {
            MessageID = r.ReadString();
            Subject = r.ReadString();
            Author = r.ReadString();
            Date = SerializeUtil.ReadDate(r);
            Size = r.ReadInt32();
            FileID = r.ReadInt64();
            ThreadID = r.ReadInt64();
            Newsgroup = r.ReadString();
            TotalParts = r.ReadInt32();
            // Data before version 4 ends after TotalParts. Such an article keeps Complete true
            // from the constructor and loads its parts on demand.
            if (version >= 4)
            {
                Complete = r.ReadBoolean();
                this.IsUploadFile = version >= 102 ? r.ReadBoolean() : false;
                LoadedParts = r.ReadBoolean();
                if (LoadedParts)
                {
                    while (r.ReadBoolean())
                    {
                        int num = r.ReadInt32();
                        ServerArticlePart part = new ServerArticlePart();
                        part.Newsgroup = Newsgroup;
                        // Each part is read with its own stored version, not the parent's.
                        int v = r.ReadInt32();
                        part.Deserialize(r, v);
                        part.IsUploadFile = IsUploadFile;
                        Parts[num] = part;
                    }
                }
            }
        }
        #endregion


        #region UTIL
        /// <summary>
        /// A null list counts as zero.
        /// </summary>
        public static int CountServerArticles(List<Article> list)
        {
            int num = 0;
            if (list != null)
            {
                foreach (Article art in list)
                {
                    if (art is ServerArticle)
                    {
                        num++;
                    }
                }
            }
            return num;
        }
        #endregion


        /// <summary>
        /// Parts use the base article layout. They are written only nested inside their parent,
        /// never through SerializeType.
        /// </summary>
        private class ServerArticlePart : Article
        {
        }
    }
}
