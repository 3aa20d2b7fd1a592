/*
 * Observable card status; the PropertyChanged.Fody weaver named by the attribute makes each
 * property setter raise PropertyChanged, so bindings see the service's updates.
 */
using JALNENIX.Interfaces;
using PropertyChanged;
using System.ComponentModel;

namespace JALNENIX.Services.FlashAir.Models
{
    [AddINotifyPropertyChangedInterface]
    public class FlashAirStatus : IWifiCardStatus
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int DownloadingCount { get; set; }
        public string MemoryCapacity { get; set; }
        public bool IsConnected { get; set; }
        public bool IsDownloading { get; set; }
        public bool IsNetworkAvailable { get; set; }
    }
}
