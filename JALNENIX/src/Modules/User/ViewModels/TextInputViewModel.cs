/*
 * Popup editor for the text of a TextBoxControlViewModel. On navigation it takes the field view
 * model and a response callback from the parameter, copies the field's text into its own Message
 * (with the placeholder turned into blank) and validates it. Title, ShowError and ErrorMessage are
 * read through from the field view model, so this class raises their change events itself after
 * each validation. OK copies Message back and reports true; Back leaves the field's text untouched
 * and reports false; both then close the popup.
 */
using System;
using System.Linq;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class TextInputViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;

        private Action<bool> _responseCallback;

        private string _message;
        /// <summary>
        /// A public field set only from the navigation parameter; it stays null until a
        /// TextInputNavParam arrives.
        /// </summary>
        public TextBoxControlViewModel TextBoxControlViewModelValue;

        public string Title => TextBoxControlViewModelValue?.Title;
        public string ErrorMessage => TextBoxControlViewModelValue?.ErrorMessage;
        public bool ShowError => TextBoxControlViewModelValue != null && TextBoxControlViewModelValue.ShowError;

        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand OkCommand { get; }
        public DelegateCommand BackCommand { get; }

        public TextInputViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;

            OkCommand = new DelegateCommand(OnOk);
            BackCommand = new DelegateCommand(OnBack);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // First throws InvalidOperationException when no parameter has this key.
            var userTextNavParam = navigationContext.Parameters.First(x => x.Key == typeof(TextInputNavParam).ToString());

            if (userTextNavParam.Value is TextInputNavParam textInputNavParam)
            {
                _responseCallback = textInputNavParam.ResponseCallback;
                TextBoxControlViewModelValue = textInputNavParam.ViewModel;
                Message = TextBoxControlViewModelValue.GetMessage();
            }

            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(Message));
            // Validate needs TextBoxControlViewModelValue to be set, which happens only when the
            // parameter value is a TextInputNavParam.
            Validate();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Validates the popup's own pending Message with blanks allowed, so the field's ShowError
        /// reflects the text before OK is pressed.
        /// </summary>
        public void Validate()
        {
            TextBoxControlViewModelValue.ValidateMessage(true, Message);
            RaisePropertyChanged(nameof(ShowError));
            RaisePropertyChanged(nameof(ErrorMessage));
        }

        private void OnOk()
        {
            // Message is written before the callback runs, because OnConfirmation re-validates
            // from the field's Message.
            TextBoxControlViewModelValue.Message = Message;
            _responseCallback?.Invoke(true);

            ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.TextInputView);
        }

        private void OnBack()
        {
            // The field's Message keeps its old value, but OnConfirmation still runs, restoring
            // the placeholder if needed and re-validating.
            _responseCallback?.Invoke(false);
            ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.TextInputView);
        }
    }
}
