/*
 * Stores mail-style header fields under lower-cased names. A name seen once holds a string. A
 * second Add turns it into a list of strings, and later Adds append to that list. Parse fills the
 * store from text lines, Get returns the first value, and GetAll returns every value.
 */
using System;
using System.Collections.Generic;

namespace NntpApp.util
{
	public class MailHeader
	{
		// values are String or List of strings
		private Map<string, object> entries = new Map<string, object>();

		public MailHeader()
		{
		}

		/**
		 * @param idxLine first line after end of header, doesn't have to be an emtpy line
		 * @return index of content after header (first empty line or line behind)
		 */
		public int Parse(string[] lines, int idxLine)
		{
			// Stops at the first empty line or the first line without a colon. Either way that
			// line is already consumed, so the returned index points after it. For example,
			// ["From: a", "Subject: x", "  y", "", "body"] from index 0 returns 4, with subject "x
			// y".
			while (idxLine < lines.Length)
			{
				string line = lines[idxLine++];
				if (line.Length == 0)
				{
					break; // end of header
				}

				int pos = line.IndexOf(':');
				if (pos == -1)
				{
					// no header, break processing
					break;
				}

				String entryName = line.Substring(0, pos).Trim().ToLower();
				String entryValue = line.Substring(pos + 1).Trim();

				// Lines starting with a tab or a space continue the previous value and are joined
				// with a single space.
				while (idxLine < lines.Length && (lines[idxLine].StartsWith("\t") || lines[idxLine].StartsWith(" ")))
				{
					entryValue = entryValue + " " + lines[idxLine++].Trim();
				}

				Add(entryName, entryValue);
			}
			return idxLine;
		}

		public void Add(string name, string value)
		{
			name = this.normalize(name);
			// A null from the lookup is treated as "no entry yet".
			object current = entries[name];
			if (current == null)
			{
				entries[name] = value;
			}
			else if (current is string)
			{
				List<string> lst = new List<string>();
				lst.Add((string)current);
				lst.Add(value);
				entries.Remove(name);
				entries[name] = lst;
			}
			else
			{
				List<string> lst = (List<string>)current;
				lst.Add(value);
			}
		}

		public void Set(string name, string value)
		{
			name = this.normalize(name);
			Remove(name);
			// Remove runs first, so Set leaves exactly one string value, even when a list existed
			// before.
			entries.Add(name, value);
		}

		public void Remove(string name)
		{
			name = this.normalize(name);
			if (entries.ContainsKey(name))
			{
				entries.Remove(name);
			}
		}

		public string Get(string name)
		{
			name = this.normalize(name);
			object val = entries[name];
			if (val == null)
			{
				return null;
			}
			else if (val is string)
			{
				return (string)val;
			}
			else
			{
				// For a repeated name this is the first value added.
				return ((List<string>)val)[0];
			}
		}

		public string[] GetAll(string name)
		{
			name = this.normalize(name);
			object val = entries[name];
			if (val == null)
			{
				return new string[0];
			}
			else if (val is string)
			{
				return new string[] { (string)val };
			}
			else
			{
				return ((List<string>)val).ToArray();
			}
		}

		public string[] GetNames()
		{
			return new List<string>(entries.Keys).ToArray();
		}

		private string normalize(string name)
		{
			return name.ToLower();
		}
	} // class
} // ns
