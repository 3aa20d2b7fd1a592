/*
 * Backs the dialog that repairs or configures a USB-attached SD card and, for the
 * SDCardType.EZShare card type, tests and stores its Wi-Fi SSID and password. OnNavigatedTo reads
 * the card type from user settings, fills the version list and loads the stored SSID and password
 * into two text-box view models, and edits in those boxes enable the set command. The repair and
 * set actions first resolve a drive name through GetUsbDrive, then pass it to the SD card service,
 * whose non-empty result is treated as a localized message key. The Wi-Fi test reports back
 * through a callback, which retries on an invalid password and writes the settings file on
 * success.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.EZShare;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.FlashAir;
using JALNENIX.Services.Printer;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Newtonsoft.Json;
namespace JALNENIX.Modules.User.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo each time the dialog is shown, and because IsNavigationTarget
    /// returns true, an existing instance is reused rather than a new one being created.
    /// </summary>
    public class SdCardViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly IUserService _userService;
        private readonly ISdCardService _sdCardService;
        /// <summary>
        /// _flashAirService supplies the SSID and password that OnRepair and OnSet write to the
        /// card. _iEZCardService holds the settings edited in the text boxes, the connection status
        /// and the Wi-Fi test.
        /// </summary>
        private readonly IFlashAirService _flashAirService;
        private readonly IEZCardService _iEZCardService;
        private readonly IUserSettingsService _userSettingsService;
        public DelegateCommand BackCommand { get; }
        public DelegateCommand RepairCommand { get; }
        public DelegateCommand SetCommand { get; }
        public DelegateCommand SetEzShareCommand { get; }       
        /// <summary>
        /// Starts false and is set true only by an edit to either text box or by running out of
        /// retries. A test start clears it, and after a Connected, NoAccessPoint or Default result
        /// it stays false until a box changes again.
        /// </summary>
        private bool _canSetEzShare;
        public bool CanSetEzShare
        {
            get => _canSetEzShare;
            set
            {
                if (_canSetEzShare == value) return;
                _canSetEzShare = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanSetEzShare)));
            }
        }

        public DelegateCommand BrowserEzShareCommand { get; }
        /// <summary>
        /// Holds one entry for the EZShare card type and three version strings otherwise. The
        /// selected string is passed to Restore as the version, and the literal "EZ Share" selects
        /// the formatting branch in OnRepair.
        /// </summary>
        private ObservableCollection<string> _sdCardVersions;
        public ObservableCollection<string> SdCardVersions
        {
            get => _sdCardVersions;
            set
            {
                if (Equals(SdCardVersions, value)) return;
                _sdCardVersions = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SdCardVersions)));
            }
        }
        private string _sdCardVersionSelected;
        public string SdCardVersionSelected
        {
            get => _sdCardVersionSelected;
            set
            {
                if (string.Equals(_sdCardVersionSelected, value, StringComparison.Ordinal)) return;
                _sdCardVersionSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SdCardVersionSelected)));
            }
        }
        /// <summary>
        /// Holds the text for both success and failure results; ShowError and ShowSuccess decide
        /// how the view presents it.
        /// </summary>
        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;
                _errorMessage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ErrorMessage)));
            }
        }
        private bool _showError;
        public bool ShowError
        {
            get => _showError;
            set
            {
                if (_showError == value) return;
                _showError = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowError)));
            }
        }
        private bool _showSuccess;
        public bool ShowSuccess
        {
            get => _showSuccess;
            set
            {
                if (_showSuccess == value) return;
                _showSuccess = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowSuccess)));
            }
        }
        private bool _showEzShare;
        public bool ShowEzShare
        {
            get => _showEzShare;
            set
            {
                if (_showEzShare == value) return;
                _showEzShare = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowEzShare)));
            }
        }

        /// <summary>
        /// Mirrors _iEZCardService.Status.IsConnected and is refreshed on navigation and whenever
        /// the status object raises IsConnected.
        /// </summary>
        private bool _isWifiConnected;
        public bool IsWifiConnected
        {
            get => _isWifiConnected;
            set
            {
                if (_isWifiConnected == value) return;
                _isWifiConnected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsWifiConnected)));
            }
        }
        private TextBoxControlViewModel _textBoxControlViewModelSsid;
        public TextBoxControlViewModel TextBoxControlViewModelSsid
        {
            get => _textBoxControlViewModelSsid;
            set
            {
                if (Equals(_textBoxControlViewModelSsid, value)) return;
                _textBoxControlViewModelSsid = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextBoxControlViewModelSsid)));
            }
        }

        private TextBoxControlViewModel _textBoxControlViewModelPassword;
        public TextBoxControlViewModel TextBoxControlViewModelPassword
        {
            get => _textBoxControlViewModelPassword;
            set
            {
                if (Equals(_textBoxControlViewModelPassword, value)) return;
                _textBoxControlViewModelPassword = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextBoxControlViewModelPassword)));
            }
        }

        public SdCardViewModel(IRegionManager regionManager ,IAppLanguagesService appLanguagesService,  
            IUserService userService, ISdCardService sdCardService, IFlashAirService flashAirService,
            IEZCardService iEZCardService, IUserSettingsService userSettingsService)
        {
            _regionManager = regionManager;
            _appLanguagesService = appLanguagesService;
            _userService= userService;
            _sdCardService = sdCardService;
            _flashAirService = flashAirService;
            _iEZCardService = iEZCardService;
            _userSettingsService = userSettingsService;
            BackCommand = new DelegateCommand(OnBack);
            RepairCommand = new DelegateCommand(OnRepair);
            SetCommand= new DelegateCommand(OnSet);
            SetEzShareCommand = new DelegateCommand(OnSetEzShare);
            BrowserEzShareCommand = new DelegateCommand(OnBrowserEzShare);
            TextBoxControlViewModelSsid = new TextBoxControlViewModel(_regionManager, _appLanguagesService);
            TextBoxControlViewModelPassword = new TextBoxControlViewModel(_regionManager, _appLanguagesService);
            // Subscribing here lets connection changes update IsWifiConnected without waiting for
            // the next navigation.
            _iEZCardService.Status.PropertyChanged += Status_PropertyChanged;
        }

        private void Status_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other status properties are ignored; only IsConnected is copied.
            if (e.PropertyName.Equals("IsConnected"))
            {
                IsWifiConnected = _iEZCardService.Status.IsConnected;
                RaisePropertyChanged("IsWifiConnected");
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Clears the message area so a result from an earlier visit is not shown again.
            ShowError = false;
            ShowSuccess = false;
            ErrorMessage = "";
            // The card type decides both whether the Wi-Fi panel shows and which version list is
            // offered.
            ShowEzShare = _userSettingsService.SDCardModelValue.SDCard== SDCardType.EZShare;
            if (ShowEzShare)
            {
                IsWifiConnected = _iEZCardService.Status.IsConnected;
                RaisePropertyChanged("IsWifiConnected");
            }

            if (ShowEzShare)
            {
                SdCardVersions = new ObservableCollection<string>() { "EZ Share" };
                SdCardVersionSelected = SdCardVersions[0];
            }
            else
            {
                SdCardVersions = new ObservableCollection<string>() { "W-02", "W-03","W-04" };
                // Defaults to the third entry, "W-04".
                SdCardVersionSelected = SdCardVersions[2];

            }                
        
            // The setters raise only when a value changes, but these raises run regardless, so
            // bindings refresh even when a value matches the previous visit.
            RaisePropertyChanged("ShowError");
            RaisePropertyChanged("ShowSuccess");
            RaisePropertyChanged("ErrorMessage");
            RaisePropertyChanged("SdCardVersions");
            RaisePropertyChanged("SdCardVersionSelected");
            RaisePropertyChanged("ShowEzShare");
            TextBoxControlViewModelSsid.Title =_appLanguagesService.ViewTextConverter.GetString("SDCard", "SSID", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            TextBoxControlViewModelPassword.Title = _appLanguagesService.ViewTextConverter.GetString("SDCard", "Password", _appLanguagesService.CurrentAppSupportedLang.CultureInfo); 
            TextBoxControlViewModelSsid.InitializeMessage();
            TextBoxControlViewModelPassword.InitializeMessage();
            // The boxes are filled before the change handlers below are attached, so this load
            // does not trigger those handlers on a first visit.
            TextBoxControlViewModelSsid.Message = _iEZCardService.Settings.Ssid;
            TextBoxControlViewModelPassword.Message = _iEZCardService.Settings.WifiPassword;
            TextBoxControlViewModelSsid.PropertyChanged += TextBoxControlViewModelSsid_PropertyChanged;
            TextBoxControlViewModelPassword.PropertyChanged+= TextBoxControlViewModelPassword_PropertyChanged;

        }

        /// <summary>
        /// Any property change on either box enables the set command, not only a change to the
        /// text. A programmatic change, such as the reload in OnRepair, enables it too.
        /// </summary>
        private void TextBoxControlViewModelPassword_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CanSetEzShare = true;
            RaisePropertyChanged("CanSetEzShare");
        }

        private void TextBoxControlViewModelSsid_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CanSetEzShare = true;
            RaisePropertyChanged("CanSetEzShare");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
           
        }
        private void OnBack()
        {
            // Closes the dialog by deactivating its view in the dialog region.
            ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion, UserModule.SdCardView);
        }
        private void OnRepair()
        {
            // When GetUsbDrive returns null it has already shown the USB error, so nothing more is
            // done here.
            var name = GetUsbDrive();
            
            if (!string.IsNullOrEmpty(name))
            {
                // Matches the only entry that OnNavigatedTo offers for the EZShare card type.
                if (SdCardVersionSelected.Equals("EZ Share"))
                {
                    if (_sdCardService.FormatEzShareDrive(name))
                    {
                        ShowSuccessMessage("RepairSuccess"); 
                        // After a successful format the service reloads its default Wi-Fi
                        // settings, and the boxes are refilled from them. Refilling raises the
                        // boxes' change handlers and so enables the set command.
                        _iEZCardService.LoadDefaultSettings();
                        TextBoxControlViewModelSsid.Message = _iEZCardService.Settings.Ssid;
                        TextBoxControlViewModelPassword.Message = _iEZCardService.Settings.WifiPassword;
                    }
                    else
                    {
                        ShowErrorMessage("FailedToFormat");                         
                    }
                   
                }
                else
                {
                    // Restore and SetSsid return null or empty on success and otherwise a key that
                    // ShowErrorMessage looks up in the SDCard text section. The first failure
                    // stops the sequence, so the SSID is written only after a successful restore.
                    var message = _sdCardService.Restore(name, SdCardVersionSelected);
                    if (!string.IsNullOrEmpty(message))
                    {
                        ShowErrorMessage(message);                       
                        return;
                    }            
                    // Writes the Wi-Fi name and password from _flashAirService, not from the text
                    // boxes.
                    message = _sdCardService.SetSsid(name, _flashAirService.Settings.Ssid, _flashAirService.Settings.WifiPassword);
                    if (!string.IsNullOrEmpty(message))
                    {
                        ShowErrorMessage(message);                        
                        return;
                    }                 
                    // Gives the same result as ShowSuccessMessage("RepairSuccess"), written out
                    // with explicit raises.
                    ShowSuccess = true;
                    ShowError = false;
                    ErrorMessage=_appLanguagesService.ViewTextConverter.GetString("SDCard", "RepairSuccess", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);                    
                    RaisePropertyChanged("ShowSuccess");
                    RaisePropertyChanged("ShowError");
                    RaisePropertyChanged("ErrorMessage");
                }
            }
        }
        private void OnSet()
        {
            var name = GetUsbDrive();
            if (!string.IsNullOrEmpty(name))
            {
                // Writes only the SSID and password, without restoring the card first.
                var message = _sdCardService.SetSsid(name, _flashAirService.Settings.Ssid, _flashAirService.Settings.WifiPassword);
                if (!string.IsNullOrEmpty(message))
                {
                    ShowErrorMessage(message);
                    return;
                }
                ShowSuccess = true;
                ShowError = false;
                ErrorMessage = _appLanguagesService.ViewTextConverter.GetString("SDCard", "SetSuccess", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);                
                RaisePropertyChanged("ShowSuccess");
                RaisePropertyChanged("ShowError");
                RaisePropertyChanged("ErrorMessage");
            }
        }
        /// <summary>
        /// Tests the SSID and password typed in the text boxes; TestWifiSettingsCallback saves them
        /// into the EZ Share settings, as indented JSON, once the connection succeeds.
        /// </summary>
        private void OnSetEzShare()
        {
            // Disabled while the test runs so it cannot be started twice.
            CanSetEzShare = false;

            ShowSuccess = false;
            ShowError = true;
            // The "TestingConnection" text stays until the test reports its result.
            ErrorMessage= _appLanguagesService.ViewTextConverter.GetString("SDCard", "TestingConnection", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            RaisePropertyChanged("ErrorMessage");
            RaisePropertyChanged("ShowSuccess");
            RaisePropertyChanged("CanSetEzShare");
            RaisePropertyChanged("ShowError");
            // Allows three more tests after the first InvalidPassword result. Starting from 3, the
            // counter drops to 2, 1 and then 0, with a retest each time, so a fourth
            // InvalidPassword shows the error after four tests in all.
            _retryCounter = 3;
            _iEZCardService.TestWifiConnectionSettings(TextBoxControlViewModelSsid.Message,
                TextBoxControlViewModelPassword.Message, TestWifiSettingsCallback);
        }
        private void OnBrowserEzShare()
        {
            // Opens the card's own web page in the popup browser view, passed as the help file
            // parameter keyed by the parameter type's full name.
            var param = new NavigationParameters();
            param.Add(typeof(HelpFileNavParam).ToString(), 
                new HelpFileNavParam { HelpFile = "http://ezshare.card/publicdir/index.htm?vtype=0&fdir=101MSDCF&ftype=1&devw=320&devh=356" });

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.WebBrowserView, param);
        }
        /// <summary>
        /// Reset to 3 by OnSetEzShare before each test run, and read and decremented only by the
        /// callback.
        /// </summary>
        private int _retryCounter = 0;
        private void TestWifiSettingsCallback(WiFiTestStatus status)
        {
            switch (status)
            {
                case WiFiTestStatus.Connected:
                    ShowSuccessMessage("Connected");
                    // The typed values replace the service settings only after a successful
                    // connection, so a failed test leaves the stored SSID and password unchanged.
                    _iEZCardService.Settings.Ssid = TextBoxControlViewModelSsid.Message;
                    _iEZCardService.Settings.WifiPassword = TextBoxControlViewModelPassword.Message;
                    File.WriteAllText(ResourceFileExt.GetResourceFilePath("./Res/EZShareSettings.json"), JsonConvert.SerializeObject(_iEZCardService.Settings, Formatting.Indented));
                    
                    break;
                // CanSetEzShare stays false here, and for Default too, until the user edits a box.
                case WiFiTestStatus.NoAccessPoint:
                    ShowErrorMessage("NoAccessPoint");
                    
                    break;
                case WiFiTestStatus.InvalidPassword:
                    if (_retryCounter > 0)
                    {
                        _retryCounter--;
                        // Retests with the same typed values, and each retry reports back to this
                        // same method.
                        _iEZCardService.TestWifiConnectionSettings(TextBoxControlViewModelSsid.Message,
                            TextBoxControlViewModelPassword.Message, TestWifiSettingsCallback);
                    }
                    else { 
                        
                        CanSetEzShare = true;                       
                        RaisePropertyChanged("CanSetEzShare");
                        ShowErrorMessage("InvalidPassword");
                    }
                    break;
                case WiFiTestStatus.Default:
                    ShowErrorMessage("HandledException");
                    break;
            }
        }
        /// <summary>
        /// Uses the same ErrorMessage text as errors, looked up in the SDCard section for the
        /// current language. Unlike ShowErrorMessage, it raises no extra change for ShowSuccess and
        /// relies on that setter alone.
        /// </summary>
        private void ShowSuccessMessage(string key)
        {
            ErrorMessage = _appLanguagesService.ViewTextConverter.GetString("SDCard", key, _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            ShowError = false;
            ShowSuccess = true;                      
            RaisePropertyChanged("ErrorMessage");
            RaisePropertyChanged("ShowError");
           
        }
        private void ShowErrorMessage(string key)
        {
            ErrorMessage = _appLanguagesService.ViewTextConverter.GetString("SDCard", key, _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            ShowError = true;
            ShowSuccess = false;
            RaisePropertyChanged("ErrorMessage");
            RaisePropertyChanged("ShowError");

        }

        /// <summary>
        /// Returns the detected drive name, or null after showing the UsbError message, so callers
        /// need only a null-or-empty check.
        /// </summary>
        private string GetUsbDrive()
        {
            var name= _userService.UsbDetected();
            if (string.IsNullOrEmpty(name))
            {
                ShowErrorMessage("UsbError");                
                return null;
            }
            return name;
        }
    }
}
