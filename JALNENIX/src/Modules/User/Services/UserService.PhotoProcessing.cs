using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Modules.User.Services
{
    public partial class UserService
    {
        #region -- Photo Processing --

        /// <summary>
        /// Builds the photo's files in the session folders, each named by its ObjectId: the original
        /// crop, the pre-processed full frame, the full frame with the colour levels (user edited)
        /// and the final crop at the product's size. Runs on a worker thread, as callers may be on
        /// the UI thread. A failure is logged and returns false rather than throwing, since a throw
        /// would end the photo queue; IsLoading is cleared either way.
        /// </summary>
        public Task<bool> ProcessUserPhotoAsync(UserPhotoModel model, bool processBiometrics)
        {
            return Task.Run(async () =>
            {
                var settings = model.ImageSettings;
                try
                {
                    // Products under 1000 pixels in either dimension print the whole image.
                    model.PrintImage = CurrentProductModel.OutputLayoutValue.Width < 1000 ||
                                       CurrentProductModel.OutputLayoutValue.Height < 1000;
                    model.UpdateDisplayProcessingResults();

                    var size = _imageProcessing.GetImageSize(settings.OriginalFile);
                    settings.OriginalImageWidth = size.Width;
                    settings.OriginalImageHeight = size.Height;
                    int width = (int)settings.Width, height = (int)settings.Height;
                    // A photo reprocessed before its first pass has no crop yet.
                    processBiometrics |= settings.CroppedRectangle.IsEmpty;

                    if (processBiometrics && model.PrintImage)
                    {
                        // A whole-image print is framed by the largest centred area of the frame's
                        // shape, and has no head guides.
                        var scale = Math.Min(size.Width / settings.Width, size.Height / settings.Height);
                        int cropWidth = (int)(settings.Width * scale), cropHeight = (int)(settings.Height * scale);
                        settings.CroppedRectangle = new Rectangle((size.Width - cropWidth) / 2,
                            (size.Height - cropHeight) / 2, cropWidth, cropHeight);
                        model.InitTransformMatrix();
                        model.PhotoOverlaySettings.ShowOverlay = false;
                        settings.BiometricResults = new ObservableCollection<IBiometricResult>();
                    }
                    else if (processBiometrics && !await ProcessBiometrics(model))
                    {
                        return false;
                    }

                    // The automatic background level stands until the user sets one in the editor;
                    // whole-image prints keep their background.
                    if (!model.PrintImage && !model.IsEdited)
                        settings.Rgb = await _imageProcessing.GetColorAdjustmentCurvesRevised(settings.OriginalFile);

                    var name = model.ObjectId + ".jpg";
                    var originalCroppedFile = Path.Combine(_sessionImageService.OriginalCropDir.FullName, name);
                    var preProcessedFile = Path.Combine(_sessionImageService.PreProcessedDir.FullName, name);
                    var userEditedFile = Path.Combine(_sessionImageService.UserEditedDir.FullName, name);
                    var finalFile = Path.Combine(_sessionImageService.FinalDir.FullName, name);

                    if (!await _imageProcessing.CreateFinalImage(settings.OriginalFile, originalCroppedFile, width, height,
                            model.UserMatrix))
                        return false;
                    settings.OriginalCroppedFile = originalCroppedFile;

                    // An edited photo keeps the pre-processed file the editor left, which its preview
                    // started from.
                    if (!model.IsEdited || !File.Exists(settings.PreProcessedFile))
                    {
                        if (!await _imageProcessing.CreatePreProcessedImage(settings.OriginalFile, preProcessedFile,
                                settings.TonalAdjustment, settings.BrightnessContrast, model.PrintImage ? 0 : settings.Rgb,
                                settings.BlackAndWhite))
                            return false;
                        settings.PreProcessedFile = preProcessedFile;
                    }
                    _eventAggregator.GetEvent<UserPhotoEditableEvent>().Publish(Tuple.Create(model.ObjectId, true));

                    // AdjustColors faults when it fails, which the catch below reports.
                    File.Copy(settings.PreProcessedFile, userEditedFile, true);
                    await _imageProcessing.AdjustColors(userEditedFile, settings.ColorAdjustmentsModel, settings.BlackAndWhite);
                    settings.UserEditedFile = userEditedFile;

                    if (!await _imageProcessing.CreateFinalImage(userEditedFile, finalFile, width, height, model.UserMatrix))
                        return false;
                    settings.FinalFile = finalFile;
                    settings.PreviewBitmapSource = _imageProcessing.GetBitmapSource(finalFile);

                    // GreenOnly prints passed photos, GreenAndYellow also warnings, Off none.
                    var autoPrint = SettingsModelValue.AutoPrintValue;
                    if (model.ProcessAutoPrint && autoPrint != AutoPrint.Off && model.BiometricsStatus <= (int)autoPrint)
                    {
                        model.TurnOffAutoPrint();
                        Application.Current.Dispatcher.Invoke(() => Print(model));
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    _loggerFacade.Error(exception, "UserService::ProcessUserPhotoAsync(" + settings.OriginalFile + ")");
                    return false;
                }
                finally
                {
                    model.IsLoading = false;
                }
            });
        }

        #endregion
    }
}
