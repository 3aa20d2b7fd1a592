/*
 * Shows the final print image of one user photo and lets the user print it, copy it to a USB
 * drive, or both, with a quantity kept between 1 and 5. Navigation loads the photo model by object
 * id and converts its final print image to a bitmap for the view. If a drive is already present,
 * copying starts at once on a background task. Otherwise a prompt asks for a drive, and a
 * background loop polls for up to a minute, stopping early on Cancel; it then copies if a drive
 * appeared and, for print-and-copy, prints on the UI thread. Print and Back close the dialog, and
 * printing also returns home.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.ImageProcessing;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class PrintPreviewViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserService _userService;
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly IImageProcessing _imageProcessingService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Cancelled by the Cancel answer on the insert-USB popup. It is read by the background
        /// polling loop in DoCopy; each wait has its own, so a new wait never revives an earlier one.
        /// </summary>
        private CancellationTokenSource _cancel = new CancellationTokenSource();
        private UserPhotoModel _currentUserPhotoModel;
        public UserPhotoModel CurrentUserPhotoModel
        {
            get => _currentUserPhotoModel;
            set
            {
                if (Equals(_currentUserPhotoModel, value)) return;
                _currentUserPhotoModel = value;
                RaisePropertyChanged();
            }
        }

        private BitmapSource _printBitmapSource;
        public BitmapSource PrintBitmapSource
        {
            get => _printBitmapSource;
            set
            {
                if (Equals(_printBitmapSource, value)) return;
                _printBitmapSource = value;
                RaisePropertyChanged();
            }
        }
        public DelegateCommand CopyCommand { get; }
        public DelegateCommand PrintCommand { get; }
        public DelegateCommand PrintAndCopyCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand<object> QtyCommand { get; }


        public PrintPreviewViewModel(IRegionManager regionManager, IUserService userService, IAppLanguagesService appLanguagesService, IImageProcessing imageProcessingService, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _userService = userService;
            _appLanguagesService = appLanguagesService;
            _imageProcessingService = imageProcessingService;
            _eventAggregator = eventAggregator;
            CopyCommand = new DelegateCommand(OnCopy);
            PrintCommand = new DelegateCommand(OnPrint);
            PrintAndCopyCommand = new DelegateCommand(OnPrintAndCopy);
            BackCommand = new DelegateCommand(OnBack);
            QtyCommand = new DelegateCommand<object>(OnQty);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext.Parameters.First();
            if (parameters.Value is UserPhotoNavParam param)
            {
                // The object id in the navigation parameter selects the photo; the bitmap is
                // rebuilt on each navigation because the same instance is reused.
                CurrentUserPhotoModel = _userService.GetUserPhotoModelByObjectId(param.ObjectId);
                PrintBitmapSource = _imageProcessingService.ConvertToBitmapSource(_userService.GetFinalPrintImage(CurrentUserPhotoModel));
                RaisePropertyChanged(nameof(CurrentUserPhotoModel));
                RaisePropertyChanged(nameof(PrintBitmapSource));
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnCopy()
        {
            DoCopy(false);
        }

        private void OnPrintAndCopy()
        {
            // DoCopy returns true only when a drive was already present. In the waiting case its
            // background task prints by itself, so printing here as well would print twice.
            if (DoCopy(true))
            {
                OnPrint();
            }
        }

        private void OnPrint()
        {
            _userService.Print(CurrentUserPhotoModel);
            // Close(true) deactivates the preview and then navigates the home region to the home
            // view.
            Close(true);
        }

        private void OnBack()
        {
            Close(false);
        }

        private void OnQty(object value)
        {
            // The command parameter is parsed as an integer step. From a Qty of 5, a step of 1
            // gives 6, which is clamped back to 5; from 1, a step of -1 gives 0, which becomes 1.
            int result = int.Parse(value.ToString());
            CurrentUserPhotoModel.Qty += result;
            if (CurrentUserPhotoModel.Qty < 1)
            {
                CurrentUserPhotoModel.Qty = 1;
            }
            else if (CurrentUserPhotoModel.Qty > 5)
            {
                CurrentUserPhotoModel.Qty = 5;
            }
        }

        private void OnConfirmation(bool response)
        {
            if (!response)
            {
                // Only a negative answer matters. DoCopy gives each wait a new _cancel.
                _cancel.Cancel();
            }
        }

        private void Close(bool home)
        {
            // The preview is removed from the dialog region first; when home is true, the home
            // region is then navigated to the home view.
            ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion, UserModule.PrintPreviewView);
            if (home)
            {
                _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
            }
        }

        private bool DoCopy(bool print)
        {
            // A null or empty result is treated as no drive found.
            var drive = _userService.UsbDetected();
            if (!string.IsNullOrEmpty(drive))
            {
                // The copy runs off the UI thread and is not awaited, so true means the copy has
                // started, not that it succeeded.
                Task.Run(() => CopyToUsb(drive));
                return true;
            }

            // A sound cue plays before the insert-USB prompt appears.
            _eventAggregator.GetEvent<UserNotification.PubSubEvents.PlaySoundNotificationEvent>().Publish(UserNotification.PubSubEvents.NotificationSound.USBInsert);
            // A new source is made before the prompt appears, so a Cancel from an earlier prompt
            // cannot end this wait.
            var cancel = _cancel = new CancellationTokenSource();
            NavigationParameters parameters = new();
            ConfirmationMessageNavParam confirmationMessageNavParam = new()
            {
                ResponseCallback = OnConfirmation,
                Key = "Copy",
                SecondaryButton = "Cancel"
            };
            parameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);
            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, parameters);

            Task.Run(() =>
            {
                // The deadline is one minute from now; at 100 ms per pass that is about 600 polls.
                var dt = DateTime.Now.AddMinutes(1);
                // The loop ends on whichever comes first: a drive is found, Cancel is pressed, or
                // the deadline passes.
                while (string.IsNullOrEmpty(drive) && !cancel.IsCancellationRequested && (DateTime.Compare(DateTime.Now, dt) < 0))
                {
                    drive = _userService.UsbDetected();
                    Thread.Sleep(100);
                }

                if (!string.IsNullOrEmpty(drive))
                {
                    // The insert-USB prompt is closed before CopyToUsb opens the copying message
                    // in the same popup region.
                    CopyingMessage(false);
                    CopyToUsb(drive);
                }
                if (Application.Current.Dispatcher != null)
                {
                    // This is skipped after Cancel; after a timeout, this call is what closes the
                    // insert-USB prompt.
                    if (!cancel.IsCancellationRequested) CopyingMessage(false);
                    // Printing follows however the wait ended.
                    if (print)
                    {
                        // OnPrint drives region navigation, so it is marshalled to the UI thread.
                        Application.Current.Dispatcher.Invoke(OnPrint);
                    }
                }
            });
            // False tells OnPrintAndCopy not to print, because on this path the task prints.
            return false;
        }

        private void CopyToUsb(string drive)
        {
            // This runs on a background thread; CopyingMessage marshals each popup change to the
            // UI thread.
            CopyingMessage(true);
            bool result = _userService.CopyToUsb(drive, CurrentUserPhotoModel);
            CopyingMessage(false);
            // The notification text comes from the Notifications section, under CopySuccess or
            // CopyFailed, in the current app language.
            _userService.DisplayNotification(_appLanguagesService.ViewTextConverter.GetString("Notifications", result ? "CopySuccess" : "CopyFailed", _appLanguagesService.CurrentAppSupportedLang.CultureInfo));
            if (result)
            {
                _eventAggregator.GetEvent<UserNotification.PubSubEvents.PlaySoundNotificationEvent>().Publish(UserNotification.PubSubEvents.NotificationSound.USBTransferComplete);
            }
        }

        /// <summary>
        /// Show navigates the popup region to the confirmation view with only the CopyingMessage
        /// key set, and no button labels or callback; hide deactivates that view. Invoke waits, so
        /// the popup change is finished before the copy goes on.
        /// </summary>
        private void CopyingMessage(bool show)
        {
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (show)
                    {
                        NavigationParameters parameters = new();
                        ConfirmationMessageNavParam confirmationMessageNavParam = new()
                        {
                            Key = "CopyingMessage"
                        };
                        parameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);
                        _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, parameters);
                    }
                    else
                    {
                        ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.ConfirmationMessageView);
                    }
                });
            }
        }
    }
}
