/*
 * Serializable bookmark holding a link, display name, target type and a file group or newsgroup;
 * shown by its name.
 */
using System;
using NntpApp.nntp.server;

namespace NntpApp.nntp.bookmark
{
  [Serializable]
  public class Bookmark
  {
    public string Link;
    public string Name;
    public BookmarkType TargetType;
    public Filegroup Filegroup;
    public Newsgroup Newsgroup;

    public override string ToString()
    {
      return Name;
    }
  }

}
