using System.Net;
using System.Text;

namespace NntpApp.util
{
	/// <summary>
	/// HTML and URL text helpers of the web GUI and the scrapers.
	/// </summary>
	public class HttpUtil
	{
		private HttpUtil()
		{
		}

		/// <summary>
		/// HTML escaping for text and attribute values; null gives "".
		/// </summary>
		public static string Escape(string str)
		{
			return str == null ? "" : WebUtility.HtmlEncode(str);
		}

		public static string UrlEncode(string str, Encoding encoding)
		{
			return URLEncoding.Encode(str, encoding);
		}

		/// <summary>
		/// Named and numeric entities back to their characters.
		/// </summary>
		public static string DecodeEntities(string str)
		{
			return WebUtility.HtmlDecode(str);
		}
	}
}
