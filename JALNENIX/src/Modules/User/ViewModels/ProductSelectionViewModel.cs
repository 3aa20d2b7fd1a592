/*
 * Turns the product service's catalogue into one bindable list per product type for a product
 * selection screen, and sends the chosen product to the rest of the app. Each time Prism navigates
 * to the view, OnNavigatedTo rebuilds every list and drops one generic print product unless the
 * printer reports one of two paper types. Each Show flag pairs a settings switch with a non-empty
 * list, so a section appears only when enabled and populated. Choosing a product navigates the
 * home region back to the home view and publishes CurrentProductChangedEvent, except for one
 * product id, which first shows a confirmation popup and publishes only from its callback.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Printer;
using JALNENIX.Services.Products;
using JALNENIX.Services.Products.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace JALNENIX.Modules.User.ViewModels
{
    /// <summary>
    /// Prism calls the INavigationAware members when the view enters or leaves a region.
    /// </summary>
    public class ProductSelectionViewModel : BindableBase, INavigationAware
    {
        #region Services

        private readonly IRegionManager _regionManager;
        private readonly IUserService _userService;
        private readonly IProductService _productService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Not readonly because it is taken from the navigation context in OnNavigatedTo; it stays
        /// null until the first navigation.
        /// </summary>
        private IRegionNavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPrinterService _printerService;
        /// <summary>
        /// Holds the product chosen in OnSelectedProduct until the popup calls OnConfirmation.
        /// </summary>
        private ProductModel _productModelSelected;

        #endregion

        #region Properties

        private ObservableCollection<ProductModel> _passportProductModels;
        public ObservableCollection<ProductModel> PassportProductModels
        {
            get => _passportProductModels;
            set
            {
                // ObservableCollection does not override Equals, so this compares references; the
                // fresh collections built in OnNavigatedTo always pass it.
                if (Equals(PassportProductModels, value)) return;
                _passportProductModels = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PassportProductModels)));
            }
        }

        private ObservableCollection<ProductModel> _visaProductModels;
        public ObservableCollection<ProductModel> VisaProductModels
        {
            get => _visaProductModels;
            set
            {
                if (Equals(VisaProductModels, value)) return;
                _visaProductModels = value;
                // ShowVisa is raised with the list because its value depends on this collection's
                // count.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowVisa)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisaProductModels)));
            }
        }

        /// <summary>
        /// For a null list the lifted comparison null &gt; 0 gives false, so the flag is false
        /// until OnNavigatedTo fills the lists; with the setting on and 2 visa products it is true,
        /// and with 0 it is false.
        /// </summary>
        public bool ShowVisa => _settingsService.SettingsModelValue.IdTypeVisa && VisaProductModels?.Count > 0;

        private ObservableCollection<ProductModel> _residentProductModels;
        public ObservableCollection<ProductModel> ResidentProductModels
        {
            get => _residentProductModels;
            set
            {
                if (Equals(ResidentProductModels, value)) return;
                _residentProductModels = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowResident)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ResidentProductModels)));
            }
        }

        public bool ShowResident => _settingsService.SettingsModelValue.IdTypeResident && ResidentProductModels?.Count > 0;

        private ObservableCollection<ProductModel> _citizenshipProductModels;
        public ObservableCollection<ProductModel> CitizenshipProductModels
        {
            get => _citizenshipProductModels;
            set
            {
                if (Equals(CitizenshipProductModels, value)) return;
                _citizenshipProductModels = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowCitizenship)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CitizenshipProductModels)));
            }
        }
        public bool ShowCitizenship => _settingsService.SettingsModelValue.IdTypeCitizenship && CitizenshipProductModels?.Count > 0;

        private ObservableCollection<ProductModel> _stateProductModels;
        public ObservableCollection<ProductModel> StateProductModels
        {
            get => _stateProductModels;
            set
            {
                if (Equals(StateProductModels, value)) return;
                _stateProductModels = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowState)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(StateProductModels)));
            }
        }

        /// <summary>
        /// Same rule as ShowVisa: the settings switch and a non-empty list must both hold.
        /// </summary>
        public bool ShowState => _settingsService.SettingsModelValue.IdTypeState && StateProductModels?.Count > 0;

        private ObservableCollection<ProductModel> _genericProductModels;
        public ObservableCollection<ProductModel> GenericProductModels
        {
            get => _genericProductModels;
            set
            {
                if (Equals(GenericProductModels, value)) return;
                _genericProductModels = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowGeneric)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GenericProductModels)));
            }
        }

        private ObservableCollection<ProductModel> _customProductModels;
        public ObservableCollection<ProductModel> CustomProductModels
        {
            get => _customProductModels;
            set
            {
                if (Equals(CustomProductModels, value)) return;
                _customProductModels = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowCustom)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CustomProductModels)));
            }
        }

        /// <summary>
        /// These two are declared after both collections, but their setters already raise them.
        /// </summary>
        public bool ShowGeneric => _settingsService.SettingsModelValue.IdTypeGeneric && GenericProductModels?.Count > 0;
        public bool ShowCustom => _settingsService.SettingsModelValue.IdTypeCustom && CustomProductModels?.Count > 0;

        #endregion

        #region Commands

        public DelegateCommand BackCommand { get;  }

        public DelegateCommand<ProductModel> SelectedProductCommand { get; }

        #endregion
        
        #region ctor

        public ProductSelectionViewModel(IRegionManager regionManager, IUserService userService,
            IProductService productService, ISettingsService settingsService, IEventAggregator eventAggregator,
            IPrinterService printerService)
        {
            _regionManager = regionManager;
            _userService = userService;
            _productService = productService;
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
            _printerService = printerService;

            // Both commands can always execute, since no canExecute delegate is given.
            BackCommand = new DelegateCommand(OnBack);
            SelectedProductCommand = new DelegateCommand<ProductModel>(OnSelectedProduct);
        }

        #endregion

        #region INavigationAware

        /// <summary>
        /// Runs on every navigation to this view, so each list is rebuilt from the current
        /// catalogue and stays in sync with the service.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _navigationService = navigationContext.NavigationService;

            // Each product lands in at most one list, chosen by its ProductTypeValue; types with
            // no list here are not shown.
            PassportProductModels =
                new ObservableCollection<ProductModel>(_productService.ProductModels.Values.Where(x =>
                    x.ProductTypeValue == ProductType.Passport).ToList());
            VisaProductModels = new ObservableCollection<ProductModel>(_productService.ProductModels.Values
                .Where(x => x.ProductTypeValue == ProductType.Visa).ToList());
            ResidentProductModels = new ObservableCollection<ProductModel>(_productService.ProductModels.Values
                .Where(x => x.ProductTypeValue == ProductType.Resident).ToList());
            CitizenshipProductModels = new ObservableCollection<ProductModel>(_productService.ProductModels.Values
                .Where(x => x.ProductTypeValue == ProductType.Citizenship).ToList());
            StateProductModels = new ObservableCollection<ProductModel>(_productService.ProductModels.Values
                .Where(x => x.ProductTypeValue == ProductType.State).ToList());
            GenericProductModels = new ObservableCollection<ProductModel>(_productService.ProductModels.Values
                .Where(x => x.ProductTypeValue == ProductType.Generic).ToList());
            CustomProductModels = new ObservableCollection<ProductModel>(_productService.ProductModels.Values
                .Where(x => x.ProductTypeValue == ProductType.Custom).ToList());

            // The generic 4.5x6 print product is kept only when the media type is CSP_4P5x6 or
            // CSP_4P5x8; any other media removes it.
            var mediaType = _printerService.GetMediaType();
            if (mediaType != PaperTypes.CSP_4P5x6 && mediaType != PaperTypes.CSP_4P5x8)
            {
                // FirstOrDefault finds at most one entry, so only the first product with this id
                // is removed.
                var productModel = GenericProductModels.FirstOrDefault(x => x.Id == "Generic.Print_4.5x6");
                if (productModel != null)
                {
                    GenericProductModels.Remove(productModel);
                }
            }

            // Removing an item does not call the GenericProductModels setter, so ShowGeneric must
            // be raised again here to reflect a list that may now be empty; the other flags are
            // raised alongside so every section rereads the current settings.
            RaisePropertyChanged(nameof(ShowVisa));
            RaisePropertyChanged(nameof(ShowGeneric));
            RaisePropertyChanged(nameof(ShowResident));
            RaisePropertyChanged(nameof(ShowCitizenship));
            RaisePropertyChanged(nameof(ShowState));
            RaisePropertyChanged(nameof(ShowCustom));
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance on later navigations instead of creating
        /// a new one, so OnNavigatedTo runs again on the same object.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }


        #endregion

        #region Command Handlers

        private void OnBack()
        {
            // Only navigates home; no product event is published.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }

        private void OnSelectedProduct(ProductModel productModel)
        {
            // Only this exact id goes through the popup; all other products are published at once.
            if (productModel.Id == "Resident.Canada")
            {
                _productModelSelected = productModel;
                NavigationParameters parameters = new NavigationParameters();

                // The popup calls back OnConfirmation; _productModelSelected must be set before
                // this navigation so the callback publishes the right product.
                var confirmationMessageNavParam = new ConfirmationMessageNavParam
                {
                    ResponseCallback = OnConfirmation,
                    Key = "HighResImage",
                    PrimaryButton = "Ok"
                };
                // The key is the type's full name string, so the popup view must read the
                // parameter under the same key.
                parameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);

                _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(),
                    UserModule.ConfirmationMessageView, parameters);
                return;
            }

            // Navigation is requested before the event is published, so home view listeners
            // receive the product after the region switch.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);

            _eventAggregator.GetEvent<CurrentProductChangedEvent>().Publish(productModel);
        }

        /// <summary>
        /// The response value is not consulted; either button answer navigates home and publishes
        /// the stored product.
        /// </summary>
        void OnConfirmation(bool response)
        {
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
            _eventAggregator.GetEvent<CurrentProductChangedEvent>().Publish(_productModelSelected);
        }

        /// <summary>
        /// Relies on _navigationService set in OnNavigatedTo; before any navigation it is null. The
        /// journal steps back first and the event is published afterwards.
        /// </summary>
        private async void GoBackAsync(ProductModel productModel)
        {
            _navigationService.Journal.GoBack();
            await FireEventAsync(productModel);
        }

        private Task FireEventAsync(ProductModel productModel)
        {
            // Task.Run publishes on a thread-pool thread, so subscribers that touch the UI run off
            // the UI thread unless they subscribe with a UI thread option.
            return Task.Run(() => _eventAggregator.GetEvent<CurrentProductChangedEvent>().Publish(productModel));
        }

        #endregion

    }
}
