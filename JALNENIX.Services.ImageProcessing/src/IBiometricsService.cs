using System;
using JALNENIX.Services.Products.Models;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// Finds the face in a photo and checks it against a product's head limits.
    /// </summary>
    public interface IBiometricsService : IDisposable
    {
        /// <summary>
        /// Strictness of later analyses: Low 0, Medium 1, High 2.
        /// </summary>
        void SetBiometrics(int level);

        /// <summary>
        /// The face, crop rectangle (source pixels, the aspect of layout Width × Height) and checks
        /// of <paramref name="imageFile"/> at the current level; null when no face is found or the
        /// file cannot be read.
        /// </summary>
        BiometricsAnalysis Analyse(string imageFile, BiometricsLayout layout);
    }
}
