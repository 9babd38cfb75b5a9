/*
 * Keeps the signed-in user's permissions for the selected team. A team selection stores the team's
 * region and reloads, a login reloads for the stored region, and a logout resets to empty
 * permissions. Each change of Permissions publishes PermissionEvent. A load applies its result
 * only if the team region has not changed while the request was in flight.
 */
using System.Collections.Generic;
using Prism.Events;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// The signed-in user's permissions on the selected team; none (no access flags) until they are known.
    /// </summary>
    public class PermissionsService : BindableBase, IPermissionsService
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IPermissionsApiService permissionsApiService;
        private Permissions permissions;
        private TeamRegion teamRegion;

        public PermissionsService(IEventAggregator eventAggregator, IPermissionsApiService permissionsApiService)
        {
            this.eventAggregator = eventAggregator;
            this.permissionsApiService = permissionsApiService;
            // Permissions starts non-null, so readers never need a null check.
            this.permissions = NoPermissions();

            this.eventAggregator.GetEvent<TeamSelectedEvent>().Subscribe(this.TeamSelectedEventHandler);
            this.eventAggregator.GetEvent<LoginEvent>().Subscribe(this.LoginEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(this.LogoutEventHandler);
        }

        ~PermissionsService()
        {
            this.eventAggregator.GetEvent<TeamSelectedEvent>().Unsubscribe(this.TeamSelectedEventHandler);
            this.eventAggregator.GetEvent<LoginEvent>().Unsubscribe(this.LoginEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(this.LogoutEventHandler);
        }

        public Permissions Permissions
        {
            get => this.permissions;
            // The PermissionEvent callback runs only when SetProperty sees a new value.
            private set => this.SetProperty(ref this.permissions, value, () => this.eventAggregator.GetEvent<PermissionEvent>().Publish(value));
        }

        /// <summary>
        /// GroupIds is an empty set rather than null, so membership tests work without checks.
        /// </summary>
        private static Permissions NoPermissions() => new Permissions { GroupIds = new HashSet<System.Guid>() };

        private void TeamSelectedEventHandler((Team activeTeam, bool hasRegisteredAthletes) e)
        {
            // A null team gives the default TeamRegion. If that region is not valid,
            // LoadPermissions makes no request and resets the permissions.
            this.teamRegion = e.activeTeam?.ToTeamRegion() ?? default(TeamRegion);
            this.LoadPermissions();
        }

        private void LoginEventHandler() => this.LoadPermissions();

        /// <summary>
        /// Logout resets without a request, and the stored team region is kept for the next login.
        /// </summary>
        private void LogoutEventHandler() => this.Permissions = NoPermissions();

        private async void LoadPermissions()
        {
            // The region is captured before the await. For example, if team A is selected and then
            // team B before A's reply arrives, teamRegion is B by then, so A's result is dropped.
            var requested = this.teamRegion;
            Permissions loaded = null;
            // An invalid region leaves loaded null, which becomes empty permissions below.
            if (requested.IsValid)
            {
                try
                {
                    loaded = await this.permissionsApiService.GetTeamUserPermissions(requested);
                }
                catch (System.Exception ex)
                {
                    // A failed request is logged and then treated like a null result.
                    Log.Error(ex, $"{nameof(PermissionsService)}.{nameof(LoadPermissions)} Error:");
                }
            }

            // A later team selection wins.
            if (Equals(requested, this.teamRegion))
            {
                Log.Information("Permissions for {teamRegion}: {permissions}", requested, loaded);
                // A null result, whether from an invalid region, a null DTO or an error, becomes
                // empty permissions.
                this.Permissions = loaded ?? NoPermissions();
            }
        }
    }
}
