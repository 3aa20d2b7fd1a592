/*
 * Settings bag deserialized from JSON; Url is the prefix the service appends paths starting with
 * "/" to, and SessionFolder receives downloaded pictures.
 */
using JALNENIX.Interfaces;

namespace JALNENIX.Services.FlashAir.Models
{
    public class FlashAirSettings : IWifiCardSettings
    {
        public FlashAirSettings()
        {
        }
        
        public bool Enabled { get; set; }

        public int PollingInterval { get; set; }

        public string Ssid { get; set; }

        public string WifiPassword { get; set; }

        public string Url { get; set; }

        public string SessionFolder { get; set; }

        public bool AutoDownload { get; set; }
    }
}
