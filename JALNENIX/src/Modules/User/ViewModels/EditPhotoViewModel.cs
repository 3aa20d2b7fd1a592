/*
 * Edits one user photo: on navigation it loads the photo model named by the navigation parameter,
 * sizes a WPF WriteableBitmap from the pre-processed file, and copies the saved rotation, matrix,
 * colour and black-and-white values into bindable properties. Slider setters only record values
 * and mark the edit dirty, while the reset, load-defaults and process commands call
 * RefreshImageSource, which runs UpdateImage on a pool thread. GetPostProcessedImage compares the
 * current values with a six-slot cache of the last processed ones, reruns background and colour
 * processing on files on disk, and hands the resulting bitmap to DrawImage on the dispatcher. Save
 * writes the values back to the model and processes the photo through the user service on a worker
 * thread, going back in the journal on success; back, timeout and saving defaults go through the
 * journal or a confirmation popup.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.ImageProcessing;
using JALNENIX.Services.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Size = System.Windows.Size;
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.ViewModels
{
    public class EditPhotoViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserService _userService;
        private readonly IImageProcessing _imageProcessing;
        private readonly ISessionImageService _sessionImageService;
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly ILoggerFacade _loggerFacade;

        private IRegionNavigationService _navigationService;
        private IImageSettings _imageSettings;
        private IUserSettingsService _userSettingsService;

        /// <summary>
        /// Set when a user-editable value changes and cleared only in OnNavigatedTo; CanSave and
        /// OnBack read it to enable Save and to decide whether leaving needs a confirmation.
        /// </summary>
        private bool _isDirty;
        private bool _processing;
        private readonly object _processingLock = new object();
        /// <summary>
        /// Black-and-white value used by the last colour pass; GetPostProcessedImage compares it
        /// with BlackAndWhite so toggling alone triggers a new pass even when no number in the
        /// cache changed.
        /// </summary>
        private bool _bw;
        private UserPhotoModel _currentUserPhotoModel;
        private Matrix _userMatrix;
        private int _brightness;
        private int _contrast;
        private int _red;
        private int _green;
        private int _blue;
        /// <summary>
        /// Background value, saved to ImageSettings.Rgb by OnSave and mirrored in slot 5 of
        /// _colorValues after each processed pass.
        /// </summary>
        private int _backgroundAdjust;
        private bool _blackAndWhite;
        private bool _showBackgroundAjust;
        private string _title;
        private DelegateCommand _rotateRightCommand;
        private DelegateCommand _rotateLeftCommand;
        private int _rotateAngle;
        private DelegateCommand _saveDefaultColorLevelsCommand;
        private DelegateCommand _loadDefaultColorLevelsCommand;
        private DelegateCommand _processImageCommand;
        private bool _showImageSource;

        /// <summary>
        /// Values the last pass processed: slots 0 to 4 hold brightness, contrast, red, green and
        /// blue, slot 5 the background. In slot 5, -1 forces the background to count as changed and
        /// -2 additionally makes the next pass recompute it from the original file.
        /// </summary>
        private int[] _colorValues = new int[6];

        /// <summary>
        /// Surface behind ImageSource, created in OnNavigatedTo at the pre-processed file's size in
        /// Bgr32 and overwritten in place by DrawImage instead of being replaced on each refresh.
        /// </summary>
        protected WriteableBitmap WriteableBitmap;


        /// <summary>
        /// Maps the kernel32 RtlMoveMemory export; DrawImage uses it to copy raw pixel bytes from a
        /// locked GDI+ bitmap straight into the WPF back buffer.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr source, int length);

        /// <summary>
        /// The setter is private and only OnNavigatedTo assigns it, so every other member assumes
        /// navigation has already loaded a model.
        /// </summary>
        public UserPhotoModel CurrentUserPhotoModel
        {
            get => _currentUserPhotoModel;
            private set
            {
                if (Equals(_currentUserPhotoModel, value))
                {
                    return;
                }

                _currentUserPhotoModel = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentUserPhotoModel)));
            }
        }

        /// <summary>
        /// Holds the settings read from the model in OnNavigatedTo; GetPostProcessedImage reads its
        /// file paths and flags through it and writes UserEditedFile back through it.
        /// </summary>
        public IImageSettings ImageSettings
        {
            get => _imageSettings;
            set
            {
                if (Equals(_imageSettings, value))
                {
                    return;
                }

                SetProperty(ref _imageSettings, value);
            }
        }

        /// <summary>
        /// Receives the result of the model's PhotoOverlaySettings.Copy() in OnNavigatedTo; no
        /// member of this class assigns it back to the model.
        /// </summary>
        public IPhotoOverlay Overlay
        {
            get => _photoOverlay;
            set
            {
                if (Equals(_photoOverlay, value))
                {
                    return;
                }

                _photoOverlay = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Overlay)));
            }
        }

        /// <summary>
        /// Unlike the colour setters it also re-queries SaveCommand, so a transform change enables
        /// Save at once instead of waiting for the next refresh.
        /// </summary>
        public Matrix UserMatrix
        {
            get => _userMatrix;
            set
            {
                if (Matrix.Equals(_userMatrix, value))
                    return;

                SetProperty(ref _userMatrix, value);
                _isDirty = true;
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Save and the two rotate commands get CanExecute predicates; the subscription makes a
        /// TimeoutEvent leave the view through OnTimeout without asking.
        /// </summary>
        public EditPhotoViewModel(
            IRegionManager regionManager,
            IUserService userService,
            IEventAggregator eventAggregator,
            IImageProcessing imageProcessing,
            IUserSettingsService userSettingsService,
            ISessionImageService sessionImageService,
            IAppLanguagesService appLanguagesService,
            ILoggerFacade loggerFacade)
        {
            _regionManager = regionManager;
            _userService = userService;
            _imageProcessing = imageProcessing;
            _userSettingsService = userSettingsService;
            _sessionImageService = sessionImageService;
            _appLanguagesService = appLanguagesService;
            _loggerFacade = loggerFacade;

            RotateRightCommand = new DelegateCommand(OnRotateRight, CanRotateRight);
            RotateLeftCommand = new DelegateCommand(OnRotateLeft, CanRotateLeft);

            SaveCommand = new DelegateCommand(OnSave, CanSave);
            BackCommand = new DelegateCommand(OnBack);
            ResetColorLevelsCommand = new DelegateCommand(OnResetColorAdjustments);
            ResetTransformCommand = new DelegateCommand(OnResetTransform);
            SaveDefaultColorLevelsCommand = new DelegateCommand(OnSaveDefaultColorLevels);
            LoadDefaultColorLevelsCommand = new DelegateCommand(OnLoadDefaultColorLevels);
            ProcessImageCommand = new DelegateCommand(OnProcessImage);

            eventAggregator.GetEvent<TimeoutEvent>().Subscribe(OnTimeout);
        }

        /// <summary>
        /// Starts as an empty overlay until OnNavigatedTo replaces it with the model's copy.
        /// </summary>
        private IPhotoOverlay _photoOverlay = new PhotoOverlay();

        /// <summary>
        /// This and the other colour setters only store the value and set _isDirty; nothing is
        /// reprocessed until a command calls RefreshImageSource, which compares them with
        /// _colorValues.
        /// </summary>
        public int Brightness
        {
            get => _brightness;
            set
            {
                if (_brightness == value)
                    return;

                SetProperty(ref _brightness, value);
                _isDirty = true;
            }
        }

        public int Contrast
        {
            get => _contrast;
            set
            {
                if (_contrast == value)
                    return;

                SetProperty(ref _contrast, value);
                _isDirty = true;
            }
        }

        public int Red
        {
            get => _red;
            set
            {
                if (_red == value)
                    return;

                SetProperty(ref _red, value);
                _isDirty = true;
            }
        }

        public int Green
        {
            get => _green;
            set
            {
                if (_green == value)
                    return;

                SetProperty(ref _green, value);
                _isDirty = true;
            }
        }

        public int Blue
        {
            get => _blue;
            set
            {
                if (_blue == value)
                    return;

                SetProperty(ref _blue, value);
                _isDirty = true;
            }
        }

        public int BackgroundAdjust
        {
            get => _backgroundAdjust;
            set
            {
                if (_backgroundAdjust == value)
                    return;

                SetProperty(ref _backgroundAdjust, value);
                _isDirty = true;
            }
        }

        /// <summary>
        /// A toggle marks the edit dirty; GetPostProcessedImage notices it by comparing with _bw.
        /// </summary>
        public bool BlackAndWhite
        {
            get => _blackAndWhite;
            set
            {
                if (_blackAndWhite == value)
                    return;

                SetProperty(ref _blackAndWhite, value);
                _isDirty = true;
            }
        }

        /// <summary>
        /// OnNavigatedTo sets it to true only for photos whose PrintImage flag is false, the same
        /// photos that take the background path in GetPostProcessedImage.
        /// </summary>
        public bool ShowBackgroundAjust
        {
            get => _showBackgroundAjust;
            set
            {
                if (_showBackgroundAjust == value)
                    return;

                _showBackgroundAjust = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowBackgroundAjust)));
            }
        }

        /// <summary>
        /// Compared ordinally, so a title differing only in case or culture still raises a change.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        public DelegateCommand RotateRightCommand
        {
            get => _rotateRightCommand;
            set
            {
                if (Equals(_rotateRightCommand, value))
                {
                    return;
                }

                _rotateRightCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RotateRightCommand)));
            }
        }

        public DelegateCommand RotateLeftCommand
        {
            get => _rotateLeftCommand;
            set
            {
                if (Equals(_rotateLeftCommand, value))
                {
                    return;
                }

                _rotateLeftCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RotateLeftCommand)));
            }
        }
        /// <summary>
        /// Enabled by CanSave only while the image is shown and the edit is dirty; because both
        /// depend on plain fields, code re-queries it with RaiseCanExecuteChanged after changing
        /// them.
        /// </summary>
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand ResetTransformCommand { get; }
        public DelegateCommand ResetColorLevelsCommand { get; }

        public DelegateCommand SaveDefaultColorLevelsCommand
        {
            get => _saveDefaultColorLevelsCommand;
            set
            {
                if (Equals(_saveDefaultColorLevelsCommand, value))
                {
                    return;
                }

                _saveDefaultColorLevelsCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SaveDefaultColorLevelsCommand)));
            }
        }

        public DelegateCommand LoadDefaultColorLevelsCommand
        {
            get => _loadDefaultColorLevelsCommand;
            set
            {
                if (Equals(_loadDefaultColorLevelsCommand, value))
                {
                    return;
                }

                _loadDefaultColorLevelsCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LoadDefaultColorLevelsCommand)));
            }
        }

        public DelegateCommand ProcessImageCommand
        {
            get => _processImageCommand;
            set
            {
                if (Equals(_processImageCommand, value))
                {
                    return;
                }

                _processImageCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProcessImageCommand)));
            }
        }

        protected System.Collections.Generic.List<Task> UpdateTasks = new System.Collections.Generic.List<Task>();

        /// <summary>
        /// The order matters: the image is hidden first, UserMatrix is assigned before _isDirty is
        /// cleared, and the cache is rebuilt before the first refresh. Only the first navigation
        /// parameter is read; an empty set makes First() throw, and any other parameter type
        /// throws.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ShowImageSource = false;
            RaisePropertyChanged(nameof(ShowImageSource));

            _navigationService = navigationContext.NavigationService;

            var param = navigationContext.Parameters.First();
            if(param.Value is UserPhotoNavParam navParam)
            {
                CurrentUserPhotoModel = _userService.GetUserPhotoModelByObjectId(navParam.ObjectId);

                // Joins the localized text for the "Edit"/"Title" key with the photo's display
                // filename in parentheses.
                Title = $"{_appLanguagesService.ViewTextConverter.GetString("Edit", "Title", _appLanguagesService.CurrentAppSupportedLang.CultureInfo)} ({CurrentUserPhotoModel.DisplayFilename})";

                Overlay = CurrentUserPhotoModel.PhotoOverlaySettings.Copy();

                // The file is opened only for its width, height and resolution and disposed right
                // after, so GDI+ does not keep it open while later passes overwrite the
                // pre-processed file.
                var bitmap = new System.Drawing.Bitmap(CurrentUserPhotoModel.ImageSettings.PreProcessedFile);
                // Bgr32 uses four bytes per pixel, matching the Format32bppArgb layout DrawImage
                // locks, so pixel rows can be copied byte for byte.
                WriteableBitmap = new WriteableBitmap(
                    bitmap.Width,
                    bitmap.Height,
                    bitmap.HorizontalResolution,
                    bitmap.VerticalResolution,
                    PixelFormats.Bgr32,
                    null);
                bitmap.Dispose();

                RotateAngle = CurrentUserPhotoModel.ImageSettings.RotateAngle;

                UserMatrix = CurrentUserPhotoModel.UserMatrix;
                ImageSettings = CurrentUserPhotoModel.ImageSettings;

                // The UserMatrix setter above marks the edit dirty; clearing it here keeps loading
                // from counting as a user edit.
                _isDirty = false;

                // Goes through SetColorAdjustmentValues rather than the setters so the loaded
                // values do not set _isDirty.
                SetColorAdjustmentValues(
                    ImageSettings.ColorAdjustmentsModel.Brightness,
                    ImageSettings.ColorAdjustmentsModel.Contrast,
                    ImageSettings.ColorAdjustmentsModel.Red,
                    ImageSettings.ColorAdjustmentsModel.Green,
                    ImageSettings.ColorAdjustmentsModel.Blue,
                    ImageSettings.Rgb);

                // The fresh cache holds zeros for the colours and -1 for the background. With
                // saved colours 0,0,0,0,0 and background 0, UpdateColors reports no change but
                // UpdateBackground(0) sees -1 and reports one, so the first refresh always runs a
                // full pass.
                _colorValues = new int[6];

                _colorValues[5] = -1;

                // Both fields are set together, bypassing the setter, so the first pass sees no
                // black-and-white change and the edit stays clean.
                _blackAndWhite = ImageSettings.BlackAndWhite;
                _bw = ImageSettings.BlackAndWhite;
                RaisePropertyChanged(nameof(BlackAndWhite));

                ShowBackgroundAjust = !CurrentUserPhotoModel.PrintImage;
                RaisePropertyChanged(nameof(ShowBackgroundAjust));

                // The first render starts off the UI thread; the result reaches the view through
                // the dispatcher in UpdateImage.
                Task.Run(() => { RefreshImageSource(); });
            }
            else
                throw new Exception("missing nav param");
        }

        /// <summary>
        /// Always true, so navigating here reuses this instance and OnNavigatedTo reloads it.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Hiding the image also makes CanSave false while the view is away.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            ShowImageSource = false;
            RaisePropertyChanged(nameof(ShowImageSource));
        }

        /// <summary>
        /// The setter does not mark the edit dirty; the rotate handlers do that themselves,
        /// stepping the angle by one between -9 and 9.
        /// </summary>
        public int RotateAngle
        {
            get => _rotateAngle;
            set
            {
                if (_rotateAngle == value)
                    return;

                SetProperty(ref _rotateAngle, value);
            }
        }

        /// <summary>
        /// Neither the matrix nor the angle is in the _colorValues cache, so the refresh here
        /// reprocesses only when colour, background or black-and-white state also differ from the
        /// last pass.
        /// </summary>
        private void OnResetTransform()
        {
            
            RotateAngle = 0;
            
            UserMatrix = CurrentUserPhotoModel.GetDefaultMatrix();

            RefreshImageSource();
        }

        /// <summary>
        /// For non-print images ResetColorAdjustCurves puts -2 in the background slot, so the next
        /// pass recomputes the background from the original file and overwrites the
        /// BackgroundAdjust passed here.
        /// </summary>
        private void OnResetColorAdjustments()
        {
            _isDirty = true;

            ResetColorAdjustCurves();

            SetColorAdjustmentValues(0, 0, 0, 0, 0, BackgroundAdjust);

            RefreshImageSource();
        }

        private void OnProcessImage()
        {
            RefreshImageSource();
        }

        /// <summary>
        /// Writes the fields directly so the setters' _isDirty marking is skipped, then raises a
        /// notification for each so bindings update; callers that mean an edit set _isDirty
        /// themselves.
        /// </summary>
        private void SetColorAdjustmentValues(int brightness, int contrast, int red, int green, int blue, int rgb)
        {
            _brightness = brightness;
            _contrast = contrast;
            _red = red;
            _green = green;
            _blue = blue;
            _backgroundAdjust = rgb;

            RaisePropertyChanged(nameof(Brightness));
            RaisePropertyChanged(nameof(Contrast));
            RaisePropertyChanged(nameof(Red));
            RaisePropertyChanged(nameof(Green));
            RaisePropertyChanged(nameof(Blue));
            RaisePropertyChanged(nameof(BackgroundAdjust));
        }

        /// <summary>
        /// Writes the current transform and colours into the model and flags it edited before
        /// asking, but writes no background or black-and-white value; the defaults themselves are
        /// stored only after confirmation.
        /// </summary>
        private void OnSaveDefaultColorLevels()
        {
            ShowImageSource = false;

            CurrentUserPhotoModel.UserMatrix = _userMatrix;

            CurrentUserPhotoModel.ImageSettings.RotateAngle = RotateAngle;
            
            CurrentUserPhotoModel.ImageSettings.ColorAdjustmentsModel = GetCurrentColorAdjustments();

            CurrentUserPhotoModel.IsEdited = true;
            
            var navParams = new NavigationParameters();

            var messageParam = new ConfirmationMessageNavParam()
            {
                ResponseCallback = OnConfirmationSaveDefaultColorLevels,
                Key = "SetDefaultMessage",
                PrimaryButton = "Continue",
                SecondaryButton = "Cancel"
            };

            // The popup parameter is keyed by the parameter type's full name.
            navParams.Add(typeof(ConfirmationMessageNavParam).ToString(), messageParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navParams);

        }

        /// <summary>
        /// Builds a new model from the five colour properties on each call; background and
        /// black-and-white are not part of it.
        /// </summary>
        private IColorAdjustments GetCurrentColorAdjustments()
        {
            return new ColorAdjustmentsModel
            {
                Brightness = Brightness,
                Contrast = Contrast,
                Red = Red,
                Green = Green,
                Blue = Blue
            };
        }

        /// <summary>
        /// Works like the colour reset, including recomputing the background for non-print images,
        /// but takes the five colour values from the user's stored defaults.
        /// </summary>
        private void OnLoadDefaultColorLevels()
        {
            _isDirty = true;

            ResetColorAdjustCurves();
            var defaultValues = _userSettingsService.DefaultColorAdjustments;
            SetColorAdjustmentValues(defaultValues.Brightness, defaultValues.Contrast,
                defaultValues.Red, defaultValues.Green, defaultValues.Blue, 
                BackgroundAdjust);
            RefreshImageSource();
        }

        /// <summary>
        /// Marks the edit dirty and re-queries Save; no reprocessing runs, because the angle is not
        /// in the cache.
        /// </summary>
        private void OnRotateLeft()
        {
            RotateAngle -= 1;
            
            _isDirty = true;

            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// At -9 the left command is disabled, so command steps never take the angle below -9.
        /// </summary>
        private bool CanRotateLeft()
        {
            return RotateAngle > -9;
        }

        private void OnRotateRight()
        {
            RotateAngle += 1;
            
            _isDirty = true;

            SaveCommand.RaiseCanExecuteChanged();
        }

        private bool CanRotateRight()
        {
            return RotateAngle < 9;
        }

        /// <summary>
        /// Hiding the image makes CanSave false until processing ends or fails, so the model
        /// receives all edited values before processing starts on a pool thread.
        /// </summary>
        private void OnSave()
        {
            ShowImageSource = false;

            CurrentUserPhotoModel.UserMatrix = _userMatrix;

            CurrentUserPhotoModel.ImageSettings.RotateAngle = RotateAngle;

            CurrentUserPhotoModel.ImageSettings.ColorAdjustmentsModel = GetCurrentColorAdjustments();
            CurrentUserPhotoModel.ImageSettings.Rgb = BackgroundAdjust;

            CurrentUserPhotoModel.IsEdited = true;

            CurrentUserPhotoModel.ImageSettings.BlackAndWhite = BlackAndWhite;

            CurrentUserPhotoModel.UpdateDisplayProcessingResults();
            Task.Run(() => { SaveUserPhotoAsync(SaveCompleted); });
        }

        /// <summary>
        /// Runs on the pool thread started by OnSave. On success it calls the callback,
        /// SaveCompleted; otherwise it shows the image again and marks the edit dirty so Save is
        /// enabled for a retry.
        /// </summary>
        private void SaveUserPhotoAsync(Action callback)
        {
            var task = _userService.ProcessUserPhotoAsync(CurrentUserPhotoModel, false);
            // Blocks this worker thread until processing ends; processing that fails answers false,
            // and one that faults is logged and taken as failed.
            try
            {
                task.Wait();
            }
            catch (AggregateException e)
            {
                _loggerFacade.Error(e, "EditPhotoViewModel::SaveUserPhotoAsync() failed");
            }
            // IsCompletedSuccessfully is false for a faulted or cancelled task, so Result is read
            // only when it holds a value and cannot rethrow here.
            if (task.IsCompletedSuccessfully && task.Result)
            {
                callback();
            }
            else
            {
                ShowImageSource = true;
                _isDirty = true;
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Journal navigation touches UI objects, so it is marshalled to the dispatcher, and Invoke
        /// keeps the worker thread waiting until it ends.
        /// </summary>
        private void SaveCompleted()
        {
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _navigationService.Journal.GoBack();
                });
            }
        }

        /// <summary>
        /// Both conditions must hold: no save while the image is hidden for processing, and none
        /// without an edit.
        /// </summary>
        private bool CanSave()
        {
            if (!ShowImageSource)
                return false;

            return _isDirty;
        }

        /// <summary>
        /// A dirty edit first asks for confirmation; a clean one leaves at once.
        /// </summary>
        private void OnBack()
        {
            if (_isDirty)
            {
                ConfirmGoBack();
            }
            else
            {
                _navigationService.Journal.GoBack();
            }
        }

        /// <summary>
        /// Leaves without asking even when the edit is dirty, and without saving.
        /// </summary>
        private void OnTimeout()
        {
            _navigationService.Journal.GoBack();
        }

        /// <summary>
        /// Displays a confirmation 
        /// </summary>
        private void ConfirmGoBack()
        {
            // A Continue answer makes OnConfirmationBack go back in the journal without calling
            // OnSave.
            var navParams = new NavigationParameters();

            var messageParam = new ConfirmationMessageNavParam()
            {
                ResponseCallback = OnConfirmationBack,
                Key = "SaveMessage",
                PrimaryButton = "Continue",
                SecondaryButton = "Cancel"
            };

            navParams.Add(typeof(ConfirmationMessageNavParam).ToString(), messageParam);

            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, navParams);
        }

        private void OnConfirmationBack(bool value)
        {
            if (value)
            {
                _navigationService.Journal.GoBack();
            }
        }

        /// <summary>
        /// On confirmation the five current colour values become the user's defaults and the home
        /// region shows HomeView; on cancel the image hidden by OnSaveDefaultColorLevels is shown
        /// again.
        /// </summary>
        private void OnConfirmationSaveDefaultColorLevels(bool response)
        {
            if (response)
            {
                _userSettingsService.SaveDefaultColorAdjustments(GetCurrentColorAdjustments());
                _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
            }
            else
            {
                ShowImageSource = true;
            }
            
        }

        public bool ShowImageSource
        {
            get => _showImageSource;
            set
            {
                if (_showImageSource == value)
                    return;

                _showImageSource = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowImageSource)));
            }
        }

        /// <summary>
        /// Always returns the same WriteableBitmap; after drawing, UpdateImage raises a change for
        /// this property so the view picks up the new pixels.
        /// </summary>
        public BitmapSource ImageSource
        {
            get { return WriteableBitmap; }
        }

        /// <summary>
        /// Runs on the dispatcher, as the WriteableBitmap belongs to the UI thread. It takes
        /// ownership of a non-null bitmap and disposes it on every path, including when no target
        /// surface exists yet.
        /// </summary>
        public void DrawImage(Bitmap bitmap)
        {
            if (bitmap != null)
            {
                if (WriteableBitmap == null)
                {
                    bitmap.Dispose();
                    return;
                }

                // LockBits converts to 32bpp ARGB if needed, giving four bytes per pixel to match
                // the Bgr32 target.
                var bitmapData =
                    bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                    ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                try
                {
                    WriteableBitmap.Lock();
                    // The copy length is the target stride times the source height: a 1000 by 800
                    // image has a stride of 4000, so 3,200,000 bytes are copied. This relies on
                    // the processed bitmap keeping the size used in OnNavigatedTo.
                    CopyMemory(WriteableBitmap.BackBuffer, bitmapData.Scan0, WriteableBitmap.BackBufferStride * bitmap.Height);
                    // Marking the whole image dirty between Lock and Unlock makes WPF redraw it
                    // from the back buffer.
                    WriteableBitmap.AddDirtyRect(new Int32Rect(0, 0, bitmap.Width, bitmap.Height));
                    WriteableBitmap.Unlock();
                }
                finally
                {
                    bitmap.UnlockBits(bitmapData);
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Being async void, callers never wait for it: UI commands return at once and the work
        /// runs on a pool thread. Failures are logged with only their inner exception.
        /// </summary>
        protected async void RefreshImageSource()
        {
            try
            {
                await Task.Run(UpdateImage);
            }
            catch (Exception e)
            {
                _loggerFacade.Error($"Failed RefreshImageSource: {e.InnerException}");
            }
        }

        /// <summary>
        /// A null result from GetPostProcessedImage means nothing changed, another pass was
        /// running, or processing failed; then nothing is drawn and ShowImageSource keeps its
        /// value.
        /// </summary>
        protected void UpdateImage()
        {
            if (WriteableBitmap == null)
                return;

            var imageBitmap = GetPostProcessedImage();
            if (imageBitmap != null)
            {
                if (Application.Current.Dispatcher != null)
                {
                    // InvokeAsync queues the drawing and notifications on the UI thread without
                    // blocking this pool thread; ownership of the bitmap passes to DrawImage.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                                                               {
                                                                   DrawImage(imageBitmap);
                                                                   RaisePropertyChanged(nameof(ImageSource));
                                                                   ShowImageSource = true;
                                                                   RaisePropertyChanged(nameof(ShowImageSource));
                                                                   SaveCommand.RaiseCanExecuteChanged();
                                                               });
                }
            }
        }

        /// <summary>
        /// For non-print images whose background changed it copies the original file, processes the
        /// background (and brightness and contrast when enabled) and stores the result as the
        /// pre-processed file; otherwise it starts from the pre-processed file. Colours and
        /// black-and-white are then applied, and the edited file is loaded as a new bitmap. Any
        /// exception ends in null.
        /// </summary>
        private Bitmap GetPostProcessedImage()
        {
            try
            {
                // Only one pass runs at a time; a refresh requested while another is in progress
                // returns null and draws nothing, and the flag is cleared again on every exit path
                // below. The test and the set are made under one lock, as refreshes run on pool
                // threads.
                lock (_processingLock)
                {
                    if (_processing)
                        return null;
                    _processing = true;
                }

                // Read before UpdateBackground overwrites slot 5 with the current value, which
                // would lose the -2 marker.
                var recomputeBackground = _colorValues[5] == -2;
                // Both updates run before the test, so the cache holds everything this pass uses
                // even when only one part differs.
                var backgroundChanged = UpdateBackground(BackgroundAdjust);
                var colorsChanged = UpdateColors(Brightness, Contrast, Red, Green, Blue);

                if (backgroundChanged || colorsChanged || (_bw != BlackAndWhite))
                {
                    // The edited copy is named after the photo's object id with a .jpg extension
                    // inside the session's edited-photos folder.
                    var userEditedFile = _sessionImageService.UserEditedDir.FullName + @"\" +
                                         CurrentUserPhotoModel.ObjectId + ".jpg";

                    ImageSettings.UserEditedFile = userEditedFile;

                    // The file is removed first because File.Copy without overwrite throws if the
                    // target exists; CheckFileAccess waits until no other holder blocks the
                    // delete.
                    if (File.Exists(userEditedFile))
                    {
                        CheckFileAccess(ImageSettings.UserEditedFile);
                        File.Delete(userEditedFile);
                    }

                    var success = false;
                    
                    // Print images, and passes where only colours or black-and-white changed, skip
                    // the background step and reuse the pre-processed file.
                    if ((CurrentUserPhotoModel.PrintImage == false) && backgroundChanged)
                    {
                        ShowImageSource = false;
                        RaisePropertyChanged(nameof(ShowImageSource));

                        if (recomputeBackground)
                        {
                            // The computed value replaces both BackgroundAdjust and slot 5. For
                            // example, after a reset with the slider at 30, slot 5 goes -2, then
                            // 30, then the computed value, such as 42, so the loop test
                            // UpdateBackground(42) finds no change.
                            var curves = _imageProcessing.GetColorAdjustmentCurvesRevised(_imageSettings.OriginalFile);
                            curves.Wait();
                            _colorValues[5] = BackgroundAdjust = curves.Result;
                        }

                        // The loop repeats when BackgroundAdjust differs from slot 5 after a pass,
                        // meaning the slider moved meanwhile: a pass started at 30 with the slider
                        // now at 35 stores 35 and runs again.
                        do
                        {
                            if (File.Exists(userEditedFile))
                            {
                                CheckFileAccess(ImageSettings.UserEditedFile);
                                File.Delete(userEditedFile);
                            }

                            // Each iteration restarts from the original file, so repeated passes
                            // do not stack background adjustments.
                            File.Copy(ImageSettings.OriginalFile, ImageSettings.UserEditedFile);

                            var isDone = _imageProcessing.ProcessImageBackgroundRevisedTask(ImageSettings.UserEditedFile,
                                BackgroundAdjust);
                            isDone.Wait();
                            success = isDone.Result;

                            // Brightness and contrast run only when the settings enable them and
                            // the background step succeeded, and their result decides success.
                            if (ImageSettings.BrightnessContrast && isDone.Result)
                            {
                                var bcstatus = _imageProcessing.ProcessBrightnessContrastBackgroundRevisedTask(
                                    ImageSettings.UserEditedFile);
                                bcstatus.Wait();
                                success = bcstatus.Result;
                            }

                            // A failed pass puts -1 in the background slot, which never equals a
                            // real value, and ends the loop, so the next refresh redoes the
                            // background.
                            if (!success)
                                _colorValues[5] = -1;

                        } while (success && UpdateBackground(BackgroundAdjust));

                        // The background result replaces the pre-processed file, so later
                        // colour-only passes start from it without redoing the background; a
                        // failed pass leaves it as it was.
                        if (success)
                            File.Copy(ImageSettings.UserEditedFile, ImageSettings.PreProcessedFile, true);
                    }
                    else
                    {
                        // Copies without overwrite; the delete above has already removed any
                        // previous edited file.
                        File.Copy(ImageSettings.PreProcessedFile, ImageSettings.UserEditedFile);
                        success = true;
                    }

                    if (success)
                    {
                        // Recorded before colour processing, so a later toggle back to this value
                        // is seen as unchanged.
                        _bw = BlackAndWhite;
                        var colorStatus = _imageProcessing.AdjustColors(ImageSettings.UserEditedFile,
                            GetCurrentColorAdjustments(), BlackAndWhite);

                        colorStatus.Wait();
                        // A faulted task throws from Wait into the catch below, so this branch is
                        // reached only when colour processing completed.
                        if (colorStatus.IsCompletedSuccessfully)
                        {
                            _processing = false;
                            // The new bitmap is handed to DrawImage, which disposes it.
                            return new Bitmap(ImageSettings.UserEditedFile);
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }

            _processing = false;
            return null;
        }

        /// <summary>
        /// Opens the file and closes it at once; on any failure it waits 100 ms and calls itself
        /// again, returning only once an open succeeds.
        /// </summary>
        private void CheckFileAccess(string filepath)
        {
            try
            {
                var f = new FileInfo(filepath);
                using (var stream =
                 f.Open(FileMode.Open))
                {
                    stream.Close();
                }
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(100);
                CheckFileAccess(filepath);
            }
        }

        /// <summary>
        /// Always stores the given values and reports whether any differed. With the cache at
        /// 0,0,0,0,0, a call with 10,0,0,0,0 returns true and stores 10; the same call again
        /// returns false.
        /// </summary>
        private bool UpdateColors(int brightness, int contrast, int red, int green, int blue)
        {
            var changed = false;
            if (_colorValues[0] != brightness || _colorValues[1] != contrast || _colorValues[2] != red || _colorValues[3] != green || _colorValues[4] != blue)
            {
                changed = true;
            }

            _colorValues[0] = brightness;
            _colorValues[1] = contrast;
            _colorValues[2] = red;
            _colorValues[3] = green;
            _colorValues[4] = blue;
            return changed;
        }

        /// <summary>
        /// Stores the value and reports whether it differed; a -1 or -2 marker in slot 5 differs
        /// from any other value, so the next pass treats the background as changed.
        /// </summary>
        private bool UpdateBackground(int rgb)
        {
            var changed = false;
            if (_colorValues[5] != rgb)
            {
                changed = true;
            }

            _colorValues[5] = rgb;
            return changed;
        }

        /// <summary>
        /// Only non-print images take the background path, so only they are hidden and marked with
        /// -2 for a fresh background computation; print images are left unchanged.
        /// </summary>
        private void ResetColorAdjustCurves()
        {
            if (CurrentUserPhotoModel.PrintImage == false)
            {
                ShowImageSource = false;
                RaisePropertyChanged(nameof(ShowImageSource));
                _colorValues[5] = -2;
                
            }
        }
    }
}
