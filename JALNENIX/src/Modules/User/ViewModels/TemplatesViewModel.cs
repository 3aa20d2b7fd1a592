/*
 * Lists the custom templates held by the templates service and routes to the template editor or
 * back to the home view. Each navigation in copies the service's current template values into a
 * new observable collection, so later changes to the service dictionary appear only after the next
 * navigation. Selecting a template and adding a new one share one navigation path; they differ
 * only in whether the parameter wraps a model or null.
 */
using System.Collections.ObjectModel;
using System.Linq;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Extensions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class TemplatesViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly ICustomTemplatesService _customTemplatesService;

        private ObservableCollection<TemplateLayoutModel> _templateLayoutModels;

        public DelegateCommand BackCommand { get; }
        public DelegateCommand<TemplateLayoutModel> SelectedTemplateCommand { get; }
        public DelegateCommand AddNewTemplateCommand { get; }

        public ObservableCollection<TemplateLayoutModel> TemplateLayoutModels
        {
            get => _templateLayoutModels;
            set
            {
                // ObservableCollection compares by reference, so assigning the same instance again
                // raises nothing.
                if (Equals(TemplateLayoutModels, value))
                {
                    return;
                }

                _templateLayoutModels = value;
                // ShowNoTemplate is computed from the collection, so it is raised together with
                // it.
                OnPropertyChanged(nameof(ShowNoTemplate));
                OnPropertyChanged(nameof(TemplateLayoutModels));
            }
        }

        /// <summary>
        /// A null collection gives false, because null == 0 is false. Adding or removing items does
        /// not raise this property; only assigning a new collection does.
        /// </summary>
        public bool ShowNoTemplate => TemplateLayoutModels?.Count == 0;

        public string IconFile => "./Res/Images/CustomTemplate.png".GetResourceFilePath();

        public TemplatesViewModel(IRegionManager regionManager, ICustomTemplatesService customTemplatesService)
        {
            _regionManager = regionManager;
            _customTemplatesService = customTemplatesService;

            SelectedTemplateCommand = new DelegateCommand<TemplateLayoutModel>(OnSelectedTemplate);
            AddNewTemplateCommand = new DelegateCommand(OnAddNewTemplate);
            BackCommand = new DelegateCommand(OnBack);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A new collection is created on every visit, so the setter always raises; the two
            // raises below repeat those notifications.
            TemplateLayoutModels = new ObservableCollection<TemplateLayoutModel>(_customTemplatesService.TemplateLayoutModels.Values.ToList());

            RaisePropertyChanged(nameof(TemplateLayoutModels));
            RaisePropertyChanged(nameof(ShowNoTemplate));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnBack()
        {
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }

        private void OnSelectedTemplate(TemplateLayoutModel model)
        {
            ShowTemplateEdit(model);
        }

        private void OnAddNewTemplate()
        {
            // Passes null in place of a model; ShowTemplateEdit wraps it unchanged in the
            // navigation parameter.
            ShowTemplateEdit(null);
        }

        private void ShowTemplateEdit(TemplateLayoutModel model)
        {
            // The key is the parameter type's full name. Receiving view models in this module look
            // the parameter up by that same string, as TextInputViewModel does.
            var navParams = new NavigationParameters
            {
                {typeof(TemplateLayoutNavParam).ToString(), new TemplateLayoutNavParam(model)}
            };

            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.TemplateEditView, navParams);
        }
    }
}
