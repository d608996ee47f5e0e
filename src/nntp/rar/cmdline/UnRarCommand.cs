/*
 * Runs the unrar executable with a given argument string and passes its output and error lines to
 * one consumer. Call starts the process plus two background threads that queue lines under a lock
 * on the command object and pulse waiters; ReadLine blocks on that monitor until a line is queued
 * or both streams have ended. The expected order is Call, ReadLine until it returns false, then
 * Finished.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NntpApp.util;
using System.Threading;
using System.IO;

namespace NntpApp.nntp.rar.cmdline
{
	public class UnRarCommand
	{
		/// <summary>
		/// When true, output lines are logged too; non-blank error lines are logged either way.
		/// </summary>
		private static bool LogOutput = false;
		
		private string param;
		private Process process;
		private Queue<OutputLine> lines = new Queue<OutputLine>();
		private bool finishedOutput = false;
		private bool finishedError = false;

		public UnRarCommand(string param)
		{
			this.param = param;
		}

		public void Call()
		{
			// Reset so ReadLine waits for the new process's two streams to end.
			finishedOutput = false;
			finishedError = false;
			process = new Process();
			process.StartInfo.FileName = UnRarCmdUtil.GetUnrarPath();
			process.StartInfo.Arguments = param;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = true;
			process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
			process.StartInfo.ErrorDialog = false;
			process.StartInfo.CreateNoWindow = true;
			process.Start();
			// Each stream is drained on its own thread, so neither redirected pipe can fill up and
			// stall the child while the other is read.
			new CopyProcessOutput(process.StandardOutput, this, false);
			new CopyProcessOutput(process.StandardError, this, true);
		}

		/// <summary>
		/// Returns true with the next queued line, in the order the two threads queued them; false
		/// only once the queue is empty and both streams have reported their end.
		/// </summary>
		public bool ReadLine(out string line, out bool isError)
		{
			lock (this)
			{
				while (true)
				{
					if (lines.Count > 0)
					{
						var outLine = lines.Dequeue();
						line = outLine.Line;
						isError = outLine.IsError;

						if (isError)
						{
							if (outLine.Line != null && outLine.Line.Trim().Length > 0)
							{
								AppLog.Log("Unrar error: " + outLine.Line);
							}
						}
						else if (LogOutput)
						{
							AppLog.Log(outLine.Line);
						}
						return true;
					}
					else if (finishedOutput && finishedError)
					{
						line = null;
						isError = false;
						return false;
					}
					else
					{
						// Wait releases the lock until a reader thread pulses after queueing a
						// line or finishing.
						Monitor.Wait(this);
					}
				}
			}
		}

		/// <summary>
		/// Errors from Close and Dispose are ignored, and clearing the field makes further calls do
		/// nothing.
		/// </summary>
		public void Finished()
		{
			if (process != null)
			{
				try
				{
					process.Close();
				}
				catch
				{
				}
				try
				{
					process.Dispose();
				}
				catch
				{
				}
				process = null;
			}
		}

		private class OutputLine
		{
			public string Line;
			public bool IsError;
		}

		private class CopyProcessOutput
		{
			private StreamReader reader;
			private bool isError;
			private UnRarCommand cmd;

			public CopyProcessOutput(StreamReader reader, UnRarCommand cmd, bool isError)
			{
				this.reader = reader;
				this.isError = isError;
				this.cmd = cmd;
				ThreadUtil.StartThread("Unrar", Run);
			}

			private void Run()
			{
				try
				{
					while (true)
					{
						string line = reader.ReadLine();
						if (line == null) break;
						var outputLine = new OutputLine();
						outputLine.Line = line;
						outputLine.IsError = isError;
						lock (cmd)
						{
							cmd.lines.Enqueue(outputLine);
							Monitor.PulseAll(cmd);
						}
					}
				}
				catch
				{
				}
				finally
				{
					// Runs even when reading throws, so the stream is still marked finished and
					// ReadLine cannot wait forever on it.
					lock (cmd)
					{
						if (isError)
						{
							cmd.finishedError = true;
						}
						else
						{
							cmd.finishedOutput = true;
						}
						Monitor.PulseAll(cmd);
					}
				}
			}
		}
	}
}
