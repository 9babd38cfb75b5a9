/*
 * Provides per-environment API settings: the authority values and a list of region configurations
 * downloaded as JSON. A load first installs any copy held in Akavache's secure BlobCache, then
 * downloads the file, upper-cases each region code, saves it back to the cache and installs it. If
 * the download fails, the cached copy stays in use when one exists; otherwise the error reaches
 * the caller. Callers of SetupApiConfigAsync share one load task, which is reused until it faults.
 * An EnvironmentChangedEvent clears all loaded state and starts a new load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Akavache;

using Prism.Events;

using Serilog;

using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

using Environment = Prirarel.RalriVex.Core.Models.Environment;

namespace Prirarel.RalriVex.Core.Services
{
    public class ApiConfigurationService : IApiConfigurationService
    {
        private readonly IConfigurationService configurationService;
        private readonly IResponseLogService responseLogService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Guards config and regionConfig, which the getters read and both loading and the
        /// environment handler replace.
        /// </summary>
        private readonly object locker;

        private Environment currentEnvironment;
        private ApiConfig? config;
        private Dictionary<string, ApiRegionConfig>? regionConfig;

        /// <summary>
        /// Null means the next SetupApiConfigAsync call starts a new load.
        /// </summary>
        private Task? loadConfigTask;

        public ApiConfigurationService(IConfigurationService configurationService, IResponseLogService responseLogService, IEventAggregator eventAggregator)
        {
            this.configurationService = configurationService;
            this.responseLogService = responseLogService;
            this.eventAggregator = eventAggregator;
            this.locker = new object();

            // Uses the configured environment, or Environment.DefaultEnvironment when none is set.
            this.SetEnvironment();

            this.eventAggregator.GetEvent<EnvironmentChangedEvent>().Subscribe(this.EnvironmentChangedEventHandler);
        }

        ~ApiConfigurationService()
        {
            // Runs only at finalization, so the handler stays subscribed for the object's whole
            // lifetime.
            this.eventAggregator.GetEvent<EnvironmentChangedEvent>().Unsubscribe(this.EnvironmentChangedEventHandler);
        }

        public string ClientId => this.currentEnvironment.ClientId;
        public string Scopes => @"openid profile email offline_access";
        public string AuthorityUri => this.currentEnvironment.AuthorityUri;
        public string? AuthorityTokenEndpoint { get; private set; }
        public string? AuthorityUserInfoEndpoint { get; private set; }

        /// <summary>
        /// Both values must be non-empty. The environment handler clears them, so they have to be
        /// supplied again after every environment switch.
        /// </summary>
        public void SetupAuthorityEndpoints(string tokenEndpoint, string userInfoEndpoint)
        {
            if (string.IsNullOrEmpty(tokenEndpoint))
                throw new ArgumentNullException(nameof(tokenEndpoint), "Invalid authority token endpoint");
            if (string.IsNullOrEmpty(userInfoEndpoint))
                throw new ArgumentNullException(nameof(userInfoEndpoint), "Invalid authority user info endpoint");

            this.AuthorityTokenEndpoint = tokenEndpoint;
            this.AuthorityUserInfoEndpoint = userInfoEndpoint;
        }

        /// <summary>
        /// Waits for the shared load, then returns the config's Regions array itself. Throws if
        /// neither the download nor the cache produced a config.
        /// </summary>
        public async Task<ApiRegionConfig[]> GetConfigForAllRegionsAsync()
        {
            await this.SetupApiConfigAsync().ConfigureAwait(false);

            lock (this.locker)
            {
                if (this.config == null)
                    throw new InvalidOperationException("Api configuration is not available");

                return this.config.Regions;
            }
        }

        public async Task<ApiRegionConfig> GetConfigForRegionAsync(string regionCode)
        {
            if (string.IsNullOrEmpty(regionCode))
                throw new InvalidOperationException("Unknown region for Api configuration");

            await this.SetupApiConfigAsync().ConfigureAwait(false);

            lock (this.locker)
            {
                if (this.regionConfig == null)
                    throw new InvalidOperationException("Api configuration is not available");

                // Keys were upper-cased when loaded, so the lookup ignores case: "eu" finds the
                // entry stored as "EU".
                if (!this.regionConfig.TryGetValue(regionCode.ToUpperInvariant(), out var rc))
                    throw new InvalidOperationException($"Api configuration is not available for region {regionCode}");

                return rc;
            }
        }

        public async Task SetupApiConfigAsync()
        {
            // Reuses the pending or finished task unless it faulted, so a failed load is retried
            // on the next call instead of failing every later caller.
            var loadTask = this.loadConfigTask != null && !this.loadConfigTask.IsFaulted ? this.loadConfigTask : this.LoadApiConfigAsync();
            this.loadConfigTask = loadTask;

            await loadTask.ConfigureAwait(false);
        }

        private static void ValidateRegionConfig(ApiRegionConfig regionConfig)
        {
            // Normalises the code in place so dictionary keys match the upper-cased lookups in
            // GetConfigForRegionAsync.
            regionConfig.Code = regionConfig.Code.ToUpperInvariant();
        }

        private void SetEnvironment()
        {
            this.currentEnvironment = this.configurationService.CurrentEnvironment ?? Environment.DefaultEnvironment;
        }

        private void EnvironmentChangedEventHandler(EnvironmentChanged environment)
        {
            // State is cleared before the new environment is read, so callers cannot get the old
            // environment's config or endpoints.
            this.AuthorityTokenEndpoint = null;
            this.AuthorityUserInfoEndpoint = null;
            this.loadConfigTask = null;
            lock (this.locker)
            {
                this.config = null;
                this.regionConfig = null;
            }

            this.SetEnvironment();
            // The new load is started without being awaited here.
            this.SetupApiConfigAsync();
        }

        /// <summary>
        /// On a cache miss the factory yields null and nothing is installed. A config is installed
        /// only if it has at least one region. Errors are logged and swallowed so the download is
        /// still attempted.
        /// </summary>
        private async Task ReadCachedConfigAsync(string configJsonUri, string apiConfigSettingKey)
        {
            try
            {
                var config = await BlobCache.Secure
                                            .GetOrCreateObject(apiConfigSettingKey, () => (ApiConfig?) null);
                if (config?.Regions?.Any() ?? false)
                {
                    foreach (var rc in config.Regions)
                    {
                        ValidateRegionConfig(rc);
                    }

                    this.SetConfig(configJsonUri, config);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Cached Api configuration invalid - {Message}", e.Message);
            }
        }

        private async Task LoadApiConfigAsync()
        {
            // Captures the environment once, so the cache key (for example "ApiConfig" followed by
            // the environment name) and the URI belong to the same environment even if it changes
            // during the load.
            var environment = this.currentEnvironment;
            var configJsonUri = environment.ConfigJsonUri;
            var apiConfigSettingKey = $"ApiConfig{environment.Name}";

            // Installing the cached copy first is what makes the fallback in the catch block
            // possible.
            await this.ReadCachedConfigAsync(configJsonUri, apiConfigSettingKey).ConfigureAwait(false);

            var requestInfo = new RequestInfo(nameof(LoadApiConfigAsync), $"{nameof(ApiConfigurationService)}.{nameof(LoadApiConfigAsync)}", HttpMethod.Get, configJsonUri);
            try
            {
                // Publishes the request before it is sent; the outcome is published later, either
                // with the response status or with the exception.
                requestInfo?.Publish(this.eventAggregator);

                var response = await this.GetClient().GetAsync(configJsonUri).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Failed to retrieve Api configuration - {response.StatusCode}");
                }

                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                Log.Verbose("{ConfigJsonUri} returned {Result}", configJsonUri, result);
                var config = JsonConvert.DeserializeObject<ApiConfig>(result);
                if (config == null)
                    throw new Exception("Null response");

                // A config with a null or empty region list is rejected, so the cached copy stays
                // in place.
                if (config.Regions?.Any() != true)
                {
                    throw new Exception("No region data present");
                }

                foreach (var regionConfig in config.Regions)
                {
                    ValidateRegionConfig(regionConfig);
                }

                // The validated config is saved before it is installed, so the next load's cache
                // read returns it.
                await BlobCache.Secure
                               .InsertObject(apiConfigSettingKey, config)
                               .GetAwaiter();

                this.SetConfig(configJsonUri, config);
                requestInfo?.Publish(this.eventAggregator, response.StatusCode, response.ReasonPhrase, $"Retrieved v{config.Version} API config for {config.Regions.Length} regions ({string.Join(", ", config.Regions.Select(r => r.Code))})");
            }
            catch (Exception e)
            {
                Log.Error(e, "Api configuration request from {ConfigJsonUri} failed - {Message}", configJsonUri, e.Message);
                requestInfo?.Publish(this.eventAggregator, e);

                // this.config is non-null here if the cache read or an earlier load installed one.
                // In that case the error is reported as a fallback and not rethrown, so
                // SetupApiConfigAsync still succeeds.
                if (this.config == null)
                {
                    throw;
                }
                else
                {
                    requestInfo?.Publish(this.eventAggregator, "Fallback", $"Using cached v{this.config.Version} API config for {this.config.Regions.Length} regions ({string.Join(", ", this.config.Regions.Select(r => r.Code))})");
                }
            }
        }

        private void SetConfig(string configJsonUri, ApiConfig config)
        {
            // Drops results from a load whose environment has since been replaced, so a slow old
            // download cannot overwrite the new environment's config.
            if (this.currentEnvironment.ConfigJsonUri != configJsonUri)
                return;

            lock (this.locker)
            {
                this.config = config;
                // ToDictionary throws on duplicate codes, for example "eu" and "EU" after
                // upper-casing. Both callers catch this, and the previous config remains.
                this.regionConfig = config.Regions?.ToDictionary(rc => rc.Code);
            }
        }

        private HttpClient GetClient()
        {
            // Creates a new client for each request, with only an Accept header for
            // application/json.
            var client = new HttpClient();
            client.DefaultRequestHeaders.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }
    }
}
