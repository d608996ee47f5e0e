/*
 * Holds one thumbnail's metadata and, when loaded, its image bytes. The metadata covers the file,
 * the original and thumbnail sizes, movie details, author and where the post lives. GetArticle
 * builds a ServerArticle from these fields on first call and caches it, so later field changes do
 * not reach that article. SortFileName orders thumbnails by file name.
 */
using System;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.thumbnail
{
  public class Thumbnail
  {
    public long FileID;
    public long GroupID;
    public long ThreadID;
    public string FileName;
    public string FileFormat;
    public int FileSize;
    public DateTime FileDate;
    public int OrigWidth;
    public int OrigHeight;
    public int ThumbWidth;
    public int ThumbHeight;
    public bool IsMovie;
    public int MovieLength;
    public string Title;
    public string Author;
    public long AuthorID;
    public int TotalParts;
    public string MessageID;
    public string Newsgroup;

    // bool if this thumbnail has been loaded
    public bool IsLoaded;

    // content
    public byte[] Content;

    /// <summary>
    /// True only when Content holds at least one byte.
    /// </summary>
    public bool IsContent
    {
      get
      {
        return Content != null && Content.Length > 0;
      }
    }

    // cached article object
    private ServerArticle article;

    /// <summary>
    /// Comparer key is FileName.
    /// </summary>
    public class SortFileName : DelegateComparer<Thumbnail>
    {
      public override IComparable Get(Thumbnail thumb)
      {
        return thumb.FileName;
      }
    }

    public Thumbnail()
    {
    }

    /// <summary>
    /// Only Author, FileDate, FileID, MessageID, Newsgroup, FileSize, Title, ThreadID and
    /// TotalParts are copied.
    /// </summary>
    public Article GetArticle()
    {
      if (article != null)
        return article;

      article = new ServerArticle();
      article.Author = Author;
      article.Date = FileDate;
      article.FileID = FileID;
      article.MessageID = MessageID;
      article.Newsgroup = Newsgroup;
      article.Size = FileSize;
      article.Subject = Title;
      article.ThreadID = ThreadID;
      article.TotalParts = TotalParts;

      return article;
    }

    // convinience

    public int DisplayWidth
    {
      get { return ThumbWidth; }
    }
    public int DisplayHeight
    {
      get { return ThumbHeight; }
    }
  }
}
