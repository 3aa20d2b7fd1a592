/*
 * Checks SettingsService, which loads Settings.json, falls back to the backup Settings_Save.json,
 * takes some missing values from the current brand's settings held by UserSettingsService, and
 * writes the file back. It also reads single brand values by name through GetBool, GetInt and
 * IsVisible. The base class clears the written files before and after each test.
 */
using System.Collections.Generic;
using System.IO;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Logging;
using Newtonsoft.Json;
using Prism.Events;
using Xunit;

namespace JALNENIX.Tests.Program.Services
{
    public class SettingsServiceTests : ProgramFilesTest
    {
        private readonly ILoggerFacade _logger = new NLogLogger();
        private readonly UserSettingsService _userSettingsService;

        public SettingsServiceTests()
        {
            // Shared with each service the test creates, so a test can change the brand settings
            // after creating the service and the service still sees the change.
            _userSettingsService = new UserSettingsService(new EventAggregator(), _logger);
        }

        private SettingsService CreateService()
        {
            return new SettingsService(_userSettingsService, _logger);
        }

        [Fact]
        public void FirstStart_TakesTheDefaultBrandsValuesAndWritesThem()
        {
            // No Settings.json exists, since the base class deleted it, so this is a first start.
            var service = CreateService();

            Assert.Equal(AutoPrint.Off, service.SettingsModelValue.AutoPrintValue);
            Assert.Equal("Passport.UnitedStates", service.SettingsModelValue.ProductId);
            Assert.Equal(96, service.SettingsModelValue.Scale);
            Assert.True(service.SettingsModelValue.IdTypeCustom);
            // The defaults are written to disk at once, not only held in memory.
            Assert.Equal("Passport.UnitedStates", JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(Res("Settings.json"))).ProductId);
        }

        [Fact]
        public void Load_ReadsTheFile_AndOnlyTheLaterSettingsTakeTheBrandValueWhenAbsent()
        {
            // Scale, Biometrics and LowMedia are absent from this file.
            WriteRes("Settings.json", "{ \"PrintCopies\": 3, \"ProductId\": \"Visa.UnitedStates\", \"AutoProcess\": false }");

            var model = CreateService().SettingsModelValue;

            Assert.Equal(3, model.PrintCopies);
            Assert.Equal("Visa.UnitedStates", model.ProductId);
            Assert.False(model.AutoProcess);
            // The absent Scale takes the brand's 96, as on first start, while the absent LowMedia
            // stays 0.
            Assert.Equal(96, model.Scale);
            Assert.Equal(Biometrics.Medium, model.BiometricsValue);
            Assert.Equal(0, model.LowMedia);
        }

        /// <summary>
        /// The file is written again only when it was missing; an unreadable file is left alone.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("{ broken")]
        public void Load_FallsBackToTheBackup(string mainFile)
        {
            // With null no main file exists; otherwise the main file holds the given broken text.
            if (mainFile != null)
            {
                WriteRes("Settings.json", mainFile);
            }
            WriteRes("Settings_Save.json", "{ \"PrintCopies\": 4, \"ProductId\": \"Resident.Canada\" }");

            var service = CreateService();

            Assert.Equal(4, service.SettingsModelValue.PrintCopies);
            Assert.Equal("Resident.Canada", service.SettingsModelValue.ProductId);
            if (mainFile == null)
            {
                Assert.Equal(4, JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(Res("Settings.json"))).PrintCopies);
            }
            else
            {
                // The broken file is left exactly as written.
                Assert.Equal(mainFile, File.ReadAllText(Res("Settings.json")));
            }
        }

        [Fact]
        public void Restore_TakesTheCurrentBrandsValues_AndClearsTheBarcode()
        {
            var service = CreateService();
            service.SettingsModelValue.PrintCopies = 5;
            service.SettingsModelValue.Barcode = "12345";
            // Brand settings are changed after the service was created, and Restore must read the
            // current ones.
            _userSettingsService.CurrentBrandSettingsModels = new List<BrandSettingsModel>
            {
                new BrandSettingsModel { Name = "PrintCopies", Value = "2" },
                new BrandSettingsModel { Name = "Barcode", Value = "999" },
            };

            service.Restore();

            Assert.Equal(2, service.SettingsModelValue.PrintCopies);
            // The brand's Barcode value 999 is not taken; Restore clears it.
            Assert.Equal("", service.SettingsModelValue.Barcode);
            // The brand list has no ProductId, so it becomes empty too.
            Assert.Equal("", service.SettingsModelValue.ProductId);
            // Restore also saves the file.
            Assert.Equal(2, JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(Res("Settings.json"))).PrintCopies);
        }

        [Fact]
        public void BrandValues_AreReadByName_FirstEntryCounts_AndBadOrMissingValuesReadAsZeroOrFalse()
        {
            var service = CreateService();
            _userSettingsService.CurrentBrandSettingsModels = new List<BrandSettingsModel>
            {
                new BrandSettingsModel { Name = "CustomTemplates", Value = "True", IsVisible = false },
                new BrandSettingsModel { Name = "LowMedia", Value = "25", IsVisible = true },
                new BrandSettingsModel { Name = "LowMedia", Value = "50", IsVisible = false },
                new BrandSettingsModel { Name = "Scale", Value = "large", IsVisible = true },
            };

            Assert.True(service.GetBool("CustomTemplates"));
            Assert.False(service.IsVisible("CustomTemplates"));
            // Of the two LowMedia entries the first, 25 and visible, is used.
            Assert.Equal(25, service.GetInt("LowMedia"));
            Assert.True(service.IsVisible("LowMedia"));
            // "large" is not a number, so GetInt gives 0 and GetBool gives false.
            Assert.Equal(0, service.GetInt("Scale"));
            Assert.False(service.GetBool("Scale"));
            // A name that is not in the list reads as 0 and not visible.
            Assert.Equal(0, service.GetInt("Sound"));
            Assert.False(service.IsVisible("Sound"));
        }
    }
}
