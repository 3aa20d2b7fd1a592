/*
 * Holds user-level settings and the values derived from them: session image settings, default
 * color adjustments, brand lists and brand settings, SD card model, and a timeout. Separate Save
 * methods persist each part, and there are also scheduled-reboot and password-reset operations.
 */
using System;
using System.Collections.Generic;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Modules.User.Services
{
    public interface IUserSettingsService
    {
        UserSettingsModel UserSettingsModelValue { get; }
        SessionImageServiceSettings SessionImageSettings { get; }
        IColorAdjustments DefaultColorAdjustments { get; }
        List<BrandModel> BrandModels { get; set; }
        /// <summary>
        /// Brand settings lists keyed by string, with CurrentBrandSettingsModels as a separate
        /// settable list.
        /// </summary>
        Dictionary<string, List<BrandSettingsModel>> BrandSettingsModels { get; set; }
        List<BrandSettingsModel> CurrentBrandSettingsModels { get; set; }
        SDCardModel SDCardModelValue { get; set; }
        /// <summary>
        /// Timeout is a DateTime, a point in time rather than a TimeSpan duration.
        /// </summary>
        DateTime Timeout { get; set; }

        void SaveDefaultColorAdjustments(IColorAdjustments model);
        void SaveBrand();
        void SaveSDCard();
        bool IsScheduledReboot();
        void SaveUserSettings();
        void ResetPassword();
    }
}
