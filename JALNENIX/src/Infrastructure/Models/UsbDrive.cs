namespace JALNENIX.Infrastructure.Models
{
    /// <summary>
    /// A USB drive as found when it is inserted. Name is the logical disk name, e.g. "E:";
    /// FreeSpace and Size are byte counts.
    /// </summary>
    public class UsbDrive
    {
        public UsbDrive(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Model { get; set; }
        public string Volume { get; set; }
        public ulong FreeSpace { get; set; }
        public ulong Size { get; set; }
    }
}
