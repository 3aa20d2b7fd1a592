/*
 * Backs the screen that shows one processed photo and offers edit, print, copy to USB, delete and
 * back. On navigation the photo is loaded by the object id passed in, and the layout and command
 * states are refreshed; leaving the screen clears the photo. Delete and copy both open the shared
 * confirmation popup with OnConfirmation as callback, and _command records which prompt is open so
 * the answer goes to the right branch. Copy runs on a background task: it copies at once when a
 * drive is present, and otherwise polls for one while the prompt is shown. Photo events from
 * elsewhere re-evaluate the edit, print and copy commands.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Linq;
using JALNENIX.Modules.User.Services;
using JALNENIX.Modules.UserNotification.PubSubEvents;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Modules.User.Models;
using JALNENIX.Infrastructure.PubSubEvents;

namespace JALNENIX.Modules.User.ViewModels
{

    public class BiometricResultViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserService _userService;
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Cancelled when the user answers Cancel to the copy prompt; the background USB wait loop
        /// polls it to stop early. Each wait has its own, so a new wait never revives an earlier one.
        /// </summary>
        private CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// 1 while the delete prompt is open, 2 while the copy prompt is open; OnConfirmation reads
        /// it, as it has no other way to tell the two answers apart.
        /// </summary>
        private int _command;
        private UserPhotoModel _currentUserPhotoModel;
        private int _row;
        private int _column;



        /// <summary>
        /// Setting it also raises change for the derived DisplayProcessingResults and CanPrint, but
        /// not CanExecuteChanged on the commands; callers raise that themselves.
        /// </summary>
        public UserPhotoModel CurrentUserPhotoModel
        {
            get { return _currentUserPhotoModel; }
            set
            {
                if (Equals(_currentUserPhotoModel, value)) return;
                _currentUserPhotoModel = value;
                RaisePropertyChanged(nameof(DisplayProcessingResults));
                RaisePropertyChanged(nameof(CanPrint));
                RaisePropertyChanged(nameof(CurrentUserPhotoModel));
            }
        }

        /// <summary>
        /// True only when the setting is on, a photo is loaded and that photo is not marked
        /// PrintImage; OnNavigatedTo uses it to choose Row and Column.
        /// </summary>
        public bool DisplayProcessingResults
        {
            get
            {
                return _userService.SettingsModelValue.DisplayProcessingResults && CurrentUserPhotoModel != null && !CurrentUserPhotoModel.PrintImage;
            }
        }

        public int Row
        {
            get { return _row; }
            set
            {
                if (_row == value)
                    return;
                _row = value;
                RaisePropertyChanged(nameof(Row));
            }
        }

        public int Column
        {
            get { return _column; }
            set
            {
                if (_column == value)
                    return;
                _column = value;
                RaisePropertyChanged(nameof(Column));
            }
        }

        public DelegateCommand EditCommand { get; }
        public DelegateCommand CopyCommand { get; }
        public DelegateCommand DeleteCommand { get; }
        public DelegateCommand PrintCommand { get; }
        public DelegateCommand BackCommand { get; }


        public BiometricResultViewModel(IRegionManager regionManager, IUserService userService, IAppLanguagesService appLanguagesService, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _userService = userService;
            _appLanguagesService = appLanguagesService;
            _eventAggregator = eventAggregator;
            // These subscriptions keep the photo commands in step when another part of the program
            // reports a change in a photo's edit or loading state.
            eventAggregator.GetEvent<UserPhotoEditableEvent>().Subscribe(OnUserPhotoEditable);
            eventAggregator.GetEvent<UserPhotoLoadingEvent>().Subscribe(OnUserPhotoLoading);
            EditCommand = new DelegateCommand(OnEdit, CanEdit);
            // Copy and print share the CanPrint test, so both stay disabled while the photo is
            // absent or still loading.
            CopyCommand = new DelegateCommand(OnCopy, () => CanPrint);
            DeleteCommand = new DelegateCommand(OnDelete);
            PrintCommand = new DelegateCommand(OnPrint, () => CanPrint);
            BackCommand = new DelegateCommand(OnBack);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the first navigation parameter is read, whatever its key; First throws on an
            // empty set, and a value of another type leaves CurrentUserPhotoModel unchanged.
            var parameter = navigationContext.Parameters.First();
            var model = parameter.Value as UserPhotoNavParam;
            if (model != null)
            {
                CurrentUserPhotoModel = _userService.GetUserPhotoModelByObjectId(model.ObjectId);
                EditCommand.RaiseCanExecuteChanged();
                PrintCommand.RaiseCanExecuteChanged();
                CopyCommand.RaiseCanExecuteChanged();
                RaisePropertyChanged(nameof(CanPrint));
                RaisePropertyChanged(nameof(CurrentUserPhotoModel));
            }

            // The two layouts swap values: with processing results shown, Row is 2 and Column 0;
            // otherwise Row is 0 and Column 2.
            if (DisplayProcessingResults)
            {
                Row = 2;
                Column = 0;
            }
            else
            {
                Row = 0;
                Column = 2;
            }

            // These are raised again even when nothing changed, because the setters stay silent on
            // equal values.
            RaisePropertyChanged(nameof(DisplayProcessingResults));
            RaisePropertyChanged(nameof(Row));
            RaisePropertyChanged(nameof(Column));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Clearing the photo makes CanEdit false, and the raise lets the Edit button show
            // that.
            CurrentUserPhotoModel = null;
            EditCommand.RaiseCanExecuteChanged();
        }

        private void OnEdit()
        {
            var parameters = new NavigationParameters();
            // The object id travels under the type name as key, so the receiving view can find it
            // among the parameters.
            parameters.Add(typeof(UserPhotoNavParam).ToString(), new UserPhotoNavParam(CurrentUserPhotoModel.ObjectId));
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.EditPhotoView, parameters);
        }

        private bool CanEdit()
        {
            if (CurrentUserPhotoModel == null) return false;
            // Editing needs a preprocessed file; a photo without one can still be printed or
            // copied.
            return !string.IsNullOrEmpty(CurrentUserPhotoModel.ImageSettings.PreProcessedFile);
        }

        private void OnCopy()
        {
            // The photo is taken now, as navigation clears CurrentUserPhotoModel while the wait
            // below may still run.
            var photo = CurrentUserPhotoModel;
            // When a drive is already present, the copy starts on a background task and no prompt
            // is shown.
            var drive = _userService.UsbDetected();
            if (!string.IsNullOrEmpty(drive))
            {
                Task.Run(() => CopyToUsb(drive, photo));
                return;
            }

            // With no drive found, a sound asks for one to be inserted, and then the prompt opens.
            _eventAggregator
               .GetEvent<PlaySoundNotificationEvent>()
               .Publish(NotificationSound.USBInsert);


            // _command is set before the popup opens so its answer reaches the copy branch.
            // _cancel is made anew because an earlier copy may have cancelled it.
            _command = 2;
            // OnConfirmation cancels whatever _cancel holds, while the loop below reads this
            // local, so a Cancel reaches this wait only until another copy replaces the field.
            var cancel = _cancel = new CancellationTokenSource();
            var parameters = new NavigationParameters();
            var confirmationMessageParam = new ConfirmationMessageNavParam
            {
                ResponseCallback = OnConfirmation,
                Key = "Copy",
                SecondaryButton = "Cancel"
            };
            parameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageParam);
            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, parameters);

            // Polls the drive every 100 ms for up to one minute, about 600 checks, and stops early
            // once a drive appears or Cancel is pressed. Example: a stick inserted after 3 s ends
            // the loop at roughly the 30th check.
            Task.Run(() =>
            {
                var timeout = DateTime.Now.AddMinutes(1);
                while (string.IsNullOrEmpty(drive) && !cancel.IsCancellationRequested && DateTime.Compare(DateTime.Now, timeout) < 0)
                {
                    drive = _userService.UsbDetected();
                    Task.Delay(100).Wait();
                }

                // Closing the prompt first frees the popup region for the copying message that
                // CopyToUsb opens.
                if (!string.IsNullOrEmpty(drive))
                {
                    // close pop up
                    CopyingMessage(false);
                    CopyToUsb(drive, photo);
                }

                // After a timeout or a finished copy, the prompt is closed here; after Cancel, the
                // popup has already closed itself.
                if (!cancel.IsCancellationRequested)
                {
                    // close pop up
                    CopyingMessage(false);
                }
            });
        }

        private void OnDelete()
        {
            // Marks the delete prompt, so a Yes answer reaches the delete branch.
            _command = 1;
            var parameters = new NavigationParameters();
            var confirmationMessageParam = new ConfirmationMessageNavParam
            {
                ResponseCallback = OnConfirmation,
                Key = "Delete",
                PrimaryButton = "Yes",
                SecondaryButton = "No"
            };
            parameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageParam);
            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, parameters);
        }

        private void OnPrint()
        {
            var parameters = new NavigationParameters();
            parameters.Add(typeof(UserPhotoNavParam).ToString(), new UserPhotoNavParam(CurrentUserPhotoModel.ObjectId));
            // Print preview opens in the dialog region, not in the home region that edit and back
            // use.
            _regionManager.RequestNavigate(RegionTokens.DialogRegion.ToString(), UserModule.PrintPreviewView, parameters);
        }

        public bool CanPrint
        {
            get
            {
                if (CurrentUserPhotoModel == null) { return false; }
                return !CurrentUserPhotoModel.IsLoading;
            }
        }

        private void OnBack()
        {
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }

        /// <summary>
        /// The shared callback of both prompts; _command picks the branch. Yes after delete removes
        /// the photo, notifies, goes home and clears the photo; No after copy cancels the USB wait.
        /// Other pairs do nothing here, so Yes on the copy prompt lets the wait go on.
        /// </summary>
        private void OnConfirmation(bool response)
        {
            if (response && _command == 1)
            {
                _userService.DeleteUserPhoto(CurrentUserPhotoModel);
                _userService.DisplayNotification(_appLanguagesService.ViewTextConverter.GetString("Notifications", "DeleteImage", _appLanguagesService.CurrentAppSupportedLang.CultureInfo));
                _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
                CurrentUserPhotoModel = null;
                return;
            }

            if (!response && _command == 2)
            {
                _cancel.Cancel();
            }
        }

        /// <summary>
        /// Runs on a background task. The copying message stays up for the whole service call, then
        /// a localized success or failure notice appears, with a sound only on success.
        /// </summary>
        private void CopyToUsb(string drive, UserPhotoModel photo)
        {
            CopyingMessage(true);
            var result = _userService.CopyToUsb(drive, photo);
            CopyingMessage(false);

            _userService.DisplayNotification(
                _appLanguagesService.ViewTextConverter.GetString("Notifications", result ? "CopySuccess" : "CopyFailed",
                _appLanguagesService.CurrentAppSupportedLang.CultureInfo));

            if (result)
            {
                _eventAggregator
                    .GetEvent<PlaySoundNotificationEvent>()
                    .Publish(NotificationSound.USBTransferComplete);

            }
        }

        /// <summary>
        /// Ids are compared as strings, and only a report that the photo became editable
        /// re-evaluates Edit.
        /// </summary>
        private void OnUserPhotoEditable(Tuple<Guid, bool> parameter)
        {
            if (CurrentUserPhotoModel != null)
            {
                if (CurrentUserPhotoModel.ObjectId.ToString().Equals(parameter.Item1.ToString()) && parameter.Item2)
                {
                    EditCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Any loading report for this photo, whether loading started or finished, re-evaluates
        /// print and copy, since CanPrint reads IsLoading.
        /// </summary>
        private void OnUserPhotoLoading(Tuple<Guid, bool> parameter)
        {
            if (CurrentUserPhotoModel != null)
            {
                if (CurrentUserPhotoModel.ObjectId.ToString().Equals(parameter.Item1.ToString()))
                {
                    PrintCommand.RaiseCanExecuteChanged();
                    CopyCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(nameof(CanPrint));
                }
            }
        }

        /// <summary>
        /// Moves popup changes to the UI thread. Invoke waits until the UI thread has run the
        /// delegate, so the message is open before the copy begins; a null dispatcher skips the
        /// call.
        /// </summary>
        private void CopyingMessage(bool show)
        {
            // this is a background thread
            System.Windows.Application.Current.Dispatcher?.Invoke(() =>
            {
                if (show)
                {
                    // The copying message has no buttons and no callback, so only code can close
                    // it.
                    var navigationParameters = new NavigationParameters();
                    var confirmationMessageParam = new ConfirmationMessageNavParam
                    {
                        Key = "CopyingMessage",
                    };
                    navigationParameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageParam);
                    _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navigationParameters);
                }
                else
                {
                    ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.ConfirmationMessageView);
                }
            });
        }
    }
}
