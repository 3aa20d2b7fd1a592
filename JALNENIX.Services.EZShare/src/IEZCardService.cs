using JALNENIX.Interfaces;
using System;

namespace JALNENIX.Services.EZShare
{
    public interface IEZCardService : IWifiCardService
    {
        /// <summary>
        /// Will check ability to connect to passed in Wifi details
        /// </summary>
        /// <param name="ssid"></param>
        /// <param name="password"></param>
        void TestWifiConnectionSettings(string ssid, string password, Action<WiFiTestStatus> callback);

        /// <summary>
        /// Will Load default settings from ./EZShareSettings.json into the settings object.
        /// </summary>
        void LoadDefaultSettings();

        /// <summary>
        /// Writes the current settings to ./Res/EZShareSettings.json, replacing the file.
        /// </summary>
        void SaveSettings();
    }
}
