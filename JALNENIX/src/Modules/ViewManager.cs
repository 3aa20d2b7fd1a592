/*
 * Static helpers over Prism regions, looked up by the string form of a RegionTokens value. They
 * activate or deactivate views by name and report whether a named view is current.
 */
using System.Linq;
using JALNENIX.Infrastructure;
using JALNENIX.Modules.User;
using Prism.Regions;

namespace JALNENIX.Modules
{
    public class ViewManager
    {
        public static void ActivateView(IRegionManager regionManager, RegionTokens regionTokens, string? viewName = null)
        {
            var region = regionManager.Regions[regionTokens.ToString()];
            foreach (var view in region.Views)
            {
                if (string.IsNullOrEmpty(viewName))
                {
                    region.Activate(view);
                    continue;
                }

                // Activation needs an exact match of the view's ToString.
                if (view.ToString()== viewName)
                {
                    region.Activate(view);
                }
            }
        }
        public static void Deactivate(IRegionManager regionManager, RegionTokens regionTokens, string? viewName = null)
        {
            var region = regionManager.Regions[regionTokens.ToString()];
            // The active views are copied first because each Deactivate changes the ActiveViews
            // collection during the loop.
            foreach (var view in region.ActiveViews.ToList())
            {
                if (string.IsNullOrEmpty(viewName))
                {
                    region.Deactivate(view);
                    continue;
                }

                // Deactivation uses a substring match, so one name can deactivate several views.
                if (view.ToString()!= null && view.ToString()?.Contains(viewName) == true)
                {
                    region.Deactivate(view);
                }
            }
        }

        public static bool IsActive(IRegionManager regionManager, RegionTokens regionToken, string viewName)
        {
            var region = regionManager.Regions[regionToken.ToString()];
            if (region.NavigationService.Journal.CurrentEntry == null)
            {
                // With no navigation history yet, only the home view counts as active.
                return viewName == UserModule.HomeView;
            }

            if (regionToken == RegionTokens.OverlayRegion)
            {
                // For the overlay region, the name is ignored and any active view counts.
                return region.ActiveViews.Any();
            }

            // Also a substring test on the current navigation URI.
            return region.NavigationService.Journal.CurrentEntry.Uri.ToString().Contains(viewName);
        }
    }
}
