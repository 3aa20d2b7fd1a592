/*
 * Turns photos from session image files, wi-fi SD card downloads and USB drives into
 * UserPhotoModel items, and drives their processing, display, printing and export. Every photo
 * added to UserPhotos is written to a bounded channel, and a background loop drains that channel
 * to process the photos. Photos over the display cap wait in a deferred list, which the status
 * timer feeds back into UserPhotos as room appears. A second timer runs the print queue: Print
 * adds a photo to UserPhotoModelsPrinting and a Pending entry, and each tick checks the printer,
 * sends the head photo and later moves its entry to Completed or Failed. Product, language, color,
 * brand and card events arrive through the Prism event aggregator and trigger reprocessing,
 * navigation, notifications or sounds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommonServiceLocator;
using IXVONO.I18N;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.Models;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.UserNotification.PubSubEvents;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.EZShare;
using JALNENIX.Services.EZShare.Models;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.FlashAir;
using JALNENIX.Services.FlashAir.Models;
using JALNENIX.Services.ImageProcessing;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Printer;
using JALNENIX.Services.Printer.Models;
using JALNENIX.Services.Products;
using JALNENIX.Services.Products.Models;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.Services
{
    public partial class UserService : BindableBase, IUserService
    {
        #region -- Variables --

        // Parameters
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Used both ways: the constructor subscribes this service's handlers here, and the service
        /// publishes sound, notification, selection, display-count and processing-state events
        /// through it.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Owns the session image files. Its ImageFiles collection drives UserPhotos: a file added
        /// there becomes a shown or deferred photo, and a file removed there removes the matching
        /// shown photo.
        /// </summary>
        private readonly ISessionImageService _sessionImageService;
        private readonly ILoggerFacade _loggerFacade;
        /// <summary>
        /// Supplies ProductModels, a dictionary keyed by product Id. It is used to pick the
        /// starting product, to accept a changed product only if its Id is loaded, and to look up
        /// the 4.5x6 layout for the 4x6 case.
        /// </summary>
        private readonly IProductService _productService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Every printer hardware call goes through here: the status read, the media type, the ICC
        /// profile, printer info and the bitmaps sent to print.
        /// </summary>
        private readonly IPrinterService _printerService;
        /// <summary>
        /// Source of the selected SD card type, the timer interval, the default color adjustments,
        /// the brand list, the accepted file extensions and the user image cap.
        /// </summary>
        private readonly IUserSettingsService _userSettingsService;
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly ICustomTemplatesService _customTemplatesService;
        private readonly IManagementService _managementService;

        // Services
        private readonly IImageProcessing _imageProcessing;
        /// <summary>
        /// One of two card services; GetSsid, StartFlashAirService and UpdateFlashAirStatus use it
        /// only when the settings select the FlashAir card type.
        /// </summary>
        private readonly IFlashAirService _flashAirService;
        /// <summary>
        /// The EZShare card service; its Settings.AutoDownload flag also decides which of the two
        /// caps becomes _maxNumberImages.
        /// </summary>
        private readonly IEZCardService _ezCardService;
        /// <summary>
        /// Its download limit is set from MaxNumberDownloadImages in the constructor and again in
        /// UpdateEzShare, whatever the AutoDownload flag.
        /// </summary>
        private readonly IEzAutoDownloadService _ezAutoDownloadService;

        // Dispatcher Timers
        private readonly DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// Print queue timer. It uses the same interval setting as the status timer, but it is
        /// stopped and restarted only by Printing.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimerPrintQueue;

        // Print Status
        private bool _printingStatus;
        
        // Max Number for Images
        private int _maxNumberImages = 16;

        // Channel UserPhotos
        private Channel<UserPhotoModel> _channelUserPhotos;

        #endregion

        #region -- Public Properties --

        /// <summary>
        /// Photos added in this class are inserted at index 0, so the last item is the earliest
        /// inserted. ProcessDeferredImageQueue removes from that end.
        /// </summary>
        private ObservableCollection<UserPhotoModel> _userPhotos;
        /// <summary>
        /// The constructor attaches the CollectionChanged handler to the collection it assigns. A
        /// collection set here later carries no handler unless one is attached to it, and its
        /// photos would not reach the processing channel.
        /// </summary>
        public ObservableCollection<UserPhotoModel> UserPhotos
        {
            get => _userPhotos;
            set
            {
                // Compares against the property, which returns the backing field, so assigning the
                // same collection raises nothing.
                if (Equals(UserPhotos, value)) return;
                _userPhotos = value;
                // HasUserPhotos depends on this collection, so it is raised together with
                // UserPhotos.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasUserPhotos)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UserPhotos)));
            }
        }

        /// <summary>
        /// Set in the constructor from the saved ProductId, falling back to the first loaded
        /// product, and later by OnCurrentProductChanged. It stays null when no products are
        /// loaded.
        /// </summary>
        private ProductModel _currentProductModel;
        public ProductModel CurrentProductModel
        {
            get => _currentProductModel;
            set
            {
                if (Equals(_currentProductModel, value)) return;
                _currentProductModel = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentProductModel)));
            }
        }

        /// <summary>
        /// Reads through to the settings service on each access, so it shows later setting changes,
        /// but this property raises no change notification of its own.
        /// </summary>
        public SettingsModel SettingsModelValue => _settingsService.SettingsModelValue;

        /// <summary>
        /// Mirrors the IsConnected state of whichever card type is selected. UpdateFlashAirStatus
        /// compares against it so that notifications and sounds happen only on a change of state.
        /// </summary>
        private bool _isCameraConnected;
        public bool IsCameraConnected
        {
            get => _isCameraConnected;
            set
            {
                if (_isCameraConnected == value) return;
                _isCameraConnected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsCameraConnected)));
            }
        }

        public string AppVersion => GetAppVersion(true);

        /// <summary>
        /// Computed on each read from the selected card's settings, so a changed card or SSID shows
        /// only after a change notification.
        /// </summary>
        public string Ssid => GetSsid();
        /// <summary>
        /// Raises the change notification for Ssid, so bindings read the selected card's current
        /// value again.
        /// </summary>
        public void RefreshSSID()
        {
            RaisePropertyChanged(nameof(Ssid));
        }

        /// <summary>
        /// The constructor attaches its IsOnline handler to the instance it creates.
        /// UpdatePrinterStatus then changes that same instance on each read instead of replacing
        /// it, so the handler keeps firing.
        /// </summary>
        private PrinterStatusModel _printerStatusModelValue;
        public PrinterStatusModel PrinterStatusModelValue
        {
            get => _printerStatusModelValue;
            set
            {
                if (Equals(_printerStatusModelValue, value)) return;
                _printerStatusModelValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PrinterStatusModelValue)));
            }
        }

        /// <summary>
        /// Photos waiting to print, in the order Print added them. Printing works on index 0 only
        /// and removes it once it completes or is dropped for the wrong media.
        /// </summary>
        public ObservableCollection<UserPhotoModel> UserPhotoModelsPrinting { get; }

        /// <summary>
        /// Print history grouped by status. AddToPrintQueue creates the Pending list on first use,
        /// and UpdatePrintQueue creates the Completed and Failed lists the first time each is
        /// needed.
        /// </summary>
        public Dictionary<PrintStatus, List<PrintQueueModel>> PrintQueueModels { get; }

        /// <summary>
        /// Throws if UserPhotos is null; the constructor assigns it before the handler that reads
        /// this is attached.
        /// </summary>
        public bool HasUserPhotos => UserPhotos.Any();

        /// <summary>
        /// Set by the EZShare handler when it opens image selection for auto-download. While it is
        /// true, inserted USB drives are ignored and EZShare start and stop are skipped when
        /// AutoDownload is on.
        /// </summary>
        private bool _isImageSelectionActive;
        public bool IsImageSelectionActive
        {
            get => _isImageSelectionActive;
            set
            {
                if (_isImageSelectionActive == value) return;
                _isImageSelectionActive = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImageSelectionActive)));
            }
        }

        #endregion

        #region -- Constructor --

        /// <summary>
        /// The order of steps matters. The channel and its reader exist before any photo can be
        /// added. The product is chosen before UserPhotos is created. The handlers are attached
        /// before the initial camera check. The printer status model exists before
        /// UpdatePrinterStatus writes into it.
        /// </summary>
        public UserService(IRegionManager regionManager, IEventAggregator eventAggregator,
            IImageProcessing imageProcessing,
            IFlashAirService flashAirService, IEZCardService ezCardService,
            IEzAutoDownloadService ezAutoDownloadService,
            ISessionImageService sessionImageService, ILoggerFacade loggerFacade,
            IProductService productService,
            IAppLanguagesService appLanguagesService, ISettingsService settingsService, IPrinterService printerService,
            IUserSettingsService userSettingsService,
            ICustomTemplatesService customTemplatesService, IManagementService managementService)
        {
            // Parameters
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _imageProcessing = imageProcessing;
            _flashAirService = flashAirService;
            _ezCardService = ezCardService;
            _ezAutoDownloadService = ezAutoDownloadService;
            _sessionImageService = sessionImageService;
            _loggerFacade = loggerFacade;
            _productService = productService;
            _appLanguagesService = appLanguagesService;
            _settingsService = settingsService;
            _printerService = printerService;
            _userSettingsService = userSettingsService;
            _customTemplatesService = customTemplatesService;
            _managementService = managementService;

            // Bounded to 1000 queued photos; with FullMode.Wait a full channel makes WriteAsync in
            // UserPhotos_CollectionChanged wait instead of dropping a photo.
            var options = new BoundedChannelOptions(1000)
            {
                FullMode = BoundedChannelFullMode.Wait
            };
            _channelUserPhotos = Channel.CreateBounded<UserPhotoModel>(options);

            // The single reader loop runs for the service's lifetime, so queued photos are
            // processed one at a time in insertion order.
            Task.Run(()=> ProcessUserPhotoQueue());

            // Set CurrentLanguage
            _appLanguagesService.SetCurrentLanguage(_settingsService.SettingsModelValue.LanguageName);

            // Update custom templates
            customTemplatesService.UpdateProducts(productService.ProductModels);

            // Set Model View Products
            if (productService.ProductModels.ContainsKey(_settingsService.SettingsModelValue.ProductId))
                CurrentProductModel = productService.ProductModels[_settingsService.SettingsModelValue.ProductId];
            else if (productService.ProductModels.Count > 0)
                CurrentProductModel = productService.ProductModels.Values.First();

            // Init UserPhotoModels
            UserPhotos = new ObservableCollection<UserPhotoModel>();
            // Every photo added to UserPhotos goes into the processing channel through this
            // handler.
            UserPhotos.CollectionChanged += UserPhotos_CollectionChanged;
            // Additions and removals of session files are what create and remove shown photos; see
            // ImageFiles_CollectionChanged.
            _sessionImageService.ImageFiles.CollectionChanged += ImageFiles_CollectionChanged;
            // EZShare download paths go to their own handler, which either copies the files into
            // the session directory or opens image selection.
            _sessionImageService.EzShareImageFiles.CollectionChanged += EzShareImageFiles_CollectionChanged;

            // Both card services report to one handler. It ignores the sender and reads whichever
            // card the settings select, so events from the unselected card only recheck the
            // selected one.
            _flashAirService.Status.PropertyChanged += CameraStatus_PropertyChanged;
            _ezCardService.Status.PropertyChanged += CameraStatus_PropertyChanged;
            // Takes the initial connection state, since the handlers above only fire on later
            // changes.
            UpdateFlashAirStatus("IsConnected");

            UserPhotoModelsPrinting = new ObservableCollection<UserPhotoModel>();
            PrintQueueModels = new Dictionary<PrintStatus, List<PrintQueueModel>>();

            // Printer Status
            PrinterStatusModelValue = new PrinterStatusModel();
            // Only IsOnline changes lead anywhere: they publish the printer connected or
            // disconnected sound.
            PrinterStatusModelValue.PropertyChanged += PrinterStatusModelValue_PropertyChanged;

            // Init DispatcherTimer Printer Status
            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(userSettingsService.UserSettingsModelValue.PrinterStatusInterval)
            };
            _dispatcherTimer.Tick += DispatcherTimerOnTick;
            // Setting IsEnabled to true already starts a DispatcherTimer. UpdatePrinterStatus
            // below stops and restarts it, and the later Start call only restarts it again.
            _dispatcherTimer.IsEnabled = true;
            // Reads the printer once now so status is filled before the first tick.
            UpdatePrinterStatus();

            // Init DispatcherTimer Print Queue
            _dispatcherTimerPrintQueue = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(userSettingsService.UserSettingsModelValue.PrinterStatusInterval)
            };
            _dispatcherTimerPrintQueue.Tick += DispatcherTimerPrintQueueOnTick;
            // As with the status timer, IsEnabled already starts the timer, so the Start call that
            // follows has no further effect.
            _dispatcherTimerPrintQueue.IsEnabled = true;
            _dispatcherTimerPrintQueue.Start();

            _dispatcherTimer.Start();

            // Setup Subscription Events
            _eventAggregator.GetEvent<DriveInsertedEvent>().Subscribe(OnDriveInserted);
            // Selecting a photo in the UI arrives as its ObjectId string, and the handler
            // navigates to that photo's result view.
            _eventAggregator.GetEvent<UserPhotoSelectedEvent>().Subscribe(OnUserPhotoSelected);
            // ImageSelectionEvent is both handled here and published by this class, from
            // OnDriveInserted and the EZShare handler. The handler navigates to the selection view
            // with the published file list.
            _eventAggregator.GetEvent<ImageSelectionEvent>().Subscribe(OnImageSelection);
            // A product change reprocesses every shown photo against the new product's layout.
            _eventAggregator.GetEvent<CurrentProductChangedEvent>().Subscribe(OnCurrentProductChanged);
            _eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(OnLanguageChanged);
            _eventAggregator.GetEvent<DefaultColorAdjustmentsChangedEvent>()
                .Subscribe(OnDefaultColorAdjustmentsChanged);
            // Published once with the saved sound flag; the status timer republishes the current
            // value on every tick.
            _eventAggregator.GetEvent<ToggleSoundNotificationEvent>()
                .Publish(_settingsService.SettingsModelValue.Sound);
            // Pushes the saved biometrics level to the biometrics service resolved through the
            // service locator. OnBrand repeats the same call.
            UpdateBiometrics();
            // A brand change resets biometrics, reprocesses the shown photos and recomputes the
            // photo cap.
            eventAggregator.GetEvent<BrandEvent>().Subscribe(OnBrand);
            // The download service gets the download limit whether or not AutoDownload is on; only
            // _maxNumberImages depends on that flag.
            _ezAutoDownloadService.SetMaxNumberDownloadImages(_settingsService.SettingsModelValue.MaxNumberDownloadImages);
            // Cap on shown photos: the download limit applies when the card auto-downloads,
            // otherwise the user setting; OnBrand and UpdateEzShare recompute it the same way.
            _maxNumberImages = _ezCardService.Settings.AutoDownload ? _settingsService.SettingsModelValue.MaxNumberDownloadImages : _userSettingsService.UserSettingsModelValue.MaxNumberImages;
            // Published once here; nothing else in this class republishes the display count.
            _eventAggregator.GetEvent<DisplayNumberImagesEvent>().Publish(_settingsService.SettingsModelValue.DisplayNumberImages);
        }

        #endregion

        #region -- Printer Status --

        /// <summary>
        /// UpdatePrinterStatus sets IsOnline on every status read, so the sounds follow whatever
        /// change notifications the model raises for that property.
        /// </summary>
        private void PrinterStatusModelValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the online flag drives a sound; other printer status changes are ignored here.
            if (!e.PropertyName.Equals("IsOnline")) return;

            if (PrinterStatusModelValue.IsOnline)
                _eventAggregator.GetEvent<PlaySoundNotificationEvent>()
                    .Publish(NotificationSound.PrinterConnected);
            else
                _eventAggregator.GetEvent<PlaySoundNotificationEvent>()
                    .Publish(NotificationSound.PrinterDisconnected);
        }

        #endregion

        #region -- DispatcherTimer --

        /// <summary>
        /// Steps run in a fixed order on each tick: printer status first, then the nightly clear,
        /// the processing flag, the deferred queue, and the sound setting last.
        /// </summary>
        private void DispatcherTimerOnTick(object sender, EventArgs e)
        {
            // Update DispatcherTimer
            if (Application.Current.Dispatcher != null)
            {
                // UpdatePrinterStatus stops and restarts this timer itself, so the next tick is
                // timed from the end of the status read, not from this tick.
                Application.Current.Dispatcher.Invoke(UpdatePrinterStatus);

                // Check if time to delete image files
                if (_settingsService.SettingsModelValue.ImageDeletion)
                {
                    // Local time is used, so the nightly window follows the machine's clock and
                    // time zone.
                    DateTime dateTime = DateTime.Now;
                    // Image deletion runs in the last five minutes of the day, 23:55 to 23:59, on
                    // every tick that falls in that window, so ClearImageQueue can run several
                    // times in one night.
                    if ((dateTime.Hour == 23) && (dateTime.Minute >= 55))
                        Application.Current.Dispatcher.Invoke(ClearImageQueue);
                }

                // Update Image Processing
                Application.Current.Dispatcher.Invoke(UpdateImageProcessing);

                // Process Deferred Image Queue
                Application.Current.Dispatcher.Invoke(ProcessDeferredImageQueue);

                // Update Tone
                Application.Current.Dispatcher.Invoke(() =>
                    _eventAggregator.GetEvent<ToggleSoundNotificationEvent>()
                        .Publish(_settingsService.SettingsModelValue.Sound));
            }
        }

        /// <summary>
        /// Photos over the display cap, kept out of UserPhotos and therefore not yet queued for
        /// processing. Both paths that fill it insert at index 0, so First() is the most recently
        /// deferred photo.
        /// </summary>
        private List<UserPhotoModel> _deferredImageQueue = new List<UserPhotoModel>();
        /// <summary>
        /// Only replacing the list raises a notification; adding or removing photos in it raises
        /// nothing.
        /// </summary>
        private List<UserPhotoModel> DeferredImageQueue
        {
            get => _deferredImageQueue;
            set
            {
                if (Equals(DeferredImageQueue, value)) return;
                _deferredImageQueue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeferredImageQueue)));
            }
        }

        /// <summary>
        /// Moves at most one photo per tick. E.g. with a cap of 16, 10 shown and 3 deferred, each
        /// of three ticks inserts one deferred photo without deleting any, which ends at 13 shown
        /// and none deferred.
        /// </summary>
        private void ProcessDeferredImageQueue()
        {
            try
            {
                if (DeferredImageQueue.Any())
                {
                    // When deferred photos wait, the last photo in UserPhotos is swapped out for
                    // the oldest deferred one; it is only removed when CanDeleteImage allows it,
                    // otherwise the swap waits for a later tick. Below the cap, e.g. after the
                    // nightly clear, the deferred photo is surfaced without a swap.
                    var newestPhoto = UserPhotos.LastOrDefault();
                    if (UserPhotos.Count < _maxNumberImages || (newestPhoto != null && newestPhoto.CanDeleteImage()))
                    {
                        // A shown photo is deleted only when the list is at or over the cap.
                        // DeleteUserPhoto also clears the photo's pending print entry and queued
                        // print.
                        if (UserPhotos.Count >= _maxNumberImages)
                            DeleteUserPhoto(newestPhoto);
                        // Surfaces new photo
                        var resolvedNewPhoto = DeferredImageQueue.First();
                        DeferredImageQueue.Remove(resolvedNewPhoto);
                        // Insert adds the photo to UserPhotos, which sends it to the processing
                        // channel.
                        UserPhotos.Insert(0, resolvedNewPhoto);
                    }
                }
                else if (UserPhotos.Count > _maxNumberImages)
                {
                    // With nothing deferred, a list over the cap is trimmed by one photo per tick
                    // from the end, and only once that photo reports it can be deleted.
                    var oldestPhoto = UserPhotos.Last();
                    if (oldestPhoto != null && oldestPhoto.CanDeleteImage())
                    {
                        DeleteUserPhoto(oldestPhoto);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so the tick continues and still publishes the
                // sound setting.
                _loggerFacade.Error(e, $"Failed to Process Deferred Image Queue.");
            }

        }

        /// <summary>
        /// Reads the printer once and copies the result into PrinterStatusModelValue. It is called
        /// from the constructor and from every status tick.
        /// </summary>
        private void UpdatePrinterStatus()
        {
            // The timer is stopped during the printer query so ticks do not stack up while it
            // runs, and it is started again at the end.
            _dispatcherTimer.Stop();

            PrinterModel printerModel = _printerService.GetPrinterStatus(_settingsService.SettingsModelValue.LowMedia);

            PrinterStatusModelValue.PrintsRemaining = printerModel.PrintsRemaining;

            // When the printer is not printing, PrintingStatus gets the fixed value 3 instead of
            // the printer's status.
            if (printerModel.IsPrinting)
                PrinterStatusModelValue.PrintingStatus = printerModel.Status;
            else
                PrinterStatusModelValue.PrintingStatus = 3;

            PrinterStatusModelValue.Status = printerModel.Status;
            PrinterStatusModelValue.StatusText = printerModel.StatusText;

            // Stays empty for an offline printer or a type with no matching icon, and the empty
            // path then replaces any icon shown before.
            var printerIcon = "";
            // An empty printer type counts as offline.
            PrinterStatusModelValue.IsOnline = !string.IsNullOrEmpty(printerModel.PrinterType);

            if (printerModel.PrinterType == Printer.PrinterTypes.QW410.ToString())
            {
                printerIcon = ResourceFileExt.GetResourceFilePath("./Res/Images/QW410.png");
            }
            else if (printerModel.PrinterType == Printer.PrinterTypes.DS620.ToString())
            {
                printerIcon = ResourceFileExt.GetResourceFilePath("./Res/Images/DS620.png");
            }
            else if (!string.IsNullOrEmpty(printerModel.PrinterType))
            {
                // RX1HS types are matched with Contains rather than equality, so variant names
                // also get the icon.
                if (printerModel.PrinterType.Contains(Printer.PrinterTypes.RX1HS.ToString()))
                {
                    printerIcon = ResourceFileExt.GetResourceFilePath("./Res/Images/RX1White.png");
                }
            }

            // The icon is reassigned only when its path differs, so ticks with the same printer
            // raise nothing for it.
            if (printerIcon != PrinterStatusModelValue.PrinterIcon)
            {
                PrinterStatusModelValue.PrinterIcon = printerIcon;
                RaisePropertyChanged(nameof(PrinterStatusModelValue.PrinterIcon));
            }

            // nameof gives only the member names, such as "PrintsRemaining". They are raised on
            // this service's PropertyChanged, not on the model's.
            RaisePropertyChanged(nameof(PrinterStatusModelValue.PrintsRemaining));
            RaisePropertyChanged(nameof(PrinterStatusModelValue.Status));
            RaisePropertyChanged(nameof(PrinterStatusModelValue.StatusText));
            RaisePropertyChanged(nameof(PrinterStatusModelValue.IsOnline));

            // Restarting the timer resets its interval, which is why the status read above runs
            // with the timer stopped.
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Does the print work on the dispatcher, one queue step per tick.
        /// </summary>
        private void DispatcherTimerPrintQueueOnTick(object sender, EventArgs e)
        {
            // Update DispatcherTimer
            if (Application.Current.Dispatcher != null)
                Application.Current.Dispatcher.Invoke(Printing);
        }

        /// <summary>
        /// Uses _printingStatus, meaning a job was just sent, and the head photo's Printing flag,
        /// meaning its job is out. E.g. tick 1 sends the photo, tick 2 sees STATUS_PRINTING and
        /// waits, and tick 3 sees STATUS_OK with Printing set and marks it Completed.
        /// </summary>
        private void Printing()
        {
            // Empty queue clears the "job sent" flag so a later job does not count as already
            // started.
            if (!UserPhotoModelsPrinting.Any())
            {
                _printingStatus = false;
                return;
            }

            // The timer stays stopped while this tick runs; every return path below starts it
            // again.
            _dispatcherTimerPrintQueue.Stop();

            // This one status read serves every check below in this tick.
            Printer.PrinterStatus printerStatus = _printerService.GetStatus();

            // Check if the print job has started
            if (_printingStatus && printerStatus == Printer.PrinterStatus.STATUS_OK)
            {
                // A ready printer right after a send is taken to mean the job has not begun yet,
                // so this tick only clears the flag and checks again on the next one.
                _printingStatus = false;

                _dispatcherTimerPrintQueue.Start();
                return;
            }

            // Every other status also clears the flag before the checks below.
            _printingStatus = false;

            // STATUS_PRINTING means the printer is busy; the head of the queue is retried on a later
            // tick.
            if (printerStatus == Printer.PrinterStatus.STATUS_PRINTING)
            {
                _dispatcherTimerPrintQueue.Start();
                return;
            }

            // Get UserPhotoModel to Print
            UserPhotoModel userPhotoModel = UserPhotoModelsPrinting[0];

            // A null entry is dropped so that it cannot block the head of the queue.
            if (userPhotoModel == null)
            {
                UserPhotoModelsPrinting.RemoveAt(0);
                _dispatcherTimerPrintQueue.Start();
                return;
            }

            // A photo marked Printing was already sent. If the printer is Ready again it counts as
            // completed; any other status marks it failed and it is sent again below.
            if (userPhotoModel.Printing)
            {
                if (printerStatus == Printer.PrinterStatus.STATUS_OK)
                {
                    userPhotoModel.Printing = false;
                    UserPhotoModelsPrinting.Remove(userPhotoModel);

                    UpdatePrintQueue(userPhotoModel, PrintStatus.Completed);

                    _dispatcherTimerPrintQueue.Start();
                    return;
                }
                else
                {
                    // The entry moves to Failed, but the photo stays at the head. If the printer
                    // is ready, the steps below send it again in this same tick.
                    userPhotoModel.Printing = false;
                    UpdatePrintQueue(userPhotoModel, PrintStatus.Failed);
                }

            }

            // Photos with no final file stay at the head of the queue until the file exists or the
            // photo is removed.
            if (!_printerService.IsPrinterReady() || string.IsNullOrEmpty(userPhotoModel.ImageSettings.FinalFile))
            {
                _dispatcherTimerPrintQueue.Start();
                return;
            }

            // The 4.5x6 product prints only on media types 58 or 59; on other media the job is
            // dropped as failed.
            if (userPhotoModel.PrintImage && CurrentProductModel.Id == "Generic.Print_4.5x6")
            {
                var media = _printerService.GetMediaType();
                if (media != PaperTypes.CSP_4P5x6 && media != PaperTypes.CSP_4P5x8)
                {
                    // RemoveAt(0) drops the head of the queue, which is this photo.
                    UserPhotoModelsPrinting.RemoveAt(0);
                    UpdatePrintQueue(userPhotoModel, PrintStatus.Failed);
                    _dispatcherTimerPrintQueue.Start();
                    return;
                }
            }

            // Total prints are the per-photo quantity times the product's copies, e.g. Qty 2 and 2
            // copies give 4.
            int qty = userPhotoModel.Qty * CurrentProductModel.Copies;
            // GetFinalPrintImage picks the bitmap path from PrintImage. The bitmap is disposed
            // once the Print call returns.
            Bitmap printImage = GetFinalPrintImage(userPhotoModel);
            // Marked as out before the printer call; later ticks use this flag to decide whether
            // the job completed or failed.
            userPhotoModel.Printing = true;

            // Turn Off AutoPrint
            userPhotoModel.TurnOffAutoPrint();

            // Print Image
            if (userPhotoModel.PrintImage)
                _printerService.Print(printImage, qty, 0u, true);
            else
                _printerService.Print(printImage, qty, 1u, false);
            printImage?.Dispose();

            // IsPrinted is set as soon as the job is sent, not when it completes.
            userPhotoModel.IsPrinted = true;
            // Set after sending so the next tick can tell whether the job has started.
            _printingStatus = true;

            // Check to Print Additional Certification Image
            if (_settingsService.SettingsModelValue.ReceiptPage)
            {
                // CreateCertificationImage sets CertificationBitmapSource to null when results are
                // not shown or the photo was edited, and the bitmap is converted and printed
                // anyway.
                CreateCertificationImage(userPhotoModel);
                Bitmap smallImage =
                    _imageProcessing.ConvertToBitmap(userPhotoModel.ImageSettings.CertificationBitmapSource);
                _printerService.Print(smallImage, 1, 1u, true);
                smallImage?.Dispose();
            }

            // The timer is restarted on this path as well, after the optional receipt page.
            _dispatcherTimerPrintQueue.Start();
        }

        #endregion

        #region -- Test Print --

        /// <summary>
        /// Does nothing unless the TestPrint setting is on and the printer reports STATUS_OK. The
        /// whole page is built and printed synchronously on the dispatcher.
        /// </summary>
        public void TestPrint()
        {
            if (!_settingsService.SettingsModelValue.TestPrint)
                return;
            
            // Check if we have a Dispatcher
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Check Status of Printer
                    if (_printerService.GetStatus() == Printer.PrinterStatus.STATUS_OK)
                    {
                        // The firmware version and the remaining media count on the page come from
                        // this one printer info read.
                        PrinterInfoModel printerInfo = _printerService.GetPrinterInfo();

                        // Each label is looked up in the current language under the TestPrint
                        // section and paired with its value below.
                        ITestPrint testPrint = new TestPrint();

                        // Title
                        testPrint.Title = _appLanguagesService.ViewTextConverter.GetString("TestPrint", "Title",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo);

                        // Device ID
                        testPrint.Device = _appLanguagesService.ViewTextConverter.GetString("TestPrint", "DeviceId",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                        // The selected card's SSID, or the fixed no-card text when no card type is
                        // selected.
                        testPrint.DeviceValue = Ssid;

                        // Version
                        testPrint.Version = _appLanguagesService.ViewTextConverter.GetString("TestPrint", "Version",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                        // Unprefixed file version, unlike the AppVersion property.
                        testPrint.VersionValue = GetAppVersion(false);

                        // Firmware
                        testPrint.Firmware = _appLanguagesService.ViewTextConverter.GetString("TestPrint", "Firmware",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                        // Shown as the printer reports it, without formatting.
                        testPrint.FirmwareValue = printerInfo.FirmwareVersion;

                        // Prints Remaining
                        testPrint.PrintsRemaining = _appLanguagesService.ViewTextConverter.GetString("TestPrint",
                            "Prints",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                        // The shown count is one below what the printer reports, e.g. 100
                        // remaining shows as 99.
                        testPrint.PrintsRemainingValue = (printerInfo.MediaRemaining - 1).ToString();

                        // ICC Profile
                        testPrint.IccProfile = _appLanguagesService.ViewTextConverter.GetString("TestPrint",
                            "IccProfile",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                        testPrint.IccProfileValue = _printerService.GetIccProfile();

                        // Date and Time
                        testPrint.DateTimeText = _appLanguagesService.ViewTextConverter.GetString("TestPrint", "Date",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                        // The "tt" designator is read in the invariant culture, which gives "AM"
                        // before noon.
                        string tt = DateTime.Now.ToString("tt", CultureInfo.InvariantCulture);
                        if (tt == "AM")
                            tt = DateTime.Now.ToString("h:mm") + " a.m.";
                        else
                            tt = DateTime.Now.ToString("h:mm") + " p.m.";
                        // The localized DateValue string is a format with two slots: the long date
                        // in the app's culture and the time text built above, e.g. "3:05 p.m.".
                        testPrint.DateTimeValue = string.Format(
                            _appLanguagesService.ViewTextConverter.GetString("TestPrint", "DateValue",
                                _appLanguagesService.CurrentAppSupportedLang.CultureInfo),
                            DateTime.Now.ToString("dddd, MMMM d, yyyy",
                                _appLanguagesService.CurrentAppSupportedLang.CultureInfo.DateTimeFormat), tt);

                        // Get Printer and Media Type
                        PrinterModel printerModel =
                            _printerService.GetPrinterStatus(_settingsService.SettingsModelValue.LowMedia);
                        // The media type chooses between the two test images for each printer
                        // type.
                        int mediaType = _printerService.GetMediaType();

                        // QW410 gets images 1 or 2; any other type, including an offline printer
                        // with an empty type, gets images 3 or 4.
                        var testPrintImageFile = "";
                        if (printerModel.PrinterType == Printer.PrinterTypes.QW410.ToString())
                        {
                            testPrintImageFile = ResourceFileExt.GetResourceFilePath("./Res/TestPrints/1.png");
                            // Media types 58 and 59 use a different test image for each printer
                            // type.
                            if (mediaType == PaperTypes.CSP_4P5x6 ||
                                mediaType == PaperTypes.CSP_4P5x8)
                                testPrintImageFile = ResourceFileExt.GetResourceFilePath("./Res/TestPrints/2.png");
                        }
                        else
                        {
                            testPrintImageFile = ResourceFileExt.GetResourceFilePath("./Res/TestPrints/3.png");
                            if (mediaType == PaperTypes.CSP_4P5x6 ||
                                mediaType == PaperTypes.CSP_4P5x8)
                                testPrintImageFile = ResourceFileExt.GetResourceFilePath("./Res/TestPrints/4.png");
                        }

                        // The test page is sent as a single copy.
                        _printerService.Print(_imageProcessing.CreateTestPrintImage(testPrint, testPrintImageFile), 1,
                            1u, true);
                    }
                });
            }
        }

        #endregion

        #region -- Get Session Images --

        /// <summary>
        /// Builds photos from the current session files without auto-print. E.g. with a cap of 16
        /// and 20 files, the first 16 enumerated are shown and the other 4 are deferred, and
        /// because each is inserted at the front, the shown order is the reverse of the
        /// enumeration.
        /// </summary>
        public void LoadSessionImages()
        {
            var counter = 0;
            foreach (SessionImage sessionImage in _sessionImageService.ImageFiles)
            {
                // The first _maxNumberImages session images become visible photos; the rest are
                // deferred.
                if (_maxNumberImages <= counter)
                    CreateDeferredUserPhotoObj(sessionImage.ImagePath, false);
                else
                    CreateUserPhotoObj(sessionImage.ImagePath, false);
                counter++;
            }
        }
        #endregion

        #region -- User Photo --

        /// <summary>
        /// HasUserPhotos is raised for every change, removals and resets included, before anything
        /// is queued.
        /// </summary>
        private async void UserPhotos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HasUserPhotos));
            // Removals and resets carry no NewItems and need no processing.
            if (e.NewItems == null) return;
            foreach (var item in e.NewItems)
            {
                // Awaited writes wait while the channel is full; the async void handler returns to
                // its caller at the first wait.
                if(item is UserPhotoModel userPhotoModel)
                    await _channelUserPhotos.Writer.WriteAsync(userPhotoModel);
            }
        }

        /// <summary>
        /// Passes true for every queued photo, the same flag UpdateUserPhotoImageProcessingSettings
        /// passes when the biometrics level changed.
        /// </summary>
        private async Task ProcessUserPhotoQueue()
        {
            // The loop ends only when the writer completes; a failed ProcessUserPhotoAsync answers
            // false and the loop goes on with the next photo.
            while (await _channelUserPhotos.Reader.WaitToReadAsync())
            {
                var userPhotoModel = await _channelUserPhotos.Reader.ReadAsync();
                await ProcessUserPhotoAsync(userPhotoModel, true);
            }
        }

        /// <summary>
        /// Copies the current tonal, brightness and contrast, biometrics and black-and-white
        /// settings into every shown photo. Only photos where one of these differed are
        /// reprocessed; e.g. a photo already at the current values just refreshes its displayed
        /// results.
        /// </summary>
        public void UpdateUserPhotoImageProcessingSettings()
        {
            foreach (var model in UserPhotos)
            {
                // The foreach variable is fresh on each iteration, so each task updates the photo
                // it was started for.
                void UpdatePhoto() 
                {
                    // A changed biometrics level is passed as the second ProcessUserPhotoAsync
                    // argument; tonal, brightness or black-and-white changes alone reprocess with
                    // false.
                    var biometricsLevelChanged = model.ImageSettings.BiometricsLevel !=
                                   (int) _settingsService.SettingsModelValue.BiometricsValue;

                    var settingsChanged = (model.ImageSettings.TonalAdjustment != _settingsService.SettingsModelValue.TonalAdjustment ||
                                     model.ImageSettings.BrightnessContrast != _settingsService.SettingsModelValue.BrightnessContrast ||
                                     model.ImageSettings.BlackAndWhite != _settingsService.SettingsModelValue.BlackAndWhite) || biometricsLevelChanged;


                    model.ImageSettings.TonalAdjustment = _settingsService.SettingsModelValue.TonalAdjustment;
                    model.ImageSettings.BrightnessContrast = _settingsService.SettingsModelValue.BrightnessContrast;
                    model.ImageSettings.BiometricsLevel = (int) _settingsService.SettingsModelValue.BiometricsValue;
                    model.ImageSettings.BlackAndWhite = _settingsService.SettingsModelValue.BlackAndWhite;

                    // The displayed results are refreshed on every photo, whether it is
                    // reprocessed or not.
                    model.UpdateDisplayProcessingResults();

                    // Process Photo Async
                    if (settingsChanged)
                    {
                        // IsLoading is set on the thread-pool thread before reprocessing starts.
                        model.IsLoading = true;

                        // The task is started and not awaited.
                        _ = ProcessUserPhotoAsync(model, biometricsLevelChanged);
                    }
                }

                // Each photo is updated on its own thread-pool task, so the order in which photos
                // update is not fixed.
                Task.Run(() => UpdatePhoto());
            }
        }

        /// <summary>
        /// Returns an already completed task. The crop work is waited on synchronously, so the
        /// caller's thread blocks until GetCropRectangle finishes.
        /// </summary>
        private Task<bool> ProcessBiometrics(UserPhotoModel photo)
        {
            try
            {
                var cropRectangleTask = photo.GetCropRectangle();
                // A photo without a crop rectangle is deleted and reported as failed.
                if (cropRectangleTask == null)
                {
                    _loggerFacade.Error($"Remove bad image {photo.ImageSettings.OriginalFile}");
                    DeleteUserPhoto(photo);
                    return Task.FromResult(false);
                }
                cropRectangleTask.ContinueWith((antecedent) =>
                {
                    // If the crop task faults, reading Result in the continuation throws, and Wait
                    // rethrows it inside an AggregateException, which the catch passes on.
                    photo.ImageSettings.CroppedRectangle = cropRectangleTask.Result.Item1;
                }).Wait();

                photo.InitTransformMatrix();
                // Item1 became the crop rectangle above; Item2 feeds the biometrics update, which
                // runs after the transform matrix is set up.
                photo.UpdateBiometrics(cropRectangleTask.Result.Item2);
                // The overlay is sized from the head limits of the product current at this moment.
                photo.InitOverlay(CurrentProductModel.BiometricsLayoutValue.MaxHeadTop,
                    CurrentProductModel.BiometricsLayoutValue.MaxHeadBottom,
                    CurrentProductModel.BiometricsLayoutValue.MinHeadTop,
                    CurrentProductModel.BiometricsLayoutValue.MinHeadBottom);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        

        /// <summary>
        /// Additions are posted to the dispatcher with InvokeAsync, so this handler returns before
        /// the photos exist. For a change that carries both new and old items, as a Replace does,
        /// only the new items are handled.
        /// </summary>
        private void ImageFiles_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    // UserPhotos.Count is read when the event fires, but the photo is added later
                    // on the dispatcher, so several files arriving together can all pass the cap
                    // and be shown; ProcessDeferredImageQueue trims the extra ones later.
                    if (UserPhotos.Count >= _maxNumberImages)
                    {
                        if (Application.Current.Dispatcher != null)
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                _loggerFacade.Info("CreateUserPhotoObj called: " + (item as SessionImage)?.ImagePath);
                                // An item that is not a SessionImage gives a null path, and that
                                // null is passed on as is.
                                CreateDeferredUserPhotoObj((item as SessionImage)?.ImagePath, true);
                            });
                    }
                    else
                    {
                        if (Application.Current.Dispatcher != null)
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                _loggerFacade.Info("CreateUserPhotoObj called: " + (item as SessionImage)?.ImagePath);
                                CreateUserPhotoObj((item as SessionImage)?.ImagePath, true);
                            });
                    }
                }
            }
            else if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    // Each removed file is looked up and removed synchronously on the dispatcher.
                    DeleteUserPhotoModel((item as SessionImage)?.ImagePath);
                }
            }
        }

        /// <summary>
        /// processAutoPrint is true for files that arrive while the app runs and false for those
        /// loaded at startup by LoadSessionImages.
        /// </summary>
        private void CreateUserPhotoObj(string filePath, bool processAutoPrint)
        {
            // Create new UserPhotoModel
            var userPhotoModel = new UserPhotoModel(this, filePath, _userSettingsService.DefaultColorAdjustments,
                processAutoPrint, _loggerFacade);

            // Add to UserPhoto Model
            UserPhotos.Insert(0,
                userPhotoModel);
        }

        /// <summary>
        /// Built like a shown photo, but kept out of UserPhotos, so it is not queued for processing
        /// until ProcessDeferredImageQueue inserts it.
        /// </summary>
        private void CreateDeferredUserPhotoObj(string filePath, bool processAutoPrint)
        {
            // Create new UserPhotoModel
            var userPhotoModel = new UserPhotoModel(this, filePath, _userSettingsService.DefaultColorAdjustments,
                processAutoPrint, _loggerFacade);

            // Add to UserPhoto Model
            DeferredImageQueue.Insert(0,
                userPhotoModel);
        }

        /// <summary>
        /// Matches on the original file path, which is the session image path the photo was created
        /// from. Only UserPhotos is searched, not the deferred list.
        /// </summary>
        private void DeleteUserPhotoModel(string filepath)
        {
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Only the first photo whose original file matches is removed.
                    var userPhoto = UserPhotos.FirstOrDefault(x => x.ImageSettings.OriginalFile.Equals(filepath));
                    if (userPhoto != null)
                    {
                        // Clear Preview Image Buffer
                        userPhoto.ImageSettings.PreviewBitmapSource = null;

                        UserPhotos.Remove(userPhoto);
                    }

                    // A full collection runs on every call, even when no photo matched.
                    GC.Collect();
                });
            }
        }

        public void DeleteUserPhoto(UserPhotoModel userPhoto)
        {
            // Deleting the session file fires ImageFiles_CollectionChanged, which removes the
            // photo from UserPhotos; here only the print queues are cleared.
            _sessionImageService.DeleteImage(userPhoto.ImageSettings.OriginalFile, userPhoto.ObjectId);
            // Both print lists are matched on the ObjectId string, and each call removes at most
            // one match.
            RemovePendingPrintObject(userPhoto.ObjectId.ToString());
            RemoveUserPhotoObjectsPrinting(userPhoto.ObjectId.ToString());
        }

        /// <summary>
        /// Removes the first queued print with this id. If that was the head, Printing moves on to
        /// the next photo on its next tick.
        /// </summary>
        private void RemoveUserPhotoObjectsPrinting(string objectId)
        {
            try
            {
                var deleteUserPhotoModelPrinting = UserPhotoModelsPrinting
                    .Where((m) => m.ObjectId.ToString().Equals(objectId)).FirstOrDefault();

                if (deleteUserPhotoModelPrinting != null)
                    UserPhotoModelsPrinting.Remove(deleteUserPhotoModelPrinting);
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "Failed to remove user photo model printing.");
            }
        }

        /// <summary>
        /// Only the Pending list is touched; Completed and Failed entries for the photo stay as
        /// history.
        /// </summary>
        private void RemovePendingPrintObject(string objectId)
        {
            try
            {
                if (PrintQueueModels.ContainsKey(PrintStatus.Pending))
                {
                    int? index = null;
                    var i = 0;
                    // Scans the whole list, so with duplicate IDs only the last match is removed.
                    foreach (var model in PrintQueueModels[PrintStatus.Pending])
                    {
                        if (model.UserPhotoId.Equals(objectId))
                            index = i;
                        i++;
                    }

                    if (index != null)
                        PrintQueueModels[PrintStatus.Pending].RemoveAt(index.Value);
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "Failed to remove pending print object.");
            }
        }

        /// <summary>
        /// The status timer calls this in the nightly window when ImageDeletion is on. The deferred
        /// list is left as it is, so those photos can afterwards be surfaced below the cap.
        /// </summary>
        public void ClearImageQueue()
        {
            // Session files are deleted while UserPhotos is enumerated; photos are removed through
            // ImageFiles_CollectionChanged, which uses Dispatcher.Invoke.
            foreach (var userPhotoModel in UserPhotos)
            {
                RemoveUserPhotoObjectsPrinting(userPhotoModel.ObjectId.ToString());
                RemovePendingPrintObject(userPhotoModel.ObjectId.ToString());
                _sessionImageService.DeleteImage(userPhotoModel.ImageSettings.OriginalFile,
                    userPhotoModel.ObjectId);
            }
        }

        public void DeleteDownloadedImages()
        {
            _ezAutoDownloadService.DeleteAllImages();
        }

        /// <summary>
        /// Overwrites every shown photo's Qty with PrintCopies, which Printing later multiplies by
        /// the product's Copies.
        /// </summary>
        public void UpdateQty()
        {
            foreach (var userPhotoModel in UserPhotos)
            {
                // Deferred photos keep their own Qty until they are shown and this runs again.
                userPhotoModel.Qty = _settingsService.SettingsModelValue.PrintCopies;
            }
        }

        #endregion

        #region -- Templates --

        public TemplateLayoutModel GetCurrentTemplate()
        {
            // Only template products have a layout, and only when the templates service has one
            // for this Id.
            if (CurrentProductModel != null && CurrentProductModel.ProductTypeValue == ProductType.Custom &&
                _customTemplatesService.TemplateLayoutModels.Keys.Contains(CurrentProductModel.Id))
                return _customTemplatesService.TemplateLayoutModels[CurrentProductModel.Id];
            return null;
        }

        #endregion

        #region -- Photo Printing --


        /// <summary>
        /// Adds one Pending entry per call, so printing the same photo twice gives two entries with
        /// the same UserPhotoId.
        /// </summary>
        private void AddToPrintQueue(UserPhotoModel userPhotoModel)
        {
            try
            {
                if (userPhotoModel != null)
                {
                    // Names look like "3:05PM-7March2024-file.jpg-product" in the current culture.
                    string dateTime = DateTime.Now.ToString("h:mmtt-dMMMMyyyy");

                    var printQueueModel = new PrintQueueModel
                    {
                        PrintStatusValue = PrintStatus.Pending,
                        UserPhotoId = userPhotoModel.ObjectId.ToString()
                    };
                    // The product Id in the name is the one current at queueing, even if the
                    // product changes before the print runs.
                    printQueueModel.Name = dateTime + "-" +
                                           Path.GetFileName(userPhotoModel.ImageSettings.OriginalFile) + "-" +
                                           CurrentProductModel.Id;

                    if (!PrintQueueModels.ContainsKey(PrintStatus.Pending))
                        PrintQueueModels.Add(PrintStatus.Pending, new List<PrintQueueModel>());

                    // Covers a null list stored under the key, which the ContainsKey check alone
                    // would not catch.
                    if (PrintQueueModels[PrintStatus.Pending] == null)
                        PrintQueueModels[PrintStatus.Pending] = new List<PrintQueueModel>();

                    PrintQueueModels[PrintStatus.Pending].Add(printQueueModel);
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "Failed to add to print queue");
            }
        }

        /// <summary>
        /// Moves the first Pending entry with the photo's id into the list for printStatus, so a
        /// photo with several pending entries moves one per call.
        /// </summary>
        private void UpdatePrintQueue(UserPhotoModel userPhotoModel, PrintStatus printStatus)
        {
            try
            {
                // Without a pending list there is nothing to move, and no status is recorded.
                if (!PrintQueueModels.ContainsKey(PrintStatus.Pending))
                    return;

                // The target list is created even when no matching entry is found below.
                if (!PrintQueueModels.ContainsKey(printStatus))
                    PrintQueueModels.Add(printStatus, new List<PrintQueueModel>());

                // Transfer from PrintQueueModels[PrintStatus.Pending]
                PrintQueueModel printQueueModel = PrintQueueModels[PrintStatus.Pending].FirstOrDefault(x =>
                    x.UserPhotoId == userPhotoModel.ObjectId.ToString());

                if (printQueueModel != null)
                {
                    printQueueModel.PrintStatusValue = printStatus;
                    // The newest entry in each finished list goes to the front.
                    PrintQueueModels[printStatus].Insert(0, printQueueModel);
                    // The entry is inserted into the target list before it is removed from
                    // Pending, so for a moment it appears in both.
                    PrintQueueModels[PrintStatus.Pending].Remove(printQueueModel);
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception,
                    "UserService::UpdatePrintQueue(" + userPhotoModel.ImageSettings.OriginalFile + ")");
            }
        }

        #endregion

        #region -- Services --

        /// <summary>
        /// Reads the file version resource of this assembly's file, not the assembly version.
        /// </summary>
        private string GetAppVersion(bool addVersion)
        {
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            if (!addVersion)
                return fileVersion;
            return "v." + fileVersion;
        }

        private string GetSsid()
        {
            // The SSID comes from whichever card type the user selected.
            if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.FlashAir)
                return _flashAirService.Settings.Ssid;
            if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.EZShare)
                return _ezCardService.Settings.Ssid;
            // This fixed English text also becomes the device value on a test print when no card
            // is selected.
            return "No Card Selected";
        }

        /// <summary>
        /// Starts whichever card service the settings select; with no card selected, nothing
        /// starts.
        /// </summary>
        public void StartFlashAirService()
        {
            // E.g. with selection open and AutoDownload on, the call is skipped; with selection
            // open and AutoDownload off, the service starts.
            if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.EZShare)
            {
                // While auto-download selection is open, the EZShare service is left running and
                // is neither started nor stopped.
                if (!IsImageSelectionActive || !_ezCardService.Settings.AutoDownload)
                    _ezCardService.StartService();
            }
            else if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.FlashAir)
            {
                _flashAirService.StartService();
            }
        }

        /// <summary>
        /// Mirrors StartFlashAirService, including the skip while auto-download selection is open.
        /// </summary>
        public void StopFlashAirService()
        {
            if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.EZShare)
            {
                if (!IsImageSelectionActive || !_ezCardService.Settings.AutoDownload)
                    _ezCardService.StopService();
            }
            else if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.FlashAir)
            {
                _flashAirService.StopService();
            }
        }

        public void StartDriveMonitorService()
        {
            _managementService.StartDriveService();
        }

        public void StopDriveMonitorService()
        {
            _managementService.StopDriveService();
        }

        /// <summary>
        /// Gathers every value synchronously and wraps the model in a completed task, so the
        /// caller's thread does the drive, WMI and card queries.
        /// </summary>
        public Task<HardwareInfoModel> GetHardwareInfo()
        {
            HardwareInfoModel hardwareInfoModel = new HardwareInfoModel();

            // Hard Drive Capacity / Hard Drive Free Space
            DriveInfo driveInfo = DriveInfo.GetDrives().FirstOrDefault(x => x.DriveType == DriveType.Fixed);
            if (driveInfo != null)
            {
                // Bytes divided by 1024^3 give GiB to two places, e.g. 512110190592 bytes gives
                // 476.94.
                hardwareInfoModel.HardDriveCapacity = Math.Round(driveInfo.TotalSize / Math.Pow(1024, 3), 2);
                hardwareInfoModel.HardDriveFreeSpace = Math.Round(driveInfo.TotalFreeSpace / Math.Pow(1024, 3), 2);
            }

            // Memory Capacity / Memory Free Memory
            ManagementObjectSearcher win32OsInfo = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
            // FreePhysicalMemory is unboxed as ulong, the type WMI returns for this property.
            foreach (ManagementObject obj in win32OsInfo.Get())
            {
                object memory = obj["FreePhysicalMemory"];
                if (memory != null)
                {
                    // WMI FreePhysicalMemory is in kilobytes, so dividing by 1024^2 gives GiB,
                    // while TotalPhysicalMemory below is in bytes.
                    hardwareInfoModel.MemoryFreeSpace = Math.Round((ulong) memory / Math.Pow(1024, 2), 2);
                    // Stops at the first operating system instance that reports a value.
                    break;
                }
            }

            ManagementObjectSearcher win32ComputerSystemInfo =
                new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            // There is no break here, so the last computer system instance with a value wins.
            foreach (ManagementObject obj in win32ComputerSystemInfo.Get())
            {
                object memory = obj["TotalPhysicalMemory"];
                if (memory != null)
                {
                    // Bytes divided by 1024^3, e.g. 17179869184 bytes gives 16.
                    hardwareInfoModel.MemoryCapacity = Math.Round((ulong) memory / Math.Pow(1024, 3), 2);
                }
            }

            // The card fields are filled only for FlashAir; an EZShare or no-card selection
            // reports the camera as not connected.
            if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.FlashAir)
            {
                // FlashAir Capacity / Free FlashAir Capacity

                hardwareInfoModel.IsCameraConnected = IsCameraConnected;

                // When the camera is not connected, the card capacity fields keep their defaults.
                if (IsCameraConnected)
                {
                    // Blocks until the card reports space, so MemoryCapacity is current when read.
                    Task.Run(() => _flashAirService.GetAvailableSpace()).Wait();

                    var memoryCapacity = ((FlashAirStatus) _flashAirService.Status).MemoryCapacity;
                    if (!string.IsNullOrEmpty(memoryCapacity))
                    {
                        // Expected form "free/total,bytesPerCluster", e.g. "1000/2000,32768" gives
                        // 0.03 free and 0.06 total GiB; a part that fails to parse becomes 0.
                        var values = memoryCapacity.Split('/');

                        if (values.Length == 2)
                        {
                            long.TryParse(values[0], out var freeClusters);

                            values = values[1].Split(',');
                            if (values.Length == 2)
                            {

                                long.TryParse(values[0], out var totalClusters);
                                long.TryParse(values[1], out var bytesPerCluster);

                                hardwareInfoModel.CameraFreeSpace =
                                    Math.Round(freeClusters * bytesPerCluster / Math.Pow(1024, 3), 2);
                                hardwareInfoModel.CameraCapacity =
                                    Math.Round(totalClusters * bytesPerCluster / Math.Pow(1024, 3), 2);
                            }
                        }
                    }
                }
            }
            else
            {
                hardwareInfoModel.IsCameraConnected = false;
            }

            return Task.FromResult(hardwareInfoModel);
        }

        /// <summary>
        /// Publishes false when UserPhotos is empty. Deferred photos are not checked.
        /// </summary>
        private void UpdateImageProcessing()
        {
            var anyLoading = false;

            foreach (var userPhotoModel in UserPhotos)
            {
                // Any photo that cannot be deleted yet counts as still processing.
                if (userPhotoModel.CanDeleteImage() == false)
                {
                    anyLoading = true;
                    break;
                }
            }

            // Published on every status tick, whether the value changed or not.
            _eventAggregator.GetEvent<ImageProcessingEvent>().Publish(anyLoading);
        }

        #endregion

        #region -- Disposable --

        public void Dispose()
        {
            // Disposes the biometrics service resolved through the service locator.
            ServiceLocator.Current.GetInstance<IBiometricsService>().Dispose();
        }

        #endregion

        #region -- Biometrics --

        /// <summary>
        /// The settings' biometrics value is cast to int before it is handed to the biometrics
        /// service.
        /// </summary>
        public void UpdateBiometrics()
        {
            ServiceLocator.Current.GetInstance<IBiometricsService>()
                .SetBiometrics((int) _settingsService.SettingsModelValue.BiometricsValue);
        }

        #endregion

        #region -- Events --

        /// <summary>
        /// The biometrics level is set on the service before photos are reprocessed, and the cap is
        /// recomputed last.
        /// </summary>
        private void OnBrand()
        {
            UpdateBiometrics();
            UpdateUserPhotoImageProcessingSettings();
            _maxNumberImages = _ezCardService.Settings.AutoDownload ? _settingsService.SettingsModelValue.MaxNumberDownloadImages : _userSettingsService.UserSettingsModelValue.MaxNumberImages;
        }

        /// <summary>
        /// The download service always gets the download limit, and _maxNumberImages follows the
        /// AutoDownload flag, as in the constructor.
        /// </summary>
        public void UpdateEzShare()
        {
            _ezAutoDownloadService.SetMaxNumberDownloadImages(_settingsService.SettingsModelValue.MaxNumberDownloadImages);
            _maxNumberImages = _ezCardService.Settings.AutoDownload ? _settingsService.SettingsModelValue.MaxNumberDownloadImages : _userSettingsService.UserSettingsModelValue.MaxNumberImages;
        }

        /// <summary>
        /// Ignored while a selection is open, so a drive inserted then is not offered.
        /// </summary>
        private void OnDriveInserted(UsbDrive value)
        {
            if (IsImageSelectionActive)
                return;

            // Collects every matching file under the chosen folder, subfolders included.
            var fileInfos = new List<FileInfo>();
            // Looks in DCIM first and falls back to the drive root.
            var driveRootDirectory = new DirectoryInfo(value.Name + "\\DCIM");

            // Without a DCIM folder, the whole drive is searched from its root.
            if(!driveRootDirectory.Exists)
                driveRootDirectory = new DirectoryInfo(value.Name + "\\");
            
            GetFilesRecursive(driveRootDirectory, fileInfos);

            if (fileInfos.Any())
            {
                // E.g. 40 matching files with a cap of 16 keep the 16 most recently written,
                // newest first.
                var sortedFiles = fileInfos.OrderByDescending(f => f.LastWriteTime).ToList();

                // Only the newest _maxNumberImages files by write time are offered.
                if (sortedFiles.Count > _maxNumberImages)
                    sortedFiles.RemoveRange(_maxNumberImages, sortedFiles.Count - _maxNumberImages);

                _eventAggregator.GetEvent<ImageSelectionEvent>().Publish(sortedFiles);
            }
        }

        /// <summary>
        /// A folder whose subfolders cannot be listed still contributes its own files, because
        /// GetFiles runs before the subfolders are read.
        /// </summary>
        private void GetFilesRecursive(DirectoryInfo directory, List<FileInfo> fileInfos)
        {
            GetFiles(directory, fileInfos);

            try
            {
                DirectoryInfo[] subDirectories = directory.GetDirectories();
                foreach (DirectoryInfo subDirectory in subDirectories)
                    GetFilesRecursive(subDirectory, fileInfos);
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// A folder whose files cannot be listed adds nothing and is skipped.
        /// </summary>
        private void GetFiles(DirectoryInfo directoryInfo, List<FileInfo> fileInfos)
        {
            try
            {
                FileInfo[] files = directoryInfo.GetFiles();
                foreach (FileInfo fileInfo in files)
                {
                    // The list is matched on the upper-cased extension including the dot, e.g.
                    // ".JPG".
                    if (_userSettingsService.UserSettingsModelValue.FileExt.Contains(fileInfo.Extension.ToUpper()))
                        fileInfos.Add(fileInfo);
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Dispatcher.Invoke publishes on the UI thread and blocks the caller until the publish is
        /// done, so the card status handlers can call this from any thread.
        /// </summary>
        public void DisplayNotification(string text)
        {
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _eventAggregator.GetEvent<DisplayUserNotificationEvent>().Publish(text);
                });
            }
        }

        /// <summary>
        /// The ObjectId string is used both for the lookup and as the key of the navigation
        /// parameter.
        /// </summary>
        private void OnUserPhotoSelected(string obj)
        {
            var navigationParameters = new NavigationParameters();

            // A photo already deleted is not shown.
            var userPhoto = UserPhotos.FirstOrDefault((x) => x.ObjectId.ToString().Equals(obj));
            if (userPhoto == null) return;
            var userPhotoNavParam = new UserPhotoNavParam(userPhoto.ObjectId);
            navigationParameters.Add(obj, userPhotoNavParam);
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.BiometricResultView,
                navigationParameters);
        }

        /// <summary>
        /// With AutoDownload and AutoProcess on, new downloads are copied into the session. With
        /// AutoDownload on and AutoProcess off, the first batch opens image selection. With
        /// AutoDownload off, nothing happens.
        /// </summary>
        private void EzShareImageFiles_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                // Each item is a downloaded file path; a failure on one item is logged and the
                // loop moves on to the next.
                if (_ezCardService.Settings.AutoDownload && _settingsService.SettingsModelValue.AutoProcess)
                {
                    foreach (var item in e.NewItems)
                    {
                        try
                        {
                            // Only images flagged as new are copied; an existing session photo
                            // with the same name is deleted first so the copy shows up as a new
                            // photo.
                            if (_ezAutoDownloadService.GetImage((string) item) is ImageModel newImage && newImage.NewImage)
                            {
                                // Check if file exists and remove it first
                                var filename = _sessionImageService.SessionDir.FullName + "\\" +
                                               Path.GetFileName((string) item);
                                if (File.Exists(filename))
                                {
                                    // Check if it is one of the image files
                                    UserPhotoModel userPhotoModel = UserPhotos.FirstOrDefault(x =>
                                        x.ImageSettings.OriginalFile == filename);
                                    if (userPhotoModel != null)
                                        DeleteUserPhoto(userPhotoModel);
                                }

                                // Overwrites any file of the same name in the session directory.
                                File.Copy((string) item, filename, true);
                            }
                        }
                        catch (Exception exception)
                        {
                            _loggerFacade.Error(exception, $"UserService::EzShareImageFiles_CollectionChanged({item}) exception");
                        }
                    }
                }
                else if (_ezCardService.Settings.AutoDownload && !_settingsService.SettingsModelValue.AutoProcess &&
                         !IsImageSelectionActive)
                {
                    // Set before publishing so later download batches do not open the selection
                    // again while it is open.
                    IsImageSelectionActive = true;
                    List<FileInfo> list = new List<FileInfo>();
                    // An empty list is published, so the selection view gets no files from this
                    // path.
                    _eventAggregator.GetEvent<ImageSelectionEvent>().Publish(list);
                }
            }
        }

        /// <summary>
        /// The navigation goes through Dispatcher.Invoke, so it runs on the UI thread whatever
        /// thread published the event.
        /// </summary>
        private void OnImageSelection(List<FileInfo> files)
        {
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var navigationParameters = new NavigationParameters
                    {
                        {"ImageSelection", files}
                    };
                    _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(),
                        UserModule.ImageSelectionView, navigationParameters);
                });
            }
        }

        /// <summary>
        /// A product whose Id is not in ProductModels is ignored. Otherwise the passed instance,
        /// not the dictionary's, becomes current.
        /// </summary>
        private void OnCurrentProductChanged(ProductModel productModel)
        {
            void UpdateProduct() 
            {
                // Products already load
                if (_productService.ProductModels.ContainsKey(productModel.Id))
                {
                    // The setter raises CurrentProductModel on the thread-pool thread this runs
                    // on.
                    CurrentProductModel = productModel;

                    // Products under 1000 pixels in either dimension print the whole image; when
                    // that setting changes, the preprocessed file is cleared so it is rebuilt.
                    var printImage = CurrentProductModel.OutputLayoutValue.Width < 1000 ||
                                     CurrentProductModel.OutputLayoutValue.Height < 1000;
                    // The photos are read on the UI thread, where the list changes.
                    foreach (var photo in Application.Current.Dispatcher.Invoke(() => UserPhotos.ToList()))
                    {
                        // Each photo is updated in its own dispatcher call.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // IsLoading is set before the biometrics size and preprocessed file
                            // change.
                            photo.IsLoading = true;

                            // Turn Off AutoPrint
                            photo.TurnOffAutoPrint();

                            // Adjustment Biometrics Size and Remove PreProcessedFile
                            photo.ImageSettings.Width = CurrentProductModel.BiometricsLayoutValue.Width;
                            photo.ImageSettings.Height = CurrentProductModel.BiometricsLayoutValue.Height;
                            // E.g. for a product 800 pixels wide, printImage is true, and a photo
                            // whose PrintImage is false loses its preprocessed file.
                            if (photo.PrintImage != printImage)
                                photo.ImageSettings.PreProcessedFile = null;

                            // Process Photo Async
                            _ = ProcessUserPhotoAsync(photo, true);
                        });
                    }
                }
            }

            // The work runs on a thread-pool task, so the event publisher returns before any photo
            // is updated.
            Task.Run(() => UpdateProduct());
        }

        private void CameraStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateFlashAirStatus(e.PropertyName);
        }

        /// <summary>
        /// The sender is ignored: an event from the card type that is not selected still reads the
        /// selected card's status.
        /// </summary>
        private void UpdateFlashAirStatus(string propertyName)
        {
            IWifiCardService cardService = null;
            if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.FlashAir)
            {
                cardService = _flashAirService;
            }
            else if (_userSettingsService.SDCardModelValue.SDCard == SDCardType.EZShare)
            {
                cardService = _ezCardService;
            }

            if (cardService == null)
                return;

            // Property names are compared as literal strings; other names from the status object
            // are ignored.
            if (propertyName == "IsConnected")
            {
                // Notifies only on a change of state, so repeated events with the same value stay
                // silent.
                if (!IsCameraConnected && cardService.Status.IsConnected)
                {
                    _loggerFacade.Info($"Camera connected: {cardService.Status.IsConnected}");
                    IsCameraConnected = cardService.Status.IsConnected;
                    DisplayNotification(
                        _appLanguagesService.ViewTextConverter.GetString("Notifications", "CameraConnected",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo));
                    _eventAggregator.GetEvent<PlaySoundNotificationEvent>()
                        .Publish(NotificationSound.CameraConnected);
                } else if (IsCameraConnected && !cardService.Status.IsConnected)
                {
                    IsCameraConnected = false;
                    DisplayNotification(
                        _appLanguagesService.ViewTextConverter.GetString("Notifications", "CameraDisconnected",
                            _appLanguagesService.CurrentAppSupportedLang.CultureInfo));
                    _eventAggregator.GetEvent<PlaySoundNotificationEvent>()
                        .Publish(NotificationSound.CameraDisconnected);
                }
            } else if (propertyName == "IsDownloading")
            {
                // Shows DownloadImages while downloading and DownloadComplete after; only the
                // start of a download plays a sound.
                var text = cardService.Status.IsDownloading
                    ? _appLanguagesService.ViewTextConverter.GetString("Notifications", "DownloadImages",
                        _appLanguagesService.CurrentAppSupportedLang.CultureInfo)
                    : _appLanguagesService.ViewTextConverter.GetString("Notifications", "DownloadComplete",
                        _appLanguagesService.CurrentAppSupportedLang.CultureInfo);

                if (cardService.Status.IsDownloading)
                {
                    _eventAggregator.GetEvent<PlaySoundNotificationEvent>()
                        .Publish(NotificationSound.ImageDownloading);
                }

                DisplayNotification(text);
            }
        }

        /// <summary>
        /// The same adjustments instance is assigned to every shown photo, and each is reprocessed
        /// on its own task without redoing biometrics.
        /// </summary>
        private void OnDefaultColorAdjustmentsChanged(IColorAdjustments colorAdjustmentModel)
        {
            foreach (var model in UserPhotos)
            {
                // Deferred photos keep the adjustments they were built with.
                model.ImageSettings.ColorAdjustmentsModel = colorAdjustmentModel;
                // Process Photo Async
                Task.Run(() => ProcessUserPhotoAsync(model, false));
            }
        }

        private void OnLanguageChanged()
        {
            // Only the biometrics text of shown photos is refreshed.
            foreach (var photo in UserPhotos) {
                photo.UpdateBiometricsDescription();
            }
        }

        #endregion

        #region -- Print --

        /// <summary>
        /// The same photo can be added more than once, and each call queues one more print and one
        /// more Pending entry.
        /// </summary>
        public void Print(UserPhotoModel userPhotoModel)
        {
            // The printing list feeds the timer loop; the queue entry is for status display.
            UserPhotoModelsPrinting.Add(userPhotoModel);

            // The queue entry's name uses the current product Id and the time of this call.
            AddToPrintQueue(userPhotoModel);
        }

        /// <summary>
        /// There are two paths. PrintImage photos are scaled from their final file to the output
        /// size. Other photos are composed by CreateFinalImageBitmap with the filename, crop marks,
        /// barcode, product name, size, date and brand logo.
        /// </summary>
        public Bitmap GetFinalPrintImage(UserPhotoModel userPhotoModel)
        {
            if (userPhotoModel.PrintImage)
            {
                // Exception case for Generic.Print_4x6 to check the media type and size.
                var printwidth = CurrentProductModel.OutputLayoutValue.Width;
                var printheight = CurrentProductModel.OutputLayoutValue.Height;

                // The media type is read on every call, including for products other than 4x6.
                var media = _printerService.GetMediaType();

                // On media 58 or 59 a 4x6 product prints at the 4.5x6 size, scaled from its own
                // layout size.
                if (CurrentProductModel.Id == "Generic.Print_4x6")
                {
                    // E.g. a 4x6 product on one of these media prints at the 4.5x6 product's
                    // output size.
                    if (media == PaperTypes.CSP_4P5x6 ||
                        media == PaperTypes.CSP_4P5x8)
                    {
                        // The indexer throws when "Generic.Print_4.5x6" is not loaded, so the null
                        // check only covers a stored null.
                        var product = _productService.ProductModels["Generic.Print_4.5x6"];
                        if (product != null)
                        {
                            printwidth = product.OutputLayoutValue.Width;
                            printheight = product.OutputLayoutValue.Height;
                        }
                    }
                }

                // The source size is the current product's own layout in every case; only the
                // target size changes in the 4x6 case.
                return _imageProcessing.GetPrintBitmap(
                    userPhotoModel.ImageSettings.FinalFile,
                    CurrentProductModel.OutputLayoutValue.Width,
                    CurrentProductModel.OutputLayoutValue.Height,
                    printwidth,
                    printheight);
            }
          
            // Settings are read fresh at print time, so a change made after queueing applies to
            // the next print.
            IPrintSettings printSettings = new PrintSettingsModel
            {
                PrintFilename = _settingsService.SettingsModelValue.FilenameOnPrint,
                CropMarks = _settingsService.SettingsModelValue.CropMarks,
                BarcodeType = _settingsService.SettingsModelValue.BarcodeTypeValue.ToString(),
                Barcode = _settingsService.SettingsModelValue.Barcode
            };

            IOutputLayout outputLayout = GetOutputLayout();

            printSettings.ProductId = CurrentProductModel.Id;

            // Custom products use their Id as the printed name; others are looked up in the
            // product text resources.
            if (CurrentProductModel.ProductTypeValue == ProductType.Custom)
                printSettings.ProductName = CurrentProductModel.Id;
            else
                printSettings.ProductName = _appLanguagesService.ProductTextConverter.GetString("Products",
                    CurrentProductModel.Id,
                    _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            printSettings.PrintSize = _appLanguagesService.ViewTextConverter.GetString("Print", "PrintSize",
                _appLanguagesService.CurrentAppSupportedLang.CultureInfo) + " " + outputLayout.PrintSize;
            printSettings.DateTimeValue = DateTime.Now.ToString("dddd, MMMM d, yyyy",
                _appLanguagesService.CurrentAppSupportedLang.CultureInfo.DateTimeFormat);

            // The first brand marked as default supplies the logo; with none, the bundled logo
            // path is used.
            BrandModel brandModel =
                _userSettingsService.BrandModels.FirstOrDefault(x => x.IsDefault);
            var brandLogo = brandModel != null ? brandModel.Logo : "./Res/Images/IXVONO.png";

            // Edited photos never show processing results.
            var displayProcessingResults = !userPhotoModel.IsEdited && _settingsService.SettingsModelValue.DisplayProcessingResults;

            return _imageProcessing.CreateFinalImageBitmap(userPhotoModel.ImageSettings, outputLayout,
                printSettings,
                displayProcessingResults,
                brandLogo);
        }

        private void CreateCertificationImage(UserPhotoModel userPhotoModel)
        {
            // Any of the three conditions clears the certification bitmap, so a stale receipt is
            // not kept on the photo.
            if (!_settingsService.SettingsModelValue.ReceiptPage || !_settingsService.SettingsModelValue.DisplayProcessingResults || userPhotoModel.IsEdited)
            {
                userPhotoModel.ImageSettings.CertificationBitmapSource = null;
                return;
            }

            IPrintSettings printSettings = new PrintSettingsModel
            {
                PrintFilename = _settingsService.SettingsModelValue.FilenameOnPrint,
                CropMarks = _settingsService.SettingsModelValue.CropMarks,
                BarcodeType = _settingsService.SettingsModelValue.BarcodeTypeValue.ToString(),
                Barcode = _settingsService.SettingsModelValue.Barcode
            };

            IOutputLayout outputLayout = GetOutputLayout();

            // The localized Entity label and a space come first, and the product name is appended
            // below.
            printSettings.ProductName =
                _appLanguagesService.ViewTextConverter.GetString("Certification", "Entity",
                    _appLanguagesService.CurrentAppSupportedLang.CultureInfo) + " ";

            if (CurrentProductModel.ProductTypeValue == ProductType.Custom)
                printSettings.ProductName += CurrentProductModel.Id;
            else
                printSettings.ProductName += _appLanguagesService.ProductTextConverter.GetString("Products",
                    CurrentProductModel.Id, _appLanguagesService.CurrentAppSupportedLang.CultureInfo);

            printSettings.PrintSize = _appLanguagesService.ViewTextConverter.GetString("Certification", "Size",
                _appLanguagesService.CurrentAppSupportedLang.CultureInfo) + " " + outputLayout.PrintSize;

            printSettings.DateTimeValue =
                _appLanguagesService.ViewTextConverter.GetString("Certification", "Date",
                    _appLanguagesService.CurrentAppSupportedLang.CultureInfo) + " " +
                DateTime.Now.ToString("dddd, MMMM d, yyyy",
                    _appLanguagesService.CurrentAppSupportedLang.CultureInfo.DateTimeFormat);

            // BiometricsStatus 0 picks the success texts, 1 the warning texts, and any other value
            // the failed texts.
            if (userPhotoModel.BiometricsStatus == 0)
            {
                printSettings.CertificationTitle = _appLanguagesService.ViewTextConverter.GetString("Certification",
                    "SuccessTitle", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                printSettings.CertificationText = _appLanguagesService.ViewTextConverter.GetString("Certification",
                    "SuccessText", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            }
            else if (userPhotoModel.BiometricsStatus == 1)
            {
                printSettings.CertificationTitle = _appLanguagesService.ViewTextConverter.GetString("Certification",
                    "WarningTitle", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                printSettings.CertificationText = _appLanguagesService.ViewTextConverter.GetString("Certification",
                    "WarningText", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            }
            else
            {
                printSettings.CertificationTitle = _appLanguagesService.ViewTextConverter.GetString("Certification",
                    "FailedTitle", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                printSettings.CertificationText = _appLanguagesService.ViewTextConverter.GetString("Certification",
                    "FailedText", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
            }

            // Each group is keyed by its localized status label, so two labels with the same text
            // would make Add throw.
            printSettings.BiometricResults = new Dictionary<string, List<string>>();
            // Status values 0, 1 and 2 each get a group, labelled BiometricsStatus0 to 2.
            for (var i = 0; i < 3; i++)
            {
                var stringList = new List<string>();
                // The lambda captures i, but ToList runs it within the same iteration, so each
                // group gets its own status.
                var list = userPhotoModel.ImageSettings.BiometricResults.Where(x => x.Status == i).ToList();
                foreach (var biometricResults in list)
                {
                    stringList.Add(_appLanguagesService.ViewTextConverter.GetString("Certification",
                        biometricResults.Id, _appLanguagesService.CurrentAppSupportedLang.CultureInfo));
                }

                // A status with no results still gets a group with an empty list.
                printSettings.BiometricResults.Add(
                    _appLanguagesService.ViewTextConverter.GetString("Biometrics", $"Status{i}",
                        _appLanguagesService.CurrentAppSupportedLang.CultureInfo), stringList);
            }

            userPhotoModel.ImageSettings.CertificationBitmapSource = _imageProcessing.CreateCertificationImage(
                userPhotoModel.ImageSettings,
                outputLayout, printSettings, userPhotoModel.BiometricsStatus);
        }

        /// <summary>
        /// Builds a new layout object from the product's values, so the height change below does
        /// not touch CurrentProductModel.
        /// </summary>
        private IOutputLayout GetOutputLayout()
        {
            IOutputLayout outputLayout = new OutputLayoutModel
            {
                Dpi = CurrentProductModel.OutputLayoutValue.Dpi,
                Width = CurrentProductModel.OutputLayoutValue.Width,
                Height = CurrentProductModel.OutputLayoutValue.Height,
                PrintSize = CurrentProductModel.OutputLayoutValue.PrintSize,
                NumberOfImages = CurrentProductModel.OutputLayoutValue.NumberOfImages
            };

            // The media type is read on every call, so the layout follows the paper currently
            // loaded.
            var mediaType = _printerService.GetMediaType();
            if (mediaType == PaperTypes.CSP_4P5x6 ||
                mediaType == PaperTypes.CSP_4P5x8)
            {
                // On media 58 or 59 the height becomes 4.5 inches at the product DPI, e.g. 300 dpi
                // gives 1350 pixels.
                outputLayout.Height = (int)(4.5 * outputLayout.Dpi);
            }

            return outputLayout;
        }

        #endregion

        #region -- Print Queue --

        /// <summary>
        /// Compares ObjectId strings and returns null when no shown photo matches; deferred photos
        /// are not searched.
        /// </summary>
        public UserPhotoModel GetUserPhotoModelByObjectId(Guid objectId)
        {
            return UserPhotos.Where((p) => p.ObjectId.ToString().Equals(objectId.ToString())).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// Returns the root of the first removable drive, or null when there is none.
        /// </summary>
        public string UsbDetected()
        {
            return DriveInfo.GetDrives()
                .FirstOrDefault(x => x.DriveType == DriveType.Removable)?.RootDirectory.FullName;
        }

        /// <summary>
        /// Copies the original file and, if a final file exists, saves the crop as PNG and JPEG. It
        /// returns true even when neither file exists, and false only after an exception is logged.
        /// </summary>
        public bool CopyToUsb(string drive, UserPhotoModel userPhotoModel)
        {
            try
            {
                if (!string.IsNullOrEmpty(userPhotoModel.ImageSettings.OriginalFile) &&
                    File.Exists(userPhotoModel.ImageSettings.OriginalFile))
                {
                    var filePath = Path.Combine(drive,
                        Path.GetFileName(userPhotoModel.ImageSettings.OriginalFile));
                    File.Copy(userPhotoModel.ImageSettings.OriginalFile, filePath, true);

                    // For this product, ProcessOriginalPhoto also runs against the drive and is
                    // waited on synchronously.
                    if (CurrentProductModel.Id == "Passport.UnitedStates")
                    {
                        userPhotoModel.ProcessOriginalPhoto(drive).Wait();
                    }
                }

                // Built by string joining, so drive needs a trailing separator, as the root paths
                // from UsbDetected have.
                var filePath2 = drive + Path.GetFileNameWithoutExtension(userPhotoModel.ImageSettings.OriginalFile) + "_cropped.png";
                // The cropped output is skipped when the final file is missing, but the photo is
                // still marked as copied.
                if (!string.IsNullOrEmpty(userPhotoModel.ImageSettings.FinalFile) &&
                    File.Exists(userPhotoModel.ImageSettings.FinalFile))
                {
                    using (Bitmap printBitmap = new Bitmap(userPhotoModel.ImageSettings.FinalFile))
                    {
                        printBitmap.Save(filePath2, ImageFormat.Png);

                        // The cropped result is saved both as PNG and as JPEG.
                        filePath2 = Path.ChangeExtension(filePath2, ".jpg");
                        _imageProcessing.SaveImage(printBitmap, ImageFormat.Jpeg, filePath2);
                    }
                }

                // Set on every path that reaches here without an exception.
                userPhotoModel.IsCopiedToUsb = true;
                return true;
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "UserService::CopyToUsb() exception");
            }

            // Reached only through the catch, after the error is logged.
            return false;
        }
    }
}
