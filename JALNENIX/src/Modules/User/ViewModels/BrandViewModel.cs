/*
 * Runs the dialog for choosing the brand and the SD card type. Each navigation reloads the enabled
 * brands, the default brand and the saved card type. OK writes the choices back through the user
 * settings service and closes the dialog, while Cancel only closes it. Choosing a brand makes it
 * the default by name, switches the current brand settings when an entry for it exists, saves,
 * restores the settings and publishes BrandEvent.
 */
using System.Collections.ObjectModel;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Linq;

namespace JALNENIX.Modules.User.ViewModels
{
    public class BrandViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsService _settingsService;
        private readonly IUserSettingsService _userSettingsService;
        private ObservableCollection<BrandModel> _brandModels;
        private BrandModel _brandModelSelected;
        private ObservableCollection<string> _sdCardModels;
        private string _sdCardModelSelected;

        public DelegateCommand OkCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public ObservableCollection<BrandModel> BrandModels
        {
            get { return _brandModels; }
            set
            {
                if (Equals(BrandModels, value)) return;
                _brandModels = value;
                RaisePropertyChanged(nameof(BrandModels));
            }
        }

        public BrandModel BrandModelSelected
        {
            get { return _brandModelSelected; }
            set
            {
                if (Equals(_brandModelSelected, value)) return;
                _brandModelSelected = value;
                RaisePropertyChanged(nameof(BrandModelSelected));
            }
        }

        public ObservableCollection<string> SDCardModels
        {
            get { return _sdCardModels; }
            set
            {
                if (Equals(SDCardModels, value)) return;
                _sdCardModels = value;
                RaisePropertyChanged(nameof(SDCardModels));
            }
        }

        public string SDCardModelSelected
        {
            get { return _sdCardModelSelected; }
            set
            {
                if (string.Equals(_sdCardModelSelected, value)) return;
                _sdCardModelSelected = value;
                RaisePropertyChanged(nameof(SDCardModelSelected));

            }
        }

        public BrandViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IUserSettingsService userSettingsService)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _settingsService = settingsService;
            _userSettingsService = userSettingsService;
            OkCommand = new DelegateCommand(OnOk);
            CancelCommand = new DelegateCommand(OnCancel);

            // The list holds the enum's names, so OnOk can turn the selection back into a value
            // with Enum.Parse.
            SDCardModels = new ObservableCollection<string>(System.Enum.GetNames(typeof(SDCardType)));
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only enabled brands are listed. When no brand is marked default, the selection is
            // null and OnOk leaves the brands as they are.
            BrandModels = new ObservableCollection<BrandModel>(_userSettingsService.BrandModels.Where(x => x.IsEnabled).ToList());
            BrandModelSelected = _userSettingsService.BrandModels.FirstOrDefault(x => x.IsDefault);
            // Preselects the saved card type on each navigation, so a choice left by Cancel is
            // not shown again.
            SDCardModelSelected = _userSettingsService.SDCardModelValue.SDCard.ToString();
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
            if (SDCardModelSelected != null)
            {
                // A name taken from the enum list parses back to its value; the null check covers
                // the case where no card type is selected.
                _userSettingsService.SDCardModelValue.SDCard = (SDCardType)System.Enum.Parse(typeof(SDCardType), SDCardModelSelected);
                _userSettingsService.SaveSDCard();
            }

            if (BrandModelSelected != null)
            {
                // Brands are matched by name: with A, B and C listed and B chosen, B becomes the
                // default and A and C are cleared.
                foreach (var brandModel in _userSettingsService.BrandModels)
                {
                    brandModel.IsDefault = brandModel.Name == BrandModelSelected.Name;
                }

                // When there is no settings entry for the name, the current brand settings stay as
                // they were.
                if (_userSettingsService.BrandSettingsModels.ContainsKey(BrandModelSelected.Name))
                {
                    _userSettingsService.CurrentBrandSettingsModels = _userSettingsService.BrandSettingsModels[BrandModelSelected.Name];
                }

                // Saving happens before Restore and the event, so BrandEvent subscribers run after
                // both.
                _userSettingsService.SaveBrand();
                _settingsService.Restore();
                _eventAggregator.GetEvent<BrandEvent>().Publish();
            }

            // The dialog closes whether or not anything was chosen.
            ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion, UserModule.BrandView);
        }

        /// <summary>
        /// Nothing is saved, and the next visit reloads the saved values.
        /// </summary>
        private void OnCancel()
        {
            ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion, UserModule.BrandView);
        }
    }
}
