/*
 * Describes one language entry from the JSON file. Newtonsoft builds it through the constructor,
 * whose parameter names match the JSON keys. A name that is not a known culture makes the
 * CultureInfo constructor throw CultureNotFoundException.
 */
using System.Globalization;
using IXVONO.I18N;
using IXVONO.I18N.Models;
using Newtonsoft.Json;

namespace JALNENIX.Services.AppLanguages.Models
{
    public class AppSupportedLang
    {
        public string ImagePath { get; }
        public bool IsDefault { get; set; }
        public bool IsEnabled { get; set; }
        public string LanguageName { get { return CultureInfo.Name; } }
        public CultureInfo CultureInfo { get; set; }

        public AppSupportedLang(string languageName, string imagePath, bool isDefault = false, bool isEnabled = true)
        {
            CultureInfo = new CultureInfo(languageName);
            ImagePath = imagePath;
            IsDefault = isDefault;
            IsEnabled = isEnabled;
        }
    }
}
