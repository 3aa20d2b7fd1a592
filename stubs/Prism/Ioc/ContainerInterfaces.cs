// Stand-in for Prism 7, which is not available here: the container interfaces.
namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        /// <summary>
        /// Returns the registered type, or a new instance of an unregistered concrete type.
        /// </summary>
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        /// <summary>
        /// A new TTo for each resolve.
        /// </summary>
        void Register<TFrom, TTo>() where TTo : TFrom;

        /// <summary>
        /// One TTo, created on the first resolve.
        /// </summary>
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void RegisterInstance<T>(T instance);

        /// <summary>
        /// Lets RequestNavigate create the view under its type name.
        /// </summary>
        void RegisterForNavigation<TView>();
    }
}
