namespace JALNENIX.Interfaces
{
    /// <summary>
    /// A service that fetches photos from a Wi-Fi SD card.
    /// </summary>
    public interface IWifiCardService
    {
        IWifiCardSettings Settings { get; }
        IWifiCardStatus Status { get; }
        void StartService();
        void StopService();
    }
}
