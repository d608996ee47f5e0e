/*
 * Answers GET requests under /view/ from a logged-in session by finding the article named in the
 * path, then showing it in a page or sending its file. A file already recorded on the article is
 * used from disk as is; otherwise the article is decoded to learn whether it carries a file at
 * all. GetViewHandler picks a content type and an optional viewer delegate from the extension.
 * SendInline wraps the viewer's element in a WebPage; when it cannot, the file is sent from disk
 * or written out by FileStreamTask. A dl query parameter skips inline viewing.
 */
namespace NntpApp.web {
  using System;
  using System.Text;
  using System.IO;
  using System.Collections.Generic;

  using nntp;
  using nntp.server;
  using nntp.codec;
  using nntp.audio;
  using nntp.verify;

  using util;
  using util.httpd;

  //----

  public class ViewServlet : HttpServlet {

    /// <summary>
    /// Stripped from the request path to leave the article ID.
    /// </summary>
    public const string Prefix = "/view/";

    /// <summary>
    /// These fields hand the article to ArticleViewer through the delegate. Each request runs on
    /// its own thread, so they are kept per thread.
    /// </summary>
    [ThreadStatic] private static Article tmpArticle;
    [ThreadStatic] private static string tmpArticleText;

    /// <summary>
    /// Builds the page body for a file; returning null makes SendInline report false so the caller
    /// sends the raw file instead.
    /// </summary>
    private delegate WebElement ViewHandlerDlg(WebContext ctx, string linkDownload, string filePath);

    private class ViewHandler {
      public string ContentType;
      public ViewHandlerDlg View;
      /// <summary>
      /// Streaming types with no viewer are not decoded to disk before sending in Run unless the
      /// article has a single part.
      /// </summary>
      public bool Streaming;
      /// <summary>
      /// Only the catch-all handler in GetViewHandler sets this, so unknown types are sent as an
      /// attachment.
      /// </summary>
      public bool SetContentDisposition;

      public ViewHandler(string contentType, ViewHandlerDlg view, bool streaming) {
        this.ContentType = contentType;
        this.View = view;
        this.Streaming = streaming;
      }
    }

    public override void Run(HttpRequest req, HttpResponse res) {
      // Requests other than GET return with no status or body set here.
      if (req.Method != "GET") {
        return;
      }

      if (!WebSession.CheckLogin(req, res)) {
        res.SetStatus(302, "Redirect");
        res.Header["Location"] = "/login";
        return;
      }

      // Only the presence of dl counts, not its value; downloadLink points back to this same URL
      // with that flag added.
      bool download = (req.Params.Get("dl") != null);
      string downloadLink = req.Path + "?dl";
      Article article = WebNntpUtil.FindArticleByID(req.Path.Substring(Prefix.Length));
      if (article == null) {
        SendNotFound(res);
        return;
      }
      string threadName = "";

      string threadID = "";
      
      // article with file
      string downloadFile = article.DownloadFile;
      // An article that already has a downloaded file is viewed or sent from that file, with no
      // decoding.
      if (downloadFile != null) {
        ViewHandler viewHandler = GetViewHandler(Path.GetFileName(downloadFile));
        if (viewHandler == null) {
          SendNotFound(res);
          return;
        }

        if (!download) {
          if (SendInline(req, res, viewHandler, downloadLink, downloadFile, null)) {
            return;
          }
        }
        SendFile(req, res, viewHandler.ContentType, downloadFile, viewHandler.SetContentDisposition);
        return;
      }

      ArticleDecoder decoder = new ArticleDecoder();
      // Decoding a single part is enough to learn the file name or to get the text of a plain
      // article.
      decoder.LimitDecodedParts = 1;
      decoder.Decode(article.Newsgroup, article, NntpClient.Priority.Highest, null);
      // is it a real article?
      if (decoder.FileName == null) {
        tmpArticle = article;
        tmpArticleText = decoder.Text;
        SendInline(req, res, new ViewHandler("text/plain", new ViewHandlerDlg(this.ArticleViewer), false), null, null, article.Subject);
        return;
      }

      // download/view file
      ViewHandler handler = GetViewHandler(decoder.FileName);
      if (handler == null) {
        SendNotFound(res);
        return;
      }

      string path = NntpUtil.GetDownloadPath(article, article.Newsgroup, decoder.FileName, threadName);
      // A full decode to disk is done for single-part articles, or when a non-streaming viewer
      // will read the file; e.g. a multi-part .nfo being viewed is decoded, while a multi-part
      // .avi is not.
      if (article.CountParts() == 1 || (!download && (handler.View != null && !handler.Streaming))) {
        decoder = new ArticleDecoder();
        decoder.Decode(article.Newsgroup, article, NntpClient.Priority.Highest, path);
        // From here on, path is the one the decoder reports rather than the one requested.
        path = decoder.GetDownloadPath();
      }

      if (!download) {
        if (SendInline(req, res, handler, downloadLink, path, null)) {
          return;
        }
      }

      // A file on disk is sent whole; otherwise FileStreamTask writes the article to the response
      // with the handler's content type.
      if (File.Exists(path)) {
        SendFile(req, res, handler.ContentType, path, handler.SetContentDisposition);
        return;
      }
      if (handler.SetContentDisposition) {
        res.Header["Content-Disposition"] = "attachment; filename=\"" + Path.GetFileName(decoder.FileName) + "\"";
      }
      FileStreamTask task = new FileStreamTask(article.Newsgroup, threadName, threadID, article, res);
      task.ContentType = handler.ContentType;
      task.Run();
    }

    private void SendNotFound(HttpResponse res) {
      res.SetStatus(404, "File not found");
    }

    private void SendFile(HttpRequest req, HttpResponse res, string contentType, string path, bool setContentDisposition) {
      // Copies in 64 KiB blocks, so the file is never held in memory whole; Content-Length is
      // taken from the file size before the copy starts.
      byte[] block = new byte[65536];

      res.Header["Content-Type"] = contentType;
      res.Header["Content-Length"] = new FileInfo(path).Length + "";
      if (setContentDisposition) {
        res.Header["Content-Disposition"] = "attachment; filename=\"" + Path.GetFileName(path) + "\"";
      }

      Stream os = res.Stream;
      // FileShare.Read lets other readers open the file while it is being sent.
      using (Stream sr = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
        int n_read;
        while ((n_read = sr.Read(block, 0, block.Length)) > 0) {
          os.Write(block, 0, n_read);
        }
      }
    }

    /// <summary>
    /// Returns false when there is no viewer or the viewer yields nothing, leaving the caller to
    /// send the file; true means the whole page has been written and flushed.
    /// </summary>
    private bool SendInline(HttpRequest req, HttpResponse res, ViewHandler handler, string downloadLink, string path, string title) {
      if (handler == null || handler.View == null) {
        return false;
      }
      WebContext ctx = ZalraDorServlet.GetContext(req, res);
      WebElement el = handler.View(ctx, downloadLink, path);
      if (el == null) {
        return false;
      }

      // title
      if (title == null) {
        // Without a title the file name is used, with any trailing .tmp removed; e.g.
        // "readme.nfo.tmp" becomes "readme.nfo".
        string fileTitle = Path.GetFileName(path);
        if (fileTitle.EndsWith(".tmp")) {
          fileTitle = fileTitle.Substring(0, fileTitle.Length - ".tmp".Length);
        }
        title = fileTitle;
      }

      WebPage page = new WebPage();
      if (title != null) {
        page.Title = title;
      }

      page.Add(el);
      page.InitContentBox(ctx);
      page.Print(ctx);
      ctx.Flush();

      return true;
    }

    private static ViewHandler GetViewHandler(string filename) {
      // Extensions are matched case-insensitively and in order, so the verify-file test only sees
      // names that none of the listed extensions matched.
      filename = filename.ToLower();
      if (filename.EndsWith(".jpg") || filename.EndsWith(".jpeg") || filename.EndsWith(".jpe")) {
        return new ViewHandler("image/jpeg", null, false);
      }
      if (filename.EndsWith(".gif")) {
        return new ViewHandler("image/gif", null, false);
      }
      if (filename.EndsWith(".png")) {
        return new ViewHandler("image/png", null, false);
      }

      if (filename.EndsWith(".nfo") || filename.EndsWith(".txt")) {
        return new ViewHandler("text/plain", new ViewHandlerDlg(NfoViewer), false);
      }
      if (filename.EndsWith(".mp3")) {
        return new ViewHandler("audio/mpeg", null, true);
      }
      if (filename.EndsWith(".avi")) {
        return new ViewHandler("video/x-msvideo", null, true);
      }
      if (filename.EndsWith(".mpg") || filename.EndsWith(".mpeg")) {
        return new ViewHandler("video/mpeg", null, true);
      }
      if (VerifyUtil.IsVerifyFile(filename)) {
        return new ViewHandler("application/octet-stream", new ViewHandlerDlg(VerifyViewer), false);
      }

      return new ViewHandler("application/octet-stream", null, true) { SetContentDisposition = true };
    }

    private static WebElement ImageViewer(WebContext ctx, string linkDownload, string filePath) {
      Template tpl = GetTemplate(ctx).Get("Image");
      TemplateWrapper wrapper = new TemplateWrapper(tpl);

      wrapper.Set("link", linkDownload);

      return wrapper;
    }

    private static WebElement NfoViewer(WebContext ctx, string linkDownload, string filePath) {
      Template tpl = GetTemplate(ctx).Get("NFO");
      TemplateWrapper wrapper = new TemplateWrapper(tpl);

      // The whole file is read and converted, and the result is set without escaping, exactly as
      // WebNfoFile.Convert returns it.
      string txt = WebNfoFile.Convert(File.ReadAllBytes(filePath));
      wrapper.SetNoEsc("nfo", txt);

      return wrapper;
    }

    private static WebElement VerifyViewer(WebContext ctx, string linkDownload, string filePath) {
      List<VerifyFileInfo> files = VerifyManager.ListFiles(filePath);

      Template tpl = GetTemplate(ctx).Get("Verify");
      TemplateWrapper wrapper = new TemplateWrapper(tpl);
      wrapper.Set("files", new WebTableVerifyFile(files));
      return wrapper;
    }

    /// <summary>
    /// Depends on Run having set tmpArticle and tmpArticleText on the same thread just before
    /// SendInline calls this.
    /// </summary>
    private WebElement ArticleViewer(WebContext ctx, string linkDownload, string filePath) {
      Template tpl = GetTemplate(ctx).Get("Article");
      TemplateWrapper wrapper = new TemplateWrapper(tpl);

      wrapper.Set("from", tmpArticle.Author);
      wrapper.Set("subject", tmpArticle.Subject);
      wrapper.SetNoEsc("date", WebNntpUtil.FormatDate(tmpArticle.Date));

      // The decoded text goes back to bytes through the system default encoding and then through
      // the same converter used for NFO files.
      wrapper.SetNoEsc("text", WebNfoFile.Convert(Encoding.Default.GetBytes(tmpArticleText)));

      return wrapper;
    }

    private static Template GetTemplate(WebContext ctx) {
      return ctx.GetTemplate("viewer");
    }

  }

}
