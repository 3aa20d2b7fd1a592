/*
 * Resolves relative paths against the folder that holds the executing assembly, and derives a
 * sibling backup file name for any path.
 */
using System.IO;
using System.Reflection;

namespace JALNENIX.Services.Extensions
{
    public static class ResourceFileExt
    {
        /// <summary>
        /// Set once by the static constructor, before any method runs.
        /// </summary>
        public static DirectoryInfo ResourceDirectory { get; }

        static ResourceFileExt()
        {
            var fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
            ResourceDirectory = fi.Directory;
        }

        public static string GetResourceFilePath(this string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // Null or empty input yields null rather than the assembly folder itself.
                return null;
            }
            return Path.Combine(ResourceDirectory.FullName, path);
        }

        public static FileInfo GetResourceFileInfo(this string path)
        {
            if(string.IsNullOrEmpty(path))
            {
                return null;
            }
            return new FileInfo(path.GetResourceFilePath());
        }

        public static string GetResourceDirectoryPath(this string path)
        {
            // Unlike the file variants, there is no empty check: an empty path yields the assembly
            // folder, and null throws.
            return Path.Combine(ResourceDirectory.FullName, path);
        }

        public static DirectoryInfo GetResourceDirectoryInfo(this string path)
        {
            return new DirectoryInfo(path.GetResourceDirectoryPath());
        }

        public static string GetBackupFile(this string path)
        {
            // Inserts "_Save" before the extension, e.g. "data/a.txt" becomes "data/a_Save.txt".
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_Save" + Path.GetExtension(path));
        }
    }
}
