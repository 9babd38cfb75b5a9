/*
 * Prism bootstrapping: the catalog adds four modules, RegisterTypes binds MainWindow to
 * MainWindowViewModel and registers the navigable views, and after initialization
 * RightSideBarRegion is navigated to TestResultsControl.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.ViewModels;
using Prirarel.RalriVex.GroinBar.Views;
using Prirarel.RalriVex.Win32.USB.Modules;

namespace Prirarel.RalriVex.GroinBar
{
    /// <summary>
    /// The ForceFrame program: the shell (MainWindow, the test screen in its content), the views for navigation and
    /// the modules.
    /// </summary>
    public partial class App
    {
        protected override Window CreateShell()
        {
            // LoadModules is called before MainWindow is resolved, so whatever it brings in is
            // ready when the shell and its view model are built.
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
            moduleCatalog.AddModule<GroinBarCoreModule>();
            moduleCatalog.AddModule<DebugModule>();
        }

        protected override void OnInitialized()
        {
            // Navigation is requested before base.OnInitialized runs, so the side bar shows the
            // test results from startup.
            this.Container.Resolve<IRegionManager>().RequestNavigate("RightSideBarRegion", nameof(TestResultsControl));
            base.OnInitialized();
        }
    }
}
