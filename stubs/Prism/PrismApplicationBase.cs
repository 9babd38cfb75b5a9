// Stands in for Prism (Prism.Wpf): Prism.PrismApplicationBase, the start of a Prism WPF program, written from what the
// programs' App classes call: on startup the container is made and the required services registered (event
// aggregator, region manager, module catalog/manager), then RegisterTypes, ConfigureModuleCatalog, CreateShell
// (shown as the main window), InitializeModules and OnInitialized.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        private IContainerExtension containerExtension;
        private IModuleCatalog moduleCatalog;

        public IContainerProvider Container => this.containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            this.containerExtension = this.CreateContainerExtension();
            ContainerLocator.SetContainerExtension(this.containerExtension);
            this.moduleCatalog = new ModuleCatalog();
            this.RegisterRequiredTypes(this.containerExtension);
            this.RegisterTypes(this.containerExtension);
            this.ConfigureModuleCatalog(this.moduleCatalog);

            var shell = this.CreateShell();
            if (shell != null)
            {
                this.InitializeShell(shell);
            }

            this.InitializeModules();
            this.OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(this.moduleCatalog);
            containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
            this.MainWindow = shell;
        }

        protected virtual void InitializeModules()
        {
            this.Container.Resolve<IModuleManager>().Run();
        }

        protected virtual void OnInitialized()
        {
            this.MainWindow?.Show();
        }
    }
}
