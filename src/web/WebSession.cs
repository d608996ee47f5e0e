using System;
using System.Collections.Generic;
using NntpApp.util.httpd;

namespace NntpApp.web
{
	/// <summary>
	/// Browser sessions of the web GUI, kept in the cookie "session". The pages start one;
	/// ViewServlet serves files only within one and sends others to /login.
	/// </summary>
	public class WebSession
	{
		private const string Cookie = "session";
		private static HashSet<string> sessions = new HashSet<string>();

		public static bool CheckLogin(HttpRequest req, HttpResponse res)
		{
			string id = GetID(req);
			lock (sessions)
				return id != null && sessions.Contains(id);
		}

		/// <summary>
		/// Gives the browser a session unless it has one.
		/// </summary>
		public static void Login(HttpRequest req, HttpResponse res)
		{
			if (CheckLogin(req, res))
				return;
			string id = Guid.NewGuid().ToString("N");
			lock (sessions)
				sessions.Add(id);
			res.Header["Set-Cookie"] = Cookie + "=" + id + "; path=/";
		}

		private static string GetID(HttpRequest req)
		{
			foreach (string part in (req.Header["Cookie"] ?? "").Split(';'))
			{
				string[] pair = part.Trim().Split('=');
				if (pair.Length == 2 && pair[0] == Cookie)
					return pair[1];
			}
			return null;
		}
	}
}
