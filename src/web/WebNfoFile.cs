using System.Text;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// NFO and text files as HTML: code page 437, escaped, in &lt;pre&gt;, with their links
	/// (FindLinkUtil) made into anchors.
	/// </summary>
	public class WebNfoFile
	{
		private WebNfoFile()
		{
		}

		public static string Convert(byte[] data)
		{
			string txt = CodePage437.Instance.GetString(data, 0, data.Length);
			StringBuilder sb = new StringBuilder("<pre>");
			int off, len;
			string link;
			while ((link = FindLinkUtil.FindLink(txt, out off, out len)) != null && len > 0)
			{
				sb.Append(HttpUtil.Escape(txt.Substring(0, off)));
				sb.Append(WebUtil.Link(HttpUtil.Escape(link), HttpUtil.Escape(txt.Substring(off, len))));
				txt = txt.Substring(off + len);
			}
			sb.Append(HttpUtil.Escape(txt));
			return sb.Append("</pre>").ToString();
		}
	}
}
