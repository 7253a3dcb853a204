using System;
using System.IO;
using System.Security.Cryptography;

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
            if (string.IsNullOrEmpty(filename))
            {
                return string.Empty;
            }

            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filename))
            {
                var hash = md5.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

    }
}
