// Stands in for Prism (Prism.Core): Prism.Ioc IContainerProvider/IContainerRegistry/IContainerExtension, their generic
// extension methods, RegisterForNavigation and ContainerLocator, written from this code's callers.
using System;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        object Resolve(Type type, string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance)
            => registry.RegisterInstance(typeof(TInterface), instance);

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
            => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry RegisterForNavigation(this IContainerRegistry registry, Type type, string name)
            => registry.Register(typeof(object), type, name);
    }

    /// <summary>The application's container, for what XAML creates (view models, regions); set by PrismApplication.</summary>
    public static class ContainerLocator
    {
        public static IContainerProvider Container { get; private set; }

        /// <summary>
        /// Prism takes a factory and creates the container lazily on first use; this stub takes the
        /// finished instance instead.
        /// </summary>
        public static void SetContainerExtension(IContainerExtension container) => Container = container;
    }
}
