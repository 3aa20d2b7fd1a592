/*
 * Loads the card settings from JSON, preferring ./Res/FlashAirSettings.json. When that file is
 * absent it reads the path passed in, appends a dash and two random lowercase letters to Ssid, and
 * saves the result to the resource file. Later runs then load that saved copy and keep the same
 * suffix.
 */
using System;
using System.IO;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.FlashAir.Models;
using Newtonsoft.Json;

namespace JALNENIX.Services.FlashAir
{
    public interface IFlashAirSettingsService
    {
        FlashAirSettings Settings { get; }
    }
    
    public class FlashAirSettingsService : IFlashAirSettingsService
    {
        private static readonly Random Random = new Random();

        public FlashAirSettings Settings { get; }

        public FlashAirSettingsService(string settingsFilepath)
        {
            var usedFallback = false;
            var settingsFileName = "./Res/FlashAirSettings.json".GetResourceFilePath();
            
            if (!File.Exists(settingsFileName))
            {
                settingsFileName = settingsFilepath.GetResourceFilePath();
                usedFallback = true;
            }
            
            // If neither file exists Settings stays null and the fallback branch below throws
            // NullReferenceException.
            if (File.Exists(settingsFileName))
            {
                var text = File.ReadAllText(settingsFileName);
                Settings = JsonConvert.DeserializeObject<FlashAirSettings>(text);
            }

            if (usedFallback)
            {
                // For example Ssid "CARD" becomes something like "CARD-qk".
                Settings.Ssid = $"{Settings.Ssid}-{GetChar()}{GetChar()}";
                settingsFileName = "./Res/FlashAirSettings.json".GetResourceFilePath();
                File.WriteAllText(settingsFileName, JsonConvert.SerializeObject(Settings));
            }
        }

        private char GetChar()
        {
            // One shared Random, so letters drawn in quick succession are independent.
            var ran = Random.Next(0, 26);
            // Next(0, 26) yields 0 to 25, so the cast gives 'a' to 'z'.
            return (char) (97 + ran);
        }
    }
}
