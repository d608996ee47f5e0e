/*
 * Serves JPEG thumbnails from an in-memory cache at paths of the form /t/<id>.jpg. AddThumbnails
 * stores each batch both in a dictionary keyed by FileID and in a list kept in insertion order,
 * and trims the oldest entries once the list passes 10000. Each method here locks on the servlet
 * instance while it touches these collections. Run parses the id from the path, answers 404 on a
 * miss, and otherwise writes the bytes with five-day cache headers.
 */
namespace NntpApp.web {
  using System;
  using System.IO;
  using System.Collections.Generic;

  using nntp.thumbnail;

  using util;
  using util.httpd;

  //----

  public class ThumbnailServlet : HttpServlet {

    public static readonly ThumbnailServlet Instance = new ThumbnailServlet();

    public const string Prefix = "/t/";
    public const string Postfix = ".jpg";

    public Dictionary<long, Thumbnail> IDToThumbnail = new Dictionary<long, Thumbnail>();
    public List<Thumbnail> Thumbnails = new List<Thumbnail>();

    /// <summary>
    /// Builds the path that GetThumbnail(HttpRequest) parses; e.g. ID 42 gives "/t/42.jpg".
    /// </summary>
    public static string GetLink(long thumbnailID) {
      return Prefix + thumbnailID + Postfix;
    }

    public Thumbnail GetThumbnail(long fileID) {
      lock (this) {
        if (!IDToThumbnail.ContainsKey(fileID)) {
          return null;
        }
        return IDToThumbnail[fileID];
      }
    }

    public void AddThumbnails(List<Thumbnail> thumbList) {
      lock (this) {
        foreach (Thumbnail thumb in thumbList) {
          // Entries without content are skipped, so they never take a cache slot.
          if (thumb.Content != null && thumb.Content.Length > 0) {
            IDToThumbnail[thumb.FileID] = thumb;
            Thumbnails.Add(thumb);
          }
        }

        // thumbnail cache size
        while (Thumbnails.Count > 10000) {
          Thumbnail thumb = Thumbnails[0];
          IDToThumbnail.Remove(thumb.FileID);
          Thumbnails.RemoveAt(0);
        }
      }
    }

    public override void Run(HttpRequest req, HttpResponse res) {
      Thumbnail thumbnail = GetThumbnail(req);
      if (thumbnail == null) {
        res.SetStatus(404, "Not found");
        return;
      }
      // Headers are set before the body is written to the stream.
      res.Header["Content-Type"] = "image/jpeg";
      res.Header["Content-Length"] = thumbnail.Content.Length + "";
      res.Header["Expires"] = Rfc822Date.Format(DateTime.Now.AddDays(5));
      // 60*60*24*5 = 432000 seconds, the same five days as the Expires header.
      res.Header["Cache-Control"] = "max-age=" + (60 * 60 * 24 * 5); // 5 days

      res.Stream.Write(thumbnail.Content, 0, thumbnail.Content.Length);
    }

    private Thumbnail GetThumbnail(HttpRequest req) {
      string path = req.Path;
      if (!path.StartsWith(Prefix)) {
        return null;
      }
      if (!path.EndsWith(Postfix)) {
        return null;
      }
      // The text between prefix and suffix is parsed; e.g. "/t/42.jpg" yields 42, and text that
      // does not parse gives 0, the fallback passed here.
      long thumbID = StringUtil.ToLong(path.Substring(Prefix.Length, path.Length - Postfix.Length - Prefix.Length), 0);
      lock (this) {
        if (!IDToThumbnail.ContainsKey(thumbID)) {
          return null;
        }
        return IDToThumbnail[thumbID];
      }
    }

  }

}
