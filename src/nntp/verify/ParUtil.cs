/*
 * Helpers that read raw values from a stream one byte at a time: a 64-bit little-endian integer
 * and a byte array of a given length.
 */
namespace NntpApp.nntp.verify
{
    using System.IO;

    public class ParUtil
    {
        private ParUtil()
        {
        }

        public static long ReadQWord(Stream stream)
        {
            long num = 0L;
            for (int i = 0; i < 0x40; i += 8)
            {
                // Byte k is shifted left by 8*k. For example, bytes 01 02 00 00 00 00 00 00 give
                // 0x0201, which is 513.
                num = num | ((long)stream.ReadByte() << i);
            }
            return num;
        }

        public static byte[] ReadByteArray(Stream stream, int len)
        {
            byte[] buffer = new byte[len];
            for (int i = 0; i < len; i++)
                buffer[i] = (byte)stream.ReadByte();
            return buffer;
        }
    }
}
