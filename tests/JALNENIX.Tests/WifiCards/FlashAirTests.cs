using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.FlashAir;
using JALNENIX.Services.FlashAir.Models;
using JALNENIX.Services.Logging;
using Newtonsoft.Json;
using Xunit;

namespace JALNENIX.Tests.WifiCards
{
    [Collection("WifiCards")]
    public class FlashAirTests : WifiCardTest
    {
        public FlashAirTests()
        {
            // Static state is set again for each test because every test instance starts its own
            // server.
            FlashAirApi.Logger = new NLogLogger();
            FlashAirApi.SetBaseUrl(Server.Url);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CheckPrintJobsExist_LooksForTheOrderFileInMisc(bool onCard)
        {
            // An unrelated file keeps MISC present in both rows, so only the order file's presence
            // varies.
            AddCardFile("MISC/OTHER.TXT", "other");
            if (onCard)
            {
                AddCardFile("MISC/AUTPRINT.MRK", "[HDR]");
            }

            var result = new TaskCompletionSource<bool>();
            FlashAirApi.CheckPrintJobsExist(result.SetResult);

            Assert.Equal(onCard, await result.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task DownloadAsync_WritesTheFile_AndReportsErrorForAMissingOne()
        {
            AddCardFile("DCIM/100__TSB/IMG_0001.JPG", "picture");
            var target = Path.Combine(TempDir, "IMG_0001.JPG");
            var found = new TaskCompletionSource<string>();
            var missing = new TaskCompletionSource<string>();

            FlashAirApi.DownloadAsync(new Uri(Server.Url + "/DCIM/100__TSB/IMG_0001.JPG"), target, found.SetResult);
            // The second request names a file not on the card; its callback gets "ERROR" instead
            // of a path.
            FlashAirApi.DownloadAsync(new Uri(Server.Url + "/DCIM/100__TSB/IMG_0002.JPG"), Path.Combine(TempDir, "IMG_0002.JPG"), missing.SetResult);

            Assert.Equal(target, await found.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal("picture", File.ReadAllText(target));
            Assert.Equal("ERROR", await missing.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void SettingsService_WithoutAWorkingCopy_SavesTheDefaultToResWithAnSsidSuffix()
        {
            var resFile = "./Res/FlashAirSettings.json".GetResourceFilePath();
            // Removes the working copy, so the service has to fall back to the default file.
            File.Delete(resFile);
            var defaults = JsonConvert.DeserializeObject<FlashAirSettings>(File.ReadAllText("FlashAirSettings.json".GetResourceFilePath()));

            var settings = new FlashAirSettingsService("FlashAirSettings.json").Settings;

            // The saved SSID is the default followed by a hyphen and two lower-case letters.
            Assert.Matches("^" + Regex.Escape(defaults.Ssid) + "-[a-z]{2}$", settings.Ssid);
            Assert.Equal(settings.Ssid, JsonConvert.DeserializeObject<FlashAirSettings>(File.ReadAllText(resFile)).Ssid);
        }

        [Theory]
        [InlineData(0x5275, "2021-03-21")]
        [InlineData(0, null)]
        public void ConvertedDate_DecodesAFatDate(int date, string expected)
        {
            // Example: 0x5275 holds year offset 41 in bits 15-9, month 3 in bits 8-5 and day 21 in
            // bits 4-0; 0 gives month and day 0, which is no date, so ConvertedDate is null.
            var file = new FlashAirFile(new FlashAirDirectory(null, "DCIM"), "IMG_0001.JPG") { Date = date };

            Assert.Equal(expected, file.ConvertedDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
    }
}
