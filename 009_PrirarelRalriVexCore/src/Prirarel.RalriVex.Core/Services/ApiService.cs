/*
 * Wraps one shared HttpClient that sends JSON requests to an API and reports each request's
 * progress through Prism events and Serilog. Every public call builds a RequestInfo and publishes
 * it. RetrieveTokenAsync then loads the current token and sets it as the bearer header on the
 * shared client before anything is sent. Each send is bracketed by SyncingEvent true/false. A
 * received response marks the connectivity service online through PublishResponse, and a thrown
 * exception usually marks it offline through PublishException. POST and DELETE calls that fail at
 * the network or token stage can instead be handed to an offline queue resolved lazily from the
 * Unity container. Because the client, its headers and its bearer token are static, all instances
 * and concurrent calls share them.
 */
using IdentityModel.Client;
using Newtonsoft.Json;
using Prism.Events;
using Serilog;
using System;
using Environment = System.Environment;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public class ApiService : IApiService
    {
        /// <summary>
        /// Static, so a single client and connection pool serve every ApiService; the default
        /// headers and bearer token set on it apply to every request from any instance.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Used only to resolve IOfflineService on first need in InitializeOfflineService.
        /// </summary>
        private readonly IUnityContainer unityContainer;
        private readonly IAuthenticationService authenticationService;
        private readonly IConnectivityService connectivityService;
        private readonly IResponseLogService responseLogService;
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Null until InitializeOfflineService resolves it; after that the same instance is reused
        /// for every queued request.
        /// </summary>
        private IOfflineService offlineService;

        /// <summary>
        /// Only the authentication and connectivity services are null-checked; the other
        /// dependencies are stored as given and used later without checks.
        /// </summary>
        public ApiService(
            IUnityContainer unityContainer,
            IAuthenticationService authenticationService,
            IConnectivityService connectivityService,
            IEventAggregator eventAggregator,
            IResponseLogService responseLogService)
        {
            this.unityContainer = unityContainer;
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
            this.eventAggregator = eventAggregator;
            this.responseLogService = responseLogService;

            // Clearing first means each new instance resets the shared client's default headers,
            // so Accept and User-Agent are not added twice; it also drops any bearer token an
            // earlier call set, until RetrieveTokenAsync sets it again.
            Client.DefaultRequestHeaders.Clear();
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // The User-Agent combines the entry assembly's product name and revision, read through
            // extension methods, with fixed platform text.
            Client.DefaultRequestHeaders.Add("User-Agent", $"{Assembly.GetEntryAssembly().ProductName()} {Assembly.GetEntryAssembly().ProductRevision()} Win-X64");
        }

        /// <summary>
        /// Returns true for a 2xx status, for 400 Bad Request, or when the request was queued
        /// offline, and false for other statuses, unexpected exceptions or a failed queue attempt.
        /// With useOfflineService, network failures (HttpRequestException, WebException) and a
        /// missing token both fall back to QueueOfflineAsync with no body.
        /// </summary>
        public async Task<bool> DeleteAsync(
            string requestUri,
            bool useOfflineService = true,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null)
        {
            var requestInfo = new RequestInfo(
                callingMethod,
                $"{nameof(ApiService)}.{nameof(DeleteAsync)}({useOfflineService})",
                HttpMethod.Delete,
                requestUri,
                regionCode);

            // Announced before the token check, so listeners see the request even if it is later
            // rejected or queued.
            requestInfo?.Publish(eventAggregator);

            // Passing null when queueing is allowed suppresses the Unauthorized/NoLogin publish,
            // so the only outcome published for a missing token is the one QueueOfflineAsync
            // reports.
            var isTokenValid = await RetrieveTokenAsync(useOfflineService ? null : requestInfo);
            if (isTokenValid)
            {
                HttpResponseMessage response = null;
                try
                {
                    // Paired with the finally block, so SyncingEvent(false) goes out even when a
                    // catch returns early after queueing.
                    eventAggregator.GetEvent<SyncingEvent>().Publish(true);

                    response = await Client.DeleteAsync(requestUri);
                    Log.Debug(
                        "{ApiService}.{DeleteAsync}({useOfflineService})" + Environment.NewLine +
                        "{requestUri}" + Environment.NewLine +
                        "{statusCode}" + Environment.NewLine +
                        "{content}",
                        nameof(ApiService), nameof(DeleteAsync), useOfflineService, requestUri, response.StatusCode, await response.Content.ReadAsStringAsync());

                    // Any received response, even an error status, marks connectivity online.
                    PublishResponse(requestInfo, response);
                }
                catch (HttpRequestException ex)
                {
                    Log.Warning(ex, "DeleteAsync Failed:");

                    // A network failure marks connectivity offline before the request is queued.
                    PublishException(requestInfo, ex);

                    if (useOfflineService)
                    {
                        return await QueueOfflineAsync(HttpMethod.Delete, requestUri, null, requestInfo);
                    }
                }
                catch (WebException ex)
                {
                    Log.Warning(ex, "DeleteAsync Failed:");
                    PublishException(requestInfo, ex);

                    if (useOfflineService)
                    {
                        return await QueueOfflineAsync(HttpMethod.Delete, requestUri, null, requestInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Other exceptions are not queued; they fall through to the status checks with
                    // response possibly null, which ends in false.
                    Log.Error(ex, "DeleteAsync Error:");
                    PublishException(requestInfo, ex);
                }
                finally
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(false);
                }

                Log.Debug("API: HttpDelete {RequestUri} resulted in {StatusCode}", requestUri, response?.StatusCode);

                // A 400 Bad Request counts as done and returns true, just like a 2xx status.
                if (response?.StatusCode == HttpStatusCode.BadRequest)
                {
                    return true;
                }

                if (response?.IsSuccessStatusCode == true)
                {
                    return true;
                }

                // Reached for non-2xx statuses other than 400 and after a non-network exception,
                // in which case response is null.
                Log.Error($"{nameof(DeleteAsync)} [{requestUri}] returned:{Environment.NewLine}{response}");
            }
            else if (useOfflineService)
            {
                // No valid token: queue the delete so it can be sent later.
                return await QueueOfflineAsync(HttpMethod.Delete, requestUri, null, requestInfo);
            }

            return false;
        }

        /// <summary>
        /// Sends a GET through SendResultAsync with offline queueing off, cancellations not
        /// rethrown and ignoreError set on the RequestInfo, so the outcome comes back in the
        /// returned ApiResponse rather than as an exception.
        /// </summary>
        public async Task<ApiResponse> TryGetResultAsync(
            string requestUri,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null)
        {
            return await SendResultAsync(HttpMethod.Get, requestUri, null, false, default(CancellationToken), false, true, nameof(TryGetResultAsync), callingMethod, regionCode);
        }

        /// <summary>
        /// Forwards to the overload below with an empty cancellation token.
        /// </summary>
        public async Task<T> GetAsync<T>(
            string requestUri,
            ApiResponse apiResponse = null,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null,
            string responseMessage = null)
        {
            return await GetAsync<T>(requestUri, default(CancellationToken), apiResponse, callingMethod, regionCode, responseMessage);
        }

        /// <summary>
        /// Returns the JSON body deserialized to T, or default(T) when the token is missing, the
        /// send fails, the status is not 2xx, the body is blank or deserialization throws.
        /// Cancellation is the exception: it is recorded on apiResponse and rethrown. The optional
        /// apiResponse receives the status code and any error, so callers can tell these cases
        /// apart.
        /// </summary>
        public async Task<T> GetAsync<T>(
            string requestUri,
            CancellationToken cancellationToken,
            ApiResponse apiResponse = null,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null,
            string responseMessage = null)
        {
            var requestInfo = new RequestInfo(callingMethod, $"{nameof(ApiService)}.{nameof(GetAsync)}", HttpMethod.Get, requestUri, regionCode);

            requestInfo?.Publish(eventAggregator);

            // The real requestInfo is always passed because GETs are never queued, so a missing
            // token is always published as Unauthorized or NoLogin.
            var isTokenValid = await RetrieveTokenAsync(requestInfo);
            if (isTokenValid)
            {
                HttpResponseMessage response = null;
                try
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(true);

                    // The token is not passed to the client here, so a cancel requested during the
                    // send is noticed only after the response arrives, at the check below.
                    response = await Client.GetAsync(requestUri);
                    // Reading the body for the log does not prevent reading it again below,
                    // because HttpClient buffers response content by default.
                    Log.Debug(
                        "{ApiService}.{GetAsync}" + Environment.NewLine +
                        "{requestUri}" + Environment.NewLine +
                        "{statusCode}" + Environment.NewLine +
                        "{content}",
                        nameof(ApiService), nameof(GetAsync), requestUri, response.StatusCode, await response.Content.ReadAsStringAsync());

                    // Both comparisons are against the same empty token, so this is true exactly
                    // when a real token was supplied.
                    if (cancellationToken != default(CancellationToken) || cancellationToken != CancellationToken.None)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    PublishResponse(requestInfo, response, responseMessage);
                }
                catch (TaskCanceledException ex)
                {
                    // TaskCanceledException derives from OperationCanceledException and is caught
                    // first; HttpClient also throws it on a timeout, so a timeout is rethrown from
                    // here too.
                    Log.Information(ex, "GetAsync Canceled:");
                    apiResponse?.SetError(ex);
                    throw;
                }
                catch (OperationCanceledException ex)
                {
                    Log.Information(ex, "GetAsync Canceled:");
                    apiResponse?.SetError(ex);
                    throw;
                }
                catch (HttpRequestException ex)
                {
                    Log.Warning(ex, "GetAsync Failed:");
                    PublishException(requestInfo, ex);
                    apiResponse?.SetError(ex);
                }
                catch (WebException ex)
                {
                    Log.Warning(ex, "GetAsync Failed:");
                    PublishException(requestInfo, ex);
                    apiResponse?.SetError(ex);
                }
                catch (Exception ex)
                {
                    // Other exceptions are recorded and swallowed, and the method goes on to
                    // return default(T).
                    Log.Error(ex, "GetAsync Error:");
                    PublishException(requestInfo, ex);
                    apiResponse?.SetError(ex);
                }
                finally
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(false);
                }

                Log.Debug("API: HttpGet {RequestUri} resulted in {StatusCode}", requestUri, response?.StatusCode);

                // Also runs after a caught exception, passing a null status code.
                apiResponse?.SetStatusCode(response?.StatusCode);

                if (response?.IsSuccessStatusCode == true)
                {
                    try
                    {
                        var contentString = await response.Content.ReadAsStringAsync();
                        // A blank body on success yields default(T) with no error recorded.
                        if (!string.IsNullOrWhiteSpace(contentString))
                        {
                            var reContentString = JsonConvert.DeserializeObject<T>(contentString);

                            return reContentString;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "GetAsync Content Error:");
                        // setOffline is false because the server did answer; a bad body must not
                        // flip connectivity to offline.
                        PublishException(requestInfo, ex, false);
                        apiResponse?.SetError(ex);
                    }
                }
                else
                {
                    Log.Error($"{nameof(GetAsync)} [{requestUri}] returned:{Environment.NewLine}{response}");
                }
            }
            else
            {
                // No status code is set in this branch, only the error.
                apiResponse?.SetError(new Exception("Not authorised"));
            }

            return default(T);
        }

        /// <summary>
        /// Serializes dto with Json.NET and posts it. Returns true on a 2xx status or when the post
        /// was queued offline, and false otherwise; unlike DeleteAsync, 400 counts as a failure
        /// here.
        /// </summary>
        public async Task<bool> PostAsync<T>(
            string requestUri,
            T dto,
            bool useOfflineService = true,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null)
        {
            var requestInfo = new RequestInfo(callingMethod, $"{nameof(ApiService)}.{nameof(PostAsync)}", HttpMethod.Post, requestUri, regionCode);

            requestInfo?.Publish(eventAggregator);

            var isTokenValid = await RetrieveTokenAsync(useOfflineService ? null : requestInfo);
            if (isTokenValid)
            {
                // Serialized before the try so the same JSON is available to the catch blocks for
                // queueing and logging.
                var content = JsonConvert.SerializeObject(dto);
                HttpResponseMessage response = null;
                try
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(true);

                    response = await Client.PostAsync(requestUri, new StringContent(content, Encoding.UTF8, "application/json"));
                    Log.Debug(
                        "{ApiService}.{PostAsync}({useOfflineService})" + Environment.NewLine +
                        "{requestUri}" + Environment.NewLine +
                        "{statusCode}" + Environment.NewLine +
                        "{content}",
                        nameof(ApiService), nameof(PostAsync), useOfflineService, requestUri, response.StatusCode, await response.Content.ReadAsStringAsync());

                    PublishResponse(requestInfo, response);
                }
                catch (HttpRequestException ex)
                {
                    Log.Warning(ex, "PostAsync Failed:");
                    PublishException(requestInfo, ex);

                    if (useOfflineService)
                    {
                        return await QueueOfflineAsync(HttpMethod.Post, requestUri, content, requestInfo);
                    }

                    // Reached only when queueing is off; the body goes to the debug log in chunks.
                    LogContent(content);
                }
                catch (WebException ex)
                {
                    Log.Warning(ex, "PostAsync Failed:");
                    PublishException(requestInfo, ex);

                    if (useOfflineService)
                    {
                        return await QueueOfflineAsync(HttpMethod.Post, requestUri, content, requestInfo);
                    }

                    LogContent(content);
                }
                catch (Exception ex)
                {
                    // Other exceptions are never queued and end in false.
                    Log.Error(ex, "PostAsync Error:");
                    PublishException(requestInfo, ex);
                    LogContent(content);
                }
                finally
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(false);
                }

                Log.Debug("API: HttpPost {RequestUri} resulted in {StatusCode}", requestUri, response?.StatusCode);

                if (response?.IsSuccessStatusCode == true)
                {
                    return true;
                }

                Log.Error($"{nameof(PostAsync)} [{requestUri}] returned:{Environment.NewLine}{response}");
            }
            else if (useOfflineService)
            {
                // Serialized here as well because the token branch above did not run.
                var content = JsonConvert.SerializeObject(dto);
                return await QueueOfflineAsync(HttpMethod.Post, requestUri, content, requestInfo);
            }

            return false;
        }

        /// <summary>
        /// Posts dto and deserializes the reply to TResult. Every failure path yields
        /// default(TResult), and nothing is queued offline; ignoreError is only forwarded to
        /// RequestInfo.
        /// </summary>
        public async Task<TResult> PostAndGetResponseAsync<TRequest, TResult>(
            string requestUri,
            TRequest dto,
            bool ignoreError,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null)
        {
            var requestInfo = new RequestInfo(callingMethod, $"{nameof(ApiService)}.{nameof(PostAndGetResponseAsync)}", HttpMethod.Post, requestUri, regionCode, ignoreError);

            requestInfo?.Publish(eventAggregator);

            var isTokenValid = await RetrieveTokenAsync(requestInfo);
            if (isTokenValid)
            {
                var content = JsonConvert.SerializeObject(dto);
                // Left unassigned because every catch returns, so response is definitely assigned
                // after the try.
                HttpResponseMessage response;
                try
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(true);

                    response = await Client.PostAsync(requestUri, new StringContent(content, Encoding.UTF8, "application/json"));
                    Log.Debug(
                        "{ApiService}.{PostAndGetResponseAsync}" + Environment.NewLine +
                        "{requestUri}" + Environment.NewLine +
                        "{statusCode}" + Environment.NewLine +
                        "{content}",
              nameof(ApiService), nameof(PostAndGetResponseAsync), requestUri, response.StatusCode, await response.Content.ReadAsStringAsync());

                    PublishResponse(requestInfo, response);
                }
                catch (HttpRequestException ex)
                {
                    Log.Warning(ex, "PostAndGetResponseAsync Failed:");
                    PublishException(requestInfo, ex);

                    LogContent(content);

                    return default(TResult);
                }
                catch (WebException ex)
                {
                    Log.Warning(ex, "PostAndGetResponseAsync Failed:");
                    PublishException(requestInfo, ex);

                    LogContent(content);

                    return default(TResult);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "PostAndGetResponseAsync Error:");
                    PublishException(requestInfo, ex);

                    LogContent(content);

                    return default(TResult);
                }
                finally
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(false);
                }

                Log.Debug("API: HttpPost {RequestUri} resulted in {StatusCode}", requestUri, response?.StatusCode);

                if (response?.IsSuccessStatusCode == true)
                {
                    try
                    {
                        var contentString = await response.Content.ReadAsStringAsync();
                        // A blank body on success falls through to the final default(TResult).
                        if (!string.IsNullOrWhiteSpace(contentString))
                        {
                            return JsonConvert.DeserializeObject<TResult>(contentString);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "GetAsync Content Error:");
                        PublishException(requestInfo, ex, false);
                        return default(TResult);
                    }
                }
                else
                {
                    Log.Error($"{nameof(PostAndGetResponseAsync)} [{requestUri}] returned:{Environment.NewLine}{response}");
                }
            }

            return default(TResult);
        }

        /// <summary>
        /// Posts an already serialized JSON string with no offline queueing. Like DeleteAsync, it
        /// returns true for 2xx and for 400 Bad Request, and false otherwise, including when the
        /// token is missing.
        /// </summary>
        public async Task<bool> PostContentAsync(
            string requestUri,
            string content,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null)
        {
            var requestInfo = new RequestInfo(callingMethod, $"{nameof(ApiService)}.{nameof(PostContentAsync)}", HttpMethod.Post, requestUri, regionCode);

            requestInfo?.Publish(eventAggregator);

            var isTokenValid = await RetrieveTokenAsync(requestInfo);
            if (isTokenValid)
            {
                HttpResponseMessage response = null;
                try
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(true);

                    response = await Client.PostAsync(requestUri, new StringContent(content, Encoding.UTF8, "application/json"));
                    Log.Debug(
                        "{ApiService}.{PostContentAsync}" + Environment.NewLine +
                        "{requestUri}" + Environment.NewLine +
                        "{statusCode}" + Environment.NewLine +
                        "{content}",
                        nameof(ApiService), nameof(PostContentAsync), requestUri, response.StatusCode, await response.Content.ReadAsStringAsync());

                    PublishResponse(requestInfo, response);
                }
                catch (HttpRequestException ex)
                {
                    Log.Warning(ex, "PostContentAsync Failed:");
                    PublishException(requestInfo, ex);

                    LogContent(content);
                }
                catch (WebException ex)
                {
                    Log.Warning(ex, "PostContentAsync Failed:");
                    PublishException(requestInfo, ex);

                    LogContent(content);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "PostContentAsync Error:");
                    PublishException(requestInfo, ex);
                    LogContent(content);
                }
                finally
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(false);
                }

                Log.Debug("API: HttpPost {RequestUri} resulted in {StatusCode}", requestUri, response?.StatusCode);

                // A 400 Bad Request counts as handled and returns true.
                if (response?.StatusCode == HttpStatusCode.BadRequest)
                {
                    return true;
                }

                if (response?.IsSuccessStatusCode == true)
                {
                    return true;
                }

                Log.Error($"{nameof(PostContentAsync)} [{requestUri}] returned:{Environment.NewLine}{response}");
            }

            return false;
        }

        /// <summary>
        /// Serializes dto and sends it through SendResultAsync as a POST; queueing follows
        /// useOfflineService, cancellations are not rethrown and ignoreError is set.
        /// </summary>
        public async Task<ApiResponse> TryPostResultAsync<T>(
            string requestUri,
            T dto,
            bool useOfflineService = true,
            [CallerMemberName] string callingMethod = null,
            string regionCode = null)
        {
            return await SendResultAsync(HttpMethod.Post, requestUri, JsonConvert.SerializeObject(dto), useOfflineService, default(CancellationToken), false, true, nameof(TryPostResultAsync), callingMethod, regionCode);
        }

        /// <summary>
        /// Overload with no cancellation token; it passes its own name as sender, so the
        /// RequestInfo source reads ApiService.SendResultAsync.
        /// </summary>
        private async Task<ApiResponse> SendResultAsync(
            HttpMethod requestMethod,
            string requestUri,
            string content,
            bool useOfflineService,
            bool rethrowCancel,
            bool ignoreError,
            string callingMethod,
            string regionCode)
        {
            return await SendResultAsync(requestMethod, requestUri, content, useOfflineService, default(CancellationToken), rethrowCancel, ignoreError, nameof(SendResultAsync), callingMethod, regionCode);
        }

        /// <summary>
        /// Shared engine behind the Try methods. It always returns an ApiResponse and reports the
        /// outcome through it rather than by throwing, except that a cancellation is rethrown when
        /// rethrowCancel is set. After a response, the result carries the status code, but a
        /// non-2xx status gets no error set, so callers must check the code. A network failure or
        /// missing token with queueing allowed yields IsQueued instead.
        /// </summary>
        private async Task<ApiResponse> SendResultAsync(
            HttpMethod requestMethod,
            string requestUri,
            string content,
            bool useOfflineService,
            CancellationToken cancellationToken,
            bool rethrowCancel,
            bool ignoreError,
            string sender,
            string callingMethod,
            string regionCode)
        {
            // Only POST and DELETE may be queued; for any other method the flag is cleared, so
            // failures are reported in the result instead.
            if (useOfflineService && requestMethod != HttpMethod.Post && requestMethod != HttpMethod.Delete)
            {
                useOfflineService = false;
            }

            // sender becomes part of the source label, for example ApiService.TryPostResultAsync.
            var requestInfo = new RequestInfo(callingMethod, $"{nameof(ApiService)}.{sender}", requestMethod, requestUri, regionCode, ignoreError);
            requestInfo?.Publish(eventAggregator);

            // Created before the token check so every path, including the unauthorised one,
            // returns this same object.
            var result = new ApiResponse();
            var isTokenValid = await RetrieveTokenAsync(useOfflineService ? null : requestInfo);
            if (isTokenValid)
            {
                HttpResponseMessage response = null;
                try
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(true);

                    // A request message is built so any verb can be sent; the using disposes it,
                    // and with it the request content, once the response is obtained.
                    using (var request = new HttpRequestMessage(requestMethod, requestUri))
                    {
                        // GETs pass null content and are sent with no body.
                        if (content != null)
                        {
                            request.Content = new StringContent(content, Encoding.UTF8, "application/json");
                        }

                        // True only when a real token was supplied; here the token reaches
                        // SendAsync, so it can cancel the send itself.
                        if (cancellationToken != default(CancellationToken) || cancellationToken != CancellationToken.None)
                        {
                            response = await Client.SendAsync(request, cancellationToken);
                        }
                        else
                        {
                            response = await Client.SendAsync(request);
                        }

                        Log.Debug(
                            "{ApiService}.{SendResultAsync}.{requestMethod}({useOfflineService})" + Environment.NewLine +
                            "{requestUri}" + Environment.NewLine +
                            "{statusCode}" + Environment.NewLine +
                            "{content}",
                            nameof(ApiService), nameof(SendResultAsync), requestMethod.ToString(), useOfflineService, requestUri, response.StatusCode, await response.Content.ReadAsStringAsync());

                        if (cancellationToken != default(CancellationToken) || cancellationToken != CancellationToken.None)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                        }

                        PublishResponse(requestInfo, response);
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // Cancellation does not mark connectivity offline; without rethrowCancel the
                    // method carries on with a null response and returns the error in the result.
                    Log.Information(ex, "SendResultAsync Canceled:");
                    PublishException(requestInfo, ex, false);

                    LogContent(content);

                    result.SetError(ex);
                    if (rethrowCancel)
                    {
                        throw;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    Log.Information(ex, "SendResultAsync Canceled:");
                    PublishException(requestInfo, ex, false);

                    LogContent(content);

                    result.SetError(ex);
                    if (rethrowCancel)
                    {
                        throw;
                    }
                }
                catch (HttpRequestException ex)
                {
                    Log.Warning(ex, "SendResultAsync Failed:");
                    PublishException(requestInfo, ex);

                    // Queueing is tried only when allowed; if QueueOfflineAsync returns false, the
                    // error is recorded as if queueing were off. The early return still runs the
                    // finally, so SyncingEvent(false) is published.
                    if (useOfflineService && await QueueOfflineAsync(requestMethod, requestUri, content, requestInfo))
                    {
                        result.SetIsQueued(true);
                        return result;
                    }

                    LogContent(content);

                    result.SetError(ex);
                }
                catch (WebException ex)
                {
                    Log.Warning(ex, "SendResultAsync Failed:");
                    PublishException(requestInfo, ex);

                    if (useOfflineService && await QueueOfflineAsync(requestMethod, requestUri, content, requestInfo))
                    {
                        result.SetIsQueued(true);
                        return result;
                    }

                    LogContent(content);

                    result.SetError(ex);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "SendResultAsync Error:");
                    PublishException(requestInfo, ex);
                    LogContent(content);
                    result.SetError(ex);
                }
                finally
                {
                    eventAggregator.GetEvent<SyncingEvent>().Publish(false);
                }

                Log.Debug("API: Http {requestMethod} {RequestUri} resulted in {StatusCode}", requestMethod.ToString(), requestUri, response?.StatusCode);

                // After a caught exception, response is null and a null status code is passed.
                result?.SetStatusCode(response?.StatusCode);

                if (response?.IsSuccessStatusCode == true)
                {
                    return result;
                }

                // Also reached after a caught exception, in which case the result already holds
                // the error.
                Log.Error($"{nameof(SendResultAsync)} {requestMethod} [{requestUri}] returned:{Environment.NewLine}{response}");

                return result;
            }

            // No valid token: queue when allowed; otherwise, or if queueing fails, the result
            // reports Not authorised.
            if (useOfflineService && await QueueOfflineAsync(requestMethod, requestUri, content, requestInfo))
            {
                result.SetIsQueued(true);
                return result;
            }

            result.SetError(new Exception("Not authorised"));

            return result;
        }

        /// <summary>
        /// Loads the token from the authentication service; when it is authenticated, installs its
        /// access token as the bearer header on the shared client and returns true. Otherwise it
        /// always publishes UnauthorizedEvent, then, if requestInfo was given, publishes
        /// Unauthorized or NoLogin depending on whether the user is logged in, and returns false.
        /// </summary>
        private async Task<bool> RetrieveTokenAsync(
            RequestInfo requestInfo)
        {
            var authToken = await authenticationService.GetAuthenticationToken();
            if (authToken != null && authToken.IsAuthenticated)
            {
                Log.Debug($"{nameof(RetrieveTokenAsync)}: Local Token Found. {authToken.ExpiresInfo}.");

                // Written to the static client's default headers, so it persists for later calls
                // and is shared with concurrent ones until the next call overwrites it.
                Client.SetBearerToken(authToken.AccessToken);

                return true;
            }

            eventAggregator.GetEvent<UnauthorizedEvent>().Publish();

            if (authenticationService.IsLoggedIn)
            {
                requestInfo?.Publish(eventAggregator, "Unauthorized", "Failed to authenticate", true, true);
            }
            else
            {
                requestInfo?.Publish(eventAggregator, "NoLogin", "Not logged in", false, true);
            }

            return false;
        }

        /// <summary>
        /// Resolves IOfflineService from the container on first need, caches it in the field and
        /// returns whether a service is available. An exception from Resolve propagates to the
        /// catch in QueueOfflineAsync.
        /// </summary>
        private bool InitializeOfflineService()
        {
            if (offlineService != null)
            {
                return true;
            }

            offlineService = unityContainer.Resolve<IOfflineService>();

            return offlineService != null;
        }

        /// <summary>
        /// Hands a request to the offline service and returns true only after QueueAsync completes.
        /// It requires a logged-in user; any failure, including an exception, is published on
        /// requestInfo and returns false.
        /// </summary>
        private async Task<bool> QueueOfflineAsync(HttpMethod requestMethod, string requestUri, string content, RequestInfo requestInfo)
        {
            Log.Information($"{nameof(QueueOfflineAsync)}: Queueing to Offline Service");
            try
            {
                // Checked before resolving the service, so a logged-out user never triggers
                // container resolution.
                if (!authenticationService.IsLoggedIn)
                {
                    Log.Error($"{nameof(QueueOfflineAsync)} Not logged in");
                    requestInfo?.Publish(eventAggregator, "OfflineError", "Not logged in", true, true);
                    return false;
                }

                if (!InitializeOfflineService())
                {
                    Log.Error($"{nameof(QueueOfflineAsync)} Failed to initialise offline service");
                    requestInfo?.Publish(eventAggregator, "OfflineError", "Failed to initialise offline service", true, true);
                    return false;
                }

                await offlineService.QueueAsync(requestMethod, requestUri, content);

                requestInfo?.Publish(eventAggregator, "OfflineQueued", "Queued the request offline", false, true);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{nameof(QueueOfflineAsync)} Failed:");
                requestInfo?.Publish(eventAggregator, ex, true);
                return false;
            }
        }

        /// <summary>
        /// Writes content to Serilog in slices of maxLengthALine characters labelled (n/total),
        /// swallowing any error so logging cannot disturb the caller's error handling. With the
        /// defaults, 2500 characters give lineNumber 2 and three writes labelled (1/3), (2/3) and
        /// (3/3), the last holding the final 500 characters. Anything under 1000 characters is
        /// written in one piece with no label.
        /// </summary>
        private void LogContent(string content, Serilog.Events.LogEventLevel level = Serilog.Events.LogEventLevel.Debug, int maxLengthALine = 1000)
        {
            try
            {
                if (string.IsNullOrEmpty(content) || maxLengthALine <= 0) { return; }

                var lineCount = 1;

                var lineNumber = content.Length / maxLengthALine;
                if (lineNumber < 1)
                {
                    Serilog.Log.Write(level, content);
                    return;
                }

                // The i < 10000 bound stops after the slice starting at offset 9000 with the
                // default size, so at most ten slices are written; 25000 characters log (1/26) to
                // (10/26), and the rest is dropped.
                for (var i = 0; i < content.Length && i < 10000; i += maxLengthALine)
                {
                    // The last slice uses Substring(i) so it never reads past the end of the
                    // string.
                    Serilog.Log.Write(level, $"({lineCount++}/{lineNumber + 1}): {(i + maxLengthALine >= content.Length ? content.Substring(i) : content.Substring(i, maxLengthALine))}");
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Any received response, whatever its status, marks the connectivity service online before
        /// the status code, reason phrase and optional message are published.
        /// </summary>
        private void PublishResponse(RequestInfo requestInfo, HttpResponseMessage response, string message = null)
        {
            connectivityService.IsOnline = true;
            requestInfo?.Publish(eventAggregator, response.StatusCode, response.ReasonPhrase, message);
        }

        /// <summary>
        /// Marks connectivity offline unless setOffline is false. The flag passed to Publish is
        /// true only when setOffline is false and connectivity is currently online: for a
        /// cancellation or bad body while online it is true, and for a network failure it is always
        /// false.
        /// </summary>
        private void PublishException(RequestInfo requestInfo, Exception exception, bool setOffline = true)
        {
            if (setOffline)
            {
                connectivityService.IsOnline = false;
            }

            requestInfo?.Publish(eventAggregator, exception, (!setOffline && connectivityService.IsOnline == true));
        }
    }
}
