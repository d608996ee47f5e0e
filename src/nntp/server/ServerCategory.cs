using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// A category of files the server searches and sorts downloads by; Code is what goes on the
	/// wire and into the settings, "ALL" stands for every category.
	/// </summary>
	public class ServerCategory
	{
		public static readonly List<ServerCategory> List = new List<ServerCategory>();

		public readonly string Code;

		static ServerCategory()
		{
			foreach (string code in new string[] { "ALL", "MUSIC", "MOVIE", "EROTIC", "APP", "GAME", "BOOK" })
			{
				List.Add(new ServerCategory(code));
			}
		}

		private ServerCategory(string code)
		{
			Code = code;
		}

		/// <summary>
		/// The search offers every category.
		/// </summary>
		public static List<ServerCategory> ListSearch
		{
			get { return List; }
		}

		public string Title
		{
			get { return XResource.Section("Newsgroup Category").Get(Code, Code); }
		}

		public override string ToString()
		{
			return Title;
		}
	}
}
