using System;
using System.IO;

namespace FolderLock
{
    internal static class Paths
    {
        /// <summary>
        /// The machine-wide config that every user's agent reads.
        /// </summary>
        public static readonly string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "FolderLock", "config.json");
    }
}
