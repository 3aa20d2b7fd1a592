/*
 * Runs an admin-password dialog in one of two modes chosen by the caller through the navigation
 * parameter: setting a new password, or checking one against the stored value. OnNavigatedTo takes
 * the callback and the mode from the first navigation parameter and clears any earlier error. OK
 * reads the text from the PasswordBox passed as the command parameter. In set mode it stores and
 * saves that text; otherwise it compares the text with the stored password. A success or Back
 * reports true or false through the callback and deactivates the password view in the dialog
 * region. A wrong password only shows the error, which clears once the text changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Modules.User.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class PasswordViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// Kept from the last navigation that carried a PasswordNavParam, and reused if a later
        /// navigation does not carry one.
        /// </summary>
        private Action<bool> _responseCallback;
        private bool _showError;
        private bool _setPassword;

        public DelegateCommand<object> OkCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand PasswordChangedCommand { get; }

        public bool ShowError
        {
            get => _showError;
            set
            {
                if (_showError == value) return;
                _showError = value;
                RaisePropertyChanged();
            }
        }

        public bool SetPassword
        {
            get => _setPassword;
            set
            {
                if (_setPassword == value) return;
                _setPassword = value;
                RaisePropertyChanged();
            }
        }

        public PasswordViewModel(IRegionManager regionManager, IUserSettingsService userSettingsService)
        {
            _regionManager = regionManager;
            _userSettingsService = userSettingsService;
            OkCommand = new DelegateCommand<object>(OnOk);
            BackCommand = new DelegateCommand(OnBack);
            PasswordChangedCommand = new DelegateCommand(OnPasswordChanged);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // First() throws if the navigation carried no parameters, and only the first entry is
            // examined.
            var parameters = navigationContext.Parameters.First();
            if (parameters.Value is PasswordNavParam passwordNavParam)
            {
                _responseCallback = passwordNavParam.ResponseCallback;
                SetPassword = passwordNavParam.SetPassword;
            }

            // The error is reset on every navigation because IsNavigationTarget returns true, so
            // the same instance is reused.
            ShowError = false;
            RaisePropertyChanged(nameof(ShowError));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnOk(object obj)
        {

            // The view passes the PasswordBox itself because its Password property cannot be
            // bound; any other parameter makes OK do nothing.
            if (obj is PasswordBox passwordBox)
            {
                string password = passwordBox.Password;
                if (SetPassword)
                {
                    // In set mode any text, including an empty one, is stored and saved without a
                    // comparison.
                    _userSettingsService.UserSettingsModelValue.AdminPassword = password;
                    _userSettingsService.SaveUserSettings();
                    _responseCallback?.Invoke(true);
                    ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion, UserModule.PasswordView);
                }
                else
                {
                    // This is plain string equality, so the match is case-sensitive: "Admin" does
                    // not match "admin".
                    if (password != _userSettingsService.UserSettingsModelValue.AdminPassword)
                    {
                        // On a mismatch the dialog stays open and the callback is not called.
                        ShowError = true;
                        RaisePropertyChanged(nameof(ShowError));
                    }
                    else
                    {
                        _responseCallback?.Invoke(true);
                        ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion, UserModule.PasswordView);
                    }
                }
            }
        }

        private void OnBack()
        {
            // False tells the caller that the dialog was left without a password being accepted.
            _responseCallback?.Invoke(false);
            ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion, UserModule.PasswordView);
        }

        private void OnPasswordChanged()
        {
            // Typing after an error hides the error; if no error is shown, nothing is raised.
            if (ShowError)
            {
                ShowError = false;
                RaisePropertyChanged(nameof(ShowError));
            }
        }
    }
}
