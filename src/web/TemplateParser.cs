using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace NntpApp.web
{
	/// <summary>
	/// A parsed template: the text before its first section, and its named sections.
	/// </summary>
	public class Template : WebElement
	{
		private TemplateElementList elements = new TemplateElementList();
		private Dictionary<string, Template> sections = new Dictionary<string, Template>();

		public Template Get(string section)
		{
			Template t;
			if (!sections.TryGetValue(section, out t))
				throw new Exception(String.Format("Template section '{0}' not found", section));
			return t;
		}

		public void Include(WebContext ctx, string section)
		{
			Get(section).Print(ctx);
		}

		public override void Print(WebContext ctx)
		{
			elements.Print(ctx);
		}

		internal void Add(WebElement el)
		{
			elements.Add(el);
		}

		internal void AddSection(string name, Template section)
		{
			sections[name] = section;
		}
	}

	/// <summary>
	/// Template syntax: "&lt;!--[Name]--&gt;" starts section Name (up to the next one), "${name}"
	/// prints a context variable, "#{Section.key}" a resource string, "@{params}" the page's
	/// params and "@{res}" the theme's resource folder ("/res/1/").
	/// </summary>
	public class TemplateParser
	{
		private static readonly Regex Token = new Regex(@"<!--\[([^\]]+)\]-->(\r?\n)?|\$\{(\w+)\}|#\{([^}]+)\}|@\{(params|res)\}");

		public static Template ParseString(string text, string themeName)
		{
			Template result = new Template();
			Template current = result;
			int pos = 0;
			foreach (Match m in Token.Matches(text))
			{
				AddText(current, text.Substring(pos, m.Index - pos));
				pos = m.Index + m.Length;
				if (m.Groups[1].Success)
				{
					current = new Template();
					result.AddSection(m.Groups[1].Value, current);
				}
				else if (m.Groups[3].Success)
					current.Add(new TemplateElementVar(m.Groups[3].Value));
				else if (m.Groups[4].Success)
					current.Add(new TemplateElementResourceString(m.Groups[4].Value));
				else if (m.Groups[5].Value == "params")
					current.Add(new TemplateElementParams());
				else
					current.Add(new TemplateElementText(ResourceServlet.PathPrefix + GetThemeID(themeName) + "/"));
			}
			AddText(current, text.Substring(pos));
			return result;
		}

		private static void AddText(Template t, string text)
		{
			if (text.Length > 0)
				t.Add(new TemplateElementText(text));
		}

		private static int GetThemeID(string themeName)
		{
			foreach (WebTheme theme in WebTheme.AllThemes)
			{
				if (theme.Name == themeName)
					return theme.ID;
			}
			return WebTheme.ThemeVista.ID;
		}
	}
}
