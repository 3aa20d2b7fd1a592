// Stand-in for Prism 7, which is not available here: modules and the module catalog.
using System;
using System.Collections.Generic;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public enum InitializationMode
    {
        /// <summary>
        /// The module is initialized at start-up.
        /// </summary>
        WhenAvailable
    }

    public interface IModuleCatalog
    {
        IModuleCatalog AddModule<T>(string moduleName, InitializationMode initializationMode) where T : IModule;
    }

    /// <summary>
    /// The modules in the order they were added; PrismApplication initializes them all at
    /// start-up, so the name and mode are not kept.
    /// </summary>
    internal class ModuleCatalog : IModuleCatalog
    {
        public List<Type> Modules { get; } = new List<Type>();

        public IModuleCatalog AddModule<T>(string moduleName, InitializationMode initializationMode) where T : IModule
        {
            Modules.Add(typeof(T));
            return this;
        }
    }
}
