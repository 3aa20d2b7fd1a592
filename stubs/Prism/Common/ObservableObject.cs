// Stand-in for Prism 7 (WPF), which is not available here: ObservableObject<T>.
using System.Collections.Generic;
using System.ComponentModel;

namespace Prism.Common
{
    /// <summary>
    /// A value that raises PropertyChanged ("Value") when it changes; the sender is this object.
    /// </summary>
    public class ObservableObject<T> : INotifyPropertyChanged
    {
        private T _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
