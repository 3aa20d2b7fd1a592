/*
 * Wraps a FileInfo fixed at construction and exposes its full path as ImagePath.
 */
using System.IO;

namespace JALNENIX.Modules.User.Models
{
    public class SessionImage
    {
        public FileInfo File { get; }

        public SessionImage(FileInfo file)
        {
            File = file;
        }

        public string ImagePath => File.FullName;
    }
}
