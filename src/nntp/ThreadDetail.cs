/*
 * Holds the articles of one thread together with a message-ID index. The binary form writes
 * ThreadID, the article count, then each article. Reading it back rebuilds both the list and the
 * index. GroupName is not part of the stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using NntpApp.util;
using NntpApp.nntp.server;


namespace NntpApp.nntp
{
  public class ThreadDetail : NntpApp.util.SerializeObject
  {
    public List<Article> Articles = new List<Article>();
    public Map<string, Article> MessageIDToArticle = new Map<string, Article>();
    public string GroupName;
    public string ThreadID;
    public long SizeOf;

    public ThreadDetail() { }

    public void Deserialize(BinaryReader r, int version)
    {
      ThreadID = r.ReadString();
      int num = r.ReadInt32();
      // Only the list is replaced here; MessageIDToArticle keeps any entries already present.
      Articles = new List<Article>();
      for (int i = 0; i < num; i++)
      {
        Article a = Article.DeserializeType(r, version);
        // With duplicate message IDs the first article wins in the index, while the list still
        // keeps every copy.
        if (!MessageIDToArticle.ContainsKey(a.MessageID))
          MessageIDToArticle.Add(a.MessageID, a);
        // GroupName must be set before Deserialize for this fallback to fill in articles read
        // without a newsgroup.
        if (a.Newsgroup == null)
          a.Newsgroup = GroupName;
        Articles.Add(a);
      }
    }
    public void Serialize(BinaryWriter wr)
    {
      wr.Write(ThreadID);
      wr.Write(Articles.Count);
      foreach (Article a in Articles)
        a.SerializeType(wr);
    }
    public int SerializeVersion() { return 102; }
    public void SerializeClear()
    {
      GroupName = null;
      ThreadID = null;
      Articles = new List<Article>();
      MessageIDToArticle = new Map<string, Article>();
    }

  }
} // end namespace nntp
