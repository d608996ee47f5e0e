/*
 * Turns an article, a local file or a file group into one playable item type, built only through
 * the From factories, which return null for a null source. Each item reports the local file or the
 * article to stream, its title, and its neighbouring tracks. Next and previous are found by
 * locating the item in the list it came with and scanning with Neighbour for the nearest audio
 * entry, skipping the rest. A file group plays as its first audio article, and the tracks it hands
 * out keep a link back to it so Contains can match them to the group.
 */
using System.Collections.Generic;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.audio {
    /// <summary>
    /// What the audio player plays: an article, a local file or a file group, together with the
    /// list it was picked from, which gives the previous and next track.
    /// </summary>
    public abstract class AudioPlayerObject {
        public static AudioPlayerObject FromArticle(Article article) {
            return FromArticle(article, null);
        }

        public static AudioPlayerObject FromArticle(Article article, List<Article> list) {
            // A null list is allowed; such an item then has no previous or next track.
            return article == null ? null : new ArticleAudio(article, list, null);
        }

        public static AudioPlayerObject FromFile(string file) {
            return FromFile(file, null);
        }

        public static AudioPlayerObject FromFile(string file, List<string> list) {
            return file == null ? null : new FileAudio(file, list);
        }

        public static AudioPlayerObject FromFilegroup(Filegroup filegroup) {
            return FromFilegroup(filegroup, null);
        }

        /// <summary>
        /// Without articles the group's own list is used, or loaded from the server when played.
        /// </summary>
        public static AudioPlayerObject FromFilegroup(Filegroup filegroup, List<Article> articles) {
            return filegroup == null ? null : new FilegroupAudio(filegroup, articles);
        }

        /// <summary>
        /// True for the same item, or when the given item is a track of this one.
        /// </summary>
        public abstract bool Contains(AudioPlayerObject audio);

        public bool IsStreaming() {
            // Streaming means an article exists but has no local download file; for a file group
            // both calls go through First, which may fetch the track list from the server.
            return GetFile() == null && GetArticle() != null;
        }

        /// <summary>
        /// The local file to play, or null when the article must be streamed.
        /// </summary>
        public abstract string GetFile();

        public abstract Article GetArticle();

        public abstract AudioPlayerObject GetNext();

        public abstract AudioPlayerObject GetPrevious();

        public abstract string GetTitle();

        /// <summary>
        /// The first audio entry after index in the list, going in direction step.
        /// </summary>
        private static T Neighbour<T>(List<T> list, int index, int step, System.Predicate<T> isAudio) where T : class {
            if (list == null) {
                return null;
            }
            // Starts one step past index and stops at either end. Example: five entries, index 2,
            // step 1 checks 3 then 4, while step -1 checks 1 then 0. An index of -1 with step 1
            // scans from the start, which First uses.
            for (int i = index + step; i >= 0 && i < list.Count; i += step) {
                if (isAudio(list[i])) {
                    return list[i];
                }
            }
            return null;
        }

        private class ArticleAudio : AudioPlayerObject {
            private Article article;
            private List<Article> list;
            private FilegroupAudio parent;

            public ArticleAudio(Article article, List<Article> list, FilegroupAudio parent) {
                this.article = article;
                this.list = list;
                this.parent = parent;
            }

            public override bool Contains(AudioPlayerObject audio) {
                ArticleAudio other = audio as ArticleAudio;
                // Matches by MessageID, so wrappers of different Article objects for the same
                // message count as the same item; a file-group item never matches here.
                return other != null && other.article.MessageID == article.MessageID;
            }

            public override string GetFile() {
                return article.DownloadFile;
            }

            public override Article GetArticle() {
                return article;
            }

            public override AudioPlayerObject GetNext() {
                return Step(1);
            }

            public override AudioPlayerObject GetPrevious() {
                return Step(-1);
            }

            private AudioPlayerObject Step(int step) {
                // The position is looked up by MessageID on every step; an article missing from
                // the list gives -1 and so no neighbour.
                int index = list == null ? -1 : list.FindIndex(a => a.MessageID == article.MessageID);
                Article a2 = index == -1 ? null : Neighbour(list, index, step, AudioPlayerUtil.IsAudioFile);
                // The new track keeps the same list and parent, so stepping can go on from it and
                // the group's Contains still recognises it.
                return a2 == null ? null : new ArticleAudio(a2, list, parent);
            }

            public override string GetTitle() {
                return article.Subject;
            }

            public FilegroupAudio Parent {
                get { return parent; }
            }
        }

        private class FileAudio : AudioPlayerObject {
            private string file;
            private List<string> list;

            public FileAudio(string file, List<string> list) {
                this.file = file;
                this.list = list;
            }

            public override bool Contains(AudioPlayerObject audio) {
                FileAudio other = audio as FileAudio;
                return other != null && other.file == file;
            }

            public override string GetFile() {
                return file;
            }

            public override Article GetArticle() {
                return null;
            }

            public override AudioPlayerObject GetNext() {
                return Step(1);
            }

            public override AudioPlayerObject GetPrevious() {
                return Step(-1);
            }

            private AudioPlayerObject Step(int step) {
                // IndexOf takes the first equal path, so with a path listed twice the steps start
                // from its first place.
                int index = list == null ? -1 : list.IndexOf(file);
                string f = index == -1 ? null : Neighbour(list, index, step, AudioPlayerUtil.IsAudioFile);
                return f == null ? null : new FileAudio(f, list);
            }

            public override string GetTitle() {
                return FileNameUtil.GetFilenameWithoutFolder(file);
            }
        }

        /// <summary>
        /// Plays the group's first audio article; the following ones are its tracks.
        /// </summary>
        private class FilegroupAudio : AudioPlayerObject {
            private Filegroup filegroup;
            private List<Article> articles;

            public FilegroupAudio(Filegroup filegroup, List<Article> articles) {
                this.filegroup = filegroup;
                // With no list given the group's Articles are used; if that is null as well, First
                // loads the list from the server when it is first needed.
                this.articles = articles ?? filegroup.Articles;
            }

            public override bool Contains(AudioPlayerObject audio) {
                FilegroupAudio other = audio as FilegroupAudio;
                // A track handed out by this group carries the group as Parent, so the group
                // contains its own tracks.
                if (other == null && audio is ArticleAudio) {
                    other = ((ArticleAudio)audio).Parent;
                }
                return other != null && other.filegroup.Equals(filegroup);
            }

            private ArticleAudio First() {
                // The lock makes concurrent callers wait for a single server load; the returned
                // thread is not used.
                lock (this) {
                    if (articles == null) {
                        Filegroup thread;
                        using (RpcClient client = new RpcClient(RpcClient.ServerType.GuestReader)) {
                            articles = client.GetThreadFiles(filegroup.FilegroupID, out thread);
                        }
                    }
                }
                // A new ArticleAudio is built on every call; a list without audio gives null for
                // file, article and next.
                Article first = Neighbour(articles, -1, 1, AudioPlayerUtil.IsAudioFile);
                return first == null ? null : new ArticleAudio(first, articles, this);
            }

            public override string GetFile() {
                ArticleAudio first = First();
                return first == null ? null : first.GetFile();
            }

            public override Article GetArticle() {
                ArticleAudio first = First();
                return first == null ? null : first.GetArticle();
            }

            public override AudioPlayerObject GetNext() {
                // Before the list is loaded this returns null without contacting the server; once
                // loaded, next is the track after the first audio article.
                ArticleAudio first = articles == null ? null : First();
                return first == null ? null : first.GetNext();
            }

            public override AudioPlayerObject GetPrevious() {
                // The group stands at the start of its tracks, so it has no previous.
                return null;
            }

            public override string GetTitle() {
                return filegroup.NiceTitle;
            }
        }
    }
}
