using System;
using System.IO;
using System.Threading;
using NntpApp.nntp.server;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.nntp.codec
{
	/// <summary>
	/// Fetches the parts of an article through NntpClient and decodes them.
	/// Without a path only part 1 is fetched: FileName and IsFile tell whether it holds a file,
	/// Text holds a text post. With a path (name.tmp) all parts are decoded into it in order, the
	/// same decoder carrying on from part to part; then the file is renamed without ".tmp" (made
	/// unique), and the article is marked downloaded. A part that is missing or fails to decode
	/// is skipped: the file keeps ".tmp" (PAR repair can use it) and the first error is thrown.
	/// A canceled download leaves no file.
	/// </summary>
	public class ArticleDecoder
	{
		public string[] FirstArticleLines;
		public bool EnableArticlePreloading;
		public bool AlwaysFirstInQueue;
		public bool UseFlatrate = true;
		public bool UseStreaming;
		/// <summary>Decode at most this many parts (0 = all).</summary>
		public int LimitDecodedParts;
		public DownloadProgress.ProgressEntry Progress;
		public Func<Stream, Stream> StreamWrapper;
		public Task ProgressTask;
		/// <summary>A streaming decoder waits for paused downloads only when this is set.</summary>
		public bool CheckDownloadsPaused;

		public string FileName;
		public bool IsFile;
		public string Text;

		private string downloadPath;
		private volatile bool canceled;
		private volatile bool paused;

		public string GetDownloadPath()
		{
			return downloadPath;
		}

		public void Cancel()
		{
			canceled = true;
		}

		public void SetPaused(bool paused)
		{
			this.paused = paused;
		}

		public void Decode(string group, Article article, NntpClient.Priority priority, string path)
		{
			NntpClient client = new NntpClient(AlwaysFirstInQueue ? NntpClient.Priority.Highest : priority);
			group = article.GetNewsgroup(group);
			if (path == null)
			{
				string[] lines = FetchPart(client, group, article, 1);
				if (lines == null)
					throw new AppException(ErrorCode.ErrServer, "Part 1 missing: " + article.Subject);
				DecoderFileInfo info = new DecoderFileInfo();
				Decoder decoder = Decoder.FindDecoder(NntpUtil.RemoveArticleHeader(lines), info);
				IsFile = decoder != null && info.FileName != null;
				FileName = IsFile ? info.FileName : null;
				Text = IsFile ? null : GetText(lines, group);
				return;
			}
			DecodeFile(client, group, article, path);
		}

		private void DecodeFile(NntpClient client, string group, Article article, string path)
		{
			int total = article.CountParts();
			if (LimitDecodedParts > 0)
				total = Math.Min(total, LimitDecodedParts);
			if (Progress != null)
				Progress.SetRunning(article);
			Exception error = null;
			Stream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
			Stream output = StreamWrapper != null ? StreamWrapper(file) : file;
			try
			{
				Decoder decoder = null;
				Preload next = null;
				for (int i = 1; i <= total; i++)
				{
					WaitWhilePaused();
					string[] lines = null;
					try
					{
						if (i == 1 && FirstArticleLines != null)
							lines = FirstArticleLines;
						else if (next != null)
							lines = next.Get();
						else
							lines = FetchPart(client, group, article, i);
						next = (EnableArticlePreloading && i < total) ? new Preload(this, client, group, article, i + 1) : null;
						if (lines == null)
							throw new AppException(ErrorCode.ErrServer, "Part " + i + " missing: " + article.Subject);
					}
					catch (Exception e)
					{
						error = error ?? e;
						continue;
					}
					DecoderFileInfo info = new DecoderFileInfo();
					info.PartIndex = i;
					string[] body = NntpUtil.RemoveArticleHeader(lines);
					decoder = FindPartDecoder(decoder, lines, body, info);
					if (decoder == null)
					{
						error = error ?? new AppException(ErrorCode.ErrDecoder, "No data in part " + i + ": " + article.Subject);
						continue;
					}
					if (i == 1)
					{
						FileName = info.FileName;
						IsFile = FileName != null;
					}
					// a yEnc part says where it belongs, so a missing part leaves a gap
					if (info.PartBegin > 0 && output.CanSeek)
						output.Seek(info.PartBegin - 1, SeekOrigin.Begin);
					try
					{
						decoder.Decode(info, output);
					}
					catch (AppException e)
					{
						error = error ?? e;
					}
					Article part = article.GetPart(i);
					if (Progress != null && part != null)
						Progress.AddBytes(article, part.Size);
					if (ProgressTask != null)
						ProgressTask.Progress = i * 100 / total;
				}
			}
			catch (OperationCanceledException)
			{
				output.Close();
				file.Close();
				File.Delete(path);
				throw;
			}
			finally
			{
				output.Close();
				file.Close();
			}
			if (error != null)
			{
				if (Progress != null)
					Progress.RemoveFile(article);
				throw error;
			}
			downloadPath = TaskDownloadUtil.RemoveIncompleteExtension(path);
			if (downloadPath != path)
			{
				downloadPath = FileNameUtil.MakeUnique(Path.GetDirectoryName(path), Path.GetFileName(downloadPath));
				File.Move(path, downloadPath);
			}
			article.DownloadFile = downloadPath;
			if (Progress != null)
				Progress.SetFinished(article);
		}

		/// <summary>
		/// Part 1 picks the decoder (a text post is written as text); later parts go on with the
		/// same one, or any that finds a start.
		/// </summary>
		private static Decoder FindPartDecoder(Decoder decoder, string[] lines, string[] body, DecoderFileInfo info)
		{
			if (decoder == null)
			{
				decoder = Decoder.FindDecoder(body, info);
				if (decoder == null && info.PartIndex == 1)
				{
					decoder = new TextDecoder();
					decoder.Init(lines, 0);
					decoder.FindStart(info);
				}
				return decoder;
			}
			decoder.Init(body, 0);
			if (decoder.FindStart(info))
				return decoder;
			return Decoder.FindDecoder(body, info);
		}

		private string[] FetchPart(NntpClient client, string group, Article article, int number)
		{
			Article part = article.GetPart(number);
			if (part == null)
				return null;
			long fileID = 0, threadID = 0;
			if (article is ServerArticle)
			{
				fileID = ((ServerArticle)article).FileID;
				threadID = ((ServerArticle)article).ThreadID;
			}
			return client.GetArticleLines(group, part.MessageID, article.IsUploadFile, part.Size, null,
				number == 1, fileID, threadID, UseFlatrate, UseStreaming);
		}

		/// <summary>
		/// Waits while this download or (unless it streams) all downloads are paused.
		/// </summary>
		private void WaitWhilePaused()
		{
			bool checkGlobal = CheckDownloadsPaused || !UseStreaming;
			while (!canceled && (paused || (checkGlobal && AppEvents.IsPaused)))
				Thread.Sleep(200);
			if (canceled)
				throw new OperationCanceledException("Download canceled");
		}

		/// <summary>The body of a text post in the charset its header or group names.</summary>
		private static string GetText(string[] lines, string group)
		{
			MemoryStream ms = new MemoryStream();
			Decoder text = new TextDecoder();
			text.Init(lines, 0);
			text.FindStart(new DecoderFileInfo());
			text.Decode(new DecoderFileInfo(), ms);
			System.Text.Encoding enc = NewsgroupEncoding.GetEncodingFromHeader(lines) ?? NewsgroupEncoding.GetEncodingForNewsgroup(group);
			return enc.GetString(ms.ToArray());
		}

		/// <summary>A part fetched on its own thread while the one before is decoded.</summary>
		private class Preload
		{
			private string[] lines;
			private Exception error;
			private Thread thread;

			public Preload(ArticleDecoder decoder, NntpClient client, string group, Article article, int number)
			{
				thread = new Thread(delegate()
				{
					try
					{
						lines = decoder.FetchPart(client, group, article, number);
					}
					catch (Exception e)
					{
						error = e;
					}
				});
				thread.IsBackground = true;
				thread.Name = "Preload";
				thread.Start();
			}

			public string[] Get()
			{
				thread.Join();
				if (error != null)
					throw error;
				return lines;
			}
		}
	}
}
