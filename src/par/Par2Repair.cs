using System;
using System.IO;
using System.Security.Cryptography;
using NntpApp.util;

namespace NntpApp.par
{
	/// <summary>
	/// PAR2 repair over GF(2^16): input slice i has the constant c(i) = Par2SliceConstants.Get(i),
	/// and the recovery slice with exponent e holds the sum of c(i)^e * D(i). A damaged file is
	/// searched for its slices at every byte offset with a rolling CRC32, so slices that moved are
	/// found too.
	/// </summary>
	public class Par2Repair : ParRepair
	{
		private Par2Calc calc;
		private MD5Hash setID;
		private Par2PktMain main;
		private Map<MD5Hash, Par2PktFileDescription> descs = new Map<MD5Hash, Par2PktFileDescription>();
		private Map<MD5Hash, Par2PktIFSC> checksums = new Map<MD5Hash, Par2PktIFSC>();
		private Map<FileDescription, Par2PktIFSC> fileChecksums = new Map<FileDescription, Par2PktIFSC>();
		/// <summary>
		/// CRC register (started at 0) of byte b followed by a slice of zeros, and what turns the
		/// register of a window into its CRC32.
		/// </summary>
		private uint[] window = new uint[256];
		private uint windowMask;

		public Par2Repair(string parFile) : base(parFile)
		{
			calc = PlatformSpecific.Instance.GetPar2CalcImplementation();
		}

		protected override void ReadParFile(string path)
		{
			if (!Par2Util.IsPar2File(path) || (setID != null && Par2Reader.GetRecoverySetID(path) != setID))
				return;
			Progress.Title = Resources.Instance["progress_read"] + " " + Path.GetFileName(path);
			using (Stream s = OpenRead(path))
			{
				foreach (Par2Packet packet in new Par2Reader(new ReadProgressStream(s, Progress, s.Length)).ReadPackets())
				{
					if (setID == null)
						setID = packet.RecoverySetID;
					if (packet.RecoverySetID != setID)
						continue;
					if (packet is Par2PktMain && main == null)
						main = (Par2PktMain)packet;
					else if (packet is Par2PktFileDescription)
						descs[((Par2PktFileDescription)packet).FileID] = (Par2PktFileDescription)packet;
					else if (packet is Par2PktIFSC)
						checksums[((Par2PktIFSC)packet).FileID] = (Par2PktIFSC)packet;
					else if (packet is Par2PktRecoverySlice)
						AddRecovery(path, ((Par2PktRecoverySlice)packet).DataOffset, ((Par2PktRecoverySlice)packet).Exponent);
				}
			}
			if (files.Count == 0 && main != null)
				SetupFiles();
		}

		/// <summary>
		/// Once the main packet and the packets of all its files are known.
		/// </summary>
		private void SetupFiles()
		{
			foreach (MD5Hash id in main.RecoveryFileIDs)
			{
				if (descs[id] == null || checksums[id] == null)
					return;
			}
			foreach (MD5Hash id in main.NonRecoveryFileIDs)
			{
				if (descs[id] == null)
					return;
			}
			sliceSize = main.SliceSize;
			foreach (MD5Hash id in main.RecoveryFileIDs)
				fileChecksums[Add(descs[id], true)] = checksums[id];
			foreach (MD5Hash id in main.NonRecoveryFileIDs)
				Add(descs[id], false);
			SetupWindow();
		}

		private FileDescription Add(Par2PktFileDescription packet, bool recoverable)
		{
			FileDescription desc = new FileDescription();
			desc.FileNameOriginal = packet.FileName.TrimEnd('\0');
			desc.FileLength = packet.FileLength;
			desc.FileHash = packet.FileHash;
			desc.FileHash16k = packet.FileHash16k;
			desc.IsRecoverable = recoverable;
			AddFile(desc);
			return desc;
		}

		private void SetupWindow()
		{
			uint[] bits = new uint[8];
			for (int t = 0; t < 8; t++)
			{
				uint reg = Crc32.Table[1 << t];
				for (long i = 0; i < sliceSize; i++)
					reg = Crc32.Table[reg & 0xFF] ^ (reg >> 8);
				bits[t] = reg;
			}
			for (int b = 0; b < 256; b++)
			{
				for (int t = 0; t < 8; t++)
				{
					if ((b & (1 << t)) != 0)
						window[b] ^= bits[t];
				}
			}
			uint mask = 0xFFFFFFFF;
			for (long i = 0; i < sliceSize; i++)
				mask = Crc32.Table[mask & 0xFF] ^ (mask >> 8);
			windowMask = ~mask;
		}

		protected override void CheckFile(FileDescription desc)
		{
			base.CheckFile(desc);
			if (desc.Status == FileStatus.Incomplete && desc.IsRecoverable)
				ScanSlices(desc);
		}

		/// <summary>
		/// Slides a window of one slice over the file (zeros past its end); where its CRC32 and MD5
		/// are those of a slice, the slice is found and the window jumps a slice ahead.
		/// </summary>
		private void ScanSlices(FileDescription desc)
		{
			Par2PktIFSC sums = fileChecksums[desc];
			CRCHashSet crcs = new CRCHashSet(sums.SliceCRCs);
			int size = (int)sliceSize;
			byte[] ring = new byte[size];
			using (Stream s = new BufferedStream(OpenRead(desc.FilePath)))
			{
				long length = s.Length;
				long pos = 0;
				uint reg = Fill(s, ring, 0);
				while (pos < length)
				{
					int start = (int)(pos % size);
					uint crc = reg ^ windowMask;
					int k = crcs.Contains(crc) ? Match(sums, crc, ring, start) : -1;
					if (k != -1)
					{
						if (inputs[desc.SliceStartNumber + k] == null)
						{
							inputs[desc.SliceStartNumber + k] = new Slice(desc.FilePath, pos, 0);
							desc.NumFoundSlices++;
						}
						CheckStop();
						pos += size;
						reg = Fill(s, ring, start);
						continue;
					}
					int b = s.ReadByte();
					byte next = b < 0 ? (byte)0 : (byte)b;
					byte old = ring[start];
					ring[start] = next;
					reg = Crc32.Table[(reg ^ next) & 0xFF] ^ (reg >> 8) ^ window[old];
					pos++;
				}
			}
		}

		/// <summary>
		/// Reads the next slice into the ring from start on (zeros past the end of the file) and
		/// returns its CRC register.
		/// </summary>
		private static uint Fill(Stream s, byte[] ring, int start)
		{
			int n = StreamUtil.ReadFully(s, ring, start, ring.Length - start);
			Array.Clear(ring, start + n, ring.Length - start - n);
			n = StreamUtil.ReadFully(s, ring, 0, start);
			Array.Clear(ring, n, start - n);
			return Crc32.Update(Crc32.Update(0, ring, start, ring.Length - start), ring, 0, start);
		}

		private static int Match(Par2PktIFSC sums, uint crc, byte[] ring, int start)
		{
			MD5Hash hash = null;
			for (int k = 0; k < sums.SliceCRCs.Length; k++)
			{
				if (sums.SliceCRCs[k] != crc)
					continue;
				if (hash == null)
				{
					MD5 md5 = MD5.Create();
					md5.TransformBlock(ring, start, ring.Length - start, null, 0);
					md5.TransformFinalBlock(ring, 0, start);
					hash = new MD5Hash(md5.Hash);
				}
				if (hash == sums.SliceHashes[k])
					return k;
			}
			return -1;
		}

		protected override int Coefficient(int input, int exponent)
		{
			GaloisMath g = GaloisMath.G16;
			return g.InverseLog((int)((long)g.Log(Par2SliceConstants.Get(input)) * exponent % 65535));
		}

		protected override void MultiplyAdd(byte[] source, byte[] dest, int factor, int length)
		{
			calc.Process(source, dest, factor, length);
		}

		protected override void SubtractMultipleFromRow(ushort[] srcRow, ushort[] dstRow, int width, int value)
		{
			calc.SubtractMultipleFromRow(srcRow, dstRow, width, value);
		}

		protected override void DivideRowBy(ushort[] row, int width, int value)
		{
			calc.DivideRowBy(row, width, value);
		}
	}
}
