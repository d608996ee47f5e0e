/*
 * Checks media end to end: an article served over the local HTTP server while it downloads, a
 * video in a three-volume RAR set played as its volumes appear, the audio player's position, pause
 * and stop reports, and the HTTP server's routing and parameter parsing. Request writes a raw
 * HTTP/1.0 request on a TCP socket and reads until the server closes. RarVolume and WriteWav build
 * small files on disk, so no fixtures are needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NntpApp.nntp;
using NntpApp.nntp.audio;
using NntpApp.nntp.video;
using NntpApp.util.httpd;
using Xunit;

/// <summary>
/// Media: an article streamed over the local HTTP server while it downloads, the audio player
/// on the BASS stand-in, and the HTTP server's rules.
/// </summary>
[Collection("global")]
public class MediaTests
{
	/// <summary>Sends a raw request and returns the whole answer; the server closes after it.</summary>
	static byte[] Request(int port, string request, out string head)
	{
		using (TcpClient client = new TcpClient("127.0.0.1", port))
		{
			NetworkStream s = client.GetStream();
			byte[] b = Encoding.ASCII.GetBytes(request);
			s.Write(b, 0, b.Length);
			MemoryStream ms = new MemoryStream();
			// CopyTo reads until the server closes the connection, so the whole answer is
			// buffered.
			s.CopyTo(ms);
			byte[] all = ms.ToArray();
			// ASCII decoding gives one char per byte, so the char index is a byte index. Adding 4
			// skips the blank line; if none is found, IndexOf gives -1 and end is 3.
			int end = Encoding.ASCII.GetString(all).IndexOf("\r\n\r\n") + 4;
			head = Encoding.ASCII.GetString(all, 0, end);
			byte[] body = new byte[all.Length - end];
			Array.Copy(all, end, body, 0, body.Length);
			return body;
		}
	}

	[Fact]
	public void ArticleIsStreamedOverHttpWhileItDownloads()
	{
		SupportUsenet.Start();
		string tag = SupportBackend.Unique("media");
		byte[] data = SupportUsenet.RandomBytes(300000, 7);
		Article article = SupportUsenet.PostYEnc(tag, data, 100000);
		Assert.True(VideoServer.Instance.Start());
		string url = FileStreamServlet.Instance.CreateURL(article, SupportUsenet.Group, tag, tag, VideoServer.Instance.GetPort(), null, null);
		// DownloadFile is still null, so the first answer has to come from the news server, not
		// from disk.
		Assert.Null(article.DownloadFile);
		string head;
		string get = "GET " + new Uri(url).AbsolutePath + " HTTP/1.0\r\n\r\n";

		Assert.Equal(data, Request(VideoServer.Instance.GetPort(), get, out head));
		// The full size is announced even while the data is still being fetched.
		Assert.Contains("Content-Length: 300000", head);
		// The stream was written to the download folder at the same time; the next request reads it.
		Assert.Equal(data, File.ReadAllBytes(article.DownloadFile));
		Assert.Equal(data, Request(VideoServer.Instance.GetPort(), get, out head));
	}

	/// <summary>A RAR 4 volume holding data[begin, end) of film.mpg, stored (how videos are packed).</summary>
	static byte[] RarVolume(byte[] data, int begin, int end, bool first, bool last)
	{
		MemoryStream ms = new MemoryStream();
		ms.Write(Encoding.ASCII.GetBytes("Rar!\x1a\x07\0"), 0, 7);
		Action<int, int, byte[]> header = (type, flags, rest) =>
		{
			// Header layout: type, two flag bytes low first, a size of 5 + 2 + rest.Length in a
			// single low byte with a zero high byte, then rest. So rest must stay under 249 bytes.
			// It is preceded by the low 16 bits of its CRC32.
			byte[] h = new byte[] { (byte)type, (byte)flags, (byte)(flags >> 8), (byte)(5 + 2 + rest.Length), 0 }.Concat(rest).ToArray();
			ms.Write(BitConverter.GetBytes((ushort)SupportUsenet.Crc32(h, 0, h.Length)), 0, 2);
			ms.Write(h, 0, h.Length);
		};
		header(0x73, first ? 0x111 : 0x11, new byte[6]);
		// The last volume carries the CRC of the whole file; the others carry a CRC over begin and
		// end.
		uint crc = last ? SupportUsenet.Crc32(data, 0, data.Length) : SupportUsenet.Crc32(data, begin, end);
		header(0x74, 0x8000 | (first ? 0 : 1) | (last ? 0 : 2), BitConverter.GetBytes(end - begin).Concat(BitConverter.GetBytes(data.Length))
			.Concat(new byte[] { 2 }).Concat(BitConverter.GetBytes(crc)).Concat(new byte[] { 0, 0, 0x8c, 0x5a, 29, 0x30, 8, 0, 0x20, 0, 0, 0 })
			.Concat(Encoding.ASCII.GetBytes("film.mpg")).ToArray());
		// The slice is stored unpacked, so its bytes can be served before later volumes exist.
		ms.Write(data, begin, end - begin);
		header(0x7b, last ? 0 : 1, new byte[0]);
		return ms.ToArray();
	}

	[Fact]
	public void VideoInRarSetIsStreamedWhileItsVolumesArrive()
	{
		string dir = Path.Combine(Path.GetTempPath(), SupportBackend.Unique("media"));
		Directory.CreateDirectory(dir);
		byte[] movie = SupportUsenet.RandomBytes(30000, 9);
		// Three 10000-byte volumes of a 30000-byte movie. Parts 2 and 3 get .tmp, so only the
		// first counts as present.
		for (int i = 0; i < 3; i++)
			File.WriteAllBytes(Path.Combine(dir, "film.part" + (i + 1) + ".rar" + (i > 0 ? ".tmp" : "")), RarVolume(movie, i * 10000, i * 10000 + 10000, i == 0, i == 2));
		using (VideoPlaylist playlist = new VideoPlaylist(Path.Combine(dir, "film.part1.rar")))
		{
			// As VideoForm joins them.
			VideoStream.Instance.Reset();
			VideoStream.Instance.SetItems(playlist.GetItems());
			playlist.Changed += delegate { VideoStream.Instance.SetItems(playlist.GetItems()); };
			Assert.Equal(new[] { true, false, false }, playlist.GetItems().Select(item => item.Exists));
			Assert.True(VideoServer.Instance.Start());
			// The VLC stand-in on the PATH logs what it read.
			string log = Path.Combine(dir, "vlc.log");
			Environment.SetEnvironmentVariable("VLC_STUB_LOG", log);
			Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/media"))
				+ Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			VLCPlayerUtil.LaunchVLCPlayer(VideoServer.Instance.GetURL(), null, ".mpg");
			// With only the first volume present, the player must not finish within 1.5 s, so no
			// log exists yet.
			Thread.Sleep(1500);
			Assert.False(File.Exists(log));
			// Removing .tmp makes the later volumes appear; the Changed handler above passes them
			// to the stream.
			foreach (string tmp in Directory.GetFiles(dir, "*.tmp"))
				File.Move(tmp, tmp.Substring(0, tmp.Length - 4));

			SupportUsenet.WaitFor(() => File.Exists(log) && File.ReadAllText(log).EndsWith("\n"));
			string md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(movie)).Replace("-", "").ToLower();
			// One log line holds the URL with .mpg, the byte count and the MD5. A matching hash
			// shows the three slices were joined in order.
			Assert.Equal(VideoServer.Instance.GetURL() + ".mpg\t30000\t" + md5 + "\n", File.ReadAllText(log));
		}
	}

	static string WriteWav(string name, int seconds)
	{
		// 8000 bytes a second: 8 kHz, mono, 8 bit.
		string path = Path.Combine(Path.GetTempPath(), SupportBackend.Unique("media") + name);
		using (BinaryWriter w = new BinaryWriter(File.Create(path)))
		{
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			// The RIFF size is 36 plus the data, so one second gives 8036.
			w.Write(36 + 8000 * seconds);
			w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			// A 16-byte PCM fmt chunk. Sample rate and byte rate are both 8000 because each sample
			// is one byte.
			w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
			w.Write(Encoding.ASCII.GetBytes("data"));
			w.Write(8000 * seconds);
			// Three seconds gives 24000 data bytes.
			w.Write(new byte[8000 * seconds]);
		}
		return path;
	}

	[Fact]
	public void AudioPlayerPlaysFilesThroughBassAndReportsPositionPauseAndStop()
	{
		Assert.NotNull(SupportBackend.Server);
		string first = WriteWav("a.wav", 1), second = WriteWav("b.wav", 3);
		AudioPlayerInfo info = null;
		AudioPlayerStatusChangedHandler handler = delegate (AudioPlayerInfo i) { info = i; };
		AppEvents.AudioPlayerStatusChanged += handler;
		try
		{
			// The first file plays with a list of both, so the player can go on to the second.
			AudioPlayer.Instance.Play(AudioPlayerObject.FromFile(first, new List<string> { first, second }));
			SupportUsenet.WaitFor(() => info != null && info.IsPlaying && info.Position > TimeSpan.Zero);
			// Compared to one decimal place, so the one-second file must report about 1.0 s.
			Assert.Equal(1.0, info.Length.TotalSeconds, 1);
			Assert.Equal(1.0, info.DownloadedRatio);

			// At its end the player goes on with the next file of the list.
			SupportUsenet.WaitFor(() => info.IsPlaying && info.Audio.GetFile() == second && info.Position.TotalSeconds > 0.5);
			Assert.Equal(3.0, info.Length.TotalSeconds, 1);
			Assert.Null(info.Audio.GetNext());

			AudioPlayer.Instance.Pause();
			SupportUsenet.WaitFor(() => info.IsPaused);
			// The sleep lets a last position update after the pause arrive. Equal positions 700 ms
			// apart show playback stopped.
			Thread.Sleep(800);
			TimeSpan paused = info.Position;
			Thread.Sleep(700);
			Assert.Equal(paused, info.Position);
			Assert.True(AudioPlayer.Instance.IsPaused(AudioPlayerObject.FromFile(second), true));

			AudioPlayer.Instance.Continue();
			SupportUsenet.WaitFor(() => info.IsPlaying && info.Position > paused);

			AudioPlayer.Instance.Stop();
			SupportUsenet.WaitFor(() => info.IsStopped);
			Assert.False(AudioPlayer.Instance.IsPlaying());
		}
		finally
		{
			AppEvents.AudioPlayerStatusChanged -= handler;
			// Stopping again leaves the player stopped if an assertion failed partway through.
			AudioPlayer.Instance.Stop();
		}
	}

	class Echo : HttpServlet
	{
		string name;
		public Echo(string name) { this.name = name; }
		public override void Run(HttpRequest req, HttpResponse res)
		{
			// One string shows the route and the parsing: the servlet name, method, path, and the
			// ID, dl and q parameters, with - for any that is missing.
			res.Writer.Write(name + "|" + req.Method + "|" + req.Path + "|" + (req.Params["ID"] ?? "-") + "|" + (req.Params["dl"] ?? "-") + "|" + (req.Params["q"] ?? "-"));
		}
	}

	[Fact]
	public void HttpServerMatchesTheLongestPrefixKeepsRepeatedParametersAndAnswers404()
	{
		// Binding port 0 and stopping yields a free port number for the server.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpServer server = new HttpServer();
		server.AddServlet("/file", new Echo("file"));
		server.AddServlet("/stream", new Echo("stream"));
		server.AddServlet("/files/big", new Echo("big"));
		server.Bind(IPAddress.Loopback, port);
		// A second Bind on the same port must throw.
		Assert.ThrowsAny<SocketException>(() => new HttpServer().Bind(IPAddress.Loopback, port));
		new Thread(server.Run) { IsBackground = true }.Start();
		try
		{
			string head;
			Func<string, string> text = r => Encoding.UTF8.GetString(Request(port, r, out head));

			// /file is the only prefix matching this path. The path is percent-decoded, repeated
			// IDs are joined with commas, a bare dl gives an empty value, and in q a plus becomes
			// a space while %2B stays a plus.
			Assert.Equal("file|GET|/files/k1/a b.mp3|1,2||x y+z",
				text("GET /files/k1/a%20b.mp3?ID=1&ID=2&dl&q=x+y%2Bz HTTP/1.0\r\n\r\n"));
			// /files/big wins over /file as the longer matching prefix.
			Assert.Equal("big|GET|/files/big/1|-|-|-", text("GET /files/big/1 HTTP/1.0\r\n\r\n"));
			// Query and urlencoded body parameters are merged, query first: 7, then 3 and 4.
			Assert.Equal("stream|POST|/stream|7,3,4|on|-",
				text("POST /stream?ID=7 HTTP/1.0\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: 15\r\n\r\nID=3&ID=4&dl=on"));
			Request(port, "GET /other HTTP/1.0\r\n\r\n", out head);
			// An unmatched path gets 404 with an HTTP/1.1 status line, although the request was
			// 1.0.
			Assert.StartsWith("HTTP/1.1 404 ", head);
		}
		finally
		{
			server.Stop();
		}
	}
}
