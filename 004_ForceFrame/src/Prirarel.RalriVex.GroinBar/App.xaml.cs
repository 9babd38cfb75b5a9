using System.IO;
using System.Reflection;
using System.Windows;
using Akavache;
using Prism.Ioc;
using Prism.Modularity;
using Serilog;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.GroinBar.Views;

namespace Prirarel.RalriVex.GroinBar
{
    /// <summary>
    /// The start of ForceFrame: logging, the cache, diagnostics, then the container, the modules and the shell.
    /// </summary>
    public partial class App
    {
        public string AssemblyTitle =>
            Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? "Prirarel.RalriVex.ForceFrame";

        protected override void OnStartup(StartupEventArgs e)
        {
            DiagnosticsClient.Initialize(System.Configuration.ConfigurationManager.AppSettings["DiagnosticsKey"]);

            BlobCache.Secure = AkavacheManager.Initialise(this.AssemblyTitle, new EncryptionProvider())
                .Open(FileLocations.DatabasePath);

            base.OnStartup(e);
        }

        protected override async void OnInitialized()
        {
            // the configuration service starts Serilog with the settings of the current environment
            var environment = await this.Container.Resolve<IConfigurationService>().CurrentEnvironmentAsync();
            Log.Information($"{this.AssemblyTitle} starts in the environment {environment?.Name}.");
            base.OnInitialized();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            DiagnosticsClient.OnExit();
            Log.CloseAndFlush();
            base.OnExit(e);
        }

        protected override Window CreateShell()
        {
            return this.Container.Resolve<MainWindow>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            AppRegistrations.RegisterTypes(containerRegistry);

            foreach (var view in AppRegistrations.NavigationViews)
            {
                containerRegistry.Register(typeof(object), view.Value(), view.Key);
            }
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            AppRegistrations.ConfigureModuleCatalog(moduleCatalog);
        }
    }
}
