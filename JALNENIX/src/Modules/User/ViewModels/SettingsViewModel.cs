/*
 * Backs the operator settings screen. Each navigation to it deep-copies the settings held by the
 * settings service into an editable model, builds the visibility map, product list and localized
 * choice lists, then raises change notifications so bindings reread them. Save hands the copy to
 * the service and persists it. It then compares the copy field by field with the object it
 * replaced and calls only those user, language and system updates whose inputs changed, then
 * reloads a fresh copy. Back only navigates home, and the next load discards the unsaved copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.AppLanguages.Models;
using JALNENIX.Services.Products;
using JALNENIX.Services.Products.Models;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    /// <summary>
    /// Operator settings screen. The screen edits a copy of the stored settings; Save stores the
    /// copy and applies what changed, Back drops it.
    /// </summary>
    public class SettingsViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly IProductService _productService;

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand BackCommand { get; }

        /// <summary>
        /// The values being edited, a copy taken on each visit and after each save.
        /// </summary>
        public SettingsModel SettingsModelValue { get; private set; }

        /// <summary>
        /// Whether the brand shows each setting, by SettingsModel property name.
        /// </summary>
        public Dictionary<string, bool> ShowSetting { get; private set; }

        /// <summary>
        /// Read from the service on every get. Load raises no notification for it, so a view sees
        /// the list as it was when it bound.
        /// </summary>
        public List<AppSupportedLang> Languages => _appLanguagesService.EnabledAppSupportedLangs;
        public List<ProductModel> Products { get; private set; }

        public List<ItemModel> AutoPrintItems { get; private set; }
        public List<ItemModel> BiometricsItems { get; private set; }
        public List<ItemModel> BarcodeTypeItems { get; private set; }

        /// <summary>
        /// The three choices below read and write the enum values of the copy.
        /// </summary>
        public ItemModel AutoPrintSelected
        {
            // Returns null before the first Load, while the item lists are still null, or when the
            // stored enum value matches no item.
            get => AutoPrintItems?.FirstOrDefault(x => x.Value == (int)SettingsModelValue.AutoPrintValue);
            set { if (value != null) SettingsModelValue.AutoPrintValue = (AutoPrint)value.Value; }
        }
        public ItemModel BiometricsSelected
        {
            get => BiometricsItems?.FirstOrDefault(x => x.Value == (int)SettingsModelValue.BiometricsValue);
            set { if (value != null) SettingsModelValue.BiometricsValue = (Biometrics)value.Value; }
        }
        public ItemModel BarcodeTypeSelected
        {
            get => BarcodeTypeItems?.FirstOrDefault(x => x.Value == (int)SettingsModelValue.BarcodeTypeValue);
            set { if (value != null) SettingsModelValue.BarcodeTypeValue = (BarcodeType)value.Value; }
        }

        public SettingsViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService,
            IUserService userService, IAppLanguagesService appLanguagesService, IProductService productService)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _settingsService = settingsService;
            _userService = userService;
            _appLanguagesService = appLanguagesService;
            _productService = productService;
            // Neither command has a can-execute check, so both stay enabled. Save can run
            // repeatedly, each time diffing against what the previous save stored.
            SaveCommand = new DelegateCommand(OnSave);
            BackCommand = new DelegateCommand(OnBack);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Load();
        }

        /// <summary>
        /// True reuses this instance on every visit. OnNavigatedTo reloads it, so edits abandoned
        /// with Back never carry into the next visit.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void Load()
        {
            // The JSON round trip makes an independent copy. Edits therefore leave the service's
            // object untouched until Save, and OnSave can compare old values against new ones.
            SettingsModelValue = JsonConvert.DeserializeObject<SettingsModel>(JsonConvert.SerializeObject(_settingsService.SettingsModelValue));
            // Every public property of SettingsModel gets an entry, so a view can look up any
            // setting by its name.
            ShowSetting = typeof(SettingsModel).GetProperties().ToDictionary(x => x.Name, x => _settingsService.IsVisible(x.Name));
            Products = _productService.ProductModels.Values.ToList();
            // The texts are read here, so they follow the language chosen last.
            AutoPrintItems = GetItems<AutoPrint>();
            BiometricsItems = GetItems<Biometrics>();
            BarcodeTypeItems = GetItems<BarcodeType>();
            // The lists first: a list replaced under a selection clears it, which the setters
            // ignore; the selections are then read again from the new copy.
            RaisePropertyChanged(nameof(Products));
            RaisePropertyChanged(nameof(AutoPrintItems));
            RaisePropertyChanged(nameof(BiometricsItems));
            RaisePropertyChanged(nameof(BarcodeTypeItems));
            RaisePropertyChanged(nameof(ShowSetting));
            RaisePropertyChanged(nameof(SettingsModelValue));
            RaisePropertyChanged(nameof(AutoPrintSelected));
            RaisePropertyChanged(nameof(BiometricsSelected));
            RaisePropertyChanged(nameof(BarcodeTypeSelected));
        }

        /// <summary>
        /// One item per enum member, its text under key "Type_Member" in section Settings.
        /// </summary>
        private List<ItemModel> GetItems<T>() where T : Enum
        {
            // Value is the member's underlying number, so members must fit in an int. For enum
            // AutoPrint, a member M is looked up under key "AutoPrint_M".
            return Enum.GetValues(typeof(T)).Cast<T>().Select(x => new ItemModel
            {
                DisplayText = _appLanguagesService.ViewTextConverter.GetString("Settings", $"{typeof(T).Name}_{x}", _appLanguagesService.CurrentAppSupportedLang.CultureInfo),
                Value = Convert.ToInt32(x)
            }).ToList();
        }

        private void OnSave()
        {
            // This is the object the service held before this save, not a copy. It differs from
            // current only because Load copied it; otherwise every comparison below would find the
            // values equal.
            SettingsModel previous = _settingsService.SettingsModelValue;
            SettingsModel current = SettingsModelValue;

            _settingsService.SettingsModelValue = current;
            // The new settings are stored before any of the updates below run.
            _settingsService.SaveSettings();

            if (current.PrintCopies != previous.PrintCopies)
            {
                _userService.UpdateQty();
            }

            // A Biometrics change runs both this update and the image-processing update below.
            if (current.BiometricsValue != previous.BiometricsValue)
            {
                _userService.UpdateBiometrics();
            }

            if (current.BiometricsValue != previous.BiometricsValue || current.TonalAdjustment != previous.TonalAdjustment ||
                current.BrightnessContrast != previous.BrightnessContrast || current.BlackAndWhite != previous.BlackAndWhite ||
                current.DisplayProcessingResults != previous.DisplayProcessingResults)
            {
                _userService.UpdateUserPhotoImageProcessingSettings();
            }

            if (current.MaxNumberDownloadImages != previous.MaxNumberDownloadImages || current.AutoProcess != previous.AutoProcess)
            {
                _userService.UpdateEzShare();
            }

            // Publish runs each LanguageChangedEvent subscriber synchronously, before the
            // remaining checks.
            if (current.LanguageName != previous.LanguageName)
            {
                _appLanguagesService.SetCurrentLanguage(current.LanguageName);
                _eventAggregator.GetEvent<LanguageChangedEvent>().Publish();
            }

            if (current.ScreenBrightness != previous.ScreenBrightness)
            {
                SystemHelper.SetBrightness(current.ScreenBrightness);
            }

            // A new scale restarts the device.
            if (current.Scale != previous.Scale)
            {
                SystemHelper.SetScale(current.Scale);
            }

            // The service now holds current itself, so reloading gives the screen a new copy;
            // without it, later edits would change the stored settings without a save. Reloading
            // also rebuilds the choice texts in a newly chosen language.
            Load();
        }

        private void OnBack()
        {
            // Leaves without saving. The edited copy stays in SettingsModelValue until the next
            // OnNavigatedTo reloads it.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }
    }
}
