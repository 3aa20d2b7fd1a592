using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using CommonServiceLocator;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.ImageProcessing;
using JALNENIX.Services.Logging;
using Prism.Events;
using Prism.Mvvm;

namespace JALNENIX.Modules.User.Models
{
    /// <summary>
    /// One photo of the session: its files and image settings, the checks on it, the edit transform
    /// and its print state. UserService.ProcessUserPhotoAsync builds its files; the photo counts as
    /// loading from its creation until that has run.
    /// </summary>
    public class UserPhotoModel : BindableBase
    {
        private readonly IUserService _userService;
        private readonly ILoggerFacade _loggerFacade;
        private readonly IEventAggregator _eventAggregator;
        private Matrix _defaultMatrix;
        private Matrix _userMatrix;
        private bool _isLoading = true;
        private bool _isPrinted;
        private bool _isCopiedToUsb;
        private bool _isEdited;
        private int _qty;
        private int _biometricsStatus;
        private bool _displayProcessingResults;

        public UserPhotoModel(IUserService userService, string filePath, IColorAdjustments colorAdjustments,
            bool processAutoPrint, ILoggerFacade loggerFacade)
        {
            _userService = userService;
            _loggerFacade = loggerFacade;
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            ProcessAutoPrint = processAutoPrint;
            DisplayFilename = Path.GetFileName(filePath);
            _qty = userService.SettingsModelValue.PrintCopies;

            // Starts equal to the settings and the current product, which UserService compares
            // with later changes.
            ImageSettings = new ImageSettingsModel
            {
                OriginalFile = filePath,
                ColorAdjustmentsModel = colorAdjustments,
                TonalAdjustment = userService.SettingsModelValue.TonalAdjustment,
                BrightnessContrast = userService.SettingsModelValue.BrightnessContrast,
                BlackAndWhite = userService.SettingsModelValue.BlackAndWhite,
                BiometricsLevel = (int)userService.SettingsModelValue.BiometricsValue,
                Width = userService.CurrentProductModel.BiometricsLayoutValue.Width,
                Height = userService.CurrentProductModel.BiometricsLayoutValue.Height
            };
        }

        #region -- Properties --

        /// <summary>
        /// The photo's identity; its derived files carry it in their names.
        /// </summary>
        public Guid ObjectId { get; } = Guid.NewGuid();

        public IImageSettings ImageSettings { get; }

        /// <summary>
        /// The head guides of the edit screen, set by InitOverlay.
        /// </summary>
        public IPhotoOverlay PhotoOverlaySettings { get; } = new PhotoOverlay();

        public string DisplayFilename { get; }

        /// <summary>
        /// Maps the pre-processed image's pixels into the Width × Height frame, rotation included.
        /// </summary>
        public Matrix UserMatrix
        {
            get => _userMatrix;
            set => SetProperty(ref _userMatrix, value);
        }

        /// <summary>
        /// True while the photo is processed; each change is published as UserPhotoLoadingEvent.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (SetProperty(ref _isLoading, value))
                    _eventAggregator.GetEvent<UserPhotoLoadingEvent>().Publish(Tuple.Create(ObjectId, value));
            }
        }

        /// <summary>
        /// Set by processing from the current product: the whole image is printed, unchecked.
        /// </summary>
        public bool PrintImage { get; set; }

        /// <summary>
        /// A photo marked Printing was already sent to the printer.
        /// </summary>
        public bool Printing { get; set; }

        public bool IsPrinted
        {
            get => _isPrinted;
            set => SetProperty(ref _isPrinted, value);
        }

        public bool IsCopiedToUsb
        {
            get => _isCopiedToUsb;
            set => SetProperty(ref _isCopiedToUsb, value);
        }

        public bool IsEdited
        {
            get => _isEdited;
            set => SetProperty(ref _isEdited, value);
        }

        public int Qty
        {
            get => _qty;
            set => SetProperty(ref _qty, value);
        }

        /// <summary>
        /// The worst status of the checks: 0 passed, 1 warning, 2 failed.
        /// </summary>
        public int BiometricsStatus
        {
            get => _biometricsStatus;
            private set => SetProperty(ref _biometricsStatus, value);
        }

        /// <summary>
        /// Whether the check results are shown for this photo; see UpdateDisplayProcessingResults.
        /// </summary>
        public bool DisplayProcessingResults
        {
            get => _displayProcessingResults;
            private set => SetProperty(ref _displayProcessingResults, value);
        }

        /// <summary>
        /// Whether processing may still print the photo, until TurnOffAutoPrint; only photos that
        /// arrive while the program runs start with it.
        /// </summary>
        public bool ProcessAutoPrint { get; private set; }

        #endregion

        #region -- Methods --

        /// <summary>
        /// A photo still processing cannot be deleted.
        /// </summary>
        public bool CanDeleteImage()
        {
            return !IsLoading;
        }

        /// <summary>
        /// Finds the face in the original file for the current product: Item1 is the crop
        /// rectangle in its pixels, Item2 the analysis for UpdateBiometrics. Null when no face is
        /// found.
        /// </summary>
        public Task<Tuple<Rectangle, BiometricsAnalysis>> GetCropRectangle()
        {
            var analysis = ServiceLocator.Current.GetInstance<IBiometricsService>()
                .Analyse(ImageSettings.OriginalFile, _userService.CurrentProductModel.BiometricsLayoutValue);
            return analysis == null ? null : Task.FromResult(Tuple.Create(analysis.CropRectangle, analysis));
        }

        /// <summary>
        /// Sets UserMatrix to the matrix that shows CroppedRectangle in the Width × Height frame,
        /// unrotated, and keeps it for GetDefaultMatrix.
        /// </summary>
        public void InitTransformMatrix()
        {
            var rectangle = ImageSettings.CroppedRectangle;
            var scale = ImageSettings.Width / rectangle.Width;
            _defaultMatrix = new Matrix(scale, 0, 0, scale, -rectangle.X * scale, -rectangle.Y * scale);
            UserMatrix = _defaultMatrix;
            ImageSettings.RotateAngle = 0;
        }

        public Matrix GetDefaultMatrix()
        {
            return _defaultMatrix;
        }

        /// <summary>
        /// The head guides in pixels of the Width × Height frame, from the head limits given as
        /// fractions of its height from the top. The outer box (Face) runs from the highest crown to
        /// the lowest chin allowed, the inner box (MinFace) from the lowest crown to the highest
        /// chin; both span the frame's width.
        /// </summary>
        public void InitOverlay(double maxHeadTop, double maxHeadBottom, double minHeadTop, double minHeadBottom)
        {
            var height = ImageSettings.Height;
            PhotoOverlaySettings.FaceY = (int)(minHeadTop * height);
            PhotoOverlaySettings.FaceHeight = (int)((maxHeadBottom - minHeadTop) * height);
            PhotoOverlaySettings.FaceWidth = (int)ImageSettings.Width;
            PhotoOverlaySettings.MinFaceY = (int)(maxHeadTop * height);
            PhotoOverlaySettings.MinFaceHeight = (int)((minHeadBottom - maxHeadTop) * height);
            PhotoOverlaySettings.MinFaceWidth = (int)ImageSettings.Width;
            PhotoOverlaySettings.ShowOverlay = true;
        }

        /// <summary>
        /// Takes the check results of an analysis and their worst status.
        /// </summary>
        public void UpdateBiometrics(BiometricsAnalysis analysis)
        {
            ImageSettings.BiometricResults = CreateResults(analysis.Results.Select(x => Tuple.Create(x.Id, x.Status)));
            BiometricsStatus = analysis.Status;
        }

        /// <summary>
        /// Replaces the results with ones in the current language, so bound lists show them.
        /// </summary>
        public void UpdateBiometricsDescription()
        {
            if (ImageSettings.BiometricResults != null)
                ImageSettings.BiometricResults = CreateResults(ImageSettings.BiometricResults.Select(x => Tuple.Create(x.Id, x.Status)));
        }

        /// <summary>
        /// Results are shown when the settings ask for them, for a photo neither edited nor printed
        /// whole.
        /// </summary>
        public void UpdateDisplayProcessingResults()
        {
            DisplayProcessingResults = _userService.SettingsModelValue.DisplayProcessingResults && !IsEdited && !PrintImage;
        }

        public void TurnOffAutoPrint()
        {
            ProcessAutoPrint = false;
        }

        /// <summary>
        /// Publishes UserPhotoSelectedEvent, which opens the photo's result screen.
        /// </summary>
        public void OnImageSelected()
        {
            _eventAggregator.GetEvent<UserPhotoSelectedEvent>().Publish(ObjectId.ToString());
        }

        /// <summary>
        /// Writes the digital copy of the photo, from its full-frame edited file through UserMatrix,
        /// to the drive as "name_digital.jpg".
        /// </summary>
        public async Task ProcessOriginalPhoto(string drive)
        {
            var file = Path.Combine(drive, Path.GetFileNameWithoutExtension(ImageSettings.OriginalFile) + "_digital.jpg");
            if (!await ServiceLocator.Current.GetInstance<IImageProcessing>().CreatePassportDigitalCopy(
                    ImageSettings.UserEditedFile, file, (int)ImageSettings.Width, (int)ImageSettings.Height, UserMatrix))
                _loggerFacade.Error("UserPhotoModel::ProcessOriginalPhoto() failed for " + file);
        }

        private ObservableCollection<IBiometricResult> CreateResults(IEnumerable<Tuple<string, int>> results)
        {
            var appLanguagesService = ServiceLocator.Current.GetInstance<IAppLanguagesService>();
            var culture = appLanguagesService.CurrentAppSupportedLang.CultureInfo;
            return new ObservableCollection<IBiometricResult>(results.Select(x => new BiometricsResultModel
            {
                Id = x.Item1,
                Status = x.Item2,
                Description = appLanguagesService.ViewTextConverter.GetString("Biometrics", x.Item1, culture),
                StatusText = appLanguagesService.ViewTextConverter.GetString("Biometrics", $"Status{x.Item2}", culture)
            }));
        }

        #endregion
    }
}
