/*
 * Shows the current product's id, print size and icon, and offers a way to change the product. The
 * product comes from the user service at construction and is replaced whenever
 * CurrentProductChangedEvent arrives. The three properties read the stored model on each get, so
 * raising their change is enough to refresh the view.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Products.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class CurrentProductViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserService _userService;
        private ProductModel _model;

        public CurrentProductViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, IUserService userService)
        {
            _regionManager = regionManager;
            _userService = userService;
            _model = userService.CurrentProductModel;
            //Commands
            ChangeProductCommand = new DelegateCommand(OnChangeProductCommandExecuted);
            //Events
            eventAggregator.GetEvent<CurrentProductChangedEvent>().Subscribe(OnCurrentProductChanged);
            eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(OnLanguageChanged);
        }

        public DelegateCommand ChangeProductCommand { get; }
        public string Id { get { return _model.Id; } }
        public string Size { get { return _model.OutputLayoutValue.PrintSize; } }
        public string IconFile { get { return _model.IconFile; } }

        private void OnChangeProductCommandExecuted()
        {
            // Opens product selection in the home region; this view updates only when
            // CurrentProductChangedEvent is published.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.ProductSelectionView);
        }

        private void OnCurrentProductChanged(ProductModel model)
        {
            _model = model;
            RaisePropertyChanged(nameof(Id));
            RaisePropertyChanged(nameof(Size));
            RaisePropertyChanged(nameof(IconFile));
        }

        /// <summary>
        /// The model is unchanged; the raises make bindings read the values again after a language
        /// switch.
        /// </summary>
        private void OnLanguageChanged()
        {
            RaisePropertyChanged(nameof(Id));
            RaisePropertyChanged(nameof(Size));
            RaisePropertyChanged(nameof(IconFile));
        }
    }
}
