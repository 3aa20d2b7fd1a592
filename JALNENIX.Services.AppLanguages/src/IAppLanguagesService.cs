/*
 * Contract for the language service: the loaded, enabled, default and current languages, the view
 * and product text converters, the SupportedLangs collection, and a method that selects the
 * current language by name.
 */
using JALNENIX.Services.AppLanguages.Models;
using IXVONO.I18N;
using System.Collections.Generic;

namespace JALNENIX.Services.AppLanguages
{
    public interface IAppLanguagesService
    {
        List<AppSupportedLang> AllAppSupportedLangs { get; }
        List<AppSupportedLang> EnabledAppSupportedLangs { get; }
        AppSupportedLang DefaultAppSupportedLang { get; }
        AppSupportedLang CurrentAppSupportedLang { get; set; }
        ViewTextConverter ViewTextConverter { get; }
        ProductTextConverter ProductTextConverter { get; }
        SupportedLangs SupportedLangs { get; }
        void SetCurrentLanguage(string languageName);
    }
}
