// Stands in for Prism (Prism.Unity.Wpf): Prism.Unity.UnityContainerExtension, the Prism container over the served
// Unity container (registrations land in IUnityContainer.Registrations, which MenuBarControlViewModel reads).
using System;
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension()
            : this(new UnityContainer())
        {
        }

        public UnityContainerExtension(IUnityContainer container)
        {
            this.Instance = container;
            this.Instance.RegisterInstance<IContainerExtension>(this);
            this.Instance.RegisterInstance<IContainerProvider>(this);
            this.Instance.RegisterInstance<IContainerRegistry>(this);
        }

        public IUnityContainer Instance { get; }

        /// <summary>
        /// Prism wraps a failed resolution in its ContainerResolutionException; this stub lets
        /// Unity's own exception through, as does the named overload below.
        /// </summary>
        public object Resolve(Type type) => this.Instance.Resolve(type);

        public object Resolve(Type type, string name) => this.Instance.Resolve(type, name);

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            this.Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            this.Instance.RegisterType(from, to, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to)
        {
            this.Instance.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            this.Instance.RegisterType(from, to, name);
            return this;
        }
    }
}
