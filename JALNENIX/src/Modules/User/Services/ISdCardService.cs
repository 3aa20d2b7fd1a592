/*
 * Declares SD card operations on a drive: set the SSID and password, restore a version, or format
 * the drive.
 */
namespace JALNENIX.Modules.User.Services
{
    public interface ISdCardService
    {
        string SetSsid(string drive, string ssid, string password);
        string Restore(string drive, string version);
        bool FormatEzShareDrive(string drive);
    }
}
