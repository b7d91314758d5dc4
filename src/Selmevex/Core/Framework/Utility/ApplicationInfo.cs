using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// How the program runs.
    /// </summary>
    public static class ApplicationInfo
    {
        /// <summary>
        /// Whether the program runs from an installation rather than from a build's output folder.
        /// </summary>
        public static bool IsInstall()
        {
            string location = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? typeof(ApplicationInfo).Assembly).Location) ?? "";
            return !Regex.IsMatch(location, @"[\\/]bin[\\/](Debug|Release)([\\/]|$)", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Whether the program runs as a service, without a user at it.
        /// </summary>
        public static bool IsServer() => !Environment.UserInteractive;
    }
}
