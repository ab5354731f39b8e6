using System;
using System.IO;

namespace FolderLock
{
    internal static class PathUtil
    {
        /// <summary>
        /// The full path with no trailing separator, or null when there is no file-system path.
        /// </summary>
        public static string Normalize(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;
            try
            {
                return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            }
            catch
            {
                // Explorer reports virtual folders such as This PC as "::{GUID}".
                return null;
            }
        }

        /// <summary>
        /// True when the path is the folder or lies inside it, ignoring case.
        /// </summary>
        public static bool IsUnder(string path, string folder)
        {
            return string.Equals(path, folder, StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
