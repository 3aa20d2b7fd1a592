/*
 * A plain data holder for the capacity and free space of the hard drive, memory, SD card and
 * camera, plus whether a camera is connected.
 */
namespace JALNENIX.Modules.User.Models
{
    public class HardwareInfoModel
    {
        public double HardDriveCapacity { get; set; }
        public double HardDriveFreeSpace { get; set; }
        public double MemoryCapacity { get; set; }
        public double MemoryFreeSpace { get; set; }
        public double SdCardCapacity { get; set; }
        public double SdCardFreeSpace { get; set; }
        public double CameraCapacity { get; set; }
        public double CameraFreeSpace { get; set; }
        public bool IsCameraConnected { get; set; }
    }
}
