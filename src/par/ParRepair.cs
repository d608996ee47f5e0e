using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.par
{
	/// <summary>
	/// Verifies and repairs one PAR set in the folder of its PAR file. The recoverable files are cut
	/// into numbered input slices D(i) (the last one padded with zeros); a recovery slice with
	/// exponent e holds the sum of Coefficient(i, e) * D(i). With m input slices missing, m recovery
	/// slices give m equations; their matrix is inverted and the missing slices are written into a
	/// new file that replaces the damaged one (which is kept as "name.1"). A file whose data lies
	/// complete under another name is renamed.
	/// </summary>
	public abstract class ParRepair
	{
		public delegate void StatusChangedDlg(RepairStatus status, long neededRepairBytes, List<FileDescription> fileDescriptions, long recoveryBytes);
		public event StatusChangedDlg StatusChanged;
		public ProgressStatus Progress = new ProgressStatus();

		/// <summary>
		/// Where the data of a slice lies; Exponent belongs to recovery slices.
		/// </summary>
		protected class Slice
		{
			public string File;
			public long Offset;
			public int Exponent;

			public Slice(string file, long offset, int exponent)
			{
				File = file;
				Offset = offset;
				Exponent = exponent;
			}
		}

		protected string parFile;
		protected string folder;
		protected List<FileDescription> files = new List<FileDescription>();
		/// <summary>
		/// The data found for each input slice, null while it is missing.
		/// </summary>
		protected Slice[] inputs = new Slice[0];
		protected List<Slice> recovery = new List<Slice>();
		protected long sliceSize;
		private Set<int> exponents = new Set<int>();
		private Map<string, LocalFile> localFiles = new Map<string, LocalFile>();
		private Map<string, Stream> streams = new Map<string, Stream>();
		private volatile bool stopped;

		protected ParRepair(string parFile)
		{
			this.parFile = Path.GetFullPath(parFile);
			folder = Path.GetDirectoryName(this.parFile);
		}

		/// <summary>
		/// Reads a PAR file; files of other sets are ignored.
		/// </summary>
		protected abstract void ReadParFile(string path);
		protected abstract int Coefficient(int input, int exponent);
		/// <summary>
		/// dest ^= factor * source
		/// </summary>
		protected abstract void MultiplyAdd(byte[] source, byte[] dest, int factor, int length);
		protected abstract void SubtractMultipleFromRow(ushort[] srcRow, ushort[] dstRow, int width, int value);
		protected abstract void DivideRowBy(ushort[] row, int width, int value);

		public void InitialScan()
		{
			GetLocalFile(parFile).CheckedPar = true;
			ReadParFile(parFile);
			ReadParFiles(Directory.GetFiles(folder));
			if (files.Count == 0)
				throw new Errors.ReadFileException(parFile, new InvalidDataException(parFile));
			Fire(RepairStatus.Before);
			QuickScan();
		}

		/// <summary>
		/// Checks again every file that is not known to be complete.
		/// </summary>
		public void QuickScan()
		{
			string[] paths = Directory.GetFiles(folder);
			ReadParFiles(paths);
			foreach (FileDescription desc in files)
			{
				if (!IsDone(desc) || !File.Exists(desc.FilePath))
					CheckFile(desc);
			}
			FindRenamed(paths);
			UpdateStatus();
		}

		/// <summary>
		/// Takes in downloaded files of the set's folder: PAR files add recovery data, data files
		/// are checked. With repair set, a repairable set is repaired at once.
		/// </summary>
		public void ScanNewFiles(List<string> newFiles, bool repair)
		{
			List<string> paths = new List<string>();
			foreach (string path in newFiles)
			{
				if (File.Exists(path) && string.Compare(Path.GetDirectoryName(Path.GetFullPath(path)), folder, true) == 0)
					paths.Add(Path.GetFullPath(path));
			}
			ReadParFiles(paths);
			foreach (FileDescription desc in files)
			{
				if (!IsDone(desc) && paths.Exists(delegate(string p) { return string.Compare(p, Target(desc), true) == 0; }))
					CheckFile(desc);
			}
			FindRenamed(paths);
			RepairStatus status = UpdateStatus();
			if (repair && (status == RepairStatus.RepairNeeded || status == RepairStatus.Repairable))
				Repair();
		}

		public void Stop()
		{
			stopped = true;
		}

		public void Repair()
		{
			long needed;
			RepairStatus status = GetStatus(out needed);
			if (status == RepairStatus.MissingFiles || status == RepairStatus.Repaired)
			{
				Fire(status);
				return;
			}
			Progress.Title = Resources.Instance["progress_repair"];
			bool ok = true;
			Map<FileDescription, FileStream> outputs = new Map<FileDescription, FileStream>();
			try
			{
				foreach (FileDescription desc in files)
				{
					if (desc.Status == FileStatus.Renamed)
					{
						Par2Util.RenameFile(desc.FilePath, Target(desc));
						SetRepaired(desc);
					}
				}
				List<int> missing = new List<int>();
				for (int i = 0; i < inputs.Length; i++)
				{
					if (inputs[i] == null)
						missing.Add(i);
				}
				byte[] buf = new byte[(int)Math.Min(sliceSize, 1 << 20)];
				foreach (FileDescription desc in files)
				{
					if (!desc.IsRecoverable || IsDone(desc))
						continue;
					string temp = Target(desc) + ".repair";
					try
					{
						outputs[desc] = new FileStream(temp, FileMode.Create, FileAccess.Write);
					}
					catch (Exception e)
					{
						throw new Errors.WriteFileException(temp, e);
					}
					for (int k = 0; k < desc.NumSlices; k++)
					{
						Slice slice = inputs[desc.SliceStartNumber + k];
						for (long off = 0; slice != null && off < sliceSize; off += buf.Length)
						{
							int len = (int)Math.Min(buf.Length, sliceSize - off);
							Read(slice, off, buf, len);
							Write(outputs[desc], desc, k, off, buf, len);
						}
					}
				}
				if (missing.Count > 0)
					ok = Rebuild(missing, outputs);
				foreach (FileStream output in outputs.Values)
					output.Close();
				CloseStreams();
				foreach (FileDescription desc in outputs.Keys)
				{
					string temp = Target(desc) + ".repair";
					if (ok && FileHash(temp) == desc.FileHash)
					{
						Par2Util.RenameFile(temp, Target(desc));
						SetRepaired(desc);
					}
					else
					{
						File.Delete(temp);
						ok = false;
					}
				}
			}
			finally
			{
				foreach (FileStream output in outputs.Values)
					output.Close();
				CloseStreams();
			}
			if (ok)
				UpdateStatus();
			else
				Fire(RepairStatus.RepairFailed);
		}

		/// <summary>
		/// Computes the missing input slices in chunks: B(j) = R(j) - the known slices' part of it,
		/// then D(missing k) = sum of inverse(k, j) * B(j).
		/// </summary>
		private bool Rebuild(List<int> missing, Map<FileDescription, FileStream> outputs)
		{
			int m = missing.Count;
			recovery.Sort(delegate(Slice a, Slice b) { return a.Exponent.CompareTo(b.Exponent); });
			Matrix matrix = new Matrix(m, m);
			for (int j = 0; j < m; j++)
			{
				for (int k = 0; k < m; k++)
					matrix.Set(j, k, (ushort)Coefficient(missing[k], recovery[j].Exponent));
			}
			Matrix inverse = Invert(matrix);
			if (inverse == null)
				return false;

			int chunk = (int)Math.Min(sliceSize, Math.Max(65536, (64 << 20) / m) & ~3);
			byte[][] sums = new byte[m][];
			for (int j = 0; j < m; j++)
				sums[j] = new byte[chunk];
			byte[] data = new byte[chunk];
			for (long off = 0; off < sliceSize; off += chunk)
			{
				int len = (int)Math.Min(chunk, sliceSize - off);
				for (int j = 0; j < m; j++)
					Read(recovery[j], off, sums[j], len);
				for (int i = 0; i < inputs.Length; i++)
				{
					if (inputs[i] == null)
						continue;
					CheckStop();
					Read(inputs[i], off, data, len);
					for (int j = 0; j < m; j++)
						MultiplyAdd(data, sums[j], Coefficient(i, recovery[j].Exponent), len);
				}
				for (int k = 0; k < m; k++)
				{
					Array.Clear(data, 0, len);
					for (int j = 0; j < m; j++)
						MultiplyAdd(sums[j], data, inverse.Get(k, m + j), len);
					FileDescription desc = GetFile(missing[k]);
					Write(outputs[desc], desc, missing[k] - desc.SliceStartNumber, off, data, len);
				}
				Progress.Percent = (int)((off + len) * 100 / sliceSize);
			}
			return true;
		}

		/// <summary>
		/// Gauss-Jordan on [matrix | identity]; the inverse is the right half of the result, null
		/// when the matrix is singular. A zero pivot is fixed by adding a lower row.
		/// </summary>
		private Matrix Invert(Matrix matrix)
		{
			int n = matrix.Height;
			Matrix m = new Matrix(n, 2 * n);
			for (int i = 0; i < n; i++)
			{
				for (int j = 0; j < n; j++)
					m.Set(i, j, matrix.Get(i, j));
				m.Set(i, n + i, 1);
			}
			for (int col = 0; col < n; col++)
			{
				ushort[] row = m.GetRow(col);
				for (int r = col + 1; r < n && row[col] == 0; r++)
				{
					if (m.Get(r, col) != 0)
						SubtractMultipleFromRow(m.GetRow(r), row, 2 * n, 1);
				}
				if (row[col] == 0)
					return null;
				DivideRowBy(row, 2 * n, row[col]);
				for (int r = 0; r < n; r++)
				{
					if (r != col && m.Get(r, col) != 0)
						SubtractMultipleFromRow(row, m.GetRow(r), 2 * n, m.Get(r, col));
				}
			}
			return m;
		}

		/// <summary>
		/// Sets Status and the found slices of desc from the file at its name; a damaged file is
		/// Incomplete, an absent one Missing.
		/// </summary>
		protected virtual void CheckFile(FileDescription desc)
		{
			CheckStop();
			for (int k = 0; k < desc.NumSlices; k++)
				inputs[desc.SliceStartNumber + k] = null;
			desc.NumFoundSlices = 0;
			desc.FilePath = Target(desc);
			if (!File.Exists(desc.FilePath))
			{
				desc.Status = FileStatus.Missing;
				return;
			}
			Progress.Title = Resources.Instance["progress_verify"] + " " + desc.FileName;
			if (new FileInfo(desc.FilePath).Length == desc.FileLength && FileHash(desc.FilePath) == desc.FileHash)
			{
				desc.Status = FileStatus.Complete;
				SetFound(desc);
			}
			else
			{
				desc.Status = FileStatus.Incomplete;
			}
		}

		/// <summary>
		/// A file of the folder whose length and hashes are those of a file not yet complete holds
		/// that file under another name.
		/// </summary>
		private void FindRenamed(IEnumerable<string> paths)
		{
			foreach (string path in paths)
			{
				if (Par2Util.IsParFile(path) || GetFileByTarget(path) != null)
					continue;
				LocalFile local = GetLocalFile(path);
				foreach (FileDescription desc in files)
				{
					if (IsDone(desc) || desc.Status == FileStatus.Renamed || desc.FileLength != new FileInfo(path).Length)
						continue;
					CheckStop();
					if (local.Hash16k == null)
						local.Hash16k = Hash16k(path);
					if (local.Hash16k == desc.FileHash16k && FileHash(path) == desc.FileHash)
					{
						desc.FilePath = path;
						desc.Status = FileStatus.Renamed;
						SetFound(desc);
						break;
					}
				}
			}
		}

		private void ReadParFiles(IEnumerable<string> paths)
		{
			foreach (string path in paths)
			{
				LocalFile local = GetLocalFile(path);
				if (!Par2Util.IsParFile(path) || local.CheckedPar)
					continue;
				local.CheckedPar = true;
				try
				{
					ReadParFile(path);
				}
				catch (Exception e)
				{
					AppLog.Log("Read PAR file " + path, e);
				}
			}
		}

		/// <summary>
		/// Files are added in slice order; a recoverable one without NumSlices gets a slice per
		/// sliceSize bytes.
		/// </summary>
		protected void AddFile(FileDescription desc)
		{
			desc.FileName = SecurityUtil.CheckFilename(desc.FileNameOriginal, true);
			desc.FilePath = Target(desc);
			desc.Status = FileStatus.None;
			if (desc.IsRecoverable)
			{
				desc.SliceStartNumber = inputs.Length;
				if (desc.NumSlices == 0)
					desc.NumSlices = (int)((desc.FileLength + sliceSize - 1) / sliceSize);
				Array.Resize(ref inputs, inputs.Length + desc.NumSlices);
			}
			files.Add(desc);
		}

		protected void AddRecovery(string file, long offset, int exponent)
		{
			if (exponents.Add(exponent))
				recovery.Add(new Slice(file, offset, exponent));
		}

		protected void SetFound(FileDescription desc)
		{
			for (int k = 0; k < desc.NumSlices; k++)
				inputs[desc.SliceStartNumber + k] = new Slice(desc.FilePath, k * sliceSize, 0);
			desc.NumFoundSlices = desc.NumSlices;
		}

		private void SetRepaired(FileDescription desc)
		{
			desc.FilePath = Target(desc);
			desc.Status = FileStatus.Repaired;
			SetFound(desc);
		}

		private static bool IsDone(FileDescription desc)
		{
			return desc.Status == FileStatus.Complete || desc.Status == FileStatus.Repaired;
		}

		protected string Target(FileDescription desc)
		{
			return Path.Combine(folder, desc.FileName);
		}

		private FileDescription GetFileByTarget(string path)
		{
			foreach (FileDescription desc in files)
			{
				if (string.Compare(Target(desc), path, true) == 0)
					return desc;
			}
			return null;
		}

		private FileDescription GetFile(int slice)
		{
			foreach (FileDescription desc in files)
			{
				if (desc.IsRecoverable && slice >= desc.SliceStartNumber && slice < desc.SliceStartNumber + desc.NumSlices)
					return desc;
			}
			return null;
		}

		private LocalFile GetLocalFile(string path)
		{
			string key = Path.GetFullPath(path).ToLower();
			LocalFile local = localFiles[key];
			if (local == null)
				localFiles[key] = local = new LocalFile(path);
			return local;
		}

		/// <summary>
		/// RepairNeeded when the recovery slices cover the missing ones, Repairable when no slice is
		/// missing but files must be renamed or rewritten. neededRepairBytes is what the recovery
		/// data lacks.
		/// </summary>
		private RepairStatus GetStatus(out long neededRepairBytes)
		{
			int missing = 0;
			bool work = false;
			foreach (FileDescription desc in files)
			{
				if (desc.IsRecoverable && !IsDone(desc))
				{
					work = true;
					missing += desc.NumSlices - desc.NumFoundSlices;
				}
			}
			neededRepairBytes = Math.Max(0, missing - recovery.Count) * sliceSize;
			if (!work)
				return RepairStatus.Repaired;
			if (missing == 0)
				return RepairStatus.Repairable;
			return missing <= recovery.Count ? RepairStatus.RepairNeeded : RepairStatus.MissingFiles;
		}

		private RepairStatus UpdateStatus()
		{
			long needed;
			RepairStatus status = GetStatus(out needed);
			Fire(status);
			return status;
		}

		private void Fire(RepairStatus status)
		{
			long needed;
			GetStatus(out needed);
			if (StatusChanged != null)
				StatusChanged(status, needed, files, recovery.Count * sliceSize);
		}

		protected void CheckStop()
		{
			if (stopped)
				throw new OperationCanceledException();
		}

		protected static Stream OpenRead(string path)
		{
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		protected MD5Hash FileHash(string path)
		{
			using (Stream s = OpenRead(path))
				return new MD5Hash(MD5.Create().ComputeHash(new ReadProgressStream(s, Progress, s.Length)));
		}

		private static MD5Hash Hash16k(string path)
		{
			using (Stream s = OpenRead(path))
			{
				byte[] b = new byte[16384];
				return new MD5Hash(MD5.Create().ComputeHash(b, 0, StreamUtil.ReadFully(s, b, 0, b.Length)));
			}
		}

		/// <summary>
		/// Reads len bytes of a slice from off on; past the end of its file they are zeros.
		/// </summary>
		private void Read(Slice slice, long off, byte[] buf, int len)
		{
			try
			{
				Stream s = streams[slice.File];
				if (s == null)
					streams[slice.File] = s = OpenRead(slice.File);
				s.Seek(slice.Offset + off, SeekOrigin.Begin);
				int n = StreamUtil.ReadFully(s, buf, 0, len);
				Array.Clear(buf, n, len - n);
			}
			catch (IOException e)
			{
				throw new Errors.ReadFileException(slice.File, e);
			}
		}

		/// <summary>
		/// Writes bytes off.. of slice k of desc, cut at the file's length.
		/// </summary>
		private void Write(FileStream output, FileDescription desc, int k, long off, byte[] buf, int len)
		{
			long pos = k * sliceSize + off;
			int n = (int)Math.Min(len, desc.FileLength - pos);
			if (n <= 0)
				return;
			try
			{
				output.Seek(pos, SeekOrigin.Begin);
				output.Write(buf, 0, n);
			}
			catch (IOException e)
			{
				throw new Errors.WriteFileException(output.Name, e);
			}
		}

		private void CloseStreams()
		{
			foreach (Stream s in streams.Values)
				s.Close();
			streams.Clear();
		}
	}
}
