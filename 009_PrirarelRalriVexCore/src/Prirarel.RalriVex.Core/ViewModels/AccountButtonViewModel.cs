/*
 * Supplies an account button's bindings: login state, the user's account text, the selected team,
 * online and syncing flags, a list of response log lines, and commands for login, logout, team
 * dialogs, refresh, about, hub and the response log. The injecting constructor subscribes to
 * aggregator events and to the athlete context's PropertyChanged. The handlers hold little state
 * of their own: they re-raise property notifications and command CanExecute refreshes so bindings
 * re-read the services. Logout awaits the service logout, waits 200 ms and then starts a login
 * again. Syncing and log-window state are kept as counters, and their flags are true while the
 * count is above zero.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;

namespace Prirarel.RalriVex.Core.ViewModels
{
    internal partial class AccountButtonViewModel : BindableBase
    {
        private readonly AthleteContext athleteContext;
        private readonly IAuthenticationService authenticationService;
        private readonly IConnectivityService connectivityService;
        private readonly IDialogService dialogService;
        private readonly IBrowserService browserService;
        private readonly IEventAggregator eventAggregator;
        private readonly IConfigurationService configurationService;

        public bool IsMaster { get; } = Branch.Current.IsMaster;

        public AccountButtonViewModel()
        {
            // Placeholder so bindings see a non-null property, holding the default null team,
            // before the injecting constructor replaces it; with only this constructor every
            // service field stays null, which is why most getters use ?. and fall back to
            // defaults.
            Team = new ReadOnlyReactiveProperty<Team>(new ReactiveProperty<Team>());

            // Create the LoginCommand, wiring it to the Login() method.
            LoginCommand = new DelegateCommand(Login, CanLogin)
                    .ObservesProperty(() => IsLoggedIn);

            // Create the LogoutCommand, wiring it to the Logout() method.
            LogoutCommand = new DelegateCommand(Logout, CanLogout)
                .ObservesProperty(() => IsLoggedIn)
                .ObservesProperty(() => IsTeamSelected);

            // Loading the view starts a login attempt through Login.
            LoadedCommand = new DelegateCommand(Loaded);

            // These commands observe no properties, so their CanExecute is refreshed by hand in
            // LoginLogoutEventHandler and AthleteContext_PropertyChanged.
            ViewChangeTeamCommand = new DelegateCommand(ViewChangeTeam, CanViewChangeTeam);
            ViewTeamInfoCommand = new DelegateCommand(ViewTeamInfo, CanViewTeamInfo);
            RefreshCommand = new DelegateCommand(Refresh);
            ShowInfoCommand = new DelegateCommand(ShowInfo);
            ShowHubCommand = new DelegateCommand(ShowHub, CanShowHub);
            ResponseLogCommand = new DelegateCommand(ShowResponseLog, CanShowResponseLog)
                    .ObservesProperty(() => IsLogShown);
        }

        public AccountButtonViewModel(
                IAuthenticationService authenticationService,
                IConnectivityService connectivityService,
                IEventAggregator eventAggregator,
                AthleteContext athleteContext,
                IDialogService dialogService,
                IBrowserService browserService,
                IConfigurationService configurationService)
                : this()
        {
            this.authenticationService = authenticationService;
            this.connectivityService = connectivityService;
            this.eventAggregator = eventAggregator;
            this.athleteContext = athleteContext;
            this.dialogService = dialogService;
            this.browserService = browserService;
            this.configurationService = configurationService;

            // Replaces the placeholder with one that tracks SelectedTeam;
            // isPushCurrentValueAtFirst makes it start with the current selection instead of
            // staying empty until the next change.
            Team = this.athleteContext
                .ObserveProperty(m => m.SelectedTeam, isPushCurrentValueAtFirst: true)
                .ToReadOnlyReactiveProperty();

            this.eventAggregator.GetEvent<ConnectivityEvent>().Subscribe(ConnectivityEventHandler);
            // Login, token refresh and logout events share one handler, which re-reads everything
            // derived from the authentication service.
            this.eventAggregator.GetEvent<LoginEvent>().Subscribe(LoginLogoutEventHandler);
            this.eventAggregator.GetEvent<LoginTokenRefreshEvent>().Subscribe(LoginLogoutEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(LoginLogoutEventHandler);
            // An ordered logout runs the same Logout as the command, including its own CanLogout
            // check and the login that follows.
            this.eventAggregator.GetEvent<OrderToLogoutEvent>().Subscribe(Logout);
            this.eventAggregator.GetEvent<SyncingEvent>().Subscribe(SyncingEventHandler);
            this.eventAggregator.GetEvent<ResponseLogEvent>().Subscribe(ResponseLogEventHandler);

            this.athleteContext.PropertyChanged += AthleteContext_PropertyChanged;
        }

        /// <summary>
        /// Runs only once the instance is collected, and undoes the constructor's subscriptions;
        /// the null checks cover instances built with the parameterless constructor, where these
        /// fields were never set.
        /// </summary>
        ~AccountButtonViewModel()
        {
            if (athleteContext != null)
            {
                athleteContext.PropertyChanged -= AthleteContext_PropertyChanged;
            }

            if (eventAggregator == null)
                return;

            eventAggregator.GetEvent<ConnectivityEvent>().Unsubscribe(ConnectivityEventHandler);
            eventAggregator.GetEvent<LoginEvent>().Unsubscribe(LoginLogoutEventHandler);
            eventAggregator.GetEvent<LoginTokenRefreshEvent>().Unsubscribe(LoginLogoutEventHandler);
            eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(LoginLogoutEventHandler);
            eventAggregator.GetEvent<OrderToLogoutEvent>().Unsubscribe(Logout);
            eventAggregator.GetEvent<SyncingEvent>().Unsubscribe(SyncingEventHandler);
            eventAggregator.GetEvent<ResponseLogEvent>().Unsubscribe(ResponseLogEventHandler);
        }

        public bool IsOnline
        {
            // A null from the service, meaning unknown, is treated as online.
            get { return connectivityService.IsOnline ?? true; }
        }

        public bool IsLoggedIn
        {
            get
            {
                return authenticationService?.IsLoggedIn ?? false;
            }
        }

        public string UserAccount
        {
            get { return authenticationService?.UserAccount; }
        }

        public string UserAccountInitial
        {
            get { return authenticationService?.UserAccountInitial; }
        }

        public bool IsTeamSelected
        {
            get { return athleteContext?.SelectedTeam != null; }
        }

        public bool IsDropDownBehaviorEnabled
        {
            // Has no backing field, so it is raised by hand in Login, LoginLogoutEventHandler and
            // on a SelectedTeam change.
            get { return IsLoggedIn && IsTeamSelected; }
        }

        public ReadOnlyReactiveProperty<Team> Team { get; private set; }


        /// <summary>
        /// Counts overlapping sync operations: each true SyncingEvent adds one and each false
        /// subtracts one; after two starts and one end the count is 1 and IsSyncing stays true.
        /// </summary>
        private int syncingCount = 0;

        public bool IsSyncing
        {
            get { return syncingCount > 0; }
        }

        /// <summary>
        /// Decremented when a response log window closes; while above zero IsLogShown is true and
        /// ResponseLogCommand is disabled through CanShowResponseLog.
        /// </summary>
        private int responseLogWindowCount = 0;

        public bool IsLogShown
        {
            get { return responseLogWindowCount > 0; }
        }

        /// <summary>
        /// Replaced whole by ResponseLogEventHandler, and only when at least one notified item
        /// arrives.
        /// </summary>
        public IReadOnlyList<string> LogItems { get; private set; }

        public ICommand LoginCommand { get; private set; }
        public ICommand LogoutCommand { get; private set; }
        public ICommand LoadedCommand { get; private set; }
        public ICommand ViewChangeTeamCommand { get; private set; }
        public ICommand ViewTeamInfoCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand ShowInfoCommand { get; private set; }
        public ICommand ShowHubCommand { get; private set; }
        public ICommand ResponseLogCommand { get; private set; }

        private void Loaded()
        {
            Login();
        }

        private bool CanLogin()
        {
            return !IsLoggedIn;
        }

        /// <summary>
        /// Logs in.
        /// </summary>
        private async void Login()
        {
            // Raised after the awaited login because it depends on IsLoggedIn, which has just
            // changed.
            await LoginHelper();

            RaisePropertyChanged(nameof(IsDropDownBehaviorEnabled));
        }

        private async Task LoginHelper()
        {
            // Skips a second LoginAsync while one is in progress, as Loaded and Logout can both
            // call Login; the notifications below are raised either way.
            if (authenticationService != null && !authenticationService.IsLoggingIn)
            {
                await authenticationService.LoginAsync();
            }

            RaisePropertyChanged(nameof(IsLoggedIn));
            RaisePropertyChanged(nameof(UserAccount));
            RaisePropertyChanged(nameof(UserAccountInitial));
        }

        private bool CanLogout()
        {
            // Enabled while either a login or a team selection exists.
            return IsLoggedIn || IsTeamSelected;
        }

        private async void Logout()
        {
            // Checked here as well because OrderToLogoutEvent calls this method directly,
            // bypassing the command's CanExecute.
            if (!CanLogout())
                return;

            if (authenticationService != null)
            {
                await authenticationService.LogoutAsync();
            }

            // Waits 200 ms after logging out, then calls Login, which starts a new login attempt.
            await Task.Delay(200);

            Login();
        }

        private void ConnectivityEventHandler(bool isOnline)
        {
            // Raises the notification through the WPF application dispatcher with BeginInvoke, so
            // it runs later on that thread; the isOnline argument is unused because the getter
            // re-reads the service.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                RaisePropertyChanged(nameof(IsOnline));

            }));
        }

        private void LoginLogoutEventHandler()
        {
            RaisePropertyChanged(nameof(IsLoggedIn));
            RaisePropertyChanged(nameof(UserAccount));
            RaisePropertyChanged(nameof(UserAccountInitial));
            RaisePropertyChanged(nameof(IsDropDownBehaviorEnabled));
            ((DelegateCommand)ViewChangeTeamCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ViewTeamInfoCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ShowHubCommand).RaiseCanExecuteChanged();
        }

        private void AthleteContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only two context properties matter; any other name is ignored.
            switch (e.PropertyName)
            {
                case nameof(AthleteContext.SelectedTeam):
                    RaisePropertyChanged(nameof(IsTeamSelected));
                    RaisePropertyChanged(nameof(IsDropDownBehaviorEnabled));
                    ((DelegateCommand)ViewTeamInfoCommand).RaiseCanExecuteChanged();
                    break;

                case nameof(AthleteContext.TeamCount):
                    ((DelegateCommand)ViewChangeTeamCommand).RaiseCanExecuteChanged();
                    break;
            }
        }

        private bool CanViewChangeTeam()
        {
            // Also needs more than one team: with TeamCount 1 there is nothing to switch to, so
            // the command stays disabled.
            return (authenticationService?.IsLoggedIn ?? false) && athleteContext.TeamCount > 1;
        }

        private void ViewChangeTeam()
        {
            dialogService.ShowDialog("TeamSelectControl", true, false);
        }

        private bool CanViewTeamInfo()
        {
            return authenticationService?.IsLoggedIn ?? false;
        }

        private void ViewTeamInfo()
        {
            dialogService.ShowDialog("TeamInfoControl", true, false);
        }

        private void Refresh()
        {
            // Publishes RefreshEvent with no payload; this view model does nothing else for a
            // refresh.
            eventAggregator.GetEvent<RefreshEvent>().Publish();
        }

        private void ShowInfo()
        {
            dialogService.ShowDialog("AboutControl", true, false);
        }

        private void ShowHub()
        {
            browserService.ShowHub(configurationService);
        }

        private bool CanShowHub()
        {
            // On the master branch the hub command is always disabled; elsewhere it follows the
            // login state.
            return IsMaster
                ? false
                : authenticationService?.IsLoggedIn ?? false;
        }

        private bool CanShowResponseLog()
        {
            return !IsLogShown;
        }

        private void ResponseLogEventHandler(IReadOnlyList<IResponseLogItem> items)
        {
            // Keeps only notified items and picks a resource key from the two flags; for example
            // IsError true with IsResponse false gives "RequestError". The format is filled with
            // Source, Status and StatusValue, using 0 when that value is null.
            var _info = items?
                .Where(info => info.IsNotified)
                .Select(info =>
                {
                    var status = info.IsError
                        ? info.IsResponse
                            ? "ResponseError"
                            : "RequestError"
                        : info.IsResponse
                            ? "ResponseOk"
                            : "RequestOk";

                    return string.Format(Helpers.StringUtils.GetAppResourceString(status, status), info.Source, info.Status, info.StatusValue ?? 0);
                })
                .ToList()
                .AsReadOnly();

            // When items is null or nothing is notified, the previous LogItems stay in place and
            // no notification is raised.
            if (_info == null || _info.Count == 0)
                return;

            LogItems = _info;

            RaisePropertyChanged(nameof(LogItems));
        }

        private void ResponseLogWindowClosed(object o, EventArgs e)
        {
            responseLogWindowCount--;

            // ResponseLogCommand observes IsLogShown, so this re-enables it once the count is back
            // to zero.
            RaisePropertyChanged(nameof(IsLogShown));
        }

        private void SyncingEventHandler(bool isSyncing)
        {
            // The counter is not clamped, so an unmatched false pushes it below zero and IsSyncing
            // stays false.
            if (isSyncing)
            {
                syncingCount++;
            }
            else
            {
                syncingCount--;
            }

            RaisePropertyChanged(nameof(IsSyncing));
        }
    }
}
