/*
 * Fetches feature-flag lists from a region-specific cloud address and reports on them in three
 * ways: the whole list, whether one named flag is present, and whether that flag has changed since
 * the last check. The current environment is set only when an EnvironmentChangedEvent arrives.
 * Until then, CheckEnvironment throws, and the public methods catch that and return null. Every
 * request goes through GetAsync, which publishes request and outcome details, brackets the call
 * with SyncingEvent true/false, and marks connectivity online or offline. On any failure it
 * returns default(T) instead of throwing, except on cancellation.
 */
using Akavache.Sqlite3;
using Newtonsoft.Json;
using Prism.Events;
using Serilog;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public class CloudApiService : ICloudApiService
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IResponseLogService responseLogService;
        private readonly IConnectivityService connectivityService;
        private readonly IStorageService storageService;
        private readonly IApiConfigurationService apiConfigurationService;
        private Prirarel.RalriVex.Core.Models.Environment environment;

        public CloudApiService(IEventAggregator eventAggregator,
                               IResponseLogService responseLogService,
                               IConnectivityService connectivityService,
                               IStorageService storageService,
                               IApiConfigurationService apiConfigurationService)
        {
            this.eventAggregator = eventAggregator;
            this.responseLogService = responseLogService;
            this.connectivityService = connectivityService;
            this.storageService = storageService;
            this.apiConfigurationService = apiConfigurationService;

            // Client is static, so each new instance clears and rebuilds the default headers that
            // every instance shares.
            Client.DefaultRequestHeaders.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            Client.DefaultRequestHeaders.Add("User-Agent", Assembly.GetEntryAssembly().ProductName() + " " + Assembly.GetEntryAssembly().ProductRevision() + " Win-X64");

            this.eventAggregator.GetEvent<EnvironmentChangedEvent>()
                .Subscribe(EnvironmentChangedEventHandler);
        }

        /// <summary>
        /// Removes the environment subscription when the instance is finalized.
        /// </summary>
        ~CloudApiService()
        {
            eventAggregator.GetEvent<EnvironmentChangedEvent>()
                .Unsubscribe(EnvironmentChangedEventHandler);
        }

        /// <summary>
        /// Returns null on any error, including a missing environment. GetAsync also yields null
        /// when the status is not a success or the body is empty.
        /// </summary>
        public async Task<string[]> GetFeatureFlagsAsync(string regionCode)
        {
            try
            {
                CheckEnvironment();

                var baseUri = await GetBaseUriAsync(regionCode).ConfigureAwait(false);
                return await this.GetAsync<string[]>($"{baseUri}/v2019q2/feature-toggles/get-global", null, nameof(GetFeatureFlagsAsync)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetFeatureFlagsAsync) + " Error");
                return null;
            }
        }

        /// <summary>
        /// Null means unknown: a blank feature name, or a list that could not be fetched. Otherwise
        /// the result is case-sensitive membership in the list.
        /// </summary>
        public async Task<bool?> GetFeatureFlagAsync(string regionCode, string feature)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(feature))
                {
                    return null;
                }

                var flags = await GetFeatureFlagsAsync(regionCode).ConfigureAwait(false);
                return flags?.Contains(feature);
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetFeatureFlagAsync) + " Error");
                return null;
            }
        }

        /// <summary>
        /// Compares the fetched flag with the value stored for this environment and feature. With
        /// nothing stored, it returns the fetched value; with stored true and fetched true, null;
        /// with stored true and fetched false, false. Null therefore means either "unchanged" or
        /// "unknown".
        /// </summary>
        public async Task<bool?> GetChangedFeatureFlagAsync(string regionCode, string feature)
        {
            try
            {

                var featureFlag = await GetFeatureFlagAsync(regionCode, feature).ConfigureAwait(false);
                if (!featureFlag.HasValue)
                {
                    return null;
                }

                CheckEnvironment();
                // Because the environment name is part of the key, each environment tracks its
                // flags separately.
                var settingKey = $"feature-{environment.Name}-{feature}";
                var oldFeatureFlag = await storageService.RetrieveSettingAsync<bool?>(settingKey, null).ConfigureAwait(false);
                // The new value is saved before the comparison result is returned, so a second
                // call that sees the same value yields null.
                storageService.SetSettings(settingKey, featureFlag.Value);

                if (!oldFeatureFlag.HasValue)
                {
                    return featureFlag.Value;
                }

                return featureFlag.Value == oldFeatureFlag.Value ? (bool?)null : featureFlag.Value;
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetChangedFeatureFlagAsync) + " Error");
                return null;
            }
        }

        /// <summary>
        /// Replaces the environment that CheckEnvironment tests and that settings keys are built
        /// from.
        /// </summary>
        private void EnvironmentChangedEventHandler(Prirarel.RalriVex.Core.Models.EnvironmentChanged environment)
        {
            this.environment = environment.NewEnvironment;
        }
        private void CheckEnvironment()
        {
            if (environment == null)
            {
                throw new InvalidOperationException("Environment not configured for Cloud API service.");
            }
        }

        private async Task<string> GetBaseUriAsync(string regionCode)
        {
            await Task.Delay(1).ConfigureAwait(false);
            // The base address comes from the per-region configuration's
            // PermissionsApiBaseAddress, not from the environment.
            return (await apiConfigurationService.GetConfigForRegionAsync(regionCode).ConfigureAwait(false)).PermissionsApiBaseAddress;
        }

        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Delegates to the token-taking overload with CancellationToken.None.
        /// </summary>
        private async Task<T> GetAsync<T>(string requestUri,
                                          ApiResponse apiResponse = null,
                                          [CallerMemberName] string callingMethod = null,
                                          string regionCode = null)
        {
            return await GetAsync<T>(requestUri, CancellationToken.None, apiResponse, callingMethod);
        }

        /// <summary>
        /// A transport failure or non-success status returns default(T) after logging, publishing
        /// and recording the error on apiResponse. Only cancellation exceptions reach the caller.
        /// </summary>
        private async Task<T> GetAsync<T>(string requestUri,
                                          CancellationToken cancellationToken,
                                          ApiResponse apiResponse = null,
                                          [CallerMemberName] string callingMethod = null,
                                          string regionCode = null)
        {
            // This RequestInfo is published once before sending and again by PublishResponse or
            // PublishException with the outcome.
            RequestInfo requestInfo = new RequestInfo(callingMethod, $"{nameof(CloudApiService)}.{nameof(GetAsync)}", HttpMethod.Get, requestUri, regionCode, false);
            requestInfo?.Publish(this.eventAggregator);
            HttpResponseMessage response = null;

            try
            {
                eventAggregator.GetEvent<SyncingEvent>().Publish(true);
                response = await Client.GetAsync(requestUri);
                // The body is read here for the debug log and read again below for
                // deserialization.
                Log.Debug("{CloudApiService}.{GetAsync}" + System.Environment.NewLine + "{requestUri}" + System.Environment.NewLine + "{statusCode}" + System.Environment.NewLine + "{content}",
                    "CloudApiService", "GetAsync", requestUri, response.StatusCode, await response.Content.ReadAsStringAsync());

                if (cancellationToken != default(CancellationToken) || cancellationToken != CancellationToken.None)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Any response, even an error status, counts as proof of being online.
                PublishResponse(requestInfo, response);
            }
            catch (TaskCanceledException e)
            {
                Log.Information(e, "GetAsync Canceled:");
                apiResponse?.SetError(e);
                throw;
            }
            catch (OperationCanceledException e)
            {
                Log.Information(e, "GetAsync Canceled:");
                apiResponse?.SetError(e);
                throw;
            }
            catch (HttpRequestException e)
            {
                Log.Warning(e, "GetAsync Failed:");
                PublishException(requestInfo, e);
                apiResponse?.SetError(e);
            }
            catch (WebException e)
            {
                Log.Warning(e, "GetAsync Failed:");
                PublishException(requestInfo, e);
                apiResponse?.SetError(e);
            }
            catch (Exception e)
            {
                Log.Error(e, "GetAsync Error:");
                PublishException(requestInfo, e);
                apiResponse?.SetError(e);
            }
            finally
            {
                // Runs on every path, so each SyncingEvent true is matched by a false.
                eventAggregator.GetEvent<SyncingEvent>().Publish(false);
            }

            Log.Debug("API: HttpGet {RequestUri} resulted in {StatusCode}", requestUri, response?.StatusCode);

            apiResponse?.SetStatusCode(response?.StatusCode);

            // When an exception left response null, this test fails and the method falls through
            // to the error log and default(T).
            if (response?.IsSuccessStatusCode == true)
            {
                try
                {
                    var resultString = await response.Content.ReadAsStringAsync();
                    // An empty or whitespace body on success yields default(T).
                    if (!string.IsNullOrWhiteSpace(resultString))
                    {
                        return JsonConvert.DeserializeObject<T>(resultString);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "GetAsync Content Error:");
                    // Passing false keeps connectivity unchanged, because the server did answer
                    // and only the content was bad.
                    PublishException(requestInfo, e, false);
                    apiResponse?.SetError(e);
                }
            }
            else
            {
                Log.Error($"{nameof(GetAsync)} [{requestUri}] returned:{System.Environment.NewLine}{response}");
            }

            return default(T);
        }

        private void PublishResponse(RequestInfo requestInfo, HttpResponseMessage response)
        {
            connectivityService.IsOnline = true;
            requestInfo?.Publish(this.eventAggregator, response.StatusCode, response.ReasonPhrase);
        }

        /// <summary>
        /// Transport errors mark the service offline by default. The last argument to Publish is
        /// true only when setOffline is false and the service currently reports online.
        /// </summary>
        private void PublishException(RequestInfo requestInfo, Exception exception, bool setOffline = true)
        {
            if (setOffline)
            {
                connectivityService.IsOnline = false;
            }

            requestInfo?.Publish(this.eventAggregator, exception, !setOffline && connectivityService.IsOnline == true);
        }
    }
}
