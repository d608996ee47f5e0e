/*
 * Reads a PAR2 main packet body: the slice size, the recovery file count, then recovery and
 * non-recovery file IDs as 16-byte MD5 hashes. The non-recovery count is derived from the body
 * length. Counts outside 0..10000 or a body length that does not fit mark the packet invalid and
 * leave both arrays null.
 */
using NntpApp.util;

namespace NntpApp.par
{
  public class Par2PktMain : Par2Packet
  {
    public long SliceSize;
    public MD5Hash[] RecoveryFileIDs;
    public MD5Hash[] NonRecoveryFileIDs;

    public Par2PktMain()
    {
    }

    public override void Read(Par2Reader reader)
    {
      SliceSize = reader.GetLong();

      int numRecovery = reader.GetInt();
      if (numRecovery > 10000 || numRecovery < 0)
      {
        Valid = false;
        return;
      }

      // Subtracts 8 bytes of slice size, 4 of count and 16 per recovery ID. Example: LengthBody 92
      // with 2 recovery IDs leaves 48 bytes, that is 3 non-recovery IDs.
      int numNonRecovery = (int)(LengthBody - 8 - 4 - 16 * numRecovery);
      if (numNonRecovery % 16 != 0)
      {
        Valid = false;
        return;
      }
      numNonRecovery /= 16;

      if (numNonRecovery > 10000 || numNonRecovery < 0)
      {
        Valid = false;
        return;
      }

      RecoveryFileIDs = ReadHashes(reader, numRecovery);
      NonRecoveryFileIDs = ReadHashes(reader, numNonRecovery);
    }

    private MD5Hash[] ReadHashes(Par2Reader reader, int num)
    {
      MD5Hash[] hashes = new MD5Hash[num];
      for (int i = 0; i < num; i++)
        hashes[i] = reader.GetMD5Hash();
      return hashes;
    }

    public override string ToString()
    {
      // Invalid packets have null arrays, so they are not dereferenced here.
      if (!Valid)
        return base.ToString() + " (error)";

      return base.ToString()
        + ", sliceSize="+SliceSize
        + ", recovery=" + RecoveryFileIDs.Length
        + ", nonRecovery=" + NonRecoveryFileIDs.Length;
    }
  }
}
