using System;
using System.Drawing;
using FaceDetection;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Products.Models;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// Holds the face-detection engine; analyses run one at a time on it.
    /// </summary>
    public class BiometricsService : IBiometricsService
    {
        private readonly ILoggerFacade _loggerFacade;
        /// <summary>
        /// Guards the single detector that all calls share. Only the detection is locked, so
        /// loading and the rules can run at the same time.
        /// </summary>
        private readonly object _lockObject = new object();
        private readonly FaceDetector _faceDetector = new FaceDetector();
        private int _level;

        public BiometricsService(ILoggerFacade loggerFacade)
        {
            _loggerFacade = loggerFacade;
        }

        /// <summary>
        /// Applies to every later Analyse, which passes it on to BiometricsRules.
        /// </summary>
        public void SetBiometrics(int level)
        {
            _level = level;
        }

        /// <summary>
        /// Null both when no face is found and when anything throws; only the log tells them apart.
        /// </summary>
        public BiometricsAnalysis Analyse(string imageFile, BiometricsLayout layout)
        {
            try
            {
                using (var bitmap = ImageProcessing.LoadBitmap(imageFile))
                {
                    var pixels = ImageProcessing.ReadPixels(bitmap);

                    Rectangle? face;
                    lock (_lockObject)
                        face = _faceDetector.Detect(pixels.Data, pixels.Width, pixels.Height, pixels.Stride);

                    if (face == null)
                    {
                        _loggerFacade.Info("BiometricsService: no face in {0}", imageFile);
                        return null;
                    }

                    return BiometricsRules.Analyse(face.Value, bitmap.Width, bitmap.Height, layout, _level);
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "BiometricsService::Analyse({0}) exception", imageFile);
                return null;
            }
        }

        public void Dispose()
        {
            _faceDetector.Dispose();
        }
    }
}
