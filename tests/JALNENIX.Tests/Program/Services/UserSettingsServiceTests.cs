/*
 * Exercises the user settings service against its JSON files: each test seeds or edits settings,
 * saves through the service, then builds a fresh service to show the values are read back at the
 * next start. CreateService is the single way the tests build the service, so a second call stands
 * for a restart. The reboot theory instead points the settings at a temporary XML file and checks
 * how the stored hour compares with the clock.
 */
using System;
using System.IO;
using System.Linq;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Logging;
using Newtonsoft.Json;
using Prism.Events;
using Xunit;

namespace JALNENIX.Tests.Program.Services
{
    public class UserSettingsServiceTests : ProgramFilesTest
    {
        /// <summary>
        /// Builds a service with its own event aggregator and logger; the asserts right after each
        /// call show that settings are loaded during construction, so every call reads whatever
        /// earlier steps left on disk.
        /// </summary>
        private static UserSettingsService CreateService()
        {
            return new UserSettingsService(new EventAggregator(), new NLogLogger());
        }

        [Fact]
        public void SaveBrand_TheNewDefaultBrandsSettingsAreUsedAtTheNextStart()
        {
            var service = CreateService();
            // With no user file seeded, "Channel" is the default brand, and Brand_User.json
            // already exists once the constructor has run.
            Assert.Equal("Channel", service.BrandModels.Single(x => x.IsDefault).Name);
            Assert.True(File.Exists(Res("Brand_User.json")));

            foreach (var brand in service.BrandModels)
            {
                // Exactly one brand ends up default, which the later Single call needs, since it
                // throws on zero or several matches.
                brand.IsDefault = brand.Name == "Priravik";
            }
            service.SaveBrand();
            // The second service stands for the next start and must pick up the saved default.
            var next = CreateService();

            Assert.Equal("Priravik", next.BrandModels.Single(x => x.IsDefault).Name);
            // The current settings model must be the very instance stored under the default
            // brand's name.
            Assert.Same(next.BrandSettingsModels["Priravik"], next.CurrentBrandSettingsModels);
            Assert.True(WaitForBackup(Res("Brand_User.json")));
        }

        [Fact]
        public void OlderBrandName_IsRenamedAndSaved()
        {
            // The user file holds an older brand name, which the service has to map to "Priravik"
            // while loading.
            WriteRes("Brand_User.json", "[ { \"Name\": \"Priravik Office\", \"IsDefault\": true, \"IsEnabled\": true } ]");

            var service = CreateService();

            Assert.Equal("Priravik", service.BrandModels.Single().Name);
            Assert.Same(service.BrandSettingsModels["Priravik"], service.CurrentBrandSettingsModels);
            // The rename is written back to the file, not only applied in memory.
            Assert.Contains("\"Priravik\"", File.ReadAllText(Res("Brand_User.json")));
        }

        [Fact]
        public void SaveSDCard_IsReadAtTheNextStart()
        {
            var service = CreateService();
            // EZShare is the card type when nothing has been saved.
            Assert.Equal(SDCardType.EZShare, service.SDCardModelValue.SDCard);

            service.SDCardModelValue.SDCard = SDCardType.FlashAir;
            service.SaveSDCard();

            Assert.Equal(SDCardType.FlashAir, CreateService().SDCardModelValue.SDCard);
        }

        [Fact]
        public void ResetPassword_TakesTheInstallPasswordAndSavesIt()
        {
            // Seeds a changed password together with a non-default image size, so the test can
            // show that the reset keeps the other fields.
            WriteRes("UserSettings_User.json", "{ \"AdminPassword\": \"9999\", \"MaxImageSize\": 4000 }");
            var service = CreateService();
            Assert.Equal("9999", service.UserSettingsModelValue.AdminPassword);

            service.ResetPassword();

            // The reset puts the install value "4103" in memory and on disk, while MaxImageSize
            // 4000 survives the save.
            Assert.Equal("4103", service.UserSettingsModelValue.AdminPassword);
            var saved = JsonConvert.DeserializeObject<UserSettingsModel>(File.ReadAllText(Res("UserSettings_User.json")));
            Assert.Equal("4103", saved.AdminPassword);
            Assert.Equal(4000, saved.MaxImageSize);
        }

        [Fact]
        public void MaxImageSize3000_IsReplacedByTheInstallValue()
        {
            WriteRes("UserSettings_User.json", "{ \"MaxImageSize\": 3000 }");

            // A stored size of 3000 is swapped for the install value 6000 during loading, and the
            // swap is saved, as the second assert reads back from the file.
            Assert.Equal(6000, CreateService().UserSettingsModelValue.MaxImageSize);
            Assert.Equal(6000, JsonConvert.DeserializeObject<UserSettingsModel>(File.ReadAllText(Res("UserSettings_User.json"))).MaxImageSize);
        }

        /// <summary>
        /// The stored hour is compared as text with the current hour; a missing file counts as
        /// no reboot.
        /// </summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        [InlineData(null, false)]
        public void IsScheduledReboot_ComparesTheLaunchpadHourWithNow(int? hoursFromNow, bool expected)
        {
            // A random name in the temp folder, so no file exists unless the theory writes one;
            // the null row relies on that.
            var xml = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            var service = CreateService();
            service.UserSettingsModelValue.LaunchpadAppSettings = xml;
            if (hoursFromNow.HasValue)
            {
                // Example: at 14:30 with hoursFromNow 1 the file holds 15, which differs from the
                // current hour 14, so no reboot is expected; with 0 it holds 14 and a reboot is
                // expected.
                var hour = DateTime.Now.AddHours(hoursFromNow.Value).Hour;
                File.WriteAllText(xml, $"<AppSettings><DailyRebootTimeHour>{hour}</DailyRebootTimeHour></AppSettings>");
            }

            try
            {
                Assert.Equal(expected, service.IsScheduledReboot());
            }
            finally
            {
                // File.Delete does not throw for a file that was never written, so the cleanup is
                // the same for the null row.
                File.Delete(xml);
            }
        }
    }
}
