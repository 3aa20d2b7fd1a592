/*
 * Holds a Wi-Fi card's connected and downloading flags and raises PropertyChanged whenever either
 * flag takes a new value, so bound views or listeners can react. Each setter compares before
 * assigning, so writing an unchanged value raises no event.
 */
using ComponentModel = System.ComponentModel;
using JALNENIX.Interfaces;

namespace JALNENIX.Services.EZShare.Models {
    public class EZShareStatus : IWifiCardStatus, ComponentModel.INotifyPropertyChanged {

        public event ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private bool _IsConnected;
        public bool IsConnected {
            get {
                return this._IsConnected;
            }
            set {
                if (this._IsConnected != value) {
                    this._IsConnected = value;
                    // nameof keeps the reported property name matching the property if it is
                    // renamed.
                    this.OnPropertyChanged(new ComponentModel.PropertyChangedEventArgs(nameof(this.IsConnected)));
                }
            }
        }


        private bool _IsDownloading;
        public bool IsDownloading {
            get {
                return this._IsDownloading;
            }
            set {
                if (this._IsDownloading != value) {
                    this._IsDownloading = value;
                    this.OnPropertyChanged(new ComponentModel.PropertyChangedEventArgs(nameof(this.IsDownloading)));
                }
            }
        }

        protected void OnPropertyChanged(ComponentModel.PropertyChangedEventArgs eventArgs) {
            // With no subscribers the null-conditional call skips raising and throws nothing.
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

    }
}
