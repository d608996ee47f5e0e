using System;
using System.Text;

namespace NntpApp.util
{
	/// <summary>
	/// Splits "a=1&amp;b=x%20y&amp;flag" into URL-decoded keys and values. A key without '=' gets "".
	/// </summary>
	public static class QueryStringParser
	{
		public static Map<string, string> Parse(string query, Encoding encoding)
		{
			Map<string, string> map = new Map<string, string>();
			foreach (string pair in query.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int i = pair.IndexOf('=');
				if (i == -1)
					map[URLEncoding.Decode(pair, encoding)] = "";
				else
					map[URLEncoding.Decode(pair.Substring(0, i), encoding)] = URLEncoding.Decode(pair.Substring(i + 1), encoding);
			}
			return map;
		}
	}
}
