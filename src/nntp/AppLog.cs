/*
 * Keeps one shared log writer for the process, and one lock makes sure lines from different
 * threads never mix. Log stamps each line with the time and the thread name, and echoes it to the
 * console when Settings.LogToConsole is set. It then writes the line, or buffers it until
 * OpenLogFile flushes the buffer. After CloseLogFile, lines are buffered again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// Writes log.txt in the config folder. Lines logged before OpenLogFile, or while the config
	/// folder is unknown, are kept and written when the file opens.
	/// </summary>
	public static class AppLog
	{
		private static readonly object sync = new object();
		private static StreamWriter writer;
		private static List<string> pending = new List<string>();

		public static void OpenLogFile()
		{
			lock (sync)
			{
				// Does nothing if the file is already open or CfgPath is null, and the buffered
				// lines stay in memory.
				if (writer != null || Program.CfgPath == null)
					return;
				Directory.CreateDirectory(Program.CfgPath);
				// FileMode.Create truncates the previous log on every open, and
				// FileShare.ReadWrite lets other processes read the file while it is open.
				FileStream fs = new FileStream(Path.Combine(Program.CfgPath, "log.txt"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
				// AutoFlush writes each line through at once, so the file stays current even if
				// the process ends abruptly.
				writer = new StreamWriter(fs) { AutoFlush = true };
				foreach (string line in pending)
					writer.WriteLine(line);
				pending.Clear();
			}
		}

		public static void CloseLogFile()
		{
			lock (sync)
			{
				if (writer != null)
				{
					writer.Close();
					writer = null;
				}
			}
		}

		public static void Log(string message)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Thread.CurrentThread.Name + "] " + message;
			if (Settings.LogToConsole)
				Console.WriteLine(line);
			lock (sync)
			{
				try
				{
					// The buffer holds at most 1000 lines; any further lines logged before the
					// file opens are dropped.
					if (writer != null)
						writer.WriteLine(line);
					else if (pending.Count < 1000)
						pending.Add(line);
				}
				catch (Exception)
				{
				}
			}
		}

		public static void Log(Exception e)
		{
			Log(null, e);
		}

		public static void Log(string message, Exception e)
		{
			// With a null message, the line is just the exception's ToString, including its stack
			// trace.
			Log((message != null ? message + ": " : "") + e);
		}
	}
}
