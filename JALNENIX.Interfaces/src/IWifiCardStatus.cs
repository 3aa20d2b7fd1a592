using System.ComponentModel;

namespace JALNENIX.Interfaces
{
    /// <summary>
    /// Connection and download state of a Wi-Fi SD card; each change is announced.
    /// </summary>
    public interface IWifiCardStatus : INotifyPropertyChanged
    {
        bool IsConnected { get; set; }
        bool IsDownloading { get; set; }
    }
}
