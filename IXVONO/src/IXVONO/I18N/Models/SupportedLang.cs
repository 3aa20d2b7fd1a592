using System.ComponentModel;
using System.Globalization;

namespace IXVONO.I18N.Models
{
    /// <summary>
    /// One language of the application; SupportedLangs listens to Selected.
    /// </summary>
    public class SupportedLang : INotifyPropertyChanged
    {
        private bool _selected;

        public CultureInfo CultureInfo { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // Only a real change raises PropertyChanged, so setting the current value again
                // sends SupportedLangs no notice.
                if (_selected == value) return;
                _selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
