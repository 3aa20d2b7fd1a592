/*
 * Declares operations that start and stop drive monitoring and start process services.
 */
namespace JALNENIX.Modules.User.Services
{
    public interface IManagementService
    {
        void StartDriveService();
        void StopDriveService();
        void StartProcessService();
    }
}
