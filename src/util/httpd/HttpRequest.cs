/*
 * Holds one HTTP request's request line fields, header, parameters, path, query and client
 * address.
 */
namespace NntpApp.util.httpd
{
	public class HttpRequest
	{
		public string RequestURI;
		public string Method;
		public string Version;
		public HttpHeader Header;
		public HttpParams Params;
		public string Path;
		public string QueryString;
		public string RemoteAddress;
	}
} // ns
