/*
 * Backs the help menu and sends each choice into the home region. The document choices pass a
 * fixed PDF file name to PdfView. PdfView wraps the name in a HelpFileNavParam, keyed by that
 * type's full name, and navigates to the PDF view. The videos choice opens the help-videos screen
 * without any parameters. Back returns to the home view. The navigation hooks hold no state and do
 * nothing.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows;

namespace JALNENIX.Modules.User.ViewModels
{
    public class HelpViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;

        public DelegateCommand BackCommand { get; }
        public DelegateCommand QuickTipsCommand { get; }
        public DelegateCommand QuickReferenceCommand { get; }
        public DelegateCommand HelpVideosCommand { get; }
        public DelegateCommand PassportGuidelinesCommand { get; }
        public DelegateCommand UserGuideCommand { get; }
        public DelegateCommand TroubleshootingCommand { get; }

        /// <summary>
        /// Every command is bound to a parameterless handler that only requests a navigation. None
        /// of them has a CanExecute condition, so all of them are always enabled.
        /// </summary>
        public HelpViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
            BackCommand = new DelegateCommand(OnBack);
            QuickTipsCommand = new DelegateCommand(OnQuickTips);
            QuickReferenceCommand = new DelegateCommand(OnQuickReference);
            HelpVideosCommand = new DelegateCommand(OnHelpVideos);
            PassportGuidelinesCommand = new DelegateCommand(OnPassportGuidelines);
            UserGuideCommand = new DelegateCommand(OnUserGuide);
            TroubleshootingCommand = new DelegateCommand(OnTroubleshooting);
        }
        
        /// <summary>
        /// Left empty because the menu has nothing to reload when it is shown again.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning true makes Prism reuse this same instance on later visits.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnBack()
        {
            // Leaves the help section for the main home view in the same region.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }

        private void OnQuickTips()
        {
            // Each document command differs only in the PDF name it hands to PdfView.
            PdfView("QuickTips.pdf");
        }

        private void OnQuickReference()
        {
            PdfView("QuickReference.pdf");
        }

        private void OnHelpVideos()
        {
            // Unlike the document entries, this opens a menu screen, so it sends no
            // HelpFileNavParam.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HelpVideosView);
        }

        private void OnPassportGuidelines()
        {
            PdfView("PassportGuidelines.pdf");
        }

        private void OnUserGuide()
        {
            PdfView("UserGuide.pdf");
        }

        private void OnTroubleshooting()
        {
            PdfView("Troubleshooting.pdf");
        }

        private void WebBrowserView(string file)
        {
            var navigationParameters = new NavigationParameters
            {
                {
                    typeof(HelpFileNavParam).ToString(),
                    new HelpFileNavParam
                    {
                        HelpFile = file
                    }
                }
            };
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.WebBrowserView, navigationParameters);
        }

        /// <summary>
        /// The same name-to-parameter pattern as the video screen: the bare file name travels in a
        /// HelpFileNavParam under its type's full name. The receiving view must read it with that
        /// key.
        /// </summary>
        private void PdfView(string file)
        {
            var navigationParameters = new NavigationParameters
            {
                {
                    typeof(HelpFileNavParam).ToString(),
                    new HelpFileNavParam
                    {
                        HelpFile = file
                    }
                }
            };
            // The home region swaps to the PDF view, which gets the file through the parameters
            // built above.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.PdfView, navigationParameters);
        }
    }
}
