/*
 * Checks AppLanguagesService, which reads the enabled languages from a JSON file, keeps a
 * SupportedLangs list with one selected entry, and raises LanguageChanged when SetCurrentLanguage
 * picks another enabled language. Selecting a language also sets the thread and default thread
 * cultures, so a test that changes them sets English back afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IXVONO.I18N.Models;
using JALNENIX.Services.AppLanguages;
using Xunit;

namespace JALNENIX.Tests.Languages
{
    public class AppLanguagesServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a freshly loaded service;
        /// only the culture settings are shared between tests.
        /// </summary>
        private readonly AppLanguagesService _service = new AppLanguagesService("./Res/Languages/AppSupportedLangs.json");

        [Fact]
        public void Loads_EnabledLanguagesAndDefault()
        {
            Assert.Equal(new[] { "en-US", "fr-CA" }, _service.EnabledAppSupportedLangs.Select(x => x.LanguageName));
            Assert.Equal("en-US", _service.DefaultAppSupportedLang.LanguageName);
            Assert.Equal("en-US", _service.SupportedLangs.Selected.CultureInfo.Name);
        }

        [Fact]
        public void SetCurrentLanguage_SelectsAnEnabledLanguageAndRaisesLanguageChanged()
        {
            var changes = new List<SupportedLang>();
            _service.SupportedLangs.LanguageChanged += changes.Add;

            _service.SetCurrentLanguage("fr-CA");
            _service.SetCurrentLanguage("en-US");

            Assert.Equal(new[] { "fr-CA", "en-US" }, changes.Select(x => x.CultureInfo.Name));
            Assert.Equal("en-US", _service.SupportedLangs.Selected.CultureInfo.Name);
            // Exactly one entry carries the Selected flag after switching back.
            Assert.Single(_service.SupportedLangs.Languages, x => x.Selected);
            Assert.Equal("en-US", _service.CurrentAppSupportedLang.LanguageName);
        }

        [Fact]
        public void SetCurrentLanguage_ThreadCulturesFollowTheSelectedLanguage()
        {
            try
            {
                _service.SetCurrentLanguage("fr-CA");

                Assert.Equal(("fr-CA", "fr-CA", "fr-CA"),
                    (CultureInfo.CurrentCulture.Name, CultureInfo.DefaultThreadCurrentCulture.Name, CultureInfo.DefaultThreadCurrentUICulture.Name));
                // A number shown in the selected language ("1,5") reads back with the thread culture.
                Assert.Equal(1.5, double.Parse(1.5.ToString(_service.CurrentAppSupportedLang.CultureInfo)));
            }
            finally
            {
                // DefaultThreadCurrentCulture is process-wide, so French would otherwise carry
                // into tests that parse or format numbers.
                _service.SetCurrentLanguage("en-US");
            }
        }

        [Fact]
        public void SetCurrentLanguage_WithAnUnknownNameKeepsTheCurrentLanguage()
        {
            // With French chosen first, an unknown name must neither move the selection nor raise
            // an event.
            _service.SetCurrentLanguage("fr-CA");
            var changes = new List<SupportedLang>();
            _service.SupportedLangs.LanguageChanged += changes.Add;

            _service.SetCurrentLanguage("de-DE");

            Assert.Empty(changes);
            Assert.Equal("fr-CA", _service.CurrentAppSupportedLang.LanguageName);
            Assert.Equal("fr-CA", _service.SupportedLangs.Selected.CultureInfo.Name);
        }

        [Fact]
        public void SetCurrentLanguage_WithAnUnknownNameFirstFallsBackToTheDefault()
        {
            // On a fresh service the unknown name leaves the default, en-US, as the current
            // language.
            _service.SetCurrentLanguage("de-DE");

            Assert.Equal("en-US", _service.CurrentAppSupportedLang.LanguageName);
        }
    }
}
