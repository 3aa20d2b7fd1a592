/*
 * Backs the home screen and ties background services to whether the view is active. IsActive comes
 * through Prism's IActiveAware. Its setter raises IsActiveChanged only on a real change. The
 * handler then starts the FlashAir and drive-monitor services when the view becomes active and
 * stops them when it becomes inactive. Every navigation in refreshes the SSID and updates the view
 * model's own DisplayNumberImagesViewModel.
 */
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Services;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;

namespace JALNENIX.Modules.User.ViewModels
{
    public class HomeViewModel : BindableBase, INavigationAware, Prism.IActiveAware
    {
        /// <summary>
        /// This instance is built in the constructor and kept for the life of the view model.
        /// </summary>
        private DisplayNumberImagesViewModel _displayNumberImagesVM;

        public IUserService UserService { get; }

        public DisplayNumberImagesViewModel DisplayNumberImagesVM
        {
            get => _displayNumberImagesVM;
            set
            {
                if (Equals(_displayNumberImagesVM, value))
                {
                    return;
                }

                _displayNumberImagesVM = value;
                OnPropertyChanged(() => DisplayNumberImagesVM);
            }
        }

        #region================== IsActive
        public HomeViewModel(IUserService userService, ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            UserService = userService;
            // The handler is attached before anything can set IsActive. That way the first
            // activation already starts the services.
            IsActiveChanged += HomeViewModel_IsActiveChanged;
            DisplayNumberImagesVM = new DisplayNumberImagesViewModel(settingsService, eventAggregator);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The SSID is refreshed before the image count update, on every visit, because the
            // instance is reused.
            UserService.RefreshSSID();
            DisplayNumberImagesVM.Update();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler IsActiveChanged;

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                // SetProperty raises PropertyChanged and then calls RaiseIsActiveChanged. That
                // chain is what reaches HomeViewModel_IsActiveChanged.
                SetProperty(ref _isActive, value, RaiseIsActiveChanged);
            }
        }

        public bool KeepAlive => true;

        /// <summary>
        /// Start and stop always come as a pair: FlashAir first, then the drive monitor. Every
        /// deactivation stops both services.
        /// </summary>
        private void HomeViewModel_IsActiveChanged(object sender, EventArgs e)
        {
            if (IsActive)
            {
                UserService.StartFlashAirService();
                UserService.StartDriveMonitorService();
            }
            else
            {
                UserService.StopFlashAirService();
                UserService.StopDriveMonitorService();
            }
        }
        #endregion
    }
}
