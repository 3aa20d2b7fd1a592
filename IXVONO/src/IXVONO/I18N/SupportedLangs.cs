using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using IXVONO.I18N.Models;

namespace IXVONO.I18N
{
    /// <summary>
    /// The languages the texts can be shown in. Setting an item's Selected flag makes it the
    /// selected language: the other flags are cleared, the current and default thread cultures
    /// follow it and LanguageChanged is raised.
    /// </summary>
    public class SupportedLangs
    {
        private readonly List<SupportedLang> _languages = new List<SupportedLang>();

        public SupportedLangs(SupportedLang defaultLang)
        {
            Default = defaultLang;
            Add(defaultLang);
        }

        public event Action<SupportedLang> LanguageChanged;

        public SupportedLang Default { get; }

        public IEnumerable<SupportedLang> Languages => _languages;

        /// <summary>
        /// The default until a language is selected.
        /// </summary>
        public SupportedLang Selected => _languages.FirstOrDefault(x => x.Selected) ?? Default;

        public void Add(SupportedLang lang)
        {
            _languages.Add(lang);
            lang.PropertyChanged += OnLanguagePropertyChanged;
        }

        private void OnLanguagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SupportedLang lang = (SupportedLang)sender;
            if (e.PropertyName != nameof(SupportedLang.Selected) || !lang.Selected) return;

            foreach (SupportedLang other in _languages.Where(x => x != lang))
            {
                other.Selected = false;
            }
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = lang.CultureInfo;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = lang.CultureInfo;
            LanguageChanged?.Invoke(lang);
        }
    }
}
