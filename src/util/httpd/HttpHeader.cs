/*
 * Holds multi-valued HTTP header fields with case-insensitive names. Values live under the
 * lower-cased name. names keeps the first spelling and first-seen order, and output follows that
 * order and spelling. Remove drops only the values, so GetNames filters names through Contains,
 * and a name added again keeps its old spelling and position. Parse builds a header from raw
 * lines, and ToString writes them back as CRLF-terminated lines.
 */
using System.Collections.Generic;
using System.Text;

namespace NntpApp.util.httpd
{
	public class HttpHeader
	{
		// key: lower case
		// value: values
		//
		// used to store header values
		private Map<string, List<string>> values = new Map<string, List<string>>();

		// key: lower case
		//
		// used to remember names for getNames()
		private Set<string> seenNames = new Set<string>();
		/// <summary>
		/// Holds the spelling used the first time each name was added, in insertion order.
		/// </summary>
		private List<string> names = new List<string>();

		public void Set(string name, string value)
		{
			// A null value removes the field, so the indexer setter can clear a header with null.
			if (value == null)
			{
				Remove(name);
				return;
			}
			List<string> valList = GetList(name, true);
			if (valList.Count > 0)
			{
				valList.Clear();
			}
			valList.Add(value);
		}

		public void Remove(string name)
		{
			this.values.Remove(this.Normalize(name));
		}

		public void Add(string name, string value)
		{
			// Repeated names collect values. For example, Add("Content-Type", "a") then
			// Add("content-type", "b") gives GetAll ["a", "b"] and GetNames ["Content-Type"].
			GetList(name, true).Add(value);
		}

		public string Get(string name)
		{
			List<string> valList = this.GetList(name, false);
			if (valList == null || valList.Count == 0)
			{
				return null;
			}
			return valList[0];
		}

		public bool Contains(string name)
		{
			List<string> valList = this.GetList(name, false);
			return (valList != null && valList.Count > 0);
		}

		public string[] GetAll(string name)
		{
			List<string> valList = this.GetList(name, false);
			if (valList == null || valList.Count == 0)
			{
				return new string[0];
			}
			return valList.ToArray();
		}

		public string[] GetNames()
		{
			List<string> ret = new List<string>();
			foreach (string name in names)
			{
				if (this.Contains(name))
				{
					ret.Add(name);
				}
			}
			return ret.ToArray();
		}

		//
		// private
		//

		// case-insensitive get values list
		private List<string> GetList(string name, bool create)
		{
			// normalize name
			string normName = Normalize(name);
			List<string> valList = this.values[normName];
			if (valList == null)
			{
				// Lookups with create false never add an empty list or record a name.
				if (create)
				{
					AddName(name, normName);
					this.values[normName] = valList = new List<string>();
				}
			}
			return valList;
		}

		private string Normalize(string name)
		{
			return name.ToLower();
		}

		private void AddName(string name, string normName)
		{
			// Set.Add returns false for a name already seen, so a second spelling such as
			// "content-type" never replaces the first.
			if (this.seenNames.Add(normName))
			{
				this.names.Add(name);
			}
		}

		//
		// parsing
		//
		public static HttpHeader Parse(string[] lines)
		{
			HttpHeader header = new HttpHeader();
			string curLine = null;
			foreach (string line in lines)
			{
				// Only tab-indented lines count as continuations, not space-indented ones. They
				// are appended to the pending line with one space, and a line is parsed only once
				// the next non-continuation line or the end of input arrives.
				if (line.StartsWith("\t") && curLine != null)
				{
					// continued line
					curLine = curLine.Trim() + " " + line.Substring(1).Trim();
				}
				else
				{
					if (curLine != null)
					{
						Parse(header, curLine);
						curLine = null;
					}
					curLine = line;
				}
			}
			if (curLine != null)
			{
				Parse(header, curLine);
			}
			return header;
		}

		private static void Parse(HttpHeader header, string line)
		{
			int pos = line.IndexOf(':');
			// Lines without a colon, including empty ones, add nothing.
			if (pos == -1)
			{
				// IGNORE
				return;
			}
			string name = line.Substring(0, pos).Trim();
			string value = line.Substring(pos + 1).Trim();

			header.Add(name, value);
		}

		public string[] GetLines()
		{
			List<string> lines = new List<string>();
			foreach (string header in this.GetNames())
			{
				foreach (string value in this.GetAll(header))
				{
					lines.Add(header + ": " + value);
				}
			}
			return lines.ToArray();
		}

		public override string ToString()
		{
			StringBuilder buf = new StringBuilder();
			foreach (string line in GetLines())
			{
				buf.Append(line);
				buf.Append("\r\n");
			}
			// The extra CRLF is the blank line that ends the header block.
			buf.Append("\r\n");
			return buf.ToString();
		}

		public string this[string name]
		{
			get
			{
				return this.Get(name);
			}
			set
			{
				this.Set(name, value);
			}
		}
	}
} // ns
