/*
 * Central contract for the user workflow: photos, printing, devices and session state. Photos come
 * in through the FlashAir, EzShare, drive-monitor and session-image loading members. They are
 * processed asynchronously, then printed, copied to USB or deleted. Printing is tracked in a
 * printing collection and a queue grouped by status. The current product, template and settings
 * are exposed alongside hardware, camera, SSID and printer status. Observable collections let
 * views follow changes to photos and print jobs.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading.Tasks;
using JALNENIX.Modules.User.Models;
using JALNENIX.Services.Products.Models;
using System;
using System.Collections.Generic;
using System.Management;

namespace JALNENIX.Modules.User.Services
{
    public interface IUserService
    {
        bool IsCameraConnected { get; }
        string AppVersion { get; }
        string Ssid { get; }

        void RefreshSSID();

        bool HasUserPhotos { get; }

        ProductModel CurrentProductModel { get; set; }
        SettingsModel SettingsModelValue { get; }

        ObservableCollection<UserPhotoModel> UserPhotos { get; }
        PrinterStatusModel PrinterStatusModelValue { get; set; }

        // Collection of Photos currently printing
        ObservableCollection<UserPhotoModel> UserPhotoModelsPrinting { get; }

        /// <summary>
        /// Groups print queue entries by PrintStatus, so Pending, Completed and Failed lists are
        /// each reached through their own key.
        /// </summary>
        Dictionary<PrintStatus, List<PrintQueueModel>> PrintQueueModels { get; }

        bool IsImageSelectionActive { get; set; }

        /// <summary>
        /// The background services are declared in Start/Stop pairs: FlashAir and the drive
        /// monitor.
        /// </summary>
        void StartFlashAirService();
        void StopFlashAirService();
        void StartDriveMonitorService();
        void StopDriveMonitorService();

        string UsbDetected();
        bool CopyToUsb(string drive, UserPhotoModel userPhotoModel);
        void Print(UserPhotoModel userPhotoModel);
        /// <summary>
        /// Awaitable and returns a bool. The processBiometrics flag lets the caller choose whether
        /// the biometric step is part of this call.
        /// </summary>
        Task<bool> ProcessUserPhotoAsync(UserPhotoModel model, bool processBiometrics);
        Bitmap GetFinalPrintImage(UserPhotoModel userPhotoModel);
        void DeleteUserPhoto(UserPhotoModel userPhoto);
        void ClearImageQueue();
        void DeleteDownloadedImages();

        void LoadSessionImages();

        void UpdateQty();

        TemplateLayoutModel GetCurrentTemplate();

        void DisplayNotification(string text);

        Task<HardwareInfoModel> GetHardwareInfo();

        void UpdateUserPhotoImageProcessingSettings();

        void TestPrint();

        UserPhotoModel GetUserPhotoModelByObjectId(Guid objectId);
        /// <summary>
        /// Dispose is declared here as a plain method and the interface does not extend
        /// IDisposable, so a using statement cannot dispose an IUserService.
        /// </summary>
        void Dispose();
        void UpdateBiometrics();
        void UpdateEzShare();
    }
}
