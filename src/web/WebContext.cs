using System.Collections.Generic;
using System.Text;
using NntpApp.util;
using NntpApp.util.httpd;

namespace NntpApp.web
{
	/// <summary>
	/// One page request: its parameters, the variables the templates print, and the page text,
	/// which is kept until Flush so that a WebRedirect thrown midway still gets through.
	/// </summary>
	public class WebContext
	{
		public HttpRequest Request;
		public HttpResponse Response;
		/// <summary>
		/// The page's URL without its query, or the canonical query a page sets; paging links add
		/// their parameter to it.
		/// </summary>
		public string Params;

		private Dictionary<string, WebElement> vars = new Dictionary<string, WebElement>();
		private StringBuilder output = new StringBuilder();

		public WebContext(HttpRequest req, HttpResponse res)
		{
			Request = req;
			Response = res;
			Params = req.Path;
		}

		public void Write(string str)
		{
			output.Append(str);
		}

		public void Flush()
		{
			Response.Writer.Write(output.ToString());
			output.Length = 0;
			Response.Writer.Flush();
		}

		public WebElement Get(string name)
		{
			WebElement el;
			return vars.TryGetValue(name, out el) ? el : null;
		}

		public void Set(string name, WebElement value)
		{
			vars[name] = value;
		}

		public void Set(string name, string value)
		{
			Set(name, new TemplateElementTextEsc(value));
		}

		public void Set(string name, long value)
		{
			Set(name, new TemplateElementText(value.ToString()));
		}

		public void SetNoEsc(string name, string value)
		{
			Set(name, new TemplateElementText(value));
		}

		public string GetResource(string section, string key)
		{
			return new XResource(section).Get(key);
		}

		public string GetResource(string section, string key, string def)
		{
			return new XResource(section).Get(key, def);
		}

		public Template GetTemplate(string name)
		{
			return WebUtil.GetTemplate(name, WebTheme.Current.Name);
		}

		public string GetParam(string name)
		{
			return Request.Params.Get(name);
		}

		public string GetParam(string name, string def)
		{
			return GetParam(name) ?? def;
		}

		public int GetParamInt(string name, int def)
		{
			return StringUtil.ToInt(GetParam(name), def);
		}

		public bool IsParam(string name)
		{
			return GetParam(name) != null;
		}

		/// <summary>
		/// The values of a repeated parameter (checkboxes); HttpServer joins them with ",".
		/// Values that are no numbers are left out.
		/// </summary>
		public List<int> GetParamIntList(string name)
		{
			List<int> result = new List<int>();
			foreach (long value in GetParamLongList(name))
				result.Add((int)value);
			return result;
		}

		public List<long> GetParamLongList(string name)
		{
			List<long> result = new List<long>();
			foreach (string value in GetParam(name, "").Split(','))
			{
				long l;
				if (StringUtil.GetLong(value, out l))
					result.Add(l);
			}
			return result;
		}
	}
}
