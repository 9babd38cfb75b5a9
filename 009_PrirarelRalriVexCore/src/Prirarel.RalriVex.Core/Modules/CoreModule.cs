/*
 * Prism module that wires up the core services. RegisterTypes maps each service interface, and two
 * context classes, to one shared instance per container. OnInitialized then initializes the
 * athlete context and creates the offline service. Prism calls RegisterTypes before OnInitialized,
 * so the resolves in OnInitialized can find the registrations made above.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prirarel.RalriVex.Core.Browser;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Modules
{
    public class CoreModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // RegisterSingleton defers construction to the first resolve, so the order of these
            // lines does not set the order in which the services are built.
            containerRegistry.RegisterSingleton<IStorageService, StorageService>();
            containerRegistry.RegisterSingleton<IConfigurationService, ConfigurationService>();
            containerRegistry.RegisterSingleton<IResponseLogService, ResponseLogService>();
            containerRegistry.RegisterSingleton<IApiConfigurationService, ApiConfigurationService>();
            containerRegistry.RegisterSingleton<IConnectivityService, ConnectivityService>();
            containerRegistry.RegisterSingleton<IInteractiveLogin, OidcInteractiveLogin>();
            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IApiService, ApiService>();
            containerRegistry.RegisterSingleton<IOfflineService, OfflineService>();
            containerRegistry.RegisterSingleton<ICloudApiService, CloudApiService>();
            containerRegistry.RegisterSingleton<ICloudTeamApiService, CloudTeamApiService>();
            containerRegistry.RegisterSingleton<ICloudAthleteApiService, CloudAthleteApiService>();
            containerRegistry.RegisterSingleton<IPermissionsApiService, PermissionsApiService>();
            containerRegistry.RegisterSingleton<IPermissionsService, PermissionsService>();
            containerRegistry.RegisterSingleton<IAthleteService, AthleteService>();
            containerRegistry.RegisterSingleton<ITeamService, TeamService>();
            containerRegistry.RegisterSingleton<IThemeChangerService, ThemeChangerService>();
            containerRegistry.RegisterSingleton<IBrowserService, BrowserService>();
            containerRegistry.RegisterSingleton<ISupportService, SupportService>();
            containerRegistry.RegisterSingleton<IFileService, FileService>();
            containerRegistry.RegisterSingleton<IFileDownloadService, FileDownloadService>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterSingleton<ICultureService, CultureService>();

            containerRegistry.RegisterSingleton<AthleteContext>();
            containerRegistry.RegisterSingleton<ExperimentalContext>();
        }

        /// <summary>
        /// As an async void method, it hands control back to Prism at the first await that does not
        /// complete at once. Module loading then goes on without waiting for the athlete context,
        /// and an exception thrown after that point does not reach Prism's caller.
        /// </summary>
        public async void OnInitialized(IContainerProvider containerProvider)
        {
            var athleteContext = containerProvider.Resolve<AthleteContext>();
            await athleteContext.InitializeAsync();

            // The resolved instance is discarded: the call only forces the offline singleton to be
            // built now, after the athlete context has finished initializing.
            containerProvider.Resolve<IOfflineService>();
        }
    }
}
