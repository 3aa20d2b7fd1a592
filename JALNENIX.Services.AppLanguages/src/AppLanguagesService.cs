/*
 * Loads the language list from a JSON resource file and checks that at least one entry is enabled
 * and one is marked default. It then exposes those languages together with two text converters and
 * a SupportedLangs collection. The constructor also makes the default culture the process-wide
 * default for threads. SetCurrentLanguage picks the current language by name and stores its
 * culture in a static field. CurrentCultureInfo therefore reflects the last selection made through
 * any instance, and reads as en-US until one is made.
 */
using System.IO;
using System.Linq;
using IXVONO.I18N;
using IXVONO.I18N.Models;
using Newtonsoft.Json;
using JALNENIX.Services.AppLanguages.Models;
using JALNENIX.Services.Extensions;
using System.Collections.Generic;
using System.Globalization;

namespace JALNENIX.Services.AppLanguages
{
    public class AppLanguagesService : IAppLanguagesService
    {
        public List<AppSupportedLang> AllAppSupportedLangs { get; }
        public List<AppSupportedLang> EnabledAppSupportedLangs { get; }
        public AppSupportedLang DefaultAppSupportedLang { get; }
        public AppSupportedLang CurrentAppSupportedLang { get; set; }

        /// <summary>
        /// Shared by all instances, written by SetCurrentLanguage and read through
        /// CurrentCultureInfo; volatile so other threads see the latest culture.
        /// </summary>
        private static volatile CultureInfo _cultureInfo;
        public static CultureInfo CurrentCultureInfo
        {
            get
            {
                // Double-checked lock: the outer test skips locking once a culture is set, and the
                // inner one stops two threads from both creating the default.
                if (_cultureInfo == null)
                {
                    lock (SyncRoot)
                    {
                        if (_cultureInfo == null)
                        {
                            _cultureInfo = new CultureInfo("en-US");
                        }
                    }
                }
                return _cultureInfo;
            }
        }
        private static readonly object SyncRoot = new object();

        public ViewTextConverter ViewTextConverter { get; }
        public ProductTextConverter ProductTextConverter { get; }
        public SupportedLangs SupportedLangs { get; }

        public AppLanguagesService(string settingsPath)
        {
            string fileNamePath = "./Res/Languages/AppSupportedLangs.json".GetResourceFilePath();

            if (!File.Exists(fileNamePath))
            {
                throw new FileNotFoundException(fileNamePath);
            }

            string json = File.ReadAllText(fileNamePath);
            // A JSON literal null leaves this list null, and the Where call below then throws
            // ArgumentNullException.
            AllAppSupportedLangs = JsonConvert.DeserializeObject<List<AppSupportedLang>>(json);

            EnabledAppSupportedLangs = AllAppSupportedLangs.Where(x => x.IsEnabled).ToList();
            if (EnabledAppSupportedLangs == null || EnabledAppSupportedLangs.Count == 0)
            {
                throw new InvalidDataException("No enabled languages were found");
            }

            // Searched among all entries, not only enabled ones; if several are flagged, the first
            // in file order wins.
            DefaultAppSupportedLang = AllAppSupportedLangs.FirstOrDefault(x => x.IsDefault);
            if (DefaultAppSupportedLang == null)
            {
                throw new InvalidDataException("A culture must be selected");
            }

            ViewTextConverter = new ViewTextConverter();

            ProductTextConverter = ProductTextConverter.Instance;

            // Threads that never set their own culture use the default language for formatting and
            // resource lookup.
            CultureInfo.DefaultThreadCurrentCulture = DefaultAppSupportedLang.CultureInfo;
            CultureInfo.DefaultThreadCurrentUICulture = DefaultAppSupportedLang.CultureInfo;

            SupportedLangs = new SupportedLangs(new SupportedLang
            {
                CultureInfo = DefaultAppSupportedLang.CultureInfo
            });
            foreach (AppSupportedLang item in EnabledAppSupportedLangs)
            {
                SupportedLangs.Add(new SupportedLang
                {
                    CultureInfo = item.CultureInfo
                });
            }
        }

        /// <summary>
        /// An unknown or disabled name keeps the current language, or uses the default if none was
        /// chosen yet. Selecting a language clears the Selected flags of the others (SupportedLangs
        /// does that).
        /// </summary>
        public void SetCurrentLanguage(string languageName)
        {
            // LanguageName is the culture's Name, compared with ordinal, case-sensitive equality:
            // "en-US" matches, while "en-us" does not and falls through to the branches below.
            AppSupportedLang selectedAppSupportedLang = EnabledAppSupportedLangs.FirstOrDefault(x => x.LanguageName == languageName);

            if (selectedAppSupportedLang != null)
            {
                CurrentAppSupportedLang = selectedAppSupportedLang;
                SupportedLang supportedLang = SupportedLangs.Languages.FirstOrDefault(x => x.CultureInfo.Equals(selectedAppSupportedLang.CultureInfo));
                if (supportedLang != null)
                {
                    supportedLang.Selected = true;
                }
            }
            else if (CurrentAppSupportedLang == null)
            {
                CurrentAppSupportedLang = DefaultAppSupportedLang;
            }

            // Runs on every call, so an unmatched name still refreshes the static culture from the
            // current language.
            _cultureInfo = CurrentAppSupportedLang.CultureInfo;
        }
    }
}
