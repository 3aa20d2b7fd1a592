using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Modules.User.ViewModels;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Products;
using Newtonsoft.Json;
using Prism.Events;
using Xunit;

namespace JALNENIX.Tests.Program.Settings
{
    /// <summary>
    /// The settings screen on the program's own settings and language services; the user service,
    /// which needs WPF, is a recorder of the hooks called.
    /// </summary>
    [Collection("Settings.json")]
    public class SettingsViewModelTests : IDisposable
    {
        private readonly string _file = "./Res/Settings.json".GetResourceFilePath();
        private readonly List<string> _userServiceCalls = new List<string>();
        private readonly EventAggregator _eventAggregator = new EventAggregator();
        private readonly AppLanguagesService _appLanguagesService = new AppLanguagesService(null);
        private readonly SettingsService _settingsService;
        private readonly SettingsViewModel _viewModel;

        public SettingsViewModelTests()
        {
            File.Delete(_file.GetBackupFile());
            File.WriteAllText(_file, JsonConvert.SerializeObject(new SettingsModel { LanguageName = "en-US", PrintCopies = 1, ProductId = "Passport.UnitedStates" }));
            _appLanguagesService.SetCurrentLanguage("en-US");
            _settingsService = new SettingsService(null, new NLogLogger());

            IUserService userService = DispatchProxy.Create<IUserService, UserServiceRecorder>();
            ((UserServiceRecorder)(object)userService).Calls = _userServiceCalls;

            _viewModel = new SettingsViewModel(null, _eventAggregator, _settingsService, userService, _appLanguagesService, new ProductService());
            _viewModel.OnNavigatedTo(null);
        }

        [Fact]
        public void SavingAChangedLanguage_SelectsItAndPublishesLanguageChanged()
        {
            int published = 0;
            _eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(() => published++);

            _viewModel.SettingsModelValue.LanguageName = "fr-CA";
            _viewModel.SaveCommand.Execute(null);

            Assert.Equal("fr-CA", _appLanguagesService.CurrentAppSupportedLang.LanguageName);
            Assert.Equal("fr-CA", _appLanguagesService.SupportedLangs.Selected.CultureInfo.Name);
            Assert.Equal(1, published);
            // The screen reads its choices again in the new language.
            Assert.Equal("Élevé", _viewModel.BiometricsItems[2].DisplayText);
        }

        [Fact]
        public void Saving_StoresTheValuesAndAppliesOnlyWhatChanged()
        {
            _viewModel.SettingsModelValue.PrintCopies = 3;
            _viewModel.BiometricsSelected = _viewModel.BiometricsItems[2];
            _viewModel.SaveCommand.Execute(null);

            var stored = JsonConvert.DeserializeObject<SettingsModel>(File.ReadAllText(_file));
            Assert.Equal(3, stored.PrintCopies);
            Assert.Equal(Biometrics.High, stored.BiometricsValue);
            Assert.Equal(Biometrics.High, _settingsService.SettingsModelValue.BiometricsValue);
            Assert.Equal(new[] { "UpdateQty", "UpdateBiometrics", "UpdateUserPhotoImageProcessingSettingsAsync" }, _userServiceCalls);

            // Further edits stay on the screen's copy until the next save.
            _viewModel.SettingsModelValue.PrintCopies = 4;
            Assert.Equal(3, _settingsService.SettingsModelValue.PrintCopies);
        }

        public void Dispose()
        {
            // SaveSettings refreshes the backup in the background: both files go once it is there.
            string backup = _file.GetBackupFile();
            for (int i = 0; i < 50 && !File.Exists(backup); i++)
            {
                Thread.Sleep(100);
            }
            File.Delete(_file);
            File.Delete(backup);
        }

        public class UserServiceRecorder : DispatchProxy
        {
            public List<string> Calls { get; set; }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add(targetMethod.Name);
                return null;
            }
        }
    }
}
