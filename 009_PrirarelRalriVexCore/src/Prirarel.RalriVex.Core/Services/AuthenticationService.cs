/*
 * Keeps the app's sign-in state. It stores an authentication token in secure storage, renews it
 * with the refresh token when it is due, and otherwise falls back to an interactive login through
 * IInteractiveLogin. Callers mostly go through GetAuthenticationToken, which either returns the
 * stored token, starts a background login, or runs LoginRefreshAsync while holding the isRefresh
 * flag. Logins share one loginTask guarded by activeLocker, so callers who ask while a login is
 * running get the same task. initialisedTCS holds token readers until the first login or refresh
 * attempt finishes, and an environment change clears isConfigured so the next attempt reloads
 * authority, client ID and scopes.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Net.Http;
using Prism.Events;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Browser;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// BindableBase supplies SetProperty and RaisePropertyChanged, so IsLoggingIn, IsLoggedIn,
    /// UserAccount and UserAccountInitial raise change notifications for bound views.
    /// </summary>
    public class AuthenticationService : BindableBase, IAuthenticationService
    {
        private readonly IStorageService storageService;
        private readonly IConfigurationService configurationService;
        private readonly IApiConfigurationService apiConfigurationService;
        private readonly IEventAggregator eventAggregator;
        private readonly IInteractiveLogin interactiveLogin;
        /// <summary>
        /// Set by ConfigureAsync and passed unchanged, with clientId and scopes, to every
        /// interactive login, refresh and logout call.
        /// </summary>
        private string authority;
        private string clientId;
        private string scopes;
        /// <summary>
        /// False until ConfigureAsync completes without throwing; environment changes and logout
        /// clear it so the next attempt reloads the settings.
        /// </summary>
        private bool isConfigured;
        /// <summary>
        /// Cancellation source for the interactive login or logout in progress; each attempt
        /// creates its own and clears it in a finally block.
        /// </summary>
        private CancellationTokenSource loginCancel;
        /// <summary>
        /// Counts interactive logins that returned no result; a nonzero value forces
        /// reconfiguration on the next attempt and stops AttemptLoginAsync from storing a token.
        /// </summary>
        private int loginFailCount;
        /// <summary>
        /// Set when a refresh fails while the stored token is still authenticated;
        /// GetAuthenticationToken then stops trying to refresh, and LoginTask forces a fresh
        /// interactive login.
        /// </summary>
        private bool isRefreshFailed;
        private Models.Environment environment;
        /// <summary>
        /// Set only when one environment replaces another; makes LoginRefreshAsync give up after
        /// reconfiguring, and LoginTask clears it when it finishes.
        /// </summary>
        private bool isEnvironmentChanged;
        /// <summary>
        /// Completed once by SetInitialised; GetAuthenticationToken waits on it so early callers do
        /// not get a token read before the first login or refresh attempt has run.
        /// </summary>
        private TaskCompletionSource<bool> initialisedTCS;
        private bool isLoggingIn;
        private bool isLoggedIn;
        private bool isLoggingOut;
        private string userAccount;
        /// <summary>
        /// Guards loginTask and isRefresh, which background tasks and callers read and change
        /// concurrently.
        /// </summary>
        private object activeLocker;
        /// <summary>
        /// Changed only through SetRefresh, whose return value tells the caller whether it now owns
        /// the refresh.
        /// </summary>
        private bool isRefresh;
        /// <summary>
        /// Non-null while a login is running; LoginComplete sets it back to null when the task
        /// finishes.
        /// </summary>
        private Task<bool> loginTask;

        public AuthenticationService(IStorageService storageService, IConfigurationService configurationService,
            IApiConfigurationService apiConfigurationService, IEventAggregator eventAggregator, IInteractiveLogin interactiveLogin)
        {
            this.storageService = storageService;
            this.configurationService = configurationService;
            this.apiConfigurationService = apiConfigurationService;
            this.eventAggregator = eventAggregator;
            this.interactiveLogin = interactiveLogin;

            loginFailCount = 0;
            isRefreshFailed = false;
            initialisedTCS = new TaskCompletionSource<bool>();
            activeLocker = new object();
            isRefresh = false;
            loginTask = null;

            // The finalizer below removes this subscription.
            this.eventAggregator.GetEvent<EnvironmentChangedEvent>().Subscribe(EnvironmentChangedEventHandler);
        }

        ~AuthenticationService()
        {
            eventAggregator.GetEvent<EnvironmentChangedEvent>().Unsubscribe(EnvironmentChangedEventHandler);
        }

        public bool IsLoggingIn
        {
            get => isLoggingIn;
            private set => SetProperty(ref isLoggingIn, value, nameof(IsLoggingIn));
        }

        public bool IsLoggedIn
        {
            get => isLoggedIn;
            // UserAccountInitial depends on IsLoggedIn, so it is re-announced whenever the login
            // state changes.
            private set => SetProperty(ref isLoggedIn, value, () => RaisePropertyChanged(nameof(UserAccountInitial)), nameof(IsLoggedIn));
        }

        public string UserAccount
        {
            get => userAccount;
            set => SetProperty(ref userAccount, value, () => RaisePropertyChanged(nameof(UserAccountInitial)), nameof(UserAccount));
        }

        /// <summary>
        /// For example, a logged-in UserAccount of "anna.berg" yields "AB"; when logged out it is
        /// null.
        /// </summary>
        public string UserAccountInitial => IsLoggedIn ? GetInitial(UserAccount) : null;

        /// <summary>
        /// A null token counts as not logged in; the call may also start a background login as a
        /// side effect of GetAuthenticationToken.
        /// </summary>
        public async Task<bool> CheckLoggedIn()
        {
            AuthenticationToken token = await GetAuthenticationToken();

            return token?.IsAuthenticated ?? false;
        }

        public async Task<AuthenticationToken> GetAuthenticationToken()
        {
            AuthenticationToken token = await storageService.RetrieveSecureAsync<AuthenticationToken>();
            bool hasLoginTask = HasLoginTask();

            // The log states follow the same order as the checks below, so the first state that
            // matches explains which path is taken.
            Log.Information("GetAuthenticationToken: " + (hasLoginTask ? "Logging in" :
            (isRefresh ? "Refreshing" : (!IsLoggedIn ? "Not logged in" :
            (token == null ? "No stored token" : (!token.IsRefreshRequired ? "Use cached token" : "Going to refresh"))))) +
            (token == null ? string.Empty : " - Cached token " + token.ExpiresInfo));

            // The early path is taken unless a refresh is due and nobody else is logging in or
            // refreshing. SetRefresh(true) is checked last, so the flag is claimed only when every
            // other condition allows a refresh. If another caller claimed it first, this caller
            // returns the stored token instead.
            if ((!IsLoggedIn || token == null || !token.IsRefreshRequired) || hasLoginTask || isRefreshFailed ||
                isRefresh || !SetRefresh(true))
            {
                Task task = initialisedTCS.Task;

                // Until the first login or refresh completes, wait for it and re-read the token,
                // since that attempt may have replaced the stored one.
                if (!task.IsCompleted)
                {
                    await task;
                    token = await storageService.RetrieveSecureAsync<AuthenticationToken>();
                }

                // The background login is not awaited; LoginAsync hands back any login already
                // running, so repeated token requests do not start a second login.
                if (!IsLoggedIn && !HasLoginTask() && !isRefresh)
                {
                    //Not logged in, attempt to Login in background
                    _ = LoginAsync(true);
                }
                
                return token;
            }

            try
            {
                // LoginRefreshAsync finds isRefresh already set, so it leaves clearing the flag to
                // the finally block below.
                if (await LoginRefreshAsync(token))
                {
                    token = await storageService.RetrieveSecureAsync<AuthenticationToken>();
                }
                else if (!IsLoggedIn && !HasLoginTask())
                {
                    //Not logged in, attempt to Login in background
                    _ = LoginAsync(true);
                }

                return token;
            }
            finally
            {
                // Releases the flag claimed in the condition above; this runs only on the refresh
                // path, where the claim succeeded.
                SetRefresh(false);
            }
        }

        public async Task<bool> LoginAsync()
        {
            return await LoginAsync(false);
        }

        public async Task<bool> LogoutAsync()
        {
            return await LogoutAsync(false);
        }

        /// <summary>
        /// Takes the first character of each word, splitting on space, ideographic space, dot,
        /// underscore and hyphen, and stops after maxCharacters. toUpper true upper-cases, false
        /// lower-cases, null keeps the character as it is. Example: "mary-jane smith" splits into
        /// "mary", "jane", "smith" and yields "MJ".
        /// </summary>
        private static string GetInitial(string name, int maxCharacters = 2, bool? toUpper = true)
        {
            if (name == null)
            {
                return string.Empty;
            }

            // A name that is empty or only whitespace gets a generic person symbol instead of
            // initials.
            if (string.IsNullOrEmpty(name) || string.IsNullOrWhiteSpace(name))
            {
                return "👤";
            }

            string[] names = name.Split(' ', '　', '.', '_', '-');
            StringBuilder initial = new StringBuilder(maxCharacters);

            foreach (string name2 in names)
            {
                // Separators next to each other produce empty pieces, which are skipped; "a..b"
                // gives "AB".
                if (!string.IsNullOrEmpty(name2))
                {
                    if (toUpper != null)
                    {
                        if (toUpper == true)
                        {
                            initial.Append(char.ToUpper(name2[0]));
                        }
                        else
                        {
                            initial.Append(char.ToLower(name2[0]));
                        }
                    }
                    else
                    {
                        initial.Append(name2[0]);
                    }
                }

                // The check runs after every piece, so no more than maxCharacters characters are
                // appended.
                if (initial.Length >= maxCharacters)
                {
                    break;
                }
            }

            return initial.ToString();
        }

        private void SetInitialised()
        {
            // Only the first call completes the task and logs; later calls do nothing.
            if (!initialisedTCS.Task.IsCompleted)
            {
                Log.Information("Authentication initialised.");
                initialisedTCS.TrySetResult(true);
            }
        }

        private void EnvironmentChangedEventHandler(EnvironmentChanged environment)
        {
            // The first notification, which has no previous environment, only marks the
            // configuration stale; a real switch also sets isEnvironmentChanged.
            if (environment.OldEnvironment != null)
            {
                isEnvironmentChanged = true;
            }
            isConfigured = false;
        }

        /// <summary>
        /// Unless force is set, an already authenticated stored token is reused without contacting
        /// the server. It returns true after storing a token, and also true after a login that
        /// produced no result. An InvalidOperationException, such as a configuration error, returns
        /// false, and any other exception returns true; neither stores a token.
        /// </summary>
        private async Task<bool> AttemptLoginAsync(bool force, [CallerMemberName] string callingMethod = null)
        {
            bool isDone = false;

            // Any earlier interactive attempt is cancelled before a new one starts.
            CancelLogin();

            LoginResult loginResult = null;
            AuthenticationToken authToken = force ? null :
                await storageService.RetrieveSecureAsync<AuthenticationToken>();

            if (authToken == null || !authToken.IsAuthenticated)
            {
                RequestInfo requestInfo = null;

                try
                {
                    // Reconfigure after a previous failure as well as when unconfigured. The
                    // counter resets only after ConfigureAsync succeeds, so if it throws the
                    // counter stays as it was.
                    if (!isConfigured || loginFailCount > 0)
                    {
                        await ConfigureAsync();
                        loginFailCount = 0;
                    }

                    Log.Information("Attempting to login via " + authority);

                    requestInfo = new RequestInfo(callingMethod, nameof(AuthenticationService) + "." +
                        nameof(AttemptLoginAsync), HttpMethod.Post, authority);
                    requestInfo?.Publish(eventAggregator);

                    loginCancel = new CancellationTokenSource();
                    loginResult = await interactiveLogin.LoginAsync(authority, clientId, scopes, loginCancel.Token);

                    if (loginResult != null)
                    {
                        Log.Debug("InteractiveLogin.LoginAsync {AuthenticationTime}, {ExpirationTime}, {User}", loginResult.AuthenticationTime, loginResult.AccessTokenExpiration,
                            loginResult.User);

                        requestInfo?.Publish(eventAggregator, "OK", $"Expires {loginResult.AccessTokenExpiration}");
                    }
                    else
                    {
                        requestInfo?.Publish(eventAggregator, "Error", "No login result", true, true);
                    }
                }
                catch (InvalidOperationException exception)
                {
                    Log.Error(exception, "Authentication via " + authority + " failed. See Exception");
                    requestInfo?.Publish(eventAggregator, exception, true);
                    return false;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Authentication via " + authority + " failed. See Exception");
                    requestInfo?.Publish(eventAggregator, exception, true);
                    return true;
                }
                finally
                {
                    loginCancel = null;
                }

                // A null result counts as a failure; the nonzero count skips the storing block
                // below and returns isDone, which is true.
                if (loginResult == null)
                {
                    ++loginFailCount;
                    isDone = true;
                    Log.Warning("User was not authenticated.");
                }
            }

            // The count is zero here after a successful interactive login, or when the stored
            // token was already authenticated and no earlier failure remains.
            if (loginFailCount == 0)
            {
                // A fresh login result replaces the stored token; an already authenticated stored
                // token is kept as it is.
                if (authToken == null || !authToken.IsAuthenticated || loginResult != null)
                {
                    authToken = new AuthenticationToken(loginResult);
                    Log.Information("User is logged in.");
                }
                else
                {
                    Log.Information("User is already logged in.");
                }

                // Prefers the user name from the login result and falls back to the email on the
                // stored token.
                UserAccount = loginResult?.User ?? authToken?.Email;

                storageService.InsertSecure(authToken);

                IsLoggedIn = true;

                eventAggregator.GetEvent<LoginEvent>().Publish();

                return true;
            }

            return isDone;
        }

        /// <summary>
        /// Returns true only when the refresh succeeded and the updated token was stored. The
        /// isRefresh flag is claimed only if it was free, so a caller that already holds it stays
        /// responsible for releasing it.
        /// </summary>
        private async Task<bool> LoginRefreshAsync(AuthenticationToken currentToken)
        {
            Log.Information("Attempting to retrieve access with Refresh token.");

            bool resetRefresh = SetRefresh(true);
            bool setInitialised = true;

            try
            {
                // LoginTask passes null, so the token is read from storage here.
                currentToken = currentToken ?? await storageService.RetrieveSecureAsync<AuthenticationToken>();
                var authToken = currentToken;
                // Captured before the refresh, because it decides how a failed refresh is handled.
                bool hasValidToken = authToken?.IsAuthenticated ?? false;

                if (authToken != null && !String.IsNullOrWhiteSpace(authToken.RefreshToken))
                {
                    RefreshResult result = null;
                    RequestInfo requestInfo = null;

                    try
                    {
                        if (!isConfigured)
                        {
                            await ConfigureAsync();

                            if (isEnvironmentChanged)
                            {
                                // After an environment switch, the refresh is abandoned and
                                // initialisation is left open; LoginTask completes it once the
                                // login has run against the new settings.
                                setInitialised = false;
                                return false;
                            }
                        }

                        Log.Information("Attempting to refresh login via " + authority);

                        requestInfo = new RequestInfo(nameof(LoginRefreshAsync), nameof(AuthenticationService) + "." +
                        nameof(LoginRefreshAsync), HttpMethod.Get, authority);
                        requestInfo?.Publish(eventAggregator);

                        result = await interactiveLogin.RefreshAsync(authority, clientId, scopes, authToken.RefreshToken);

                        requestInfo?.Publish(eventAggregator, "OK", $"Expires {result.AccessTokenExpiration}");
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "{LoginRefreshAsync} Error:", nameof(LoginRefreshAsync));
                        requestInfo?.Publish(eventAggregator, exception, true);
                    }

                    if (result != null)
                    {
                        // The refresh result updates the token object in place, which is then
                        // stored again.
                        authToken.Refresh(result);

                        UserAccount = authToken.Email;

                        storageService.InsertSecure(authToken);

                        if (IsLoggedIn)
                        {
                            Log.Information("User login refreshed. " + authToken.ExpiresInfo + ".");
                        }
                        else
                        {
                            // A refresh that signs the user in from logged out raises
                            // LoginTokenRefreshEvent rather than the LoginEvent that
                            // AttemptLoginAsync raises.
                            Log.Information("User is logged in using refresh token. " + authToken.ExpiresInfo + ".");
                            IsLoggedIn = true;
                            eventAggregator.GetEvent<LoginTokenRefreshEvent>().Publish();
                        }

                        return true;
                    }
                    else
                    {
                        Log.Error("User could not be refreshed.");

                        // If the old token is no longer authenticated, an automatic logout removes
                        // it and keeps UserAccount. Otherwise the refresh is marked failed and the
                        // still-valid token keeps being returned.
                        if (!hasValidToken)
                        {
                            await LogoutAsync(true);
                        }
                        else
                        {
                            isRefreshFailed = true;
                        }
                    }
                }

                // A failed refresh also falls through to here, so this line is logged in that case
                // too.
                Log.Information("No Refresh token available.");

                return false;
            }
            finally
            {
                if (resetRefresh)
                {
                    SetRefresh(false);
                }
                if (setInitialised)
                {
                    SetInitialised();
                }
            }
        }

        /// <summary>
        /// The server is contacted only while logged in. It returns false on
        /// InvalidOperationException and true otherwise, including when not logged in or when no
        /// result came back.
        /// </summary>
        private async Task<bool> AttemptLogoutAsync([CallerMemberName] string callingMethod = null)
        {
            CancelLogin();

            string logoutResult = null;

            if (IsLoggedIn)
            {
                RequestInfo requestInfo = null;

                try
                {
                    // Cleared before the remote call so bindings show logged out at once;
                    // LogoutAsync also clears it whatever this method returns.
                    IsLoggedIn = false;

                    requestInfo = new RequestInfo(callingMethod, nameof(AuthenticationService) + "." +
                        nameof(AttemptLogoutAsync), HttpMethod.Post, authority);
                    requestInfo?.Publish(eventAggregator);

                    loginCancel = new CancellationTokenSource();
                    logoutResult = await interactiveLogin.LogoutAsync(authority, clientId, scopes, loginCancel.Token);

                    if (!String.IsNullOrWhiteSpace(logoutResult))
                    {
                        Log.Debug("InteractiveLogin.LogoutAsync {LogoutResult}", logoutResult);

                        requestInfo?.Publish(eventAggregator, "OK", logoutResult);
                    }
                    else
                    {
                        requestInfo?.Publish(eventAggregator, "Error", "No logout result", true, true);
                    }
                }
                catch (InvalidOperationException exception)
                {
                    Log.Error(exception, "Authentication Logout via " + authority + " failed. See Exception");
                    requestInfo?.Publish(eventAggregator, exception, true);
                    return false;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Authentication Logout via " + authority + " failed. See Exception");
                    requestInfo?.Publish(eventAggregator, exception, true);
                    return true;
                }
                finally
                {
                    loginCancel = null;
                }

                if (String.IsNullOrWhiteSpace(logoutResult))
                {
                    Log.Warning("User was not logged out.");
                }
            }

            return true;
        }

        /// <summary>
        /// Throws InvalidOperationException if no environment is found or any of the three settings
        /// is null. isConfigured is set only after all of them are read, so a partial failure
        /// leaves it false.
        /// </summary>
        private async Task ConfigureAsync()
        {
            environment = await configurationService?.CurrentEnvironmentAsync();

            if (environment == null)
            {
                throw new InvalidOperationException("Environment not found");
            }

            authority = apiConfigurationService.AuthorityUri ?? throw new InvalidOperationException("Invalid environment authority URI");
            clientId = apiConfigurationService.ClientId ?? throw new InvalidOperationException("Invalid environment client ID");
            scopes = apiConfigurationService.Scopes ?? throw new InvalidOperationException("Invalid environment scopes");

            isConfigured = true;
        }

        /// <summary>
        /// Tries the refresh token first and falls back to an interactive login. The login is
        /// forced for a manual call or after a refresh failure. Example: an automatic call whose
        /// refresh fails while the token is still authenticated sets isRefreshFailed, so force
        /// becomes true and the stored token is ignored.
        /// </summary>
        private async Task<bool> LoginTask(bool isAutomatic)
        {
            Log.Information($"{nameof(LoginTask)}(isAutomatic={isAutomatic}) was called");

            // Holding the flag here keeps GetAuthenticationToken from starting its own refresh
            // while the login runs.
            bool resetRefresh = SetRefresh(true);

            try
            {
                IsLoggingIn = true;
                isRefreshFailed = false;

                if (await LoginRefreshAsync(null))
                {
                    return true;
                }

                // A failed refresh while logged in is reported as a logout before the interactive
                // login starts.
                if (IsLoggedIn)
                {
                    IsLoggedIn = false;
                    eventAggregator.GetEvent<LogoutEvent>().Publish();
                }

                await AttemptLoginAsync(!isAutomatic || isRefreshFailed, nameof(LoginTask));

                // The result comes from IsLoggedIn rather than from AttemptLoginAsync, whose
                // return value also covers failures.
                return IsLoggedIn;
            }
            finally
            {
                // Initialisation always completes here, whether or not the login succeeded, so
                // callers waiting in GetAuthenticationToken are released.
                if (resetRefresh)
                {
                    SetRefresh(false);
                }
                SetInitialised();
                IsLoggingIn = false;
                isEnvironmentChanged = false;
            }
        }

        /// <summary>
        /// Runs as a continuation whether the login task succeeds or throws, so a new login can
        /// start afterwards.
        /// </summary>
        private void LoginComplete(Task<bool> task)
        {
            Log.Information($"{nameof(LoginComplete)} was called");

            lock (activeLocker)
            {
                loginTask = null;
            }
        }

        private bool HasLoginTask()
        {
            lock (activeLocker)
            {
                return loginTask != null;
            }
        }

        /// <summary>
        /// Under the lock, a call made while a login is running gets the existing task. A manual
        /// call during an automatic login therefore waits on the automatic attempt and its
        /// isAutomatic value.
        /// </summary>
        private Task<bool> LoginAsync(bool isAutomatic)
        {
            Log.Information($"{nameof(LoginAsync)}(isAutomatic={isAutomatic}) was called");

            lock (activeLocker)
            {
                if (loginTask == null)
                {
                    loginTask = LoginTask(isAutomatic);
                    loginTask.ContinueWith(t => LoginComplete(t));
                }

                // Return existing login task, if set
                return loginTask;
            }
        }

        /// <summary>
        /// isLoggingOut guards against re-entry: a nested call skips token removal, the remote
        /// logout and the event, and only the outer call clears the flag. An automatic logout keeps
        /// UserAccount; a manual one clears it.
        /// </summary>
        private async Task<bool> LogoutAsync(bool isAutomatic)
        {
            bool isAlreadyLoggingOut = isLoggingOut;

            try
            {
                isLoggingOut = true;

                Log.Information($"{nameof(LogoutAsync)}(isAutomatic={isAutomatic}) was called");

                bool ok = false;

                if (!isAlreadyLoggingOut)
                {
                    // The token is removed before the remote logout, so GetAuthenticationToken
                    // cannot return it while the logout is in progress.
                    storageService.RemoveSecure<AuthenticationToken>();

                    ok = await AttemptLogoutAsync(nameof(LogoutAsync));

                    IsLoggedIn = false;
                    isRefreshFailed = false;

                    // Forces the next login to reload the environment settings.
                    isConfigured = false;
                }

                if (!isAutomatic)
                {
                    UserAccount = null;
                }

                if (!isAlreadyLoggingOut)
                {
                    eventAggregator.GetEvent<LogoutEvent>().Publish();
                }

                return ok;
            }
            finally
            {
                if (!isAlreadyLoggingOut)
                {
                    isLoggingOut = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the value actually changes; a caller that gets true from
        /// SetRefresh(true) must later call SetRefresh(false). Example: with isRefresh false, the
        /// first SetRefresh(true) returns true and a second returns false.
        /// </summary>
        private bool SetRefresh(bool value)
        {
            lock (activeLocker)
            {
                if (isRefresh == value)
                {
                    // Already set.
                    return false;
                }

                isRefresh = value;
                return true;
            }
        }

        /// <summary>
        /// Errors while cancelling are logged and swallowed so the new attempt still goes ahead;
        /// the field is cleared whether or not a cancel was needed.
        /// </summary>
        private void CancelLogin()
        {
            try
            {
                if (loginCancel == null)
                {
                    return;
                }
                if (!loginCancel.IsCancellationRequested)
                {
                    loginCancel.Cancel();
                }
                loginCancel = null;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to cancel previous login request");
            }
        }
    }
}
