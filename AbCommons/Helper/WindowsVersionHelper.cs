/*
 * Maps the running system's version numbers to a coarse Windows release for the program to branch
 * on, and passes on the system's own version text.
 */
using System;

namespace AbCommons.Helper
{
    public enum WindowsVersion
    {
        Unknown,
        Win7,
        Win8,
        Win10
    }

    public static class WindowsVersionHelper
    {
        /// <summary>
        /// The Windows release this runs on; Unknown for other systems and older releases.
        /// </summary>
        public static WindowsVersion Version
        {
            get
            {
                if (!OperatingSystem.IsWindows()) return WindowsVersion.Unknown;
                var version = Environment.OSVersion.Version;
                // The checks run from newest down: 10 and above is Win10, 6.2 and 6.3 are Win8,
                // 6.1 is Win7, and 6.0 falls through to Unknown.
                if (version.Major >= 10) return WindowsVersion.Win10;
                if (version.Major == 6 && version.Minor >= 2) return WindowsVersion.Win8;
                return version.Major == 6 && version.Minor == 1 ? WindowsVersion.Win7 : WindowsVersion.Unknown;
            }
        }

        public static string VersionString => Environment.OSVersion.VersionString;
    }
}
