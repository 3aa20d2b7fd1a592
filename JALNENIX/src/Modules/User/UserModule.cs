/*
 * Makes the kiosk's user-facing screens available to the Prism shell. RegisterTypes adds the
 * shared user services and registers each navigable view under its class name. OnInitialized then
 * attaches the fixed panels to their named regions. The static name properties are the shared link
 * between these registrations and other code. The shell's idle timer and overlay handling compare
 * region contents against these same strings. App adds this module to the catalog with
 * WhenAvailable, and Prism calls RegisterTypes before OnInitialized.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Modules.User.Services;
using JALNENIX.Modules.User.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace JALNENIX.Modules.User
{
    /// <summary>
    /// Places the fixed views into their regions when the module initializes. The name properties
    /// below are the targets used with RequestNavigate and ViewManager.
    /// </summary>
    public class UserModule: IModule
    {
        #region View names
        /// <summary>
        /// nameof keeps each name equal to its view class name, which the navigation URIs and
        /// ToString() matches depend on.
        /// </summary>
        public static string ConfirmationMessageView => nameof(Views.ConfirmationMessageView);
        public static string PrintPreviewView => nameof(Views.PrintPreviewView);  
        public static string BiometricResultView => nameof(Views.BiometricResultView);
        public static string EditPhotoView => nameof(Views.EditPhotoView);
        public static string ProductSelectionView=>nameof(Views.ProductSelectionView);
        public static string ImageSelectionView => nameof(Views.ImageSelectionView);
        public static string SettingsView=> nameof(Views.SettingsView);
        public static string TemplatesView => nameof(Views.TemplatesView);
        public static string TemplateEditView => nameof(Views.TemplateEditView);
        /// <summary>
        /// HomeView has no RegisterForNavigation entry below. It reaches HomeRegion through
        /// RegisterViewWithRegion in OnInitialized. The shell's idle timer checks this name in
        /// HomeRegion to decide whether the kiosk is already home and the timeout should be
        /// skipped.
        /// </summary>
        public static string HomeView => nameof(Views.HomeView);
        public static string PrintQueueView => nameof(Views.PrintQueueView);
        public static string MaintenanceView => nameof(Views.MaintenanceView);
        public static string HelpView => nameof(Views.HelpView);
        public static string WebBrowserView => nameof(Views.WebBrowserView);
        public static string HelpVideosView => nameof(Views.HelpVideosView);
        public static string VideoView => nameof(Views.VideoView);
        /// <summary>
        /// While this view is active in DialogRegion, the shell keeps counting idle time even when
        /// HomeView is showing.
        /// </summary>
        public static string PasswordView => nameof(Views.PasswordView);
        public static string SdCardView => nameof(Views.SdCardView);
        public static string BrandView => nameof(Views.BrandView);
        public static string TextInputView => nameof(Views.TextInputView);
        /// <summary>
        /// The shell opens this view in OverlayRegion when ImageProcessingEvent carries true and
        /// deactivates it when the event carries false.
        /// </summary>
        public static string OverlayView => nameof(Views.OverlayView);
        public static string UpdatingView => nameof(Views.UpdatingView);
        public static string PdfView => nameof(Views.PdfView);
        public static string DisplayNumberImagesView => nameof(Views.DisplayNumberImagesView);
        #endregion
        
        /// <summary>
        /// The user and menu-command services are shared by every view model. Each view reached
        /// through RequestNavigate is registered under its class name.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // RegisterSingleton means every resolve returns one shared instance. The shell's
            // OnWindowLoaded gets IUserService through the service locator and relies on this
            // registration.
            containerRegistry.RegisterSingleton<IUserService, UserService>();
            containerRegistry.RegisterSingleton<IUserMenuCommandService, UserMenuCommandService>();

            // A new navigable view needs both a name property above and a line here.
            // RequestNavigate looks the view up by that name, so a view missing from this list
            // cannot be reached by navigation.
            containerRegistry.RegisterForNavigation<ConfirmationMessageView>();
            containerRegistry.RegisterForNavigation<PrintPreviewView>();
            containerRegistry.RegisterForNavigation<BiometricResultView>();
            containerRegistry.RegisterForNavigation<EditPhotoView>();
            containerRegistry.RegisterForNavigation<ProductSelectionView>();
            containerRegistry.RegisterForNavigation<ImageSelectionView>();
            containerRegistry.RegisterForNavigation<SettingsView>();
            containerRegistry.RegisterForNavigation<TemplatesView>();
            containerRegistry.RegisterForNavigation<TemplateEditView>();
            containerRegistry.RegisterForNavigation<PrintQueueView>();
            containerRegistry.RegisterForNavigation<MaintenanceView>();
            containerRegistry.RegisterForNavigation<HelpView>();
            containerRegistry.RegisterForNavigation<WebBrowserView>();
            containerRegistry.RegisterForNavigation<HelpVideosView>();
            containerRegistry.RegisterForNavigation<VideoView>();
            containerRegistry.RegisterForNavigation<PasswordView>();
            containerRegistry.RegisterForNavigation<SdCardView>();
            containerRegistry.RegisterForNavigation<BrandView>();
            containerRegistry.RegisterForNavigation<TextInputView>();
            // The overlay needs a navigation registration because the shell shows it with
            // RequestNavigate rather than a fixed region binding.
            containerRegistry.RegisterForNavigation<OverlayView>();
            containerRegistry.RegisterForNavigation<UpdatingView>();
            containerRegistry.RegisterForNavigation<PdfView>();
            containerRegistry.RegisterForNavigation<DisplayNumberImagesView>();
        }

        /// <summary>
        /// Views registered here appear as soon as their regions exist. Every other view is shown
        /// only through navigation.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Region names are the ToString() of RegionTokens members. The shell's regions must
            // carry these same names for the views below to attach.
            var regionManager = containerProvider.Resolve<IRegionManager>();
            // HomeView is placed here rather than navigated to, so it is present in HomeRegion as
            // soon as the region exists. This is the state the idle timer treats as home.
            regionManager.RegisterViewWithRegion(RegionTokens.HomeRegion.ToString(), typeof(HomeView));
            regionManager.RegisterViewWithRegion(RegionTokens.AppLogoRegion.ToString(), typeof(AppLogoView));
            regionManager.RegisterViewWithRegion(RegionTokens.PrinterStatusRegion.ToString(), typeof(PrinterStatusView));
            regionManager.RegisterViewWithRegion(RegionTokens.CurrentProductRegion.ToString(), typeof(CurrentProductView));
            regionManager.RegisterViewWithRegion(RegionTokens.ImageQueueRegion.ToString(), typeof(ImageQueueView));
            regionManager.RegisterViewWithRegion(RegionTokens.UserMenuRegion.ToString(), typeof(UserMenuView));
            regionManager.RegisterViewWithRegion(RegionTokens.PreviewImageRegion.ToString(), typeof(PreviewImageView));
        }
    }
}
