using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace NntpApp.util.httpd
{
	/// <summary>
	/// Small HTTP server: one thread per connection, no keep-alive. A request goes to the servlet
	/// whose path prefix is the longest match; without one it gets 404.
	/// </summary>
	public class HttpServer
	{
		private List<KeyValuePair<string, HttpServlet>> servlets = new List<KeyValuePair<string, HttpServlet>>();
		private TcpListener listener;
		private volatile bool stopped;

		public void AddServlet(string pathPrefix, HttpServlet servlet)
		{
			lock (servlets)
			{
				servlets.Add(new KeyValuePair<string, HttpServlet>(pathPrefix, servlet));
				servlets.Sort((a, b) => b.Key.Length - a.Key.Length);
			}
		}

		/// <summary>
		/// Throws when the port is busy; the call can be repeated with another port.
		/// </summary>
		public void Bind(IPAddress address, int port)
		{
			TcpListener l = new TcpListener(address, port);
			l.Start();
			listener = l;
		}

		/// <summary>
		/// Accepts connections until Stop is called.
		/// </summary>
		public void Run()
		{
			try
			{
				while (!stopped)
				{
					TcpClient client = listener.AcceptTcpClient();
					ThreadUtil.StartThread("HttpConnection", delegate { Handle(client); });
				}
			}
			catch (Exception)
			{
				if (!stopped) throw;
			}
		}

		public void Stop()
		{
			stopped = true;
			if (listener != null)
			{
				listener.Stop();
			}
		}

		private HttpServlet FindServlet(string path)
		{
			lock (servlets)
			{
				foreach (KeyValuePair<string, HttpServlet> entry in servlets)
				{
					if (path.StartsWith(entry.Key))
					{
						return entry.Value;
					}
				}
			}
			return null;
		}

		private void Handle(TcpClient client)
		{
			try
			{
				Stream stream = client.GetStream();
				HttpRequest req = ReadRequest(stream);
				req.RemoteAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
				HttpResponse res = new HttpResponse(stream);
				HttpServlet servlet = FindServlet(req.Path);
				if (servlet == null)
				{
					res.SetStatus(404, "Not Found");
				}
				else
				{
					servlet.Run(req, res);
				}
				res.Close();
			}
			catch (Exception)
			{
				// bad request or the client went away
			}
			finally
			{
				client.Close();
			}
		}

		private static HttpRequest ReadRequest(Stream stream)
		{
			HttpRequest req = new HttpRequest();
			string[] requestLine = HttpUtil.ReadLine(stream).Split(' ');
			if (requestLine.Length < 2)
			{
				throw new IOException("bad request line");
			}
			req.Method = requestLine[0];
			req.RequestURI = requestLine[1];
			req.Version = requestLine.Length > 2 ? requestLine[2] : "HTTP/1.0";

			List<string> lines = new List<string>();
			for (string line = HttpUtil.ReadLine(stream); line != ""; line = HttpUtil.ReadLine(stream))
			{
				lines.Add(line);
			}
			req.Header = HttpHeader.Parse(lines.ToArray());

			int pos = req.RequestURI.IndexOf('?');
			req.Path = URLEncoding.Decode(pos == -1 ? req.RequestURI : req.RequestURI.Substring(0, pos));
			req.QueryString = pos == -1 ? "" : req.RequestURI.Substring(pos + 1);

			Map<string, string> values = new Map<string, string>();
			AddParams(values, req.QueryString);
			string contentType = req.Header["Content-Type"];
			if (req.Method == "POST" && contentType != null && contentType.StartsWith("application/x-www-form-urlencoded"))
			{
				byte[] body = new byte[int.Parse(req.Header["Content-Length"] ?? "0")];
				StreamUtil.ReadFully(stream, body, 0, body.Length);
				// Latin-1 keeps every byte as one char, which URLEncoding.Decode expects.
				AddParams(values, Encoding.GetEncoding(28591).GetString(body));
			}
			req.Params = new HttpParams(values);
			return req;
		}

		/// <summary>
		/// A name without "=" gets "" as value; the values of a repeated name are joined with ",".
		/// </summary>
		private static void AddParams(Map<string, string> values, string query)
		{
			foreach (string pair in query.Split('&'))
			{
				if (pair.Length == 0) continue;
				int pos = pair.IndexOf('=');
				string name = URLEncoding.Decode(pos == -1 ? pair : pair.Substring(0, pos));
				string value = pos == -1 ? "" : URLEncoding.Decode(pair.Substring(pos + 1));
				string old = values[name];
				values[name] = old == null ? value : old + "," + value;
			}
		}
	}
}
