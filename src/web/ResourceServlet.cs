/*
 * Serves static theme resources under /res/. The request path picks a theme and a file name, the
 * extension picks a content type, and ResourceData supplies the bytes for that theme. Image
 * requests with no stored data get a generated PNG instead. Every response that reaches the write
 * step is marked cacheable for five days.
 */
using System.IO;
using NntpApp.util;
using NntpApp.util.httpd;

namespace NntpApp.web
{
    public class ResourceServlet : HttpServlet
    {
        public const string PathPrefix = "/res/";

        public override void Run(HttpRequest req, HttpResponse res)
        {
            string theme;
            // GetFilename sets theme only on success; a null in either value means the path is
            // outside /res/ or has no known theme prefix.
            string filename = GetFilename(req, out theme);
            if (filename == null || theme == null)
            {
                res.SetStatus(404, "Not found");
                return;
            }
            // Unrecognised extensions are refused before any data lookup, so only the types listed
            // in GetContentType are served.
            string contentType = GetContentType(filename);
            if (contentType == null)
            {
                res.SetStatus(404, "Unknown filetype");
                return;
            }
            var data = ResourceData.Instance.GetData(filename, theme);
            // No art ships: a missing image is a blank placeholder (ImageObject) sent as PNG.
            if (data == null && contentType.StartsWith("image/"))
            {
                MemoryStream png = new MemoryStream();
                new ImageObject(filename).Image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                data = png.ToArray();
                // The generated image is always PNG, whatever extension was requested, so the
                // content type is replaced to match the bytes.
                contentType = "image/png";
            }
            if (data == null)
            {
                res.SetStatus(404, "Not found");
                return;
            }
            res.Header["Content-Type"] = contentType;
            res.Header["Content-Length"] = data.Length.ToString();
            res.Header["Expires"] = Rfc822Date.Format(System.DateTime.Now.AddDays(5));
            // 5 * 24 * 60 * 60 = 432000 seconds, the same five days as the Expires header.
            res.Header["Cache-Control"] = "max-age=" + 5 * 24 * 60 * 60;
            res.Stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Example: "/res/2/img/logo.gif" yields theme "Mac" and "img/logo.gif"; "/res/3/x.css" and
        /// "/other" both yield null.
        /// </summary>
        private string GetFilename(HttpRequest req, out string theme)
        {
            theme = null;
            string path = req.Path;
            if (!path.StartsWith(PathPrefix))
                return null;
            path = path.Substring(PathPrefix.Length);
            if (path.StartsWith("1/"))
            {
                theme = "Vista";
                return path.Substring(2);
            }
            else if (path.StartsWith("2/"))
            {
                theme = "Mac";
                return path.Substring(2);
            }
            return null;
        }

        private string GetContentType(string filename)
        {
            // Lower-casing makes the match case-insensitive, so "LOGO.PNG" maps to image/png.
            filename = filename.ToLower();
            if (filename.EndsWith(".gif"))
                return "image/gif";
            else if (filename.EndsWith(".jpg") || filename.EndsWith(".jpeg"))
                return "image/jpeg";
            else if (filename.EndsWith(".png"))
                return "image/png";
            else if (filename.EndsWith(".css"))
                return "text/css";
            else if (filename.EndsWith(".ico"))
                return "image/x-icon";
            else if (filename.EndsWith(".js"))
                return "text/javascript";
            else if (filename.EndsWith(".htc"))
                return "text/x-component";
            return null;
        }
    }
}
