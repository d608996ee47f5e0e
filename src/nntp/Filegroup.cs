/*
 * Groups related newsgroup articles into one entry, with author, title, size, date range, type
 * bits and a packed flag word, and reads and writes it in a versioned binary layout. The seen/new
 * state is not held on the object; it is looked up by MessageID in the ArticleStatus singleton, so
 * instances with the same MessageID share it. The nested DelegateComparer subclasses supply sort
 * keys, and the rating-based ones all build on GetRatingCompareValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.verify;
using NntpApp.nntp.thumbnail;
using NntpApp.nntp.server;
using NntpApp.nntp.upload;
using NntpApp.nntp.rar;
using NntpApp.nntp.audio;

namespace NntpApp.nntp
{
	public class Filegroup
	{
		public string MessageID;
		public long FilegroupID;
		public string User;
		public string Title;
		public string Newsgroup;
		public QGram QGram;
		public long Size;
		public int CountFiles;
		public DateTime FirstDate;
		public DateTime LastDate;
		public List<Article> Articles;
		public bool IsIndex;
		public bool IsNfo;
		public int ThreadType;
		public int NumComments;
		/// <summary>
		/// Starts at -1, which GetRatingCompareValue treats like no rating: it skips both rating
		/// bands and falls through to the index, nfo and comment checks.
		/// </summary>
		public int AvgRating = -1;
		/// <summary>
		/// Bit field behind the Flag* properties, using bits 1, 2, 4, 8, 32, 64 and 128; Serialize
		/// writes it whole.
		/// </summary>
		public int Flags;
		public Upload Upload;
		public long HighlightCommentID;
		
		public bool FlagDeleting
		{
			get { return GetFlag(1); }
			set { SetFlag(1, value); }
		}
		public bool FlagUpdating
		{
			get { return GetFlag(2); }
			set { SetFlag(2, value); }
		}
		public bool FlagLocked
		{
			get { return GetFlag(4); }
			set { SetFlag(4, value); }
		}
		public bool FlagParChecked
		{
			get { return GetFlag(8); }
			set { SetFlag(8, value); }
		}
		public bool FlagContainsThumbnails
		{
			get { return GetFlag(32); }
			set { SetFlag(32, value); }
		}
		/// <summary>
		/// Reading also requires Settings.FreezoneEnabled, so with that setting off the getter
		/// returns false even when bit 64 is set; the setter writes the bit either way.
		/// </summary>
		public bool FlagUpload
		{
			get { return GetFlag(64) && Settings.FreezoneEnabled; }
			set { SetFlag(64, value); }
		}
		public bool FlagAutoUpload { get { return GetFlag(128); } set { SetFlag(128, value); } }

		/// <summary>
		/// Key text is the first 5 characters of the user, a bar, then the subject with the
		/// newsgroup name replaced by a space, with its first 20 characters prepended so the start
		/// of the subject weighs twice; user "someposter" and subject "abc" give "somep|abcabc".
		/// </summary>
		public static QGram GetQGram(string subject, string user, string newsgroup)
		{
			user = StringUtil.Left(user, 5);
			subject = StringUtil.ReplaceAll(subject, newsgroup, " ");
			subject = StringUtil.Left(subject, 20) + subject;

			return QGram.Create(user + "|" + subject);
		}

		/// <summary>
		/// Cache for SubjectToTitle.Convert(Title), filled on first read; a later change to Title
		/// does not reach NiceTitle unless it is set again.
		/// </summary>
		private string niceTitle = null;
		public string NiceTitle
		{
			get
			{
				if (niceTitle == null)
				{
					niceTitle = SubjectToTitle.Convert(Title);
				}
				return niceTitle;
			}
			set { niceTitle = value; }
		}

		public bool ContainsParFiles()
		{
			// ParFiles is bit 1024, above the 10 bits that hold the main type, so it can sit on
			// top of any main type.
			return ((ThreadType & (int)NThreadTypeEnum.ParFiles) > 0);
		}
		/// <summary>
		/// True when the par bit is set, when the main type is Archive, or when VerifyUtil
		/// recognises any article as PAR/PAR2; the article scan runs only if the first two checks
		/// fail.
		/// </summary>
		public bool IsDownloadWizardEnabled()
		{
			if (ContainsParFiles() || IsFilegroupType(NThreadTypeEnum.Archive))
			{
				return true;
			}
			else
			{
				var articles = Articles;
				if (articles != null && articles.Count > 0)
				{
					foreach (Article rep in articles)
					{
						if (VerifyUtil.IsParOrPar2Article(rep))
						{
							return true;
						}
					}
				}
				return false;
			}
		}
		public bool IsFilegroupType(NThreadTypeEnum type)
		{
			// Only the low 10 bits are compared, so ThreadType 1028 (Archive plus ParFiles)
			// matches Archive; asking for ParFiles itself can never match, because the masked
			// value is at most 1023.
			return (ThreadType & 1023) == (int)type;
		}

		public void SetSeen()
		{
			SetState(ViewState.Seen);
		}
		/// <summary>
		/// A group with no stored status counts as seen here, while GetState reports New in the
		/// same case.
		/// </summary>
		public bool IsSeen()
		{
			ArticleStatus.Status status = ArticleStatus.Instance.Get(MessageID, false);
			if (status == null)
			{
				return true;
			}
			else
			{
				return (status.ThreadState == ViewState.Seen);
			}
		}
		public void SetState(ViewState viewState)
		{
			// Without a MessageID there is no ArticleStatus key, so nothing is stored.
			if (MessageID == null) return;
			ArticleStatus.Status status = ArticleStatus.Instance.Get(MessageID, true);
			status.ThreadState = viewState;
			ArticleStatus.Instance.Set(MessageID, status);
		}
		public ViewState GetState()
		{
			if (MessageID == null) return ViewState.New;
			ArticleStatus.Status status = ArticleStatus.Instance.Get(MessageID, false);
			if (status == null)
			{
				return ViewState.New;
			}
			else
			{
				return status.ThreadState;
			}
		}
		/// <summary>
		/// Linear search for the first article with that ID; null when Articles is null or nothing
		/// matches.
		/// </summary>
		public Article FindArticle(string messageID)
		{
			if (Articles == null) return null;
			foreach (Article a in Articles)
			{
				if (a.MessageID == messageID) return a;
			}
			return null;
		}

		public Filegroup()
		{
			// Both dates start at the current local time, giving a new group an empty date span.
			FirstDate = LastDate = DateTime.Now;
		}

		/// <summary>
		/// Reads fields in the order Serialize writes them. ThreadType exists only from version 6
		/// and Flags only from version 100, so older data leaves them at 0. Articles stays null for
		/// a count of 0 or less, and the group's own Newsgroup, AvgRating, NumComments, IsIndex and
		/// IsNfo keep their defaults.
		/// </summary>
		public Filegroup(BinaryReader r, int version, string newsgroup)
		{
			MessageID = r.ReadString();
			User = r.ReadString();
			Title = r.ReadString();
			Size = r.ReadInt64();
			CountFiles = r.ReadInt32();
			FirstDate = SerializeUtil.ReadDate(r);
			LastDate = SerializeUtil.ReadDate(r);
			int numRepFiles = r.ReadInt32();
			if (numRepFiles > 0)
			{
				Articles = new List<Article>();
				for (int i = 0; i < numRepFiles; i++)
				{
					Article rep = Article.DeserializeType(r, version);
					// Articles stored without a newsgroup take the one passed in.
					if (rep.Newsgroup == null)
					{
						rep.Newsgroup = newsgroup;
					}
					Articles.Add(rep);
				}
			}
			if (version >= 6)
			{
				this.ThreadType = r.ReadInt32();
			}
			if (version >= 100)
			{
				Flags = r.ReadInt32();
			}
		}

		/// <summary>
		/// Always appends ThreadType and Flags, matching what the reading constructor expects for
		/// version 100 or later; a null Articles list is written as count 0 and reads back as null.
		/// </summary>
		public void Serialize(BinaryWriter wr)
		{
			SerializeUtil.WriteStringNull(wr, MessageID);
			SerializeUtil.WriteStringNull(wr, User);
			SerializeUtil.WriteStringNull(wr, Title);
			wr.Write(Size);
			wr.Write(CountFiles);
			SerializeUtil.WriteDate(wr, FirstDate);
			SerializeUtil.WriteDate(wr, LastDate);
			int numRepFiles = Articles != null ? Articles.Count : 0;
			wr.Write(numRepFiles);
			if (Articles != null)
			{
				foreach (Article rep in Articles)
				{
					rep.SerializeType(wr);
				}
			}
			wr.Write(ThreadType);
			wr.Write(Flags);
		}

		public override string ToString()
		{
			return Title;
		}
		/// <summary>
		/// Bands: deleting 1100; rating 1 to 44 gives 1000; rating 55 or more gives -200 minus the
		/// rating (80 gives -280); otherwise index 100, nfo or commented 200, anything else 300.
		/// Ratings 45 to 54, 0 and -1 reach the index/nfo/comment checks.
		/// </summary>
		private int GetRatingCompareValue()
		{
			if (FlagDeleting)
			{
				return 1100;
			}
			else
			{
				int rating = AvgRating;
				if (rating >= 55)
				{
					return -200 - rating;
				}
				else if (rating > 0 && rating < 45)
				{
					return 1000;
				}
				else if (IsIndex)
				{
					return 100;
				}
				else if (IsNfo || NumComments >= 1)
				{
					return 200;
				}
				else
				{
					return 300;
				}
			}
		}

		/// <summary>
		/// Two groups are equal when their MessageIDs match; no other field is compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is Filegroup)) return false;
			return ((Filegroup)obj).MessageID == MessageID;
		}
		public override int GetHashCode()
		{
			return MessageID.GetHashCode();
		}

		public static bool AreInSameNewsgroup(List<Filegroup> threads)
		{
			// An empty list or a single group counts as one newsgroup.
			if (threads.Count <= 1) return true;
			string newsgroup = threads[0].Newsgroup;
			foreach (Filegroup t in threads)
			{
				if (t.Newsgroup != newsgroup) return false;
			}
			return true;
		}

		private void SetFlag(int flag, bool value)
		{
			if (value)
			{
				Flags = Flags | flag;
			}
			else
			{
				Flags = Flags & ~flag;
			}
		}
		private bool GetFlag(int flag)
		{
			return ((Flags & flag) != 0);
		}

		public bool ContainsThumbnails
		{
			// Needs the thumbnail flag and a ThreadType of exactly Image or 0, so Image with the
			// ParFiles bit (1025) gives false.
			get { return FlagContainsThumbnails && (ThreadType == (int)NThreadTypeEnum.Image || ThreadType == 0); }
		}

		/// <summary>
		/// A valid User wins; otherwise article sizes are summed per non-empty author and the
		/// author with the most bytes is returned only if IsValidAuthor accepts it, with no
		/// fallback to the next one. Example: A with 300 and 200 bytes and B with 400 gives A at
		/// 500.
		/// </summary>
		public string FindMainAuthor()
		{
			if (NntpUtil.IsValidAuthor(User)) return User;
			if (Articles != null && Articles.Count > 0)
			{
				var authorToBytes = new Dictionary<string, long>();
				foreach (Article article in Articles)
				{
					if (StringUtil.IsNotEmpty(article.Author))
					{
						if (!authorToBytes.ContainsKey(article.Author))
						{
							authorToBytes[article.Author] = article.Size;
						}
						else
						{
							authorToBytes[article.Author] = authorToBytes[article.Author] + article.Size;
						}
					}
				}

				var authors = new List<string>(authorToBytes.Keys);
				authors.Sort(delegate (string a, string b)
				{
					return -authorToBytes[a].CompareTo(authorToBytes[b]);
				});

				if (authors.Count > 0 && NntpUtil.IsValidAuthor(authors[0])) return authors[0];
			}
			return null;
		}

		public static long CalculateSize(List<Article> articles)
		{
			// A null list gives 0.
			long size = 0;
			if (articles != null)
			{
				foreach (Article article in articles)
				{
					size += article.Size;
				}
			}
			return size;
		}
		#region Sort
		public class SortTitle : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				return fg.Title;
			}
		}
		public class SortNiceTitle : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				return fg.NiceTitle;
			}
		}
		public class SortLastDate : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				if (fg == null) return null;
				return fg.LastDate;
			}
		}
		public class SortFirstDate : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				if (fg == null) return null;
				return fg.FirstDate;
			}
		}
		public class SortCount : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				return fg.CountFiles;
			}
		}
		public class SortSize : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				return fg.Size;
			}
		}
		public class SortNewsgroup : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				return fg.Newsgroup;
			}
			public override IComparable Get2(Filegroup fg)
			{
				return fg.NiceTitle;
			}
		}
		public class SortAudio : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup obj)
			{
				// Audio groups get 0 and others 1000000 added to their rating band, so the audio
				// split outweighs the band for ratings of realistic size.
				return (AudioPlayerUtil.IsAudioFile(obj) ? 0 : 1000000)
					+ obj.GetRatingCompareValue();
			}
			public override IComparable Get2(Filegroup obj)
			{
				return obj.Title;
			}
		}
		public class SortRating : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				return fg.GetRatingCompareValue();
			}
			public override IComparable Get2(Filegroup fg)
			{
				return -fg.LastDate.Ticks;
			}
		}
		public class SortRenamed : SortRating
		{
			public override IComparable Get(Filegroup fg)
			{
				// Index groups land at 100 in the base band, so subtracting 100 moves them to 0,
				// below nfo (200) and plain (300) groups but above well-rated ones.
				int value = (int)base.Get(fg);
				if (fg.IsIndex) value -= 100;
				return value;
			}
		}
		public class SortNFO : SortRating
		{
			public override IComparable Get(Filegroup fg)
			{
				// An nfo group normally sits at 200 and drops to 100; an nfo group that is also an
				// index goes from 100 to 0.
				int value = (int)base.Get(fg);
				if (fg.IsNfo) value -= 100;
				return value;
			}
		}

		public class SortType : DelegateComparer<Filegroup>
		{
			public override IComparable Get(Filegroup fg)
			{
				int ThreadType = fg.ThreadType;
				// The main type shifted left one place with the ParFiles bit as the lowest bit:
				// Video (3) gives 6 and Video with par files (1027) gives 7, so each main type
				// stays together with plain groups keyed just below par groups.
				return ((ThreadType & 1023) << 1 | ((ThreadType >> 10) & 1));
			}
			public override IComparable Get2(Filegroup fg)
			{
				return fg.Title;
			}
		}
		#endregion
		/// <summary>
		/// Values 0 to 5 are main types read through the 1023 mask; ParFiles is a separate bit
		/// OR-ed on top.
		/// </summary>
		public enum NThreadTypeEnum
		{
			Unknown = 0,
			Image = 1,
			Audio = 2,
			Video = 3,
			Archive = 4,
			Playlist = 5,
			ParFiles = 1024
		}
	}
}
