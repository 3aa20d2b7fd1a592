// Stand-in for Prism 7 (WPF with Unity), which is not available here: the application start-up.
using System.Windows;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// On start-up: builds the container with the region manager, event aggregator and module
    /// catalog as singletons, calls RegisterTypes, sets CommonServiceLocator's provider over the
    /// same container, calls ConfigureModuleCatalog and CreateShell, makes the shell's regions,
    /// initializes each module in catalog order (RegisterTypes, then OnInitialized) and shows the
    /// shell.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new UnityContainer();
            var containerExtension = new UnityContainerExtension(container);
            Container = containerExtension;
            var moduleCatalog = new ModuleCatalog();
            container.RegisterInstance<IModuleCatalog>(moduleCatalog);
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IRegionManager, RegionManager>();
            ViewModelLocator.ViewModelFactory = type => container.Resolve(type);

            RegisterTypes(containerExtension);
            var serviceLocator = new UnityServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => serviceLocator);
            ConfigureModuleCatalog(moduleCatalog);

            var shell = CreateShell();
            ((RegionManager)container.Resolve<IRegionManager>()).AttachRegions();
            MainWindow = shell;
            foreach (var moduleType in moduleCatalog.Modules)
            {
                var module = (IModule)container.Resolve(moduleType);
                module.RegisterTypes(containerExtension);
                module.OnInitialized(containerExtension);
            }

            shell.Show();
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }
    }
}
