/*
 * Card connection and polling settings, read from and written to JSON; PollingInterval is the
 * milliseconds slept between passes.
 */
using JALNENIX.Interfaces;

namespace JALNENIX.Services.EZShare.Models
{
    public class EZShareSettings : IWifiCardSettings
    {
        public bool Enabled { get; set; }

        public int PollingInterval { get; set; }

        public string Ssid { get; set; }

        public string WifiPassword { get; set; }

        public string Url { get; set; }
        public string SessionFolder { get; set; }

        public bool AutoDownload { get; set; }
    }
}
