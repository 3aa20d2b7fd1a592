/*
 * Loads and saves the user, brand, color-adjustment and SD-card settings as JSON files and keeps
 * each one in a public property. Each load tries the user file, then its backup, then (for user
 * settings and brands) the installed default file, and finally built-in values. Each save writes
 * the user file first. A background task then re-reads it with no fallbacks and copies it over the
 * backup only if it parsed, so the backup only ever receives a copy that read back. The
 * constructor runs every load once, migrates a few stored values, and writes settings files that
 * are missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Models;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using Newtonsoft.Json;
using Prism.Events;
using Formatting = Newtonsoft.Json.Formatting;

namespace JALNENIX.Modules.User.Services
{
    public class UserSettingsService : IUserSettingsService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILoggerFacade _loggerFacade;

        /// <summary>
        /// Only the reference is read-only. Its contents can be changed and are written to disk by
        /// SaveUserSettings.
        /// </summary>
        public UserSettingsModel UserSettingsModelValue { get; }
        public SessionImageServiceSettings SessionImageSettings { get; }
        /// <summary>
        /// Replaced only at construction and by SaveDefaultColorAdjustments after a successful
        /// write.
        /// </summary>
        public IColorAdjustments DefaultColorAdjustments { get; private set; }
        public List<BrandModel> BrandModels { get; set; }
        public DateTime Timeout { get; set; }

        /// <summary>
        /// Keyed by brand name, and read with the dictionary's default ordinal, case-sensitive
        /// comparer. The constructor looks up the default brand's Name here, so the keys must match
        /// BrandModel.Name exactly.
        /// </summary>
        public Dictionary<string, List<BrandSettingsModel>> BrandSettingsModels { get; set; }
        public List<BrandSettingsModel> CurrentBrandSettingsModels { get; set; }
        public SDCardModel SDCardModelValue { get; set; }

        // Files with default values, included in installation!
        private readonly string _defaultBrandFile = "./Res/Brand.json".GetResourceFilePath();
        /// <summary>
        /// This is the brand file that saves write. The installed default brand file above is only
        /// read as a fallback and never written.
        /// </summary>
        private readonly string _userBrandFile = "./Res/Brand_User.json".GetResourceFilePath();
        private readonly string _sdCardFile = "./Res/SDCard.json".GetResourceFilePath();
        private readonly string _colorAdjustmentsFile = "./Res/ColorAdjustment.json".GetResourceFilePath();
        private readonly string _defaultUserSettingsFile = "./Res/UserSettings.json".GetResourceFilePath();
        private readonly string _userSettingsFile = "./Res/UserSettings_User.json".GetResourceFilePath();

        // Keeps a brand save's write apart from the background backup of the save before it.
        private readonly object _brandFileLock = new object();

        /// <summary>
        /// Order matters. User settings load first because the MaxImageSize migration saves them.
        /// BrandSettingsModels loads before the brands because the default brand's settings are
        /// looked up in it.
        /// </summary>
        public UserSettingsService(IEventAggregator eventAggregator, ILoggerFacade loggerFacade)
        {
            _eventAggregator = eventAggregator;
            _loggerFacade = loggerFacade;

            // Read without a try, so a missing or malformed file makes the constructor throw; the
            // other settings fall back instead.
            SessionImageSettings =
                JsonConvert.DeserializeObject<SessionImageServiceSettings>(
                    File.ReadAllText("./Res/SessionImageServiceSettings.json".GetResourceFilePath()));

            // Cannot be null, because the true flag walks the user file, its backup, the install
            // default and then built-in values.
            UserSettingsModelValue = LoadUserSettings(true);
            // The installed defaults are read separately for the migration below, even when the
            // load above already fell back to them.
            var defaultFile = DeserializeUserSettings(_defaultUserSettingsFile);
            if (UserSettingsModelValue != null && defaultFile != null)
            {
                // Override current value with default from installation.
                if (UserSettingsModelValue.MaxImageSize == 3000 && UserSettingsModelValue.MaxImageSize != defaultFile.MaxImageSize)
                {
                    UserSettingsModelValue.MaxImageSize = defaultFile.MaxImageSize;
                    SaveUserSettings();
                }
            }

            // When LoadColorAdjustments(true) had to fall back, it also writes the file, which
            // publishes DefaultColorAdjustmentsChangedEvent during construction.
            DefaultColorAdjustments = LoadColorAdjustments(true);

            //BrandSettings

            BrandSettingsModels =
                JsonConvert.DeserializeObject<Dictionary<string, List<BrandSettingsModel>>>(
                    File.ReadAllText("./Res/BrandSettings.json".GetResourceFilePath()));

            // Never null here. When no brand file was readable, the list comes from the install
            // file or from a single built-in default brand.
            BrandModels = LoadBrands(true);
            // Only a missing user file triggers this save. If the file exists but was unreadable,
            // the fallback list stays in memory only until the next SaveBrand.
            if (!File.Exists(_userBrandFile))
            {
                SaveBrand();
            }

            // Older installations use the brand name "Priravik Office"; rename it to "Priravik"
            var curBrand = BrandModels.FirstOrDefault(x => x.Name == "Priravik Office");
            // The rename is saved at once, so this migration runs only on the first start that
            // still has the old name.
            if (curBrand != null)
            {
                curBrand.Name = "Priravik";
                SaveBrand();
            }

            // When several brands are marked default, the first one in list order wins.
            var defaultBrand = BrandModels.FirstOrDefault(x => x.IsDefault == true);
            if (defaultBrand != null)
            {
                // If the default brand has no entry here, CurrentBrandSettingsModels stays null.
                // The first-entry fallback below is used only when no brand is marked default.
                if (BrandSettingsModels.ContainsKey(defaultBrand.Name))
                {
                    CurrentBrandSettingsModels = BrandSettingsModels[defaultBrand.Name];
                }
            }
            else if (BrandSettingsModels.Any())
            {
                // Which entry comes first follows the dictionary's enumeration order, not the
                // brand list's order.
                CurrentBrandSettingsModels = BrandSettingsModels.Values.First();
            }

            // There is no install file for the SD card, so after the user file and its backup a
            // built-in card type is used. As with brands, the file is written here only when it is
            // missing.
            SDCardModelValue = LoadSDCard(true);
            if (!File.Exists(_sdCardFile))
            {
                SaveSDCard();
            }
        }

        #region Settings Files Loading/Saving

        /// <summary>
        /// Write the default color adjustments to a file.
        /// </summary>
        /// <param name="model"></param>
        public void SaveDefaultColorAdjustments(IColorAdjustments model)
        {
            try
            {
                // A null model is ignored silently: nothing is written, published or logged.
                if (model != null)
                {
                    var serializeObject = JsonConvert.SerializeObject(model, Formatting.Indented);
                    if (!string.IsNullOrEmpty(serializeObject))
                    {
                        File.WriteAllText(_colorAdjustmentsFile, serializeObject);
                        // The property and the event change only after the write has succeeded. If
                        // WriteAllText throws, subscribers and DefaultColorAdjustments keep the
                        // old value and the error is only logged.
                        DefaultColorAdjustments = model;
                        _eventAggregator.GetEvent<DefaultColorAdjustmentsChangedEvent>().Publish(DefaultColorAdjustments);
                        // The check reads only the primary file (false disables the fallbacks), so
                        // a write that does not parse back leaves the previous backup untouched.
                        Task.Run(() =>
                        {
                            var verify = LoadColorAdjustments(false);
                            if (verify != null)
                            {
                                File.Copy(_colorAdjustmentsFile, _colorAdjustmentsFile.GetBackupFile(), true);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::SaveDefaultColorAdjustments() exception {ex}");
            }
        }

        /// <summary>
        /// Check to see if it's time to run a scheduled reboot
        /// </summary>
        /// <returns>true if scheduled reboot time has been reached</returns>
        public bool IsScheduledReboot()
        {
            try
            {
                var doc = new XmlDocument();
                // LaunchpadAppSettings holds the path of an XML file. Load or parse errors end in
                // the catch, and the method returns false.
                doc.Load(UserSettingsModelValue.LaunchpadAppSettings);

                // Only the first DailyRebootTimeHour element anywhere in the document is used. If
                // there is none, the indexer returns null, and the exception that follows also
                // ends in false.
                string storedTime = doc.GetElementsByTagName("DailyRebootTimeHour")[0].InnerText;

                // The hour is 0 to 23 with no padding and is compared exactly. At 14:35 the stored
                // text must be "14", and every call during that hour returns true.
                if (DateTime.Now.Hour.ToString().Equals(storedTime))
                    return true;
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::IsScheduledReboot() exception {ex}");
            }

            return false;
        }


        /// <summary>
        /// Returns null for a missing file, empty text, JSON null, or a read or parse error; only
        /// errors are logged. Swallowing them lets the caller move on to the next fallback.
        /// </summary>
        private IColorAdjustments DeserializeColorAdjustments(string filename)
        {
            IColorAdjustments retVal = null;

            try
            {
                if (File.Exists(filename))
                {
                    var value = File.ReadAllText(filename);
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = JsonConvert.DeserializeObject<ColorAdjustmentsModel>(value);
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::DeserializeIColorAdjustments({filename}) exception {ex}");
            }

            return retVal;
        }

        /// <summary>
        /// With false, as the save checks use it, only the primary file is read and the result may
        /// be null. With true it never returns null, and when the primary failed it saves whatever
        /// it found, so a value recovered from the backup is written back to the primary file.
        /// </summary>
        private IColorAdjustments LoadColorAdjustments(bool defaultValue)
        {
            var retVal = DeserializeColorAdjustments(_colorAdjustmentsFile);
            if (retVal == null && defaultValue)
            {
                // If the normal deserialize doesn't work, try deserializing from the backup file
                retVal = DeserializeColorAdjustments(_colorAdjustmentsFile.GetBackupFile());

                // Empty file. We need defaults, but those are in the model.
                if (retVal == null)
                {
                    // A new ColorAdjustmentsModel leaves all five values at 0, since its
                    // properties have no initializers.
                    retVal = new ColorAdjustmentsModel();
                }

                SaveDefaultColorAdjustments(retVal);
            }

            return retVal;
        }


        /// <summary>
        /// Works like DeserializeColorAdjustments. An empty JSON array gives an empty list rather
        /// than null, so it ends the fallback chain.
        /// </summary>
        private List<BrandModel> DeserializeBrands(string filename)
        {
            List<BrandModel> retVal = null;

            try
            {
                if (File.Exists(filename))
                {
                    var value = File.ReadAllText(filename);
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = JsonConvert.DeserializeObject<List<BrandModel>>(value);
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::DeserializeBrands({filename}) exception {ex}");
            }

            return retVal;
        }

        /// <summary>
        /// Unlike LoadColorAdjustments, this does not save a recovered list; the constructor
        /// decides whether to write.
        /// </summary>
        private List<BrandModel> LoadBrands(bool defaultValue)
        {
            var retVal = DeserializeBrands(_userBrandFile);
            if (retVal == null && defaultValue)
            {
                retVal = DeserializeBrands(_userBrandFile.GetBackupFile());
                // If neither file works AND RETVAL IS NULL, load it from the default (i.e. install) file
                if (retVal == null)
                {
                    retVal = DeserializeBrands(_defaultBrandFile);
                }

                if (retVal == null)
                {
                    // A single built-in brand, marked both default and enabled so the
                    // constructor's default-brand lookup finds it.
                    retVal = new List<BrandModel>();
                    retVal.Add(
                        new BrandModel
                        {
                            Name = "Channel",
                            Logo = "./Res/Images/IXVONOLogo.png",
                            HomeScreenLogo = "./Res/Images/IXVONO.png",
                            IsDefault = true,
                            IsEnabled = true
                        });
                }
            }

            return retVal;
        }

        /// <summary>
        /// Writes the whole BrandModels list, following the same write, verify and backup sequence
        /// as the other saves.
        /// </summary>
        public void SaveBrand()
        {
            try
            {
                if (BrandModels != null)
                {
                    var serializeObject = JsonConvert.SerializeObject(BrandModels, Formatting.Indented);
                    if (!string.IsNullOrEmpty(serializeObject))
                    {
                        lock (_brandFileLock)
                            File.WriteAllText(_userBrandFile, serializeObject);
                        Task.Run(() =>
                        {
                            lock (_brandFileLock)
                            {
                                // Verification and copy run inside one lock, so the file that gets
                                // copied is the one that was just parsed.
                                var verify = LoadBrands(false);
                                if (verify != null)
                                {
                                    File.Copy(_userBrandFile, _userBrandFile.GetBackupFile(), true);
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::SaveBrands() exception {ex}");
            }
        }

        private SDCardModel DeserializeSDCard(string filename)
        {
            SDCardModel retVal = null;

            try
            {
                if (File.Exists(filename))
                {
                    var value = File.ReadAllText(filename);
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = JsonConvert.DeserializeObject<SDCardModel>(value);
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::DeserializeSdCard({filename}) exception {ex}");
            }

            return retVal;
        }

        /// <summary>
        /// Never writes. The constructor writes only a missing file, and later changes go through
        /// SaveSDCard.
        /// </summary>
        private SDCardModel LoadSDCard(bool defaultValue)
        {
            var retVal = DeserializeSDCard(_sdCardFile);
            if (retVal == null && defaultValue)
            {
                retVal = DeserializeSDCard(_sdCardFile.GetBackupFile());

                if (retVal == null)
                {
                    // The built-in fallback, used only when neither the file nor its backup
                    // parses.
                    retVal = new SDCardModel { SDCard = SDCardType.EZShare };
                }
            }

            return retVal;
        }


        public void SaveSDCard()
        {
            try
            {
                if (SDCardModelValue != null)
                {
                    var serializeObject = JsonConvert.SerializeObject(SDCardModelValue, Formatting.Indented);
                    if (!string.IsNullOrEmpty(serializeObject))
                    {
                        File.WriteAllText(_sdCardFile, serializeObject);
                        Task.Run(() =>
                        {
                            var verify = LoadSDCard(false);
                            if (verify != null)
                            {
                                File.Copy(_sdCardFile, _sdCardFile.GetBackupFile(), true);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::SaveSDCard() exception {ex}");
            }
        }

        /// <summary>
        /// Same contract as the other Deserialize methods. The constructor and ResetPassword also
        /// call it directly on the install file.
        /// </summary>
        private UserSettingsModel DeserializeUserSettings(string filename)
        {
            UserSettingsModel retVal = null;

            try
            {
                if (File.Exists(filename))
                {
                    var value = File.ReadAllText(filename);
                    if (!string.IsNullOrEmpty(value))
                    {
                        retVal = JsonConvert.DeserializeObject<UserSettingsModel>(value);
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::DeserializeUserSettings({filename}) exception {ex}");
            }

            return retVal;
        }

        /// <summary>
        /// With false, only the user file is read, and the result may be null.
        /// </summary>
        private UserSettingsModel LoadUserSettings(bool defaultValue)
        {
            var retVal = DeserializeUserSettings(_userSettingsFile);
            if (retVal == null && defaultValue)
            {
                retVal = DeserializeUserSettings(_userSettingsFile.GetBackupFile());
                if (retVal == null)
                {
                    retVal = DeserializeUserSettings(_defaultUserSettingsFile);
                }

                if (retVal == null)
                {
                    // Used only when no settings file parsed. Nothing here writes these values, so
                    // they reach disk only on a later SaveUserSettings.
                    retVal = new UserSettingsModel
                    {
                        PrinterStatusInterval = 1000,
                        MaxNumberImages = 16,
                        FileExt = new List<string>
                    {
                        ".BMP", ".GIF", ".JPE", ".JPG", ".JPEG", ".PNG", ".TIF", ".TIFF", ".JFIF",
                    },
                        AdminPassword = "4103",
                        QuickSupport = "./TeamViewer/TeamViewerQS.exe",
                        MaxImageSize = 6000,
                        LaunchpadAppSettings = @"C:\DNPPIA\Launchpad\Res\AppSettings.xml"
                    };
                }
            }

            return retVal;
        }

        /// <summary>
        /// Persists the in-memory UserSettingsModelValue, so changes made to it are lost unless
        /// this is called.
        /// </summary>
        public void SaveUserSettings()
        {
            try
            {
                if (UserSettingsModelValue != null)
                {
                    var serializeObject = JsonConvert.SerializeObject(UserSettingsModelValue, Formatting.Indented);
                    if (!string.IsNullOrEmpty(serializeObject))
                    {
                        File.WriteAllText(_userSettingsFile, serializeObject);
                        Task.Run(() =>
                        {
                            var verify = LoadUserSettings(false);
                            if (verify != null)
                            {
                                File.Copy(_userSettingsFile, _userSettingsFile.GetBackupFile(), true);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _loggerFacade.Error($"UserSettingsService::SaveUserSettings() exception {ex}");
            }
        }

        public void ResetPassword()
        {
            // After construction this cannot be true, because the constructor's load always yields
            // a model.
            if (UserSettingsModelValue == null)
            {
                return;
            }
            var defaultFile = DeserializeUserSettings(_defaultUserSettingsFile);
            // Only the admin password is restored, preferring the install file's value and
            // otherwise a built-in one. The save below then writes the whole settings object,
            // including any other unsaved changes.
            UserSettingsModelValue.AdminPassword = defaultFile != null ? defaultFile.AdminPassword : "4103";
            SaveUserSettings();
        }

        #endregion
    }
}
