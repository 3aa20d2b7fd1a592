// Stand-in for Prism 7 (Unity), which is not available here: the container interfaces and
// CommonServiceLocator's provider over one Unity container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Prism.Ioc;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Registers into and resolves from the same Unity container, so a type registered a moment
    /// ago can already be resolved.
    /// </summary>
    internal class UnityContainerExtension : IContainerProvider, IContainerRegistry
    {
        private readonly IUnityContainer _container;

        public UnityContainerExtension(IUnityContainer container)
        {
            _container = container;
        }

        public T Resolve<T>()
        {
            return _container.Resolve<T>();
        }

        public void Register<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterType<TFrom, TTo>();
        }

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _container.RegisterSingleton<TFrom, TTo>();
        }

        public void RegisterInstance<T>(T instance)
        {
            _container.RegisterInstance(instance);
        }

        public void RegisterForNavigation<TView>()
        {
            _container.RegisterType<object, TView>(typeof(TView).Name);
        }
    }

    /// <summary>
    /// CommonServiceLocator over the container: the same singletons as constructor injection.
    /// </summary>
    internal class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.ResolveAll(serviceType);
        }
    }
}
