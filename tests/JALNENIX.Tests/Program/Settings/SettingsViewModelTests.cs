/*
 * Drives the settings screen's view model over a real settings service and language service, with
 * Settings.json seeded to English, one print copy and a US passport product before each test. The
 * user service is replaced by a recorder, so the tests can see which update hooks a save triggers
 * without reaching the parts that need WPF. Each test edits the screen's model, runs SaveCommand,
 * then checks the stored file, the settings service's model, the published events and the recorded
 * calls. The constructor enters the screen once, as navigation would, before any test edits it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Threading;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Modules.User.ViewModels;
using JALNENIX.Tests.Program.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Products;
using JALNENIX.Services.Products.Models;
using Newtonsoft.Json;
using Prism.Events;
using Xunit;

namespace JALNENIX.Tests.Program.Settings
{
    /// <summary>
    /// The settings screen on the program's own settings and language services; the user service,
    /// which needs WPF, is a recorder of the hooks called.
    /// </summary>
    public class SettingsViewModelTests : ProgramFilesTest
    {
        /// <summary>
        /// Path of the seeded settings file, read back after saving to see what was written.
        /// </summary>
        private readonly string _file = Res("Settings.json");
        /// <summary>
        /// Shared with the recorder, so the hooks a save calls can be asserted as an ordered list.
        /// </summary>
        private readonly List<string> _userServiceCalls = new List<string>();
        /// <summary>
        /// A real aggregator, so a test can subscribe to LanguageChangedEvent and count how often
        /// it is published.
        /// </summary>
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        private readonly AppLanguagesService _appLanguagesService = new AppLanguagesService(null);
        private readonly SettingsService _settingsService;
        private readonly SettingsViewModel _viewModel;

        public SettingsViewModelTests()
        {
            // The file is seeded before SettingsService is built, so the service starts from
            // English, one print copy and this product id.
            WriteRes("Settings.json", JsonConvert.SerializeObject(new SettingsModel { LanguageName = "en-US", PrintCopies = 1, ProductId = "Passport.UnitedStates" }));
            // The active language matches the seeded file, so the screen starts with English both
            // in the stored settings and in the language service.
            _appLanguagesService.SetCurrentLanguage("en-US");
            _settingsService = new SettingsService(null, new NLogLogger());

            // The recorder gets the shared call list, and the real product service supplies the
            // product choices.
            _viewModel = new SettingsViewModel(null, _eventAggregator, _settingsService, new UserServiceRecorder { Calls = _userServiceCalls }, _appLanguagesService, new ProductService());
            _viewModel.OnNavigatedTo(null);
        }

        [Fact]
        public void SavingAChangedLanguage_SelectsItAndPublishesLanguageChanged()
        {
            // Counts publications; exactly one must follow a single language change.
            int published = 0;
            _eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(() => published++);

            _viewModel.SettingsModelValue.LanguageName = "fr-CA";
            _viewModel.SaveCommand.Execute(null);

            // Both the current language and the selected entry of the supported list must follow
            // the save.
            Assert.Equal("fr-CA", _appLanguagesService.CurrentAppSupportedLang.LanguageName);
            Assert.Equal("fr-CA", _appLanguagesService.SupportedLangs.Selected.CultureInfo.Name);
            Assert.Equal(1, published);
            // The screen reads its choices again in the new language.
            Assert.Equal("Élevé", _viewModel.BiometricsItems[2].DisplayText);
        }

        [Fact]
        public void Saving_StoresTheValuesAndAppliesOnlyWhatChanged()
        {
            // Two fields change: copies from 1 to 3, and biometrics to the entry at index 2.
            _viewModel.SettingsModelValue.PrintCopies = 3;
            _viewModel.BiometricsSelected = _viewModel.BiometricsItems[2];
            _viewModel.SaveCommand.Execute(null);

            // Reads the file back to confirm the save wrote the new values to disk.
            var stored = JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(_file));
            Assert.Equal(3, stored.PrintCopies);
            Assert.Equal(Biometrics.High, stored.BiometricsValue);
            Assert.Equal(Biometrics.High, _settingsService.SettingsModelValue.BiometricsValue);
            // The list must hold exactly these three hooks in this order, with no UpdateEzShare
            // call.
            Assert.Equal(new[] { "UpdateQty", "UpdateBiometrics", "UpdateUserPhotoImageProcessingSettings" }, _userServiceCalls);

            // Further edits stay on the screen's copy until the next save.
            _viewModel.SettingsModelValue.PrintCopies = 4;
            Assert.Equal(3, _settingsService.SettingsModelValue.PrintCopies);
        }

        /// <summary>
        /// Records the hooks the settings screen calls, and holds the settings other screens read;
        /// nothing else is reached.
        /// </summary>
        internal class UserServiceRecorder : IUserService
        {
            /// <summary>
            /// Set by the test class to its own list before the screen is built.
            /// </summary>
            public List<string> Calls { get; set; }

            /// <summary>
            /// Each hook only appends its own name, so the list reads as the order of calls.
            /// </summary>
            public void UpdateQty() => Calls.Add(nameof(UpdateQty));
            public void UpdateBiometrics() => Calls.Add(nameof(UpdateBiometrics));
            public void UpdateEzShare() => Calls.Add(nameof(UpdateEzShare));
            public void UpdateUserPhotoImageProcessingSettings() => Calls.Add(nameof(UpdateUserPhotoImageProcessingSettings));

            /// <summary>
            /// Members outside the screen's use throw NotImplementedException, so any unexpected
            /// call fails the test.
            /// </summary>
            public bool IsCameraConnected => throw new NotImplementedException();
            public string AppVersion => throw new NotImplementedException();
            public string Ssid => throw new NotImplementedException();
            public bool HasUserPhotos => throw new NotImplementedException();
            public ProductModel CurrentProductModel { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
            /// <summary>
            /// The one real property: a fresh SettingsModel that readers get without an exception.
            /// </summary>
            public SettingsModel SettingsModelValue { get; } = new SettingsModel();
            public ObservableCollection<UserPhotoModel> UserPhotos => throw new NotImplementedException();
            public PrinterStatusModel PrinterStatusModelValue { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
            public ObservableCollection<UserPhotoModel> UserPhotoModelsPrinting => throw new NotImplementedException();
            public Dictionary<PrintStatus, List<PrintQueueModel>> PrintQueueModels => throw new NotImplementedException();
            public bool IsImageSelectionActive { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
            public void RefreshSSID() => throw new NotImplementedException();
            public void StartFlashAirService() => throw new NotImplementedException();
            public void StopFlashAirService() => throw new NotImplementedException();
            public void StartDriveMonitorService() => throw new NotImplementedException();
            public void StopDriveMonitorService() => throw new NotImplementedException();
            public string UsbDetected() => throw new NotImplementedException();
            public bool CopyToUsb(string drive, UserPhotoModel userPhotoModel) => throw new NotImplementedException();
            public void Print(UserPhotoModel userPhotoModel) => throw new NotImplementedException();
            public Task<bool> ProcessUserPhotoAsync(UserPhotoModel model, bool processBiometrics) => throw new NotImplementedException();
            public Bitmap GetFinalPrintImage(UserPhotoModel userPhotoModel) => throw new NotImplementedException();
            public void DeleteUserPhoto(UserPhotoModel userPhoto) => throw new NotImplementedException();
            public void ClearImageQueue() => throw new NotImplementedException();
            public void DeleteDownloadedImages() => throw new NotImplementedException();
            public void LoadSessionImages() => throw new NotImplementedException();
            public TemplateLayoutModel GetCurrentTemplate() => throw new NotImplementedException();
            public void DisplayNotification(string text) => throw new NotImplementedException();
            public Task<HardwareInfoModel> GetHardwareInfo() => throw new NotImplementedException();
            public void TestPrint() => throw new NotImplementedException();
            public UserPhotoModel GetUserPhotoModelByObjectId(Guid objectId) => throw new NotImplementedException();
            public void Dispose() => throw new NotImplementedException();
        }
    }
}
