using System;
using NntpApp.nntp.audio;

namespace NntpApp.nntp.rar
{
	public class RarExtracter
	{
		private RarExtracter()
		{
		}

		public static bool ContainsPlayableFiles(string path)
		{
			return ContainsPlayableFiles(path, false);
		}

		/// <summary>
		/// Does the archive list a file the players can play (streaming: while it downloads)? An
		/// archive that can't be read holds none.
		/// </summary>
		public static bool ContainsPlayableFiles(string path, bool streaming)
		{
			try
			{
				using (Unrar unrar = new Unrar())
				{
					unrar.Open(path, Unrar.OpenMode.List);
					while (unrar.ReadHeader())
					{
						if (!unrar.CurrentFile.IsDirectory && Player.CanPlayFile(unrar.CurrentFile.FileName, streaming))
							return true;
						unrar.Skip();
					}
				}
			}
			catch (Exception e)
			{
				AppLog.Log("Rar", e);
			}
			return false;
		}
	}
}
