// Replacement of the file-system helper library (Trivial.FileSystemUtil), written from its callers.
using System;
using System.IO;
using System.Linq;

namespace Trivial.FileSystemUtil
{
    public static class FileSystemUtil
    {
        // On full paths; a relative path is taken against the current directory.
        public static bool IsSubDirectoryOf(string folder, string path)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.Ordinal);
        }

        // On project-relative paths with '/', without the disk.
        public static bool IsSubDirectoryOfRelativeOnly(string folder, string path, bool ignoreCase)
        {
            return path.StartsWith(folder.TrimEnd('/') + "/", ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        // True when one of the folders of the path (not the file name) has that name.
        public static bool IsDirectoryNameInPath(string path, string directoryName)
        {
            string[] names = path.Replace('\\', '/').Split('/');
            return names.Take(names.Length - 1).Contains(directoryName);
        }
    }
}
