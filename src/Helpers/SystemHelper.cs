using System;
using Microsoft.Win32;

namespace Updater.Helpers
{
    public static class SystemHelper
    {
        public static Version GetFrameworkVersion()
        {
            // The 64-bit registry view lets a 32-bit process read the same key as a 64-bit one.
            using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                // A missing key or Release value converts to 0, which the check below rejects by
                // throwing.
                return CheckFor45PlusVersion(Convert.ToInt32(ndpKey?.GetValue("Release")));
            }
        }

        /// <summary>
        /// Checking the version using >= will enable forward compatibility,
        /// however you should always compile your code on newer versions of
        /// the framework to ensure your app works the same.
        /// </summary>
        private static Version CheckFor45PlusVersion(int releaseKey)
        {
            // Thresholds run from highest to lowest, so the first match is the newest version
            // whose minimum release is met.
            if (releaseKey >= 461808) return new Version("4.7.2");
            if (releaseKey >= 461308) return new Version("4.7.1");
            if (releaseKey >= 460798) return new Version("4.7");
            if (releaseKey >= 394802) return new Version("4.6.2");
            if (releaseKey >= 394254) return new Version("4.6.1");
            if (releaseKey >= 393295) return new Version("4.6");
            if (releaseKey >= 393273) return new Version("4.6");
            if (releaseKey >= 379893) return new Version("4.5.2");
            if (releaseKey >= 378675) return new Version("4.5.1");
            if (releaseKey >= 378389) return new Version("4.5");
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            throw new ArgumentOutOfRangeException(nameof(releaseKey));
        }
    }
}
