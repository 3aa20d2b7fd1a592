/*
 * Backs a maintenance screen. On each navigation it loads printer details and, on a background
 * thread, storage figures into four storage sub-view-models. Its commands become Prism region
 * navigations to password, SD card and confirmation views, many of them carrying callbacks that
 * perform the confirmed action. Admin mode is entered only through the password dialog's callback
 * and, together with the default brand, drives the AdminLocalInstall flag. Updates follow two
 * paths that share _installFile, _download and _version: OnCheckUpdates asks the remote service
 * for a version and picks a local target path, while OnInstallUpdates scans a USB drive for the
 * highest MSI version. Both then call Update, whose confirmation callback either downloads first
 * (DownloadCompleted then RunInstall) or installs directly, and long operations write 0 to the
 * accept timeout through SetTimeout before restoring the value captured in OnNavigatedTo.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Printer;
using JALNENIX.Services.Printer.Models;
using JALNENIX.Services.RemoteUpdate;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace JALNENIX.Modules.User.ViewModels
{
    public class MaintenanceViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IPrinterService _printerService;
        private readonly IUserService _userService;
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly ILoggerFacade _loggerFacade;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IManagementService _managementService;
        private readonly IRemoteUpdateService _remoteUpdateService;

        /// <summary>
        /// Path of the installer to run. On the online path it is the local download target chosen
        /// by GetInstallFile; on the USB path it is the MSI on the drive with the highest readable
        /// version. It is cleared at the start of each update attempt.
        /// </summary>
        private string _installFile;
        /// <summary>
        /// True when the update comes from the remote service and must be downloaded before
        /// installing; OnConfirmationUpdateVersion reads it to choose between downloading and
        /// calling RunInstall directly.
        /// </summary>
        private bool _download;
        /// <summary>
        /// Accept-timeout value captured in OnNavigatedTo; SetTimeout(_timeout) writes it back
        /// after operations that set the timeout to 0.
        /// </summary>
        private int _timeout;
        /// <summary>
        /// Candidate version string: from the remote service on the online path, or the highest MSI
        /// version on the USB path, where it starts as null so the first readable MSI always wins.
        /// Update compares it with the running assembly's version.
        /// </summary>
        private string _version;
        /// <summary>
        /// Storage panels bound by the view; OnNavigatedTo replaces all four with new instances and
        /// OnHardwareInfoLoaded fills them once the hardware query finishes.
        /// </summary>
        private StorageControlViewModel _deviceStorageControlViewModel;
        private StorageControlViewModel _memoryStorageControlViewModel;
        private StorageControlViewModel _sdCardStorageControlViewModel;
        private StorageControlViewModel _cameraStorageControlViewModel;
        private PrinterInfoModel _printerInfoModelValue;
        /// <summary>
        /// The property setters here and below skip assignments equal to the current value, so no
        /// change notification is raised for them.
        /// </summary>
        public StorageControlViewModel DeviceStorageControlViewModel
        {
            get { return _deviceStorageControlViewModel; }
            set
            {
                if (Equals(_deviceStorageControlViewModel, value)) return;
                _deviceStorageControlViewModel = value;
                OnPropertyChanged(() => DeviceStorageControlViewModel);
            }
        }
        public StorageControlViewModel MemoryStorageControlViewModel
        {
            get => _memoryStorageControlViewModel;
            set
            {
                if (Equals(_memoryStorageControlViewModel, value)) return;
                _memoryStorageControlViewModel = value;
                OnPropertyChanged(() => MemoryStorageControlViewModel);
            }
        }
        public StorageControlViewModel SdCardStorageControlViewModel
        {
            get => _sdCardStorageControlViewModel;
            set
            {
                if (Equals(_sdCardStorageControlViewModel, value)) return;
                _sdCardStorageControlViewModel = value;
                OnPropertyChanged(() => SdCardStorageControlViewModel);
            }
        }
        public StorageControlViewModel CameraStorageControlViewModel
        {
            get => _cameraStorageControlViewModel;
            set
            {
                if (Equals(_cameraStorageControlViewModel, value)) return;
                _cameraStorageControlViewModel = value;
                OnPropertyChanged(() => CameraStorageControlViewModel);
            }
        }
        public PrinterInfoModel PrinterInfoModelValue
        {
            get => _printerInfoModelValue;
            set
            {
                if (Equals(_printerInfoModelValue, value)) return;
                _printerInfoModelValue = value;
                OnPropertyChanged(() => PrinterInfoModelValue);
            }
        }
        /// <summary>
        /// Each command is built without a can-execute predicate, so Prism reports each one as
        /// always executable.
        /// </summary>
        public DelegateCommand BackCommand { get; }
        public DelegateCommand AdminCommand { get; }
        public DelegateCommand ExitAdminCommand { get; }
        public DelegateCommand CheckUpdatesCommand { get; }
        public DelegateCommand InstallUpdatesCommand { get; }
        public DelegateCommand DesktopCommand { get; }
        public DelegateCommand SdCardRepairCommand { get; }
        public DelegateCommand QuickSupportCommand { get; }
        public DelegateCommand ClearImageQueueCommand { get; }
        public DelegateCommand RestartDeviceCommand { get; }
        public DelegateCommand ShutdownDeviceCommand { get; }
        public DelegateCommand ChangePasswordCommand { get; }

        /// <summary>
        /// Set only by OnConfirmationPassword after a confirmed password and cleared by
        /// OnExitAdmin; OnNavigatedTo does not reset it, so admin mode carries over to later visits
        /// of this instance.
        /// </summary>
        private bool _isAdminMode;
        /// <summary>
        /// True from the start of each hardware query in OnNavigatedTo until OnHardwareInfoLoaded
        /// has filled all four panels.
        /// </summary>
        private bool _isLoadingHardwareInfo;
        private bool _isChannel;
        /// <summary>
        /// Derived as !IsChannel &amp;&amp; IsAdminMode and recomputed wherever either input
        /// changes: in OnNavigatedTo, OnExitAdmin and OnConfirmationPassword.
        /// </summary>
        private bool _adminLocalInstall;

        public bool IsAdminMode
        {
            get => _isAdminMode;
            set
            {
                if (_isAdminMode == value) return;
                _isAdminMode = value;
                OnPropertyChanged(() => IsAdminMode);
            }
        }
        public bool IsLoadingHardwareInfo
        {
            get => _isLoadingHardwareInfo;
            set
            {
                if (_isLoadingHardwareInfo == value) return;
                _isLoadingHardwareInfo = value;
                OnPropertyChanged(() => IsLoadingHardwareInfo);
            }
        }
        public bool IsChannel
        {
            get => _isChannel;
            set
            {
                if (_isChannel == value) return;
                _isChannel = value;
                OnPropertyChanged(() => IsChannel);
            }
        }
        public bool AdminLocalInstall
        {
            get => _adminLocalInstall;
            set
            {
                if (_adminLocalInstall == value) return;
                _adminLocalInstall = value;
               OnPropertyChanged(() => AdminLocalInstall);
            }
        }

        /// <summary>
        /// Only stores the injected services and wires the commands; no data is loaded until
        /// OnNavigatedTo.
        /// </summary>
        public MaintenanceViewModel(
            IRegionManager regionManager,
            IPrinterService printerService,
            IUserService userService,
            IAppLanguagesService appLanguagesService,
            ILoggerFacade loggerFacade,
            IUserSettingsService userSettingsService,
            IEventAggregator eventAggregator,
            IManagementService managementService,
            IRemoteUpdateService remoteUpdateService)
        {
            _regionManager = regionManager;
            _printerService = printerService;
            _userService = userService;
            _appLanguagesService = appLanguagesService;
            _loggerFacade = loggerFacade;
            _userSettingsService = userSettingsService;
            _eventAggregator = eventAggregator;
            _managementService = managementService;
            _remoteUpdateService = remoteUpdateService;

            BackCommand = new DelegateCommand(OnBack);
            AdminCommand = new DelegateCommand(OnAdmin);
            ExitAdminCommand = new DelegateCommand(OnExitAdmin);
            CheckUpdatesCommand = new DelegateCommand(OnCheckUpdates);
            InstallUpdatesCommand = new DelegateCommand(OnInstallUpdates);
            DesktopCommand = new DelegateCommand(OnDesktop);
            SdCardRepairCommand = new DelegateCommand(OnSdCardRepair);
            QuickSupportCommand = new DelegateCommand(OnQuickSupport);
            ClearImageQueueCommand = new DelegateCommand(OnClearImageQueue);
            RestartDeviceCommand = new DelegateCommand(OnRestartDevice);
            ShutdownDeviceCommand = new DelegateCommand(OnShutdownDevice);
            ChangePasswordCommand = new DelegateCommand(OnChangePassword);
        }
        /// <summary>
        /// Runs on every navigation to the view. Order matters: the timeout is captured first, the
        /// storage panels are created before the hardware query starts so the callback has objects
        /// to fill, and the brand check runs before AdminLocalInstall is derived from it.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Any later SetTimeout(_timeout) writes back this captured value, not whatever value
            // is in effect at the time of the restore.
            _timeout = _userService.SettingsModelValue.AcceptTimeout;

            // Read synchronously during navigation, unlike the hardware figures below.
            PrinterInfoModelValue = _printerService.GetPrinterInfo();

            // New instances each time, so figures from a previous visit never show while the new
            // query is running.
            DeviceStorageControlViewModel = new StorageControlViewModel(_appLanguagesService);
            MemoryStorageControlViewModel = new StorageControlViewModel(_appLanguagesService);
            SdCardStorageControlViewModel = new StorageControlViewModel(_appLanguagesService);
            CameraStorageControlViewModel = new StorageControlViewModel(_appLanguagesService);

            IsLoadingHardwareInfo = true;

            // Not awaited: the method returns at once, and OnHardwareInfoLoaded later runs on a
            // thread-pool thread and clears IsLoadingHardwareInfo.
            LoadHardwareInfoAsync(OnHardwareInfoLoaded);

            // The first brand flagged as default decides. A null brand list or no default leaves
            // IsChannel false, and IsChannel is true only for an exact name match.
            BrandModel brandModel = _userSettingsService.BrandModels?.FirstOrDefault(x => x.IsDefault);
            IsChannel = brandModel != null && brandModel.Name == "Channel";
            AdminLocalInstall = !IsChannel && IsAdminMode;
            // Raised again so bindings are notified even when the setters above skipped
            // notification because the values were unchanged.
            RaisePropertyChanged("IsChannel");
            RaisePropertyChanged("AdminLocalInstall");
        }
        /// <summary>
        /// Returning true makes Prism reuse this existing instance for every navigation request to
        /// this view instead of creating a new one, which is why state such as IsAdminMode persists
        /// between visits.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        private void OnBack()
        {
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }
        /// <summary>
        /// Opens the password dialog in verify mode (SetPassword false); admin mode is turned on
        /// only if the dialog later calls OnConfirmationPassword with true.
        /// </summary>
        private void OnAdmin()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            PasswordNavParam passwordNavParam = new PasswordNavParam
            {
                ResponseCallback = OnConfirmationPassword,
                SetPassword = false
            };
            // Parameters are keyed by the full type name of the navigation parameter; every dialog
            // and popup request here uses the same convention.
            navigationParameters.Add(typeof(PasswordNavParam).ToString(), passwordNavParam);

            _regionManager.RequestNavigate(RegionTokens.DialogRegion.ToString(), UserModule.PasswordView, navigationParameters);
        }
        /// <summary>
        /// Leaving admin mode always clears AdminLocalInstall too, since that flag requires
        /// IsAdminMode.
        /// </summary>
        private void OnExitAdmin()
        {
            IsAdminMode = false;
            AdminLocalInstall = !IsChannel && IsAdminMode;
            RaisePropertyChanged("IsAdminMode");
            RaisePropertyChanged("AdminLocalInstall");
        }
        /// <summary>
        /// Online update check. It is async void, so the caller does not wait; the steps after the
        /// await run when the version query completes.
        /// </summary>
        private async void OnCheckUpdates()
        {
            // Reset so a selection left over from an earlier USB attempt is not reused; _download
            // routes the later confirmation to the download path.
            _installFile = null;
            _download = true;

            // The timeout is held at 0 only while the remote version query is pending and is
            // restored right after, whatever the result.
            SetTimeout(0);
            _version = await _remoteUpdateService.GetLatestVersion();
            SetTimeout(_timeout);

            // The service reports a missing connection by returning its NoInternetConnection value
            // instead of a version, so that exact value is checked before anything else.
            if (_version == _remoteUpdateService.NoInternetConnection)
            {
                NavigationParameters navigationParameters = new NavigationParameters();
                ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
                {
                    Key = "NoInternetConnection",
                    PrimaryButton = "Ok",
                };
                navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
            }
            else
            {
                // The target path is chosen and old installers are removed before the user
                // confirms, even if Update then reports no newer version.
                _installFile = GetInstallFile(_version);

                Update();
            }
        }
        /// <summary>
        /// Returns a local path where the downloaded installer will be written. It first removes
        /// every earlier installer matching IDW*.msi in the log directory, then probes numbered
        /// names and returns the first one that is free or could be freed.
        /// </summary>
        private string GetInstallFile(string version)
        {
            string installFile = null;

            // An empty or null version still yields a well-formed name; for example, the first
            // probe becomes IDWWindows_0_0.msi.
            if (string.IsNullOrEmpty(version)) version = "0";

            try
            {
                string[] files = Directory.GetFiles(ResourceFileExt.GetResourceDirectoryInfo("./log").FullName, "IDW*.msi");

                // A file that cannot be deleted is skipped silently; the numbered probe below then
                // moves past a name that is still taken.
                foreach (var file in files)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, $"MaintenanceViewModel::GetInstallFile() exception on delete files");
            }

            // Tries indexes 0 to 99. Example with version 3.2.1: if IDWWindows_3.2.1_0.msi does
            // not exist it is returned at once; if it exists and can be deleted it is returned
            // after deletion; if deletion fails the error is logged and index 1 is tried. When
            // every index fails, the path for index 99 is returned.
            for (int i = 0; i < 100; i++)
            {
                installFile = ResourceFileExt.GetResourceFileInfo($"./log/IDWWindows_{version}_{i}.msi").FullName;
                if (!File.Exists(installFile))
                {
                    break;
                }
                try
                {
                    File.Delete(installFile);
                }
                catch (Exception exception)
                {
                    _loggerFacade.Error(exception, $"MaintenanceViewModel::GetInstallFile() exception");
                    continue;
                }
                break;
            }

            return installFile;
        }
        /// <summary>
        /// USB install path: the MSI on the drive is installed in place, so no download is needed,
        /// and _version starts as null for the highest-version search.
        /// </summary>
        private void OnInstallUpdates()
        {
            _installFile = null;
            _download = false;
            _version = null;

            _loggerFacade.Info("MaintenanceViewModel::OnInstallUpdates() start");

            // UsbDetected yields a drive path, or null or empty when no drive is found, in which
            // case the InstallUpdate popup is shown instead.
            string drive = _userService.UsbDetected();

            if (!string.IsNullOrEmpty(drive))
            {
                try
                {
                    _loggerFacade.Info($"MaintenanceViewModel::OnInstallUpdates() USB drive {drive}");
                    // Only the top directory of the drive is searched, since GetFiles is called
                    // without a search option.
                    string[] items = Directory.GetFiles(drive, "*.msi");
                    bool foundMsiFile = false;
                    foreach (var item in items)
                    {
                        _loggerFacade.Info($"MaintenanceViewModel::OnInstallUpdates() MSI file {item}");
                        string version = GetMsiVersion(item);
                        if (!string.IsNullOrEmpty(version))
                        {
                            foundMsiFile = true;
                            if (CompareVersion(version, _version) > 0)
                            {
                                _installFile = item;
                                _version = version;
                            }
                        }
                    }

                    // With no readable MSI, the popup text distinguishes a drive holding zip
                    // archives (ZipFile) from one with neither (NoMsiFile). The text is resolved
                    // here and passed as Message, unlike the popups that pass a Key.
                    if (!foundMsiFile)
                    {
                        string key = "";
                        if (Directory.GetFiles(drive, "*.zip").Length > 0)
                        {
                            key = "ZipFile";
                        }
                        else
                        {
                            key = "NoMsiFile";
                        }

                        NavigationParameters navigationParameters = new NavigationParameters();
                        ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
                        {
                            Message = _appLanguagesService.ViewTextConverter.GetString("ConfirmationMessage", key, _appLanguagesService.CurrentAppSupportedLang.CultureInfo),
                            PrimaryButton = "Ok",
                        };
                        navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

                        _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
                    }
                    else
                    {
                        Update();
                    }
                }
                catch (Exception exception)
                {
                    // Any exception while scanning the drive or reading versions is only logged;
                    // no popup is shown in that case.
                    _loggerFacade.Error(exception, "MaintenanceViewModel::OnInstallUpdates() exception");
                }
            }
            else
            {
                NavigationParameters navigationParameters = new NavigationParameters();
                ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
                {
                    Key = "InstallUpdate",
                    PrimaryButton = "Ok",
                };
                navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
            }
        }
        /// <summary>
        /// Decides what to offer by comparing _version with the running assembly version. An equal
        /// or newer version gets a Continue/Cancel popup whose callback proceeds to download or
        /// install: equal shows the NoUpdate text and newer shows InstallVersion, so the same
        /// version can still be reinstalled. An empty or older version shows OlderVersion with only
        /// Ok; an unparsable one also lands there whenever the current version parses, since
        /// CompareVersion then returns -1.
        /// </summary>
        private void Update()
        {
            string currentVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString();

            int compare = CompareVersion(_version, currentVersion);

            if (!string.IsNullOrEmpty(_version) && compare >= 0)
            {
                string message = (compare == 0) ?
                    string.Format(_appLanguagesService.ViewTextConverter.GetString("ConfirmationMessage", "NoUpdate", _appLanguagesService.CurrentAppSupportedLang.CultureInfo), _version, currentVersion) :
                    string.Format(_appLanguagesService.ViewTextConverter.GetString("ConfirmationMessage", "InstallVersion", _appLanguagesService.CurrentAppSupportedLang.CultureInfo), _version, currentVersion);

                NavigationParameters navigationParameters = new NavigationParameters();
                ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
                {
                    ResponseCallback = OnConfirmationUpdateVersion,
                    Message = message,
                    PrimaryButton = "Continue",
                    SecondaryButton = "Cancel"
                };
                navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
            }
            else
            {
                string message = string.Format(_appLanguagesService.ViewTextConverter.GetString("ConfirmationMessage", "OlderVersion", _appLanguagesService.CurrentAppSupportedLang.CultureInfo), _version);

                NavigationParameters navigationParameters = new NavigationParameters();
                ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
                {
                    Message = message,
                    PrimaryButton = "Ok"
                };
                navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
            }
        }
        /// <summary>
        /// Disposes the user service before shutting down the WPF application.
        /// </summary>
        private void OnDesktop()
        {
            _userService.Dispose();

            Application.Current.Shutdown();
        }
        /// <summary>
        /// The timeout is set to 0 before the SD card dialog opens, and nothing on this path
        /// restores it.
        /// </summary>
        private void OnSdCardRepair()
        {
            SetTimeout(0);

            _regionManager.RequestNavigate(RegionTokens.DialogRegion.ToString(), UserModule.SdCardView);
        }
        /// <summary>
        /// Builds the popup key from the default brand name, falling back to the same name
        /// IsChannel checks when no default brand exists. Any name containing the substring tested
        /// below collapses to that substring, so brand variants share one message key.
        /// </summary>
        private void OnQuickSupport()
        {
            BrandModel brandModel = _userSettingsService.BrandModels?.FirstOrDefault(x => x.IsDefault);
            string brand = brandModel != null ? brandModel.Name : "Channel";
            if (brand.Contains("Priravik"))
            {
                brand = "Priravik";
            }

            NavigationParameters navigationParameters = new NavigationParameters();
            ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
            {
                ResponseCallback = OnConfirmationRemoteSupport,
                Key = "RemoteSupport" + brand,
                PrimaryButton = "Yes",
                SecondaryButton = "No"
            };
            navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
        }
        /// <summary>
        /// The clear, restart and shutdown actions below only ask for confirmation here; the work
        /// happens in their callbacks, and only after a true response.
        /// </summary>
        private void OnClearImageQueue()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
            {
                ResponseCallback = OnConfirmationClearImageQueue,
                Key = "ClearImageQueue",
                PrimaryButton = "Yes",
                SecondaryButton = "No"
            };
            navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
        }
        private void OnRestartDevice()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
            {
                ResponseCallback = OnConfirmationRestart,
                Key = "RestartMessage",
                PrimaryButton = "Yes",
                SecondaryButton = "No"
            };
            navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
        }
        private void OnShutdownDevice()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
            {
                ResponseCallback = OnConfirmationShutdown,
                Key = "ShutdownMessage",
                PrimaryButton = "Yes",
                SecondaryButton = "No"
            };
            navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
        }
        /// <summary>
        /// Opens the password dialog in set mode with no callback, so this view model is not told
        /// the outcome.
        /// </summary>
        private void OnChangePassword()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            PasswordNavParam passwordNavParam = new PasswordNavParam
            {
                SetPassword = true
            };
            navigationParameters.Add(typeof(PasswordNavParam).ToString(), passwordNavParam);

            _regionManager.RequestNavigate(RegionTokens.DialogRegion.ToString(), UserModule.PasswordView, navigationParameters);
        }
        /// <summary>
        /// Public, unlike the other actions, and not bound to any command here; it asks for
        /// confirmation before calling the settings service's ResetPassword.
        /// </summary>
        public void ResetPassword()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
            {
                ResponseCallback = OnConfirmationResetPassword,
                Key = "ResetPassword",
                PrimaryButton = "Yes",
                SecondaryButton = "No"
            };
            navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
        }
        private void OnConfirmationResetPassword(bool response)
        {
            if (response)
            {
                _userSettingsService.ResetPassword();
            }
        }
        /// <summary>
        /// Runs in this order: the queue is cleared, downloaded images are deleted, then a
        /// localized notification is shown.
        /// </summary>
        private void OnConfirmationClearImageQueue(bool response)
        {
            if (response)
            {
                _userService.ClearImageQueue();
                _userService.DeleteDownloadedImages();
                _userService.DisplayNotification(_appLanguagesService.ViewTextConverter.GetString("Notifications", "ClearImageQueue", _appLanguagesService.CurrentAppSupportedLang.CultureInfo));
            }
        }
        /// <summary>
        /// Starts the Windows shutdown.exe with -r (restart) and -t 00 (no delay). If the process
        /// fails to start, the error is logged and the app keeps running.
        /// </summary>
        private void OnConfirmationRestart(bool response)
        {
            if (response)
            {
                try
                {
                    new Process { StartInfo = { FileName = "shutdown.exe", Arguments = "-r -t 00", UseShellExecute = false, WindowStyle = ProcessWindowStyle.Minimized } }.Start();
                }
                catch (Exception exception)
                {
                    _loggerFacade.Error(exception, "MaintenanceViewModel::OnConfirmationRestart() exception");
                }
            }
        }
        /// <summary>
        /// Same as the restart callback, but -s shuts the machine down instead of restarting it.
        /// </summary>
        private void OnConfirmationShutdown(bool response)
        {
            if (response)
            {
                try
                {
                    new Process { StartInfo = { FileName = "shutdown.exe", Arguments = "-s -t 00", UseShellExecute = false, WindowStyle = ProcessWindowStyle.Minimized } }.Start();
                }
                catch (Exception exception)
                {
                    _loggerFacade.Error(exception, "MaintenanceViewModel::OnConfirmationShutdown() exception");
                }
            }
        }
        /// <summary>
        /// Only a true response grants admin mode; a false one leaves the current state untouched.
        /// </summary>
        private void OnConfirmationPassword(bool response)
        {
            if (response)
            {
                IsAdminMode = true;

                AdminLocalInstall = !IsChannel && IsAdminMode;
                RaisePropertyChanged("IsAdminMode");
                RaisePropertyChanged("AdminLocalInstall");
            }
        }
        /// <summary>
        /// Reads the state left by OnCheckUpdates or OnInstallUpdates. The download runs on a
        /// thread-pool thread: the timeout is set to 0, the download starts with DownloadCompleted
        /// as its completion callback, and then the Downloading popup, whose Cancel calls
        /// OnCancelDownload, is requested through the UI dispatcher because this code runs off the
        /// UI thread.
        /// </summary>
        private void OnConfirmationUpdateVersion(bool response)
        {
            if (response)
            {
                if (_download)
                {
                    Task.Run(() =>
                    {
                        SetTimeout(0);

                        _remoteUpdateService.Download(_installFile, DownloadCompleted);

                        NavigationParameters navigationParameters = new NavigationParameters();
                        ConfirmationMessageNavParam confirmationMessageNavParam = new ConfirmationMessageNavParam
                        {
                            ResponseCallback = OnCancelDownload,
                            Key = "DownloadingMessage",
                            SecondaryButton = "Cancel"
                        };
                        navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

                        Application.Current.Dispatcher?.Invoke(() =>
                        {
                            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
                        });
                    });
                }
                else
                {
                    // USB path: the MSI already exists on the drive, so installation starts
                    // directly.
                    RunInstall();
                }
            }
        }
        /// <summary>
        /// Returns the sign of comparing ver1 with ver2 as System.Version values. An empty or
        /// unparsable string counts as missing, and parse errors are logged (a single-component
        /// "2", for example, throws). Both missing gives 0, only ver1 missing gives -1, and only
        /// ver2 missing gives a positive result, because Version.CompareTo treats null as smaller.
        /// </summary>
        private int CompareVersion(string ver1, string ver2)
        {
            Version version1 = null;
            Version version2 = null;

            try
            {
                if (!string.IsNullOrEmpty(ver1))
                    version1 = new Version(ver1);
            }
            catch (Exception ex)
            {
                _loggerFacade.Error(ex, $"MaintenanceViewModel::CompareVersion({ver1}, {ver2}) exception ver1 {ex}");
            }

            try
            {
                if (!string.IsNullOrEmpty(ver2))
                    version2 = new Version(ver2);
            }
            catch (Exception ex)
            {
                _loggerFacade.Error(ex, $"MaintenanceViewModel::CompareVersion({ver1}, {ver2}) exception ver2 {ex}");
            }

            if (version1 != null)
            {
                // A missing build or revision counts as 0, so 2.1 compares as 2.1.0.0.
                if (version1.Revision == -1)
                    version1 = new Version(version1.Major, version1.Minor, Math.Max(version1.Build, 0), 0);
                if (version2 != null && version2.Revision == -1)
                    version2 = new Version(version2.Major, version2.Minor, Math.Max(version2.Build, 0), 0);
                return version1.CompareTo(version2);
            }

            if (version2 != null)
            {
                return -1;
            }

            return 0;
        }
        /// <summary>
        /// Launches msiexec with /i for the chosen installer, /passive for a progress-only
        /// interface without prompts, and /l*v for a verbose log in the log directory. The process
        /// is not awaited: after a fixed 5000 ms delay the app disposes the user service and shuts
        /// down on the UI thread, leaving the installer running. If the start fails, the error is
        /// logged, the app stays open and the timeout remains 0.
        /// </summary>
        private void RunInstall()
        {
            SetTimeout(0);

            try
            {
                var msiExecPath = @"C:\Windows\system32\msiexec.exe";
                FileInfo logFile = ResourceFileExt.GetResourceFileInfo(@"./log/JALNENIXInstall.log");
                Process process = new Process();

                process.StartInfo.FileName = msiExecPath;
                // Both paths are wrapped in double quotes so that paths containing spaces reach
                // msiexec as single arguments.
                process.StartInfo.Arguments = "/i \"" + _installFile + "\" /passive /l*v \"" + logFile.FullName + "\"";
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;

                _loggerFacade.Info($"MaintenanceViewModel::RunInstall() with arguments {process.StartInfo.Arguments}");
                process.Start();
                Task.Run(async () =>
                {
                    await Task.Delay(5000);
                    Application.Current.Dispatcher?.Invoke(() =>
                    {
                        _userService.Dispose();
                        Application.Current.Shutdown();
                    });
                });
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "MaintenanceViewModel::RunInstall() exception");
            }
        }
        /// <summary>
        /// Blocks a thread-pool thread until GetHardwareInfo completes, then calls the callback
        /// with its result on that same thread, not on the UI thread.
        /// </summary>
        private async void LoadHardwareInfoAsync(Action<HardwareInfoModel> callback)
        {
            await Task.Run(() =>
            {
                Task<HardwareInfoModel> task = _userService.GetHardwareInfo();
                task.Wait();
                callback(task.Result);
            });
        }
        /// <summary>
        /// Each panel gets its capacity, free space and a localization key before its Update call,
        /// and the camera panel also gets the connection flag. IsLoadingHardwareInfo is cleared
        /// last, once all four panels are filled.
        /// </summary>
        private void OnHardwareInfoLoaded(HardwareInfoModel hardwareInfoModel)
        {
            DeviceStorageControlViewModel.Capacity = hardwareInfoModel.HardDriveCapacity;
            DeviceStorageControlViewModel.FreeSpace = hardwareInfoModel.HardDriveFreeSpace;
            DeviceStorageControlViewModel.KeyValue = "DeviceStorage";
            DeviceStorageControlViewModel.Update();

            MemoryStorageControlViewModel.Capacity = hardwareInfoModel.MemoryCapacity;
            MemoryStorageControlViewModel.FreeSpace = hardwareInfoModel.MemoryFreeSpace;
            MemoryStorageControlViewModel.KeyValue = "Memory";
            MemoryStorageControlViewModel.Update();

            SdCardStorageControlViewModel.Capacity = hardwareInfoModel.SdCardCapacity;
            SdCardStorageControlViewModel.FreeSpace = hardwareInfoModel.SdCardFreeSpace;
            SdCardStorageControlViewModel.KeyValue = "SDCardStorage";
            SdCardStorageControlViewModel.Update();

            CameraStorageControlViewModel.Capacity = hardwareInfoModel.CameraCapacity;
            CameraStorageControlViewModel.FreeSpace = hardwareInfoModel.CameraFreeSpace;
            CameraStorageControlViewModel.IsCameraConnected = hardwareInfoModel.IsCameraConnected;
            CameraStorageControlViewModel.KeyValue = "CameraStorage";
            CameraStorageControlViewModel.Update();

            IsLoadingHardwareInfo = false;
        }
        /// <summary>
        /// Closes the Downloading popup on the UI thread, then installs only if a file now exists
        /// at _installFile; otherwise nothing is installed and the saved timeout is restored.
        /// </summary>
        private void DownloadCompleted()
        {
            Application.Current.Dispatcher?.Invoke(() =>
            {
                ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.ConfirmationMessageView);
            });

            if (File.Exists(_installFile))
            {
                RunInstall();
            }
            else
            {
                SetTimeout(_timeout);
            }
        }
        /// <summary>
        /// The response value is not checked: any answer from the Downloading popup cancels the
        /// download and restores the timeout.
        /// </summary>
        private void OnCancelDownload(bool response)
        {
            _remoteUpdateService.CancelDownload();

            SetTimeout(_timeout);
        }
        /// <summary>
        /// A positive value also stamps the settings service's Timeout with the current time before
        /// the value is stored, while 0 is written without touching that stamp. Example:
        /// SetTimeout(0) during a download, followed by SetTimeout(_timeout) with a saved 60,
        /// writes a fresh stamp and then 60.
        /// </summary>
        private void SetTimeout(int timeout)
        {
            if (timeout > 0)
                _userSettingsService.Timeout = DateTime.Now;
            _userService.SettingsModelValue.AcceptTimeout = timeout;
        }
        /// <summary>
        /// Acts only when the support tool's path from user settings exists; otherwise nothing
        /// happens and nothing is shown. A notification is displayed, ProcessEvent is published
        /// with false, and the process service is started before the tool is launched.
        /// </summary>
        private void OnConfirmationRemoteSupport(bool response)
        {
            if (response)
            {
                FileInfo fileInfo = new FileInfo(_userSettingsService.UserSettingsModelValue.QuickSupport.GetResourceFilePath());
                if (fileInfo.Exists)
                {
                    try
                    {
                        _userService.DisplayNotification(_appLanguagesService.ViewTextConverter.GetString("Notifications", "QuickSupport", _appLanguagesService.CurrentAppSupportedLang.CultureInfo));

                        _eventAggregator.GetEvent<ProcessEvent>().Publish(false);
                        _managementService.StartProcessService();
                        // The tool is started and awaited on a thread-pool thread, so waiting for
                        // it to exit does not block the UI.
                        Task.Run(() =>
                        {
                            Process process = new Process
                            {
                                StartInfo =
                                {
                                    FileName = fileInfo.FullName,
                                    UseShellExecute = false
                                }
                            };

                            process.Start();
                            process.WaitForExit();
                        });
                    }
                    catch (Exception exception)
                    {
                        _loggerFacade.Error(exception, "MaintenanceViewModel::OnQuickSupport() exception");
                    }
                }
            }
        }
        /// <summary>
        /// Returns the MSI's version as printed on the first standard-output line of the helper
        /// executable, or null when the tool prints Error, ends without output, or anything throws.
        /// </summary>
        private string GetMsiVersion(string msiFileName)
        {
            try
            {
                using Process process = new Process();
                // The using declaration disposes the process object on every exit path, including
                // the exception path.
                process.StartInfo.FileName = @"./JALNENIX.Version/JALNENIX.Version.exe".GetResourceFilePath();
                // One argument, so a path with spaces reaches the tool whole.
                process.StartInfo.ArgumentList.Add(msiFileName);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                process.StartInfo.RedirectStandardOutput = true;

                _loggerFacade.Info($"MaintenanceViewModel::GetMsiVersion() {process.StartInfo.FileName} {msiFileName}");
                process.Start();
                // ReadLine blocks until the tool writes a line or closes its output, returning
                // null in the latter case; WaitForExit then waits at most 10 seconds, and its
                // result is not checked.
                string version = process.StandardOutput.ReadLine();
                _loggerFacade.Info($"MaintenanceViewModel::GetMsiVersion() {version}");
                process.WaitForExit(10000);
                _loggerFacade.Info($"MaintenanceViewModel::GetMsiVersion() exit {version}");

                return version == "Error" ? null : version;
            }
            catch (Exception ex)
            {
                _loggerFacade.Error(ex, $"MaintenanceViewModel::GetMsiVersion() exception");
            }

            return null;
        }
    }
}
