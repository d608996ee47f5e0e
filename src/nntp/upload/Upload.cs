/*
 * Holds one upload entry, with title, links, category, newsgroup, a state code with optional
 * parameter, counts and a packed flag word, and can turn it into a Filegroup so uploads list like
 * ordinary groups. State and reject/error codes are strings resolved against the "Upload" resource
 * set for display text. Static sorters reorder lists in place, most breaking ties by newest
 * Created first, and Sort chooses one by key and reverses the result when sortDown is false.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp.nntp.upload
{
	public class Upload
	{
		public const string StateNew = "NEW";
		public const string StateQueue = "QUEUE";
		public const string StatePrepare = "PREPARE";
		public const string StateUploading = "UPLOAD";
		public const string StateOnline = "ONLINE";
		public const string StateRejected = "REJECTED";
		public const string StateError = "ERROR";
		public const string StateRSS = "RSS";

		/// <summary>
		/// StateParam values for StateRejected; joined as "REJECTED.1" and so on to find the reason
		/// text.
		/// </summary>
		public const string RejectedDuplicate = "1";
		public const string RejectedTooOld = "2";
		public const string RejectedInvalidLink = "3";

		/// <summary>
		/// StateParam values for StateError, joined the same way as "ERROR.1" and so on.
		/// </summary>
		public const string ErrorQueryFailed = "1";
		public const string ErrorNoLinks = "2";
		public const string ErrorDownloadFailed = "3";
		
		private static readonly XResource resources = new XResource("Upload");

		public long ID;
		public string Title;
		public string[] Links;
		public string Comment;
		public string Newsgroup;
		public long CategoryID;
		public bool IsComment;
		public string State;
		public string StateParam;
		public DateTime Uploaded;
		public DateTime Created;
		public long FilegroupID;
		public long FileSize;
		public string Author;
		public bool MyUpload;
		public int NumComments;
		public int AvgRating;
		public int Flags;
		public int Type;
		public bool AddSignature = true;

		/// <summary>
		/// Same bit as Filegroup.FlagAutoUpload, which matters because ToFilegroup copies Flags as
		/// a whole.
		/// </summary>
		public bool FlagAutoUpload { get { return GetFlag(128); } set { SetFlag(128, value); } }
		public bool FlagUploadFromRss { get { return GetFlag(2048); } set { SetFlag(2048, value); } }
		public bool FlagUploadError { get { return GetFlag(4096); } set { SetFlag(4096, value); } }
		public bool FlagUploadRetry { get { return GetFlag(8192); } set { SetFlag(8192, value); } }

		public string Category
		{
			get
			{
				string category = PresetGroupCategory.GetNameByID((int)CategoryID);
				return category != null ? category : "";
			}
		}

		public string StateLocalized
		{
			get { return GetLocalizedState(State, StateParam); }
		}

		/// <summary>
		/// For REJECTED or ERROR with a parameter, looks up "state.param" and, if found, formats it
		/// into the "state_Info" text; in every other case it returns the plain state's text, or
		/// empty when none exists.
		/// </summary>
		public static string GetLocalizedState(string state, string stateParam)
		{
			if (state != null && (state == StateRejected || state == StateError))
			{
				if (StringUtil.IsNotEmpty(stateParam))
				{
					string translation = resources.Get(state + "." + stateParam, null);
					if (translation != null)
					{
						return resources.GetStringFormat(state + "_Info", translation);
					}
				}
			}
			return resources.Get(state, "");
		}

		/// <summary>
		/// The leading empty entry stands for a rejection with no reason; 1 to 3 match the
		/// Rejected* codes.
		/// </summary>
		public static List<string> GetRejectCodes()
		{
			List<string> codes = new List<string>();
			codes.Add("");
			for (int i = 1; i <= 3; i++)
			{
				codes.Add(i.ToString());
			}
			return codes;
		}

		public static string GetRejectTranslation(string code)
		{
			if (StringUtil.IsEmpty(code))
			{
				return resources[StateRejected];
			}
			else
			{
				return resources.Get(StateRejected + "." + code, "");
			}
		}

		/// <summary>
		/// MessageID becomes the FilegroupID as text, which keys ArticleStatus and
		/// Filegroup.Equals. Both dates take Uploaded, IsNfo takes IsComment, NiceTitle is set
		/// directly so SubjectToTitle is not applied, and FlagUpload is set after Flags is copied,
		/// so bit 64 ends up on whatever the stored flags were.
		/// </summary>
		public Filegroup ToFilegroup()
		{
			var fg = new Filegroup();
			fg.Title = Title;
			fg.NiceTitle = Title;
			fg.FilegroupID = this.FilegroupID;
			fg.MessageID = FilegroupID.ToString();
			fg.AvgRating = AvgRating;
			fg.NumComments = NumComments;
			fg.IsNfo = IsComment;
			fg.Flags = Flags;
			fg.ThreadType = Type;
			fg.Newsgroup = this.Newsgroup;
			fg.FirstDate = Uploaded;
			fg.LastDate = Uploaded;
			fg.Size = FileSize;
			fg.User = Author;
			fg.Upload = this;
			fg.FlagUpload = true;
			return fg;
		}

		public static List<Filegroup> ToFilegroupList(List<Upload> uploads)
		{
			// A null input gives null rather than an empty list.
			if (uploads == null) return null;

			var list = new List<Filegroup>();
			foreach (Upload upload in uploads)
			{
				list.Add(upload.ToFilegroup());
			}
			return list;
		}

		public static void SortCreated(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				// Negating CompareTo puts the newest Created first.
				return -a.Created.CompareTo(b.Created);
			});
		}
		public static void SortUploaded(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				return -a.Uploaded.CompareTo(b.Uploaded);
			});
		}
		public static void SortAuthor(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				int cmp = a.Author.CompareTo(b.Author);
				if (cmp == 0) cmp = -a.Created.CompareTo(b.Created);
				return cmp;
			});
		}
		
		public static void SortTitle(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				int cmp = a.Title.CompareTo(b.Title);
				if (cmp == 0) cmp = -a.Created.CompareTo(b.Created);
				return cmp;
			});
		}

		public static void SortLink(List<Upload> list)
		{
			// Uploads without links come first; otherwise only the first link of each is compared.
			list.Sort(delegate (Upload a, Upload b)
			{
				bool aEmpty = a.Links == null || a.Links.Length < 1;
				bool bEmpty = b.Links == null || b.Links.Length < 1;
				if (aEmpty && bEmpty) return 0;
				else if (aEmpty) return -1;
				else if (bEmpty) return 1;
				else
				{
					return a.Links[0].CompareTo(b.Links[0]);
				}
			});
		}

		public static void SortCategory(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				int cmp = a.Category.CompareTo(b.Category);
				if (cmp == 0) cmp = -a.Created.CompareTo(b.Created);
				return cmp;
			});
		}
		public static void SortState(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				int cmp = a.StateLocalized.CompareTo(b.StateLocalized);
				if (cmp == 0) cmp = -a.Created.CompareTo(b.Created);
				return cmp;
			});
		}
		public static void SortNewsgroup(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				int cmp = a.Newsgroup.CompareTo(b.Newsgroup);
				if (cmp == 0) cmp = -a.Created.CompareTo(b.Created);
				return cmp;
			});
		}

		public static void SortNFO(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				// Comment uploads come before the rest, and newest Created first within each side.
				if (a.IsComment == b.IsComment) return -a.Created.CompareTo(b.Created);
				else if (a.IsComment) return -1;
				else return 1;
			});
		}

		public static void SortSize(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				// Largest first, then newest Created.
				int cmp = -a.FileSize.CompareTo(b.FileSize);
				if (cmp == 0) cmp = -a.Created.CompareTo(b.Created);
				return cmp;
			});
		}

		public static void SortRating(List<Upload> list)
		{
			list.Sort(delegate (Upload a, Upload b)
			{
				// Higher GetSortRatingParam first, then newest Uploaded.
				int cmp = -(a.GetSortRatingParam() - b.GetSortRatingParam());
				if (cmp == 0) cmp = -a.Uploaded.CompareTo(b.Uploaded);
				return cmp;
			});
		}
		/// <summary>
		/// Three bands: rating 45 or more gives 2000 plus rating plus comments (rating 60 with 3
		/// comments gives 2063), an unrated entry (negative) gives 1000 plus comments, and a rating
		/// below 45 gives just the comment count.
		/// </summary>
		public int GetSortRatingParam()
		{
			if (AvgRating < 0)
			{
				return 1000 + NumComments;
			}
			else if (AvgRating < 45)
			{
				return NumComments;
			}
			else
			{
				return 2000 + AvgRating + NumComments;
			}
		}

		/// <summary>
		/// With sortDown true the chosen sorter's own order stays; false reverses it. An unknown
		/// key leaves the order as is, apart from that reversal.
		/// </summary>
		public static void Sort(List<Upload> list, string sort, bool sortDown)
		{
			if (sort == "date")
			{
				SortCreated(list);
			}
			else if (sort == "date_upload")
			{
				SortUploaded(list);
			}
			else if (sort == "author")
			{
				SortAuthor(list);
			}
			else if (sort == "title")
			{
				SortTitle(list);
			}
			else if (sort == "link")
			{
				SortLink(list);
			}
			else if (sort == "category")
			{
				SortCategory(list);
			}
			else if (sort == "newsgroup")
			{
				SortNewsgroup(list);
			}
			else if (sort == "state")
			{
				SortState(list);
			}
			else if (sort == "nfo")
			{
				SortNFO(list);
			}
			else if (sort == "size")
			{
				SortSize(list);
			}
			else if (sort == "rating")
			{
				SortRating(list);
			}
			if (!sortDown) list.Reverse();
		}

		public override bool Equals(object obj)
		{
			// Uploads are equal when their IDs match.
			return ((Upload)obj).ID == ID;
		}
		public override int GetHashCode()
		{
			// The long ID is cut to int; equal IDs still give equal hashes.
			return (int)ID;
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

		public bool IsRSS { get { return State != null && State == StateRSS; } }

		/// <summary>
		/// Links gets its own new array, so the clone's entries can change without touching this
		/// one; every other field is copied by assignment.
		/// </summary>
		public Upload Clone()
		{
			var u = new Upload();
			u.ID = ID;
			u.Title = Title;
			if (Links != null)
			{
				u.Links = new string[Links.Length];
				for (int i = 0; i < Links.Length; i++)
				{
					u.Links[i] = Links[i];
				}
			}
			u.Comment = Comment;
			u.Newsgroup = this.Newsgroup;
			u.CategoryID = CategoryID;
			u.IsComment = IsComment;
			u.State = State;
			u.StateParam = StateParam;
			u.Uploaded = Uploaded;
			u.Created = Created;
			u.FilegroupID = FilegroupID;
			u.FileSize = FileSize;
			u.Author = Author;
			u.MyUpload = MyUpload;
			u.NumComments = NumComments;
			u.AvgRating = AvgRating;
			u.Flags = Flags;
			u.Type = Type;
			u.AddSignature = AddSignature;
			return u;
		}

		/// <summary>
		/// Copies every field from the given upload but, unlike Clone, shares its Links array
		/// instead of copying it.
		/// </summary>
		public void Replace(Upload upload)
		{
			ID = upload.ID;
			Title = upload.Title;
			Links = upload.Links;
			Comment = upload.Comment;
			Newsgroup = upload.Newsgroup;
			CategoryID = upload.CategoryID;
			IsComment = upload.IsComment;
			State = upload.State;
			StateParam = upload.StateParam;
			Uploaded = upload.Uploaded;
			Created = upload.Created;
			FilegroupID = upload.FilegroupID;
			FileSize = upload.FileSize;
			Author = upload.Author;
			MyUpload = upload.MyUpload;
			NumComments = upload.NumComments;
			AvgRating = upload.AvgRating;
			Flags = upload.Flags;
			Type = upload.Type;
			AddSignature = upload.AddSignature;
		}
	}
}
