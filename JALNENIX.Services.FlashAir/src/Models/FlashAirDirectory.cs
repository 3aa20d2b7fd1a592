/*
 * Node of a directory tree holding its files and subdirectories, with a full path built from its
 * parent chain.
 */
using System.Collections.Generic;
using System.IO;

namespace JALNENIX.Services.FlashAir.Models
{
    public class FlashAirDirectory
    {
        public List<FlashAirFile> Files { get; set; } = new List<FlashAirFile>();
        public List<FlashAirDirectory> Directories { get; set; } =
            new List<FlashAirDirectory>();

        public FlashAirDirectory(FlashAirDirectory parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public FlashAirDirectory Parent { get; }

        public string Name { get; }

        /// <summary>
        /// Recurses up the parents: a root "DCIM" with child "100_0002" gives Path.Combine("DCIM",
        /// "100_0002"); a root gives its own name.
        /// </summary>
        public string FullName
        {
            get
            {
                if (Parent != null)
                {
                    return Path.Combine(Parent.FullName, Name);
                }

                return Name;
            }
        }
    }
}
