/*
 * Produces lowercase hex MD5 digests, one of a file's contents and one of the machine name. The
 * file digests are compared with hashes from release items.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Updater.Helpers
{
    public static class CryptoHelper
    {
        /// <summary>
        /// Calculate md5 hash for some file
        /// </summary>
        /// <param name="filename">full path to file</param>
        /// <returns>file's md5 hash</returns>
        public static string CalculateMD5(string filename)
        {
            // A null or empty path gives an empty string instead of a digest. A missing file makes
            // File.OpenRead throw.
            if (string.IsNullOrEmpty(filename))
            {
                return string.Empty;
            }

            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filename))
            {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Id of this device, computed from the machine's name
        /// </summary>
        /// <returns>md5 hash of the machine's name</returns>
        public static string GetDeviceUUID()
        {
            // The same machine name always yields the same id.
            using (var md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
            }
        }

        private static string ToHex(byte[] hash)
        {
            // BitConverter gives "AB-01"; removing the dashes and lowering the case gives "ab01".
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }

    }
}
