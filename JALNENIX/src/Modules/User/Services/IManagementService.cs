namespace JALNENIX.Modules.User.Services
{
    /// <summary>
    /// StopDriverService is the counterpart of StartDriveService despite the different name.
    /// </summary>
    public interface IManagementService
    {
        void StartDriveService();
        void StopDriverService();
        void StartProcessService();
    }
}
