using System;
using System.Text;
using System.Security.Cryptography;

namespace NntpApp.nntp.upload {
    /// <summary>
    /// Uploads NZBs to the newsserver.
    /// </summary>
    public class UploadNewsserver {
        #region Constants
        private const string Salt = "SALT_PLACEHOLDER";
        private const int ChallengeLength = 10;
        #endregion

        /// <summary>
        /// Computes the response for the given challenge.
        /// </summary>
        public static string GetResponse(string challenge) {
            // compute md5 sum of challenge
            byte[] bytes = Encoding.ASCII.GetBytes(challenge + Salt);

            // The challenge is hashed together with the fixed salt as ASCII, so non-ASCII
            // characters become '?' before hashing.
            MD5 md5 = MD5.Create();
            md5.ComputeHash(bytes, 0, bytes.Length);
            byte[] md5sum = md5.Hash;

            // build text (hash only)
            char[] res = new char[Math.Min(md5sum.Length, ChallengeLength)];
            for (int i = 0; i < res.Length; i++) {
                // Each byte maps to a letter by value mod 26. For example, byte 27 gives 'b'.
                res[i] = (char)('a' + md5sum[i] % 26);
            }
            return new string(res);
        }
    }
}
