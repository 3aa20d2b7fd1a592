/*
 * Keeps the user's settings in a JSON file and loads them at construction, trying the main file,
 * then the backup file, then brand defaults. Values missing from a loaded file, and all default
 * values, come from the named brand settings of the user settings service through GetValue, GetInt
 * and GetBool. Each save writes the main file under a lock. A background task then re-reads the
 * file and copies it over the backup only if it parses, so the backup only ever holds a file that
 * deserialized. Restore swaps in the defaults and saves them the same way.
 */
using JALNENIX.Modules.User.Models;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace JALNENIX.Modules.User.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly ILoggerFacade _loggerFacade;
        private readonly IUserSettingsService _userSettingsService;
        
        private string _file = "./Res/Settings.json".GetResourceFilePath();

        // Keeps a save's write apart from the background backup of the save before it.
        private readonly object _fileLock = new object();

        /// <summary>
        /// Current in-memory settings; changes to it reach disk only when SaveSettings runs.
        /// </summary>
        public SettingsModel SettingsModelValue { get; set; }

        public SettingsService(IUserSettingsService userSettingsService, ILoggerFacade loggerFacade)
        {
            _userSettingsService = userSettingsService;
            _loggerFacade = loggerFacade;
            
            //Load data from presistent file
            SettingsModelValue = Load(true);
            
            //Write to file only first time.
            if (File.Exists(_file) == false)
            {
                SaveSettings();
            }
        }

        public void SaveSettings()
        {
            try
            {
                // Nothing is written when the model is null, so both files stay as they were.
                if (SettingsModelValue != null)
                {
                    string json = JsonConvert.SerializeObject(SettingsModelValue, Formatting.Indented);
                    if (string.IsNullOrEmpty(json) == false)
                    {
                        lock (_fileLock)
                            File.WriteAllText(_file, json);
                        
                        // Starts after the write returns and takes the same lock, so its read and
                        // copy cannot interleave with another save's write.
                        Task.Run(() =>
                        {
                            lock (_fileLock)
                            {
                                //Backup is a copy of the last known good settings.
                                SettingsModel data = Load(false);
                                if (data != null)
                                {
                                    File.Copy(_file, _file.GetBackupFile(), true);
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from serialization or the main write are logged and swallowed, so callers
                // see no error.
                this._loggerFacade.Error($"SettingsService::Save() exception {ex.ToString()}");
            }
        }

        public void Restore()
        {
            // Defaults replace the whole model, then go to the main file and, once they re-read,
            // to the backup.
            SettingsModelValue = GetDefaultSettings();
            SaveSettings();
        }

        /// <summary>
        /// With defaultValue true the result is never null. For example, a corrupted main file and
        /// a valid backup give the backup's values. With false, a failed main file gives null.
        /// </summary>
        private SettingsModel Load(bool defaultValue)
        {
            SettingsModel settingsModel = Deserialize(_file);
            if (settingsModel == null && defaultValue == true)
            {
                //It is possible the main file was lost or corrupted, so load the backup
                settingsModel = Deserialize(_file.GetBackupFile());
                if (settingsModel == null)
                {
                    settingsModel = GetDefaultSettings();
                }
            }

            return settingsModel;
        }
        /// <summary>
        /// Returns null for a missing file, empty text, JSON that yields null, or any exception,
        /// which is logged; Load then moves to the next source.
        /// </summary>
        private SettingsModel Deserialize(string filename)
        {
            SettingsModel settingsModel = null;
            try
            {
                if (File.Exists(filename) == true)
                {
                    string data = File.ReadAllText(filename);
                    if (string.IsNullOrEmpty(data) == false)
                    {
                        settingsModel = JsonConvert.DeserializeObject<SettingsModel>(data);

                        if (settingsModel != null)
                        {                
                            //If exist, continue to use persistent data, but if not use i18njson data
                            if (data.Contains("BiometricsValue") == false)
                            {
                                // The parsed number is cast straight to the enum, so an absent or
                                // unparsable brand value gives enum value 0.
                                settingsModel.BiometricsValue = (Biometrics)GetInt("BiometricsValue");
                            }

                            if (data.Contains("Scale") == false)
                            {
                                settingsModel.Scale = GetInt("Scale");
                            }

                            if (data.Contains("MaxNumberDownloadImages") == false)
                            {
                                settingsModel.MaxNumberDownloadImages = GetInt("MaxNumberDownloadImages");
                            }

                            if (data.Contains("AutoProcess") == false)
                            {
                                settingsModel.AutoProcess = GetBool("AutoProcess");
                            }

                            if (data.Contains("DisplayNumberImages") == false)
                            {
                                settingsModel.DisplayNumberImages = GetInt("DisplayNumberImages");
                            }
                        }
                    }
                }
            }  
            catch (Exception ex)
            {
                this._loggerFacade.Error($"SettingsService::Deserialize({filename}) exception {ex.ToString()}");
            }

            return settingsModel;
        }
        public SettingsModel GetDefaultSettings()
        {
            SettingsModel settingsModel = new SettingsModel();

            try
            {
                // Every field is read by name from the brand settings. A name with no entry gives
                // "" from GetValue, then false or 0; for example, no "PrintCopies" entry yields
                // PrintCopies 0.
                settingsModel.AutoPrintValue = (AutoPrint)GetInt("AutoPrintValue");
                settingsModel.BiometricsValue = (Biometrics)GetInt("BiometricsValue");
                settingsModel.AcceptTimeout = GetInt("AcceptTimeout");
                settingsModel.PrintCopies = GetInt("PrintCopies");
                settingsModel.ImageDeletion = GetBool("ImageDeletion");
                settingsModel.CropMarks = GetBool("CropMarks");
                settingsModel.FilenameOnPrint = GetBool("FilenameOnPrint");
                settingsModel.ReceiptPage = GetBool("ReceiptPage");
                settingsModel.TestPrint = GetBool("TestPrint");

                settingsModel.IdTypeVisa = GetBool("IdTypeVisa");
                settingsModel.IdTypeResident = GetBool("IdTypeResident");
                settingsModel.IdTypeCitizenship = GetBool("IdTypeCitizenship");
                settingsModel.IdTypeState = GetBool("IdTypeState");
                settingsModel.IdTypeGeneric = GetBool("IdTypeGeneric");
                settingsModel.IdTypeCustom = GetBool("IdTypeCustom");
                settingsModel.Sound = GetBool("Sound");

                settingsModel.BarcodeTypeValue = (BarcodeType)GetInt("BarcodeTypeValue");
                // Barcode has no brand value and always starts empty.
                settingsModel.Barcode = "";

                settingsModel.LanguageName = GetValue("LanguageName");
                settingsModel.ProductId = GetValue("ProductId");

                settingsModel.LowMedia = GetInt("LowMedia");

                settingsModel.TonalAdjustment = GetBool("TonalAdjustment");
                settingsModel.BrightnessContrast = GetBool("BrightnessContrast");
                settingsModel.DisplayProcessingResults = GetBool("DisplayProcessingResults");

                settingsModel.ScreenBrightness = GetInt("ScreenBrightness");
                settingsModel.Scale = GetInt("Scale");
                settingsModel.MaxNumberDownloadImages = GetInt("MaxNumberDownloadImages");

                settingsModel.AutoProcess = GetBool("AutoProcess");
                settingsModel.BlackAndWhite = GetBool("BlackAndWhite");
                settingsModel.DisplayNumberImages = GetInt("DisplayNumberImages");
            }
            catch (Exception ex)
            {
                // An exception stops filling partway, and the model is still returned with the
                // fields set so far.
                this._loggerFacade.Error($"SettingsService::GetDefaultSettings() exception {ex.ToString()}");
            }

            return settingsModel;
        }

        public bool GetBool(string name)
        {
            // bool.TryParse leaves false on failure, so "", "yes" or a missing entry all read as
            // false, while "True" and "true" both read as true.
            bool.TryParse(GetValue(name), out bool value);
            return value;
        }
        public int GetInt(string name)
        {
            // Likewise 0 on failure or overflow: "12" gives 12, while "1.5" gives 0.
            int.TryParse(GetValue(name), out int value);
            return value;
        }

        public bool IsVisible(string name)
        {
            // False when the service or its list is null or no entry has this exact name; with
            // duplicate names the first entry decides.
            BrandSettingsModel brandSettingsModel = this._userSettingsService?.CurrentBrandSettingsModels?.FirstOrDefault(x => x.Name == name);
            return brandSettingsModel != null && brandSettingsModel.IsVisible;
        }

        private string GetValue(string name)
        {
            // Same first-match lookup as IsVisible; a missing entry gives "" rather than null.
            BrandSettingsModel brandSettingsModel = _userSettingsService?.CurrentBrandSettingsModels?.FirstOrDefault(x => x.Name == name);
            if (brandSettingsModel != null)
            {
                return brandSettingsModel.Value;
            }
            return "";
        }

    }
}
