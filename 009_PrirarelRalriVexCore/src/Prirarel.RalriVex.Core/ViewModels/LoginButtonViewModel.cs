/*
 * Drives a login/logout button by sending Login, Logout and Loaded commands to an authentication
 * service. Its read-only properties mirror the service's state and whether the athlete context has
 * a selected team. These properties are computed, not stored, so change notifications are raised
 * by hand after a login attempt, on login, token-refresh and logout events, and when SelectedTeam
 * changes. The commands re-evaluate CanExecute through ObservesProperty on IsLoggedIn and
 * IsTeamSelected, so they update only when those notifications are raised. An OrderToLogoutEvent
 * calls Logout directly, and the subscriptions made in the injecting constructor are undone in the
 * finalizer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    [SuppressMessage(
        "Microsoft.Naming",
        "CA1710:IdentifiersShouldHaveCorrectSuffix",
        Justification = "Warning CA1710 : The type name LoginButtonViewModel should not contain Collection")]
    internal class LoginButtonViewModel : BindableBase
    {
        private readonly AthleteContext athleteContext;
        private readonly IEventAggregator eventAggregator;
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// ObservesProperty re-queries CanLogin and CanLogout when a change notification for the
        /// named property is raised.
        /// </summary>
        public LoginButtonViewModel()
        {
            // プロパティ値の監視をしたほうが、コントロール間の結合度を下げるという趣旨であればそうしたほうが良い。
            LoginCommand = new DelegateCommand(this.Login, this.CanLogin).ObservesProperty(() => IsLoggedIn);
            LogoutCommand = new DelegateCommand(this.Logout, this.CanLogout).ObservesProperty(() => IsLoggedIn).ObservesProperty(() => IsTeamSelected);
            LoadedCommand = new DelegateCommand(this.Loaded);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the commands exist before any event can
        /// arrive.
        /// </summary>
        public LoginButtonViewModel(IAuthenticationService authenticationService, IEventAggregator eventAggregator, AthleteContext athleteContext)
            : this()
        {
            this.authenticationService = authenticationService;
            this.eventAggregator = eventAggregator;
            this.athleteContext = athleteContext;

            // RegisterEvent
            this.eventAggregator.GetEvent<LoginEvent>().Subscribe(this.LoginLogoutEventHandler);
            this.eventAggregator.GetEvent<LoginTokenRefreshEvent>().Subscribe(this.LoginLogoutEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(this.LoginLogoutEventHandler);
            // Routed to Logout itself, not to the notification handler, so this event actually
            // performs a logout.
            this.eventAggregator.GetEvent<OrderToLogoutEvent>().Subscribe(this.Logout);
            this.athleteContext.PropertyChanged += this.AthleteContext_PropertyChanged;
        }

        /// <summary>
        /// Each field is null-checked because parameterless construction leaves the fields unset
        /// and subscribes to nothing.
        /// </summary>
        ~LoginButtonViewModel()
        {
            if (this.athleteContext != null)
            {
                this.athleteContext.PropertyChanged -= this.AthleteContext_PropertyChanged;
            }

            // UnregisterEvent
            if (this.eventAggregator == null)
            {
                return;
            }

            eventAggregator.GetEvent<LoginEvent>().Unsubscribe(this.LoginLogoutEventHandler);
            eventAggregator.GetEvent<LoginTokenRefreshEvent>().Unsubscribe(this.LoginLogoutEventHandler);
            eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(this.LoginLogoutEventHandler);
            eventAggregator.GetEvent<OrderToLogoutEvent>().Unsubscribe(this.Logout);
        }

        /// <summary>
        /// Reads false when no service was injected.
        /// </summary>
        public bool IsLoggedIn => this.authenticationService?.IsLoggedIn ?? false;

        public string UserAccount => this.authenticationService?.UserAccount;

        public string UserAccountInitial => this.authenticationService?.UserAccountInitial;

        public bool IsTeamSelected => this.athleteContext?.SelectedTeam != null;

        /// <summary>
        /// True only when logged in and a team is selected.
        /// </summary>
        public bool IsDropDownBehaviorEnabled => this.IsLoggedIn && this.IsTeamSelected;

        public ICommand LoginCommand { get; private set; }

        public ICommand LogoutCommand { get; private set; }

        public ICommand LoadedCommand { get; private set; }

        /// <summary>
        /// Calls Login directly, so it runs even when CanLogin would return false.
        /// </summary>
        private void Loaded()
        {
            this.Login();
        }

        private bool CanLogin()
        {
            return this.IsLoggedIn == false;
        }

        /// <summary>
        /// After LoginHelper finishes, raises IsDropDownBehaviorEnabled, which LoginHelper itself
        /// does not raise.
        /// </summary>
        private async void Login()
        {
            await this.LoginHelper();
            this.RaisePropertyChanged(nameof(this.IsDropDownBehaviorEnabled));
        }

        private async Task LoginHelper()
        {
            // ログイン待ち中は何もしない
            if (this.authenticationService != null && !this.authenticationService.IsLoggingIn)
            {
                // Runs only when no login is in progress. If one is, the call is skipped, but the
                // notifications below still fire.
                await this.authenticationService.LoginAsync();
            }

            this.RaisePropertyChanged(nameof(this.IsLoggedIn));
            this.RaisePropertyChanged(nameof(this.UserAccount));
            this.RaisePropertyChanged(nameof(this.UserAccountInitial));
        }

        /// <summary>
        /// Enabled when either condition holds, for example logged out with a team still selected
        /// gives true.
        /// </summary>
        private bool CanLogout()
        {
            return this.IsLoggedIn || this.IsTeamSelected;
        }

        private void Logout()
        {
            // The check is repeated here because OrderToLogoutEvent reaches this method without
            // going through the command's CanExecute.
            if (!CanLogout())
            {
                return;
            }

            if (this.authenticationService != null)
            {
                this.authenticationService.LogoutAsync();
            }
        }

        /// <summary>
        /// Shared by the login, token-refresh and logout events; raises all four properties derived
        /// from the service, including IsDropDownBehaviorEnabled.
        /// </summary>
        private void LoginLogoutEventHandler()
        {
            this.RaisePropertyChanged(nameof(this.IsLoggedIn));
            this.RaisePropertyChanged(nameof(this.UserAccount));
            this.RaisePropertyChanged(nameof(this.UserAccountInitial));
            this.RaisePropertyChanged(nameof(this.IsDropDownBehaviorEnabled));
        }

        private void AthleteContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other AthleteContext changes are ignored, because only SelectedTeam feeds
            // IsTeamSelected and IsDropDownBehaviorEnabled.
            if (e.PropertyName == nameof(AthleteContext.SelectedTeam))
            {
                this.RaisePropertyChanged(nameof(this.IsTeamSelected));
                this.RaisePropertyChanged(nameof(this.IsDropDownBehaviorEnabled));
            }
        }
    }
}
