/*
 * Shows a help document in the popup region. On navigation it takes HelpFile from a
 * HelpFileNavParam and exposes it unchanged as HtmlFile for the view. Unlike VideoViewModel, it
 * does not resolve the value to a resource path. Back removes this view from the popup region
 * rather than navigating elsewhere.
 */
using System;
using System.Linq;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Services.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class WebBrowserViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly ILoggerFacade _loggerFacade;

        private string _htmlFile;

        public DelegateCommand BackCommand { get; }

        public string HtmlFile
        {
            get => _htmlFile;
            set
            {
                if (string.Equals(_htmlFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                _htmlFile = value;
                OnPropertyChanged();
            }
        }

        public WebBrowserViewModel(
            IRegionManager regionManager,
            ILoggerFacade loggerFacade)
        {
            _regionManager = regionManager;
            _loggerFacade = loggerFacade;

            BackCommand = new DelegateCommand(OnBack);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Takes the first parameter whatever its key, and throws when there are none. A value
            // of any other type leaves HtmlFile unchanged.
            var helpFileNavParam = navigationContext.Parameters.First();

            if (helpFileNavParam.Value is HelpFileNavParam model)
            {
                // The try covers only the assignment and the notifications. It therefore catches
                // exceptions from PropertyChanged handlers, which run synchronously; the log text
                // names a PDF file.
                try
                {
                    HtmlFile = model.HelpFile;

                    // Repeats the setter's notification, so bindings refresh even when the same
                    // file is opened again and the setter returned early.
                    RaisePropertyChanged(nameof(HtmlFile));
                }
                catch (Exception exc)
                {
                    _loggerFacade.Error(exc, "Unable to load PDF file");
                }
            }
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
            // Deactivating the view leaves whatever lies beneath the popup region as it was.
            ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.WebBrowserView);
        }
    }
}
