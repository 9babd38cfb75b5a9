// Stands in for Prism (Prism.Core): Prism.Modularity IModule, IModuleCatalog/ModuleCatalog (AddModule<T>()) and
// ModuleManager, written from this code's callers: each module, in the order added, is created from the container,
// registers its types, then is initialized.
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

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        IModuleCatalog AddModule<T>() where T : IModule;
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> modules = new List<Type>();

        public IEnumerable<Type> Modules => this.modules;

        public IModuleCatalog AddModule<T>() where T : IModule
        {
            // Adding a module type twice runs it twice here; Prism's catalog rejects duplicate
            // modules.
            this.modules.Add(typeof(T));
            return this;
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog moduleCatalog;
        private readonly IContainerExtension container;

        public ModuleManager(IModuleCatalog moduleCatalog, IContainerExtension container)
        {
            this.moduleCatalog = moduleCatalog;
            this.container = container;
        }

        public void Run()
        {
            foreach (var moduleType in this.moduleCatalog.Modules)
            {
                var module = (IModule)this.container.Resolve(moduleType);
                module.RegisterTypes(this.container);
                module.OnInitialized(this.container);
            }
        }
    }
}
