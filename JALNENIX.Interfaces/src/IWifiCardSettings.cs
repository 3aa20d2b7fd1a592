namespace JALNENIX.Interfaces
{
    /// <summary>
    /// Settings of a Wi-Fi SD card (FlashAir, ezShare). PollingInterval is in milliseconds; Url is
    /// the card's web root without a trailing slash.
    /// </summary>
    public interface IWifiCardSettings
    {
        bool Enabled { get; set; }
        int PollingInterval { get; set; }
        string Ssid { get; set; }
        string WifiPassword { get; set; }
        string Url { get; set; }
        string SessionFolder { get; set; }
        bool AutoDownload { get; set; }
    }
}
