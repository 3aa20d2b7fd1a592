/*
 * Prism module that registers no container types. On initialization it registers TestView with
 * ContentRegion, so that region shows the view when it is created.
 */
using JALNENIX.Modules.Test.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace JALNENIX.Modules.Test
{
    public class TestModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("ContentRegion", typeof(TestView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
