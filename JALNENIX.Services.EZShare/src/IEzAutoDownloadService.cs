/*
 * Declares the image download steps the card service calls on each AutoDownload pass, plus the
 * outcome codes of a Wi-Fi settings test.
 */
using JALNENIX.Services.EZShare.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JALNENIX.Services.EZShare
{
    public interface IEzAutoDownloadService
    {
        Task DownloadImages(List<ImageModel> images);

        void RemoveImages(List<ImageModel> images);

        void SetMaxNumberDownloadImages(int value);

        List<ImageModel> GetImages();

        List<ImageModel> GetDownloadImages(List<ImageModel> images);

        ImageModel GetImage(string imageFilename);

        void DeleteAllImages();
    }

    public enum WiFiTestStatus
    {
        Connected,
        NoAccessPoint,
        /// <summary>
        /// Reported whenever connecting to a found access point fails.
        /// </summary>
        InvalidPassword,
        Default
    }
}
