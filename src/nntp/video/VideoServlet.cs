/*
 * Serves the current VideoStream over HTTP. It copies the stream's content type and length into
 * the response headers, and for GET it pumps the stream to the client in 64 KB blocks until a read
 * returns zero or less, then closes the stream. The transfer is bracketed by PreviewingFiles Enter
 * and Leave, and any exception during it is swallowed.
 */
using System;
using System.IO;
using NntpApp.util.httpd;
using NntpApp.nntp.audio;
using NntpApp.util;

namespace NntpApp.nntp.video {
public class VideoServlet : HttpServlet {
	public static readonly VideoServlet Instance = new VideoServlet();

	private VideoServlet() {
	}

	public override void Run(HttpRequest req, HttpResponse res) {
		PreviewingFiles.Instance.Enter();
		try {
			try {
				if (VideoStream.Instance.contentType != null) {
					res.Header["Content-Type"] = VideoStream.Instance.contentType;
				}
				if (VideoStream.Instance.contentLength > 0) {
					res.Header["Content-Length"] = VideoStream.Instance.contentLength.ToString();
				}
				// A non-GET request gets headers only. It leaves the stream open and skips the
				// trailing padding.
				if (req.Method != "GET") {
					// we get only brief headers.
					return;
				}

				Stream sOut = res.Stream;
				byte[] buffer = new byte[64 * 1024];
				try {
					while (true) {
						int n = VideoStream.Instance.Read(buffer, 0, buffer.Length);
						if (n <= 0) {
							break;
						}
						sOut.Write(buffer, 0, n);
					}
				} finally {
					VideoStream.Instance.Close();
				}
			} catch (Exception) {
			}
		} finally {
			PreviewingFiles.Instance.Leave();
		}
		try {
			// After a GET, 1000 spaces follow the stream data, and write errors are ignored.
			for (int i = 0; i < 1000; i++) {
				res.Stream.WriteByte((byte) ' ');
			}
		} catch (Exception) {
		}
	}
}
}
