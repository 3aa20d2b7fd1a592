/*
 * Prism module that registers no types; on initialization it only resolves the region manager and
 * does nothing further.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace JALNENIX.Modules.Camera
{
    public class CameraModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
        }
    }
}
