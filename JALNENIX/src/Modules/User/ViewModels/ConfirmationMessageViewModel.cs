/*
 * Drives the shared popup that shows a message with up to two buttons and reports the answer. A
 * caller navigates here with a ConfirmationMessageNavParam stored under its type name as key, and
 * OnNavigatedTo copies the callback, button labels and text from it. OK calls the callback with
 * true and Cancel with false, and both then close the popup region view.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Services.AppLanguages;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Linq;

namespace JALNENIX.Modules.User.ViewModels
{
    public class ConfirmationMessageViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IAppLanguagesService _appLanguagesService;
        /// <summary>
        /// Replaced on each navigation, with null when the caller passes none, so an answer reaches
        /// only the caller that opened the current popup.
        /// </summary>
        private System.Action<bool> _responseCallback;
        private string _message;
        private string _primaryButton;
        private string _secondaryButton;
        private bool _showPrimaryButton;
        private bool _showSecondaryButton;
        private bool _showBothButtons;

        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value)) return;
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public string PrimaryButton
        {
            get { return _primaryButton; }
            set
            {
                if (string.Equals(_primaryButton, value)) return;
                _primaryButton = value;
                RaisePropertyChanged(nameof(PrimaryButton));
            }
        }

        public string SecondaryButton
        {
            get { return _secondaryButton; }
            set
            {
                if (string.Equals(_secondaryButton, value)) return;
                _secondaryButton = value;
                RaisePropertyChanged(nameof(SecondaryButton));
            }
        }

        public bool ShowPrimaryButton
        {
            get { return _showPrimaryButton; }
            set
            {
                if (_showPrimaryButton == value) return;
                _showPrimaryButton = value;
                RaisePropertyChanged(nameof(ShowPrimaryButton));
            }
        }

        public bool ShowSecondaryButton
        {
            get { return _showSecondaryButton; }
            set
            {
                if (_showSecondaryButton == value) return;
                _showSecondaryButton = value;
                RaisePropertyChanged(nameof(ShowSecondaryButton));
            }
        }

        public bool ShowBothButtons
        {
            get { return _showBothButtons; }
            set
            {
                if (_showBothButtons == value) return;
                _showBothButtons = value;
                RaisePropertyChanged(nameof(ShowBothButtons));
            }
        }

        public DelegateCommand OkCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public ConfirmationMessageViewModel(IRegionManager regionManager, IAppLanguagesService appLanguagesService)
        {
            _regionManager = regionManager;
            _appLanguagesService = appLanguagesService;
            OkCommand = new DelegateCommand(OnOk);
            CancelCommand = new DelegateCommand(OnCancel);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter is looked up by its type-name key; First throws if it is absent, and a
            // value of another type leaves the popup state unchanged.
            var parameter = navigationContext.Parameters.First(x => x.Key == typeof(ConfirmationMessageNavParam).ToString());
            if (parameter.Value is ConfirmationMessageNavParam model)
            {
                _responseCallback = model.ResponseCallback;
                // Example: the delete prompt passes Yes and No, so ShowBothButtons is true and
                // both single flags are cleared. The copy prompt passes only Cancel, so the
                // secondary button shows alone. With no labels, every button is hidden.
                ShowPrimaryButton = !string.IsNullOrEmpty(model.PrimaryButton);
                ShowSecondaryButton = !string.IsNullOrEmpty(model.SecondaryButton);
                if (ShowPrimaryButton && ShowSecondaryButton)
                {
                    ShowBothButtons = true;
                    ShowPrimaryButton = false;
                    ShowSecondaryButton = false;
                }
                else
                {
                    ShowBothButtons = false;
                }
                PrimaryButton = model.PrimaryButton;
                SecondaryButton = model.SecondaryButton;
                // A key takes priority over literal text and is looked up in the
                // ConfirmationMessage section for the current culture; with neither, the previous
                // message stays.
                if (!string.IsNullOrEmpty(model.Key))
                {
                    Message = _appLanguagesService.ViewTextConverter.GetString("ConfirmationMessage", model.Key, _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                }
                else if (!string.IsNullOrEmpty(model.Message))
                {
                    Message = model.Message;
                }

                // These are raised again because the setters skip equal values, so the view
                // refreshes even when a popup repeats the previous values.
                RaisePropertyChanged(nameof(ShowPrimaryButton));
                RaisePropertyChanged(nameof(ShowSecondaryButton));
                RaisePropertyChanged(nameof(ShowBothButtons));
                RaisePropertyChanged(nameof(PrimaryButton));
                RaisePropertyChanged(nameof(SecondaryButton));
                RaisePropertyChanged(nameof(Message));
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        private void OnOk()
        {
            // The callback runs before the popup closes, so whatever it starts, such as
            // navigation, begins while the popup is still open.
            _responseCallback?.Invoke(true);
            Close();
        }

        private void OnCancel()
        {
            _responseCallback?.Invoke(false);
            Close();
        }

        private void Close()
        {
            ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.ConfirmationMessageView);
        }
    }
}
