/*
 * Starts the NordBord program with Prism: it registers the view model and the navigation views,
 * lists the modules, builds MainWindow and then fills its main and right-sidebar regions.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.NordBord.Views;
using Prirarel.RalriVex.Win32.USB.Modules;

namespace Prirarel.RalriVex.NordBord
{
    /// <summary>
    /// The NordBord program: the shell (MainWindow, the test screen in its main region), the views for navigation
    /// and the modules.
    /// </summary>
    public partial class App
    {
        protected override Window CreateShell()
        {
            // The modules are loaded before MainWindow is resolved from the container.
            this.LoadModules();
            return this.Container.Resolve<MainWindow>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            ViewModelLocationProvider.Register<MainWindow, MainWindowViewModel>();
            this.RegisterViewsForNavigation(containerRegistry);
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<CoreModule>();
            moduleCatalog.AddModule<DeviceModule>();
            moduleCatalog.AddModule<NordBordCoreModule>();
            moduleCatalog.AddModule<DebugModule>();
        }

        protected override void OnInitialized()
        {
            // These region names must match regions declared in MainWindow, and both views must be
            // registered for navigation in RegisterTypes.
            this.Container.Resolve<IRegionManager>().RequestNavigate("MainContentRegion", nameof(TestControl));
            this.Container.Resolve<IRegionManager>().RequestNavigate("RightSideBarRegion", nameof(TestResultsControl));
            base.OnInitialized();
        }
    }
}
