/*
 * Supplies the home-screen logo path from the default brand in user settings, falling back to a
 * bundled image when no brand is marked default. It re-raises the Logo change whenever a
 * BrandEvent is published. It also opens the password view in the dialog region with a callback,
 * and only a confirmed password leads on to the brand view.
 */
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class AppLogoViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserSettingsService _userSettingsService;

        public AppLogoViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IUserSettingsService userSettingsService)
        {
            _regionManager = regionManager;
            _userSettingsService = userSettingsService;

            // Logo is computed on every read, so the handler only has to raise the change
            // notification for bindings to fetch the new path.
            eventAggregator.GetEvent<BrandEvent>().Subscribe(OnBrand);
        }

        public string Logo
        {
            get
            {
                // FirstOrDefault takes the first brand flagged default and ignores any later ones;
                // if none is flagged it yields null and the fallback image is used.
                var brand = _userSettingsService.BrandModels.FirstOrDefault(x => x.IsDefault);
                return brand == null ? "./Res/Images/IXVONO.png".GetResourceFilePath() : brand.HomeScreenLogo.GetResourceFilePath();
            }
        }

        public void ShowPasswordDialog()
        {
            var parameters = new NavigationParameters();
            var navParams = new PasswordNavParam { ResponseCallback = OnConfirmationPassword };
            // The parameter is keyed by the type's full name, so any reader of these parameters
            // must use the same key.
            parameters.Add(typeof(PasswordNavParam).ToString(), navParams);
            _regionManager.RequestNavigate(RegionTokens.DialogRegion.ToString(), UserModule.PasswordView, parameters);
        }

        private void OnConfirmationPassword(bool response)
        {
            if (response)
            {
                _regionManager.RequestNavigate(RegionTokens.DialogRegion.ToString(), UserModule.BrandView);
            }
        }

        private void OnBrand()
        {
            RaisePropertyChanged(nameof(Logo));
        }
    }
}
