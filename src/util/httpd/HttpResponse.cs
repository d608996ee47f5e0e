/*
 * Writes an HTTP response onto a stream, sending the status line and headers once, just before the
 * first body access or at Close.
 */
using System.IO;
using System.Text;

namespace NntpApp.util.httpd {
	public class HttpResponse {
		public HttpHeader Header = new HttpHeader();
		public string Status = "200 OK";
		/// <summary>
		/// UTF-8 without a byte order mark, used for the status and header bytes as well as the
		/// writer.
		/// </summary>
		public Encoding Encoding = new UTF8Encoding(false);
		
		private bool sentHeader;
		private Stream stream;
		private StreamWriter writer;

		public HttpResponse(Stream stream) {
			this.stream = stream;
		}
		
		public void SetStatus(int code, string text) {
			Status = code + " " + text;
		}
		
		/// <summary>
		/// Status, Header and Encoding must be set before the first access here or to Stream,
		/// because the header is written at that point.
		/// </summary>
		public TextWriter Writer {
			get {
				if(writer == null) {
					SendHeader();
					writer = new StreamWriter(stream, Encoding);
				}
				return writer;
			}
		}
		public Stream Stream {
			get {
				SendHeader();
				return stream;
			}
		}

		private void SendHeader() {
			if(!sentHeader) {
				sentHeader = true;
				byte[] buffer = Encoding.GetBytes("HTTP/1.1 " + Status + "\r\n");
				stream.Write(buffer, 0, buffer.Length);
				buffer = Encoding.GetBytes(Header.ToString());
				stream.Write(buffer, 0, buffer.Length);
			}
		}
		/// <summary>
		/// Sends the header even when there is no body, then flushes the writer before the stream,
		/// ignoring flush errors; the stream itself stays open.
		/// </summary>
		public void Close() {
			SendHeader();
			if(writer != null) {
				try {
					writer.Flush();
				}
				catch {}
				writer = null;
			}
			try {
				stream.Flush();
			}
			catch {}
		}
	}
}
