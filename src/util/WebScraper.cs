/*
 * Walks forward through an HTML string with a single cursor. Find moves the cursor past the next
 * marker, and GetUntil returns the text up to a marker, entity-decoded by default. After a failed
 * search the cursor stays at -1, every later call fails, and EOF reports true.
 */
using System;

namespace NntpApp.util
{
	public class WebScraper
	{
		private string html;
		private int index;

		private bool convertEntities;

		public WebScraper(string html)
		{
			this.html = html;
			this.index = 0;

			this.convertEntities = true;
		}

		public bool Find(string text)
		{
			if (this.index == -1) return false;

			this.index = this.html.IndexOf(text, this.index);
			if (this.index == -1) return false;

			this.index += text.Length;

			return true;
		}

		public string GetUntil(string text)
		{
			if (this.index == -1) return null;

			int oldIndex = this.index;
			if (!Find(text)) return null;

			// Find left the cursor past the marker, so its length is subtracted: cursor 10 with
			// "</b>" at 20 gives index 24 and length 24-10-4=10.
			string ret = this.html.Substring(oldIndex, this.index - oldIndex - text.Length);
			if (convertEntities)
			{
				ret = HttpUtil.DecodeEntities(ret);
			}
			return ret;
		}

		public void SetConvertEntities(bool convertEntities)
		{
			this.convertEntities = convertEntities;
		}

		public bool EOF
		{
			get
			{
				return (this.index == -1);
			}
		}
	}
}
