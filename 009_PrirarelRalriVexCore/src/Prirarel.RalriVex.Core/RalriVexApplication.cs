using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Akavache;
using Prism.Ioc;
using Prism.Unity;
using Serilog;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core
{
    /// <summary>
    /// The start the programs' App classes (NordBord, ForceFrame) share: the log, the cache and the telemetry come up
    /// before Prism builds the container, loads the modules and shows the shell; they are closed on exit. The program's
    /// AssemblyTitle/AssemblyDescription are read from its assembly.
    /// </summary>
    public abstract class RalriVexApplication : PrismApplication
    {
        public string AssemblyTitle => this.GetType().Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;

        public string AssemblyDescription => this.GetType().Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The ConfigurationService replaces this logger by its enriched one once the environment is known.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.AppSettings()
                .WriteTo.RollingFile(FileLocations.LoggingPath)
                .CreateLogger();
            Log.Information("{Application} starts", this.AssemblyTitle);

            BlobCache.Secure = AkavacheManager.Initialise(this.AssemblyTitle, new EncryptionProvider()).Open(FileLocations.DatabasePath);
            DiagnosticsClient.Initialize(ConfigurationManager.AppSettings["ApplicationInsightsKey"]);

            base.OnStartup(e);
        }

        /// <summary>
        /// Registers for navigation, under its class name, each view (UserControl) of the core's and the program's
        /// Views namespaces: the names the code navigates the regions to and shows as dialogs.
        /// </summary>
        protected void RegisterViewsForNavigation(IContainerRegistry containerRegistry)
        {
            var views = typeof(RalriVexApplication).Assembly.GetTypes()
                .Concat(this.GetType().Assembly.GetTypes())
                .Where(t => t.Namespace?.EndsWith(".Views") == true && typeof(UserControl).IsAssignableFrom(t));
            foreach (var view in views)
            {
                containerRegistry.RegisterForNavigation(view, view.Name);
            }
        }

        /// <summary>
        /// Loads the modules: the program's CreateShell calls it before it creates the shell, whose menu bar resolves
        /// the modules' services.
        /// </summary>
        protected void LoadModules() => base.InitializeModules();

        protected override void InitializeModules()
        {
            // Loaded by CreateShell (LoadModules).
        }

        protected override void OnExit(ExitEventArgs e)
        {
            DiagnosticsClient.OnExit();
            Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
