using System;
using System.IO;

namespace NntpApp.nntp.rar.cmdline
{
	/// <summary>
	/// Finds the command line unrar program: beside the program first, then on the PATH.
	/// </summary>
	public class UnRarCmdUtil
	{
		private UnRarCmdUtil()
		{
		}

		/// <summary>
		/// null when there is none.
		/// </summary>
		public static string GetUnrarPath()
		{
			string path = Environment.GetEnvironmentVariable("PATH") ?? "";
			foreach (string folder in (Program.AppPath + Path.PathSeparator + path).Split(Path.PathSeparator))
			{
				foreach (string name in new string[] { "unrar.exe", "unrar" })
				{
					try
					{
						string file = Path.Combine(folder, name);
						if (File.Exists(file))
							return file;
					}
					catch (ArgumentException)
					{
					}
				}
			}
			return null;
		}

		public static bool IsUnrarInstalled()
		{
			return GetUnrarPath() != null;
		}
	}
}
