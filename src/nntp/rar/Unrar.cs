using System;
using System.Collections.Generic;
using System.IO;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Readers.Rar;
using NntpApp.par;
using NntpApp.util;

namespace NntpApp.nntp.rar
{
	public delegate void PasswordRequiredHandler(object sender, PasswordRequiredEventArgs e);
	public delegate void ExtractionProgressHandler(object sender, ExtractionProgressEventArgs e);
	public delegate void MissingVolumeHandler(object sender, MissingVolumeEventArgs e);

	/// <summary>
	/// The handler sets Password, or leaves ContinueOperation false to give up.
	/// </summary>
	public class PasswordRequiredEventArgs : EventArgs
	{
		public string Password;
		public bool ContinueOperation;
	}

	/// <summary>
	/// Progress of the file being extracted; a handler stops the extraction by clearing
	/// ContinueOperation.
	/// </summary>
	public class ExtractionProgressEventArgs : EventArgs
	{
		public string FileName;
		public double PercentComplete;
		public bool ContinueOperation = true;
	}

	/// <summary>
	/// The next volume is not there; the extraction of the file stops with an error.
	/// </summary>
	public class MissingVolumeEventArgs : EventArgs
	{
		public string VolumeName;
	}

	public class RARFileInfo
	{
		public string FileName;
		public long UnpackedSize;
		public bool IsDirectory;
	}

	/// <summary>
	/// Reads a RAR archive header by header, as the UnRAR library does: Open, then ReadHeader and
	/// Skip or Extract for each file, then Close. The following volumes are opened by their names
	/// when the data reaches them. Works with SharpCompress, which wants the password when the
	/// archive is opened; so when one is needed the archive is opened again with it and read up to
	/// the current file. A wrong password shows as a CRC error, and the next one is asked for.
	/// </summary>
	public class Unrar : IDisposable
	{
		public enum OpenMode
		{
			List,
			Extract
		}

		public event PasswordRequiredHandler PasswordRequired;
		public event ExtractionProgressHandler ExtractionProgress;
		public event MissingVolumeHandler MissingVolume;

		/// <summary>
		/// Folder that Extract() writes to.
		/// </summary>
		public string DestinationPath = "";

		private string path;
		private string password;
		private RarReader reader;
		private int index;
		private RARFileInfo currentFile;
		private Stream output;

		public RARFileInfo CurrentFile
		{
			get { return currentFile; }
		}

		public void Open(string path, OpenMode mode)
		{
			this.path = path;
			index = 0;
			Reopen();
		}

		private void Reopen()
		{
			Close();
			ReaderOptions options = new ReaderOptions();
			options.Password = password;
			reader = RarReader.Open(Volumes(), options);
			for (int i = 0; i < index; i++)
				reader.MoveToNextEntry();
		}

		private IEnumerable<Stream> Volumes()
		{
			yield return OpenRead(path);
			UnRarUtil.RarPart part = UnRarUtil.GetPartInfo(path);
			if (part == null)
				yield break;
			Map<int, string> files = new Map<int, string>();
			foreach (string file in UnRarUtil.GetAllFiles(path))
				files[UnRarUtil.GetPartInfo(file).Part] = file;
			for (int i = part.Part + 1; ; i++)
			{
				string file = files[i] ?? part.GetFile(i);
				if (!File.Exists(file))
				{
					if (output != null)
						output.Flush();
					MissingVolumeEventArgs e = new MissingVolumeEventArgs();
					e.VolumeName = file;
					if (MissingVolume != null)
						MissingVolume(this, e);
					yield break;
				}
				yield return OpenRead(file);
			}
		}

		private static Stream OpenRead(string file)
		{
			return new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		/// <summary>
		/// Moves to the next file; false at the end of the archive.
		/// </summary>
		public bool ReadHeader()
		{
			bool found;
			while (true)
			{
				try
				{
					found = reader.MoveToNextEntry();
					break;
				}
				catch (CryptographicException) when (AskPassword())
				{
					Reopen();
				}
			}
			currentFile = null;
			if (!found)
				return false;
			index++;
			currentFile = new RARFileInfo();
			currentFile.FileName = reader.Entry.Key.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
			currentFile.UnpackedSize = reader.Entry.Size;
			currentFile.IsDirectory = reader.Entry.IsDirectory;
			return true;
		}

		public void Skip()
		{
			// The data of the current file is passed over by the next ReadHeader.
		}

		/// <summary>
		/// Extracts the current file into DestinationPath, keeping its folders.
		/// </summary>
		public void Extract()
		{
			string dest = Path.Combine(DestinationPath, currentFile.FileName);
			if (currentFile.IsDirectory)
				Directory.CreateDirectory(dest);
			else
				Extract(dest);
		}

		public void Extract(string destFile)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(destFile));
			Directory.CreateDirectory(folder);
			if (reader.Entry.IsEncrypted && password == null)
			{
				if (!AskPassword())
					throw new IOException("Password required: " + currentFile.FileName);
				Reopen();
			}
			while (true)
			{
				try
				{
					Write(destFile);
					return;
				}
				catch (Exception e) when (!(e is OperationCanceledException) && reader.Entry.IsEncrypted && AskPassword())
				{
					Reopen();
				}
			}
		}

		private void Write(string destFile)
		{
			RarReaderEntry entry = reader.Entry;
			ExtractionProgressEventArgs progress = new ExtractionProgressEventArgs();
			progress.FileName = currentFile.FileName;
			uint crc = 0xFFFFFFFF;
			try
			{
				using (output = new FileStream(destFile, FileMode.Create, FileAccess.Write, FileShare.Read))
				using (Stream input = reader.OpenEntryStream())
				{
					byte[] buf = new byte[65536];
					long done = 0;
					for (int n; (n = input.Read(buf, 0, buf.Length)) > 0; )
					{
						output.Write(buf, 0, n);
						crc = Crc32.Update(crc, buf, 0, n);
						done += n;
						progress.PercentComplete = entry.Size > 0 ? done * 100.0 / entry.Size : 100;
						if (ExtractionProgress != null)
							ExtractionProgress(this, progress);
						if (!progress.ContinueOperation)
							throw new OperationCanceledException();
					}
				}
			}
			finally
			{
				output = null;
			}
			// SharpCompress checks no CRC of encrypted files.
			if (entry.IsEncrypted && !entry.IsSplitAfter && ~crc != (uint)entry.Crc)
				throw new IOException("CRC error: " + currentFile.FileName);
		}

		private bool AskPassword()
		{
			PasswordRequiredEventArgs e = new PasswordRequiredEventArgs();
			if (PasswordRequired != null)
				PasswordRequired(this, e);
			if (!e.ContinueOperation || e.Password == null)
				return false;
			password = e.Password;
			return true;
		}

		public void Close()
		{
			if (reader != null)
				reader.Dispose();
			reader = null;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
