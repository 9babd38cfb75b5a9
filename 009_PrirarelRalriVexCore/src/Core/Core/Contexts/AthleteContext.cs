/*
 * Keeps team and athlete state for the UI as observable collections and loads it through the team,
 * athlete and storage services. Login and refresh events call LoadTeams. LoadTeams picks the
 * selected team, either the one last stored or the first one, and SetSelectedTeamAsync then stores
 * that team, raises notifications for the derived team properties, publishes TeamSelectedEvent and
 * reloads athletes when the team id changes. LoadAthletes fetches groups and athletes, swaps in
 * new collections and starts the detailed load without awaiting it, and a shared
 * CancellationTokenSource lets a newer load discard the results of an older one. Every change to
 * Athletes leads to UpdateAthleteList, which rebuilds the sorted AthleteList and restores the
 * selected athlete by id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Prism.Events;
using Prism.Mvvm;
using Serilog;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Projections;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.Contexts
{
    public class AthleteContext : BindableBase, IContext
    {
        /// <summary>
        /// Order matters here: AthleteList must exist before Athletes is assigned, because the
        /// Athletes setter calls UpdateAthleteList, which clears AthleteList. At that moment
        /// AthleteGroups is still null, so the ungrouped branch runs over an empty collection and
        /// nothing is reselected.
        /// </summary>
        public AthleteContext(
            IAthleteService athleteService,
            ICloudAthleteApiService cloudAthleteApiService,
            IEventAggregator eventAggregator,
            IStorageService storageService,
            ITeamService teamService,
            IThemeChangerService themeChangerService,
            IPermissionsService permissionsService)
        {
            this.athleteService = athleteService;
            this.cloudAthleteApiService = cloudAthleteApiService;
            this.eventAggregator = eventAggregator;
            this.storageService = storageService;
            this.teamService = teamService;
            this.themeChangerService = themeChangerService;
            this.permissionsService = permissionsService;

            AthleteList = new ObservableCollection<AthleteListItem>();
            Athletes = new ObservableCollection<AthleteItem>();
            Athletes.CollectionChanged += Athletes_CollectionChanged;
            AthletesDetailed = new ObservableCollection<AthleteDetail>();
            AthleteGroups = new ObservableCollection<AthleteGroupItem>();
            Teams = new ObservableCollection<Team>();

            this.eventAggregator.GetEvent<LoginEvent>().Subscribe(LoginEventHandler);
            this.eventAggregator.GetEvent<RefreshEvent>().Subscribe(RefreshEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(LogoutEventHandler);
        }

        /// <summary>
        /// Detaches the collection handler from whatever Athletes instance is current, which may be
        /// a replacement created by LoadAthletes, and drops the three event subscriptions made in
        /// the constructor.
        /// </summary>
        ~AthleteContext()
        {
            if (Athletes != null)
            {
                Athletes.CollectionChanged -= Athletes_CollectionChanged;
            }

            this.eventAggregator.GetEvent<LoginEvent>().Unsubscribe(LoginEventHandler);
            this.eventAggregator.GetEvent<RefreshEvent>().Unsubscribe(RefreshEventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Unsubscribe(LogoutEventHandler);
        }

        #region Public Properties

        /// <summary>
        /// Derived display list that UpdateAthleteList rebuilds from Athletes and AthleteGroups.
        /// When groups exist, one athlete may produce several entries here.
        /// </summary>
        public ObservableCollection<AthleteListItem> AthleteList
        {
            get => athleteList;
            private set => SetProperty(ref athleteList, value);
        }

        public ObservableCollection<AthleteItem> Athletes
        {
            get => athletes;
            // Replacing the whole collection runs UpdateAthleteList as the change callback. The
            // CollectionChanged handler is not moved by this setter, so LoadAthletes detaches it
            // from the old instance and attaches it to the new one.
            private set => SetProperty(ref athletes, value, UpdateAthleteList);
        }

        /// <summary>
        /// Filled separately by LoadAthletesDetailed, so it can be empty or behind Athletes for a
        /// while after a load.
        /// </summary>
        public ObservableCollection<AthleteDetail> AthletesDetailed
        {
            get => athletesDetailed;
            private set => SetProperty(ref athletesDetailed, value);
        }

        public ObservableCollection<AthleteGroupItem> AthleteGroups
        {
            get => athleteGroups;
            private set => SetProperty(ref athleteGroups, value);
        }

        public bool IsInitialized
        {
            get => isInitialized;
            private set => SetProperty(ref isInitialized, value);
        }

        /// <summary>
        /// SetProperty runs the callback only when the reference actually changes. The callback
        /// publishes the athlete's full name, or null when the selection is cleared, and asks test
        /// buttons to re-evaluate.
        /// </summary>
        public AthleteListItem SelectedAthlete
        {
            get => selectedAthlete;
            set
            {
                if (selectedAthlete != value)
                {
                    // Guid.Empty is logged in place of a missing athlete on either side.
                    Log.Information("Selecting new Athlete {newId}. (Previously {oldId})", value?.Id ?? Guid.Empty, selectedAthlete?.Id ?? Guid.Empty);
                }
                SetProperty(ref selectedAthlete, value, () =>
                {
                    eventAggregator?.GetEvent<AthleteSelectedEvent>()
                                   .Publish(selectedAthlete?.FullName);
                    eventAggregator?.GetEvent<TestButtonsCanExecuteChangedEvent>()
                                    .Publish();
                });
            }
        }

        public Team SelectedTeam
        {
            get => selectedTeam;
            private set => SetProperty(ref selectedTeam, value);
        }

        /// <summary>
        /// Computed with no backing field, so nothing raises its change automatically;
        /// SetSelectedTeamAsync compares old and new values and raises it itself.
        /// </summary>
        public Guid SelectedTeamId => SelectedTeam?.Id ?? Guid.Empty;

        public TeamRegion SelectedTeamRegion => SelectedTeam?.ToTeamRegion() ?? default(TeamRegion);
        
        public ObservableCollection<Team> Teams
        {
            get => teams;
            private set => SetProperty(ref teams, value);
        }

        public int TeamCount
        {
            get => teamCount;
            private set => SetProperty(ref teamCount, value);
        }

        public bool UseMetricSystem
        {
            // Reports true when no team is selected.
            get => SelectedTeam?.UseMetricSystem ?? true;
            set
            {
                // With no team selected the assignment is ignored. Otherwise the flag is written
                // into the selected team, and UpdateTeam sees the same reference, stores it
                // securely, rebuilds Teams and saves the list through the team service.
                if (SelectedTeam != null && value != this.UseMetricSystem)
                {
                    SelectedTeam.UseMetricSystem = value;
                    this.UpdateTeam(SelectedTeam);
                    RaisePropertyChanged(nameof(UseMetricSystem));
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns early when Team's Equals considers value to be the current team. Otherwise the
        /// old derived values are captured first, so each change notification fires only if its
        /// value really differs. For example, switching between two teams in the same region raises
        /// SelectedTeamId but not SelectedTeamRegion.
        /// </summary>
        public async Task SetSelectedTeamAsync(Team value, bool forceDownload)
        {
            if (Equals(value, SelectedTeam))
            {
                return;
            }

            var oldSelectedTeamId = this.SelectedTeamId;
            var oldSelectedTeamRegion = this.SelectedTeamRegion;
            var oldUseMetricSystem = this.UseMetricSystem;

            this.SelectedTeam = value;

            if (this.SelectedTeam != null)
            {
                // Stores the team so LoadTeams can restore it with RetrieveSecureAsync<Team>. A
                // null team writes nothing, so storage keeps the earlier entry.
                this.storageService.InsertSecure(this.SelectedTeam);
            }

            if (oldSelectedTeamId != this.SelectedTeamId)
            {
                RaisePropertyChanged(nameof(this.SelectedTeamId));
            }

            if (!Equals(oldSelectedTeamRegion, this.SelectedTeamRegion))
            {
                RaisePropertyChanged(nameof(this.SelectedTeamRegion));
            }

            if (oldUseMetricSystem != this.UseMetricSystem)
            {
                RaisePropertyChanged(nameof(this.UseMetricSystem));
            }

            // Published on every change that passes the equality check, including changes where
            // the id stays the same; the tuple carries forceDownload for subscribers.
            eventAggregator?.GetEvent<TeamSelectedEvent>()
                           .Publish((value, forceDownload));

            if (value != null)
            {
                this.themeChangerService.Initialize(value.Id, value.Brand);

                // Athletes reload only when the id differs, with initialClear set so the previous
                // team's athletes disappear before the fetch. A new instance with the same id
                // leaves the lists untouched.
                if (oldSelectedTeamId != this.SelectedTeamId)
                {
                    await this.LoadAthletes(forceDownload, true);
                }
            }
            else
            {
                // Deselecting the team empties every athlete collection and clears the athlete
                // selection.
                this.Athletes?.Clear();
                this.AthleteList?.Clear();
                this.AthletesDetailed?.Clear();
                this.AthleteGroups?.Clear();
                this.SelectedAthlete = null;
            }
        }

        /// <summary>
        /// For a team whose id matches the selected one there are three cases. The same instance is
        /// simply persisted, because the caller changed it in place. An equal but different
        /// instance counts as unchanged and leaves Teams alone. Any other instance becomes the
        /// selected team. Being async void, the method hands control back to its caller at the
        /// first await.
        /// </summary>
        public async void UpdateTeam(Team team)
        {
            if (team == null)
            {
                return;
            }

            var changed = true;

            if (team.Id == this.SelectedTeamId)
            {
                if (ReferenceEquals(team, this.SelectedTeam))
                {
                    this.storageService.InsertSecure(team);
                }
                else if (Equals(this.SelectedTeam, team))
                {
                    changed = false;
                }
                else
                {
                    // Get new athlete list if team info changes so metric/ imperial units and groups are accurate.
                    await this.SetSelectedTeamAsync(team, false);
                }
            }

            if (changed && this.Teams != null)
            {
                // Builds a new collection that swaps in the entry with the matching id, which
                // raises a Teams property change rather than item events. A team whose id is not
                // in the list leaves the contents unchanged, but the list is still saved.
                this.Teams = new ObservableCollection<Team>(this.Teams.Select(t => t.Id == team.Id ? team : t));
                await this.teamService.UpdateTeamsAsync(this.Teams);
            }
        }

        public async Task InitializeAsync()
        {
            try
            {
                // Startup uses the cached teams instead of downloading them.
                await LoadTeams(forceDownload: false);

                IsInitialized = true;
            }
            catch (Exception x)
            {
                Log.Error(x, "{AthleteContext}.{InitializeAsync}: Athlete Context Initialization Failed.", nameof(AthleteContext), nameof(InitializeAsync));
                IsInitialized = false;
            }

            // Logged after both success and failure; IsInitialized tells the two apart.
            Log.Information("{AthleteContext}.{InitializeAsync}: Athlete Context Initialization Completed.", nameof(AthleteContext), nameof(InitializeAsync));
        }

        /// <summary>
        /// Acts as add-or-update: success means the service returned a non-empty result. Existing
        /// entries with the same id are removed and the new object is added to each collection that
        /// held one. If neither held one, the same object goes into both. Each Add or Remove fires
        /// CollectionChanged, which rebuilds AthleteList.
        /// </summary>
        public async Task<bool> AddAthleteAsync(AthleteDetail athlete, bool refresh = false)
        {
            if (athlete == null)
            {
                Log.Error($"{nameof(AddAthleteAsync)} Error: Unable to add empty athlete");
                return false;
            }

            var result = false;

            try
            {
                var added = await athleteService.AddAsync(athlete, this.SelectedTeamRegion);
                result = added.Any();

                if (!result)
                {
                    // Returning from inside the try still runs the finally block, so with refresh
                    // set the method reloads from the server even when nothing was added.
                    return result;
                }

                var oldAthlete = this.Athletes?.FirstOrDefault(a => a.Id == athlete.Id);
                var oldAthleteDetail = this.AthletesDetailed?.FirstOrDefault(a => a.Id == athlete.Id);

                if (oldAthlete == null && oldAthleteDetail == null)
                {
                    this.AthletesDetailed.Add(athlete);
                    this.Athletes.Add(athlete);
                }
                else
                {
                    if (oldAthlete != null)
                    {
                        this.athletes.Remove(oldAthlete);
                        this.Athletes.Add(athlete);
                    }

                    if (oldAthleteDetail != null)
                    {
                        this.athletesDetailed.Remove(oldAthleteDetail);
                        this.AthletesDetailed.Add(athlete);
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error(x, $"{nameof(AddAthleteAsync)} Error:");
                result = false;
            }
            finally
            {
                if (refresh)
                {
                    await LoadAthletes(forceDownload: true);
                }
            }

            // A refresh already rebuilt everything through LoadAthletes, so the explicit rebuild
            // happens only without one.
            if (result && refresh == false)
            {
                UpdateAthleteList();
            }

            return result;
        }

        public async Task<AthleteDetail> GetAthleteDetailAsync(Guid athleteId)
        {
            if (athleteId == Guid.Empty)
            {
                Log.Warning($"{nameof(GetAthleteDetailAsync)} Error: athlete is null.");
                return null;
            }

            // When no detailed athletes are loaded, whether null or empty, only the single athlete
            // is downloaded. Once any are loaded, an id that is not among them returns null with
            // no download.
            if (this.AthletesDetailed?.Any() != true)
            {
                return await this.athleteService.DownloadAthleteAsync(this.SelectedTeamRegion, athleteId);
            }

            return this.AthletesDetailed?.FirstOrDefault(a => a.Id == athleteId);
        }

        public AthleteGroupItem GetAthleteGroupItem(AthleteListItem athlete)
        {
            if (athlete == null)
            {
                Log.Warning($"{nameof(GetAthleteGroupItem)} Error: athlete is null.");
                return null;
            }

            // Returns null when groups are not loaded or no group matches the athlete's GroupId.
            return this.AthleteGroups?.FirstOrDefault(g => g.Id == athlete.GroupId);
        }

        public async Task<bool> RemoveAthleteAsync(AthleteListItem athlete)
        {
            if (athlete == null)
            {
                Log.Warning($"{nameof(RemoveAthleteAsync)} Error: athlete is null.");
                return false;
            }

            var result = false;
            // Returns false without calling the service when the athlete is not in Athletes.
            var athleteToDelete = Athletes?.FirstOrDefault(x => x.Id == athlete.Id);
            var athleteDetailed = AthletesDetailed?.FirstOrDefault(x => x.Id == athlete.Id);

            if (athleteToDelete != null)
            {
                // The local removal happens before the service call and is not undone if the
                // service reports failure; the result is whatever the service returns. The Remove
                // already triggers a rebuild through the handler, and the explicit call rebuilds
                // again after the service returns.
                Athletes.Remove(athleteToDelete);
                AthletesDetailed?.Remove(athleteDetailed);
                result = await athleteService.RemoveAsync(athleteToDelete, this.SelectedTeamRegion);
                UpdateAthleteList();
            }

            return result;
        }

        public async Task<bool> RemoveAthleteGroupAsync(AthleteGroupItem athleteGroup)
        {
            if (athleteGroup == null)
            {
                Log.Warning("{RemoveAthleteGroupAsync}({athleteGroup}): Invalid parameters.", nameof(RemoveAthleteGroupAsync), athleteGroup);
                return false;
            }

            // The group is deleted on the service first, and local state changes only after that
            // succeeds.
            var success = await this.athleteService.RemoveAsync(athleteGroup, this.SelectedTeamRegion);

            if (!success)
            {
                Log.Error("{RemoveAthleteGroupAsync}({athleteGroup}): Failed to delete Group.", nameof(RemoveAthleteGroupAsync), athleteGroup);
                return false;
            }

            var group = this.AthleteGroups?.FirstOrDefault(x => x.Id == athleteGroup.Id);

            // Rebuilding the list moves athletes of the removed group out of that heading. The
            // method still returns true when the group was not held locally.
            if (group != null)
            {
                this.AthleteGroups.Remove(group);
                UpdateAthleteList();
            }

            return success;
        }

        public async Task<bool> RenameAthleteGroup(AthleteGroupItem athleteGroup, string newGroupName = null)
        {
            if (athleteGroup == null)
            {
                Log.Warning($"{nameof(RenameAthleteGroup)}: Invalid parameters: Athlete Group is empty.", athleteGroup, newGroupName);
                return false;
            }

            // An empty new name falls back to the group's current name, so the group is saved
            // again unchanged; false is returned only when both names are empty.
            if (string.IsNullOrEmpty(newGroupName))
            {
                if (string.IsNullOrEmpty(athleteGroup.Name))
                {
                    Log.Warning("RenameAthleteGroup({athleteGroup}, {newGroupName}): Invalid parameters", athleteGroup, newGroupName);
                    return false;
                }
                else
                {
                    newGroupName = athleteGroup.Name;
                }
            }

            var sourceGroup = AthleteGroups?.FirstOrDefault(g => g.Id == athleteGroup.Id);

            if (sourceGroup == null)
            {
                // Only logs; execution continues.
                Log.Warning($"{nameof(RenameAthleteGroup)}: Unable to rename group that does not exist in the context.");
            }

            // A separate object carrying the new name is sent to the API, so the passed group's
            // Name is not changed by this step.
            var group = new AthleteGroupItem(athleteGroup)
            {
                Name = newGroupName,
            };

            try
            {
                var result = await this.cloudAthleteApiService.AddAthleteGroupAsync(group, this.SelectedTeamRegion);

                if (result)
                {
                    // The context's own group is renamed only after the API reports success.
                    sourceGroup.Name = newGroupName;
                }

                return result;
            }
            catch (Exception x)
            {
                Log.Error(x, $"{nameof(RenameAthleteGroup)}: Error");
            }
            finally
            {
                // Runs after success, failure and exceptions alike, so group headings in
                // AthleteList always match AthleteGroups.
                UpdateAthleteList();
            }

            return false;
        }
        
        /// <summary>
        /// The selected team is restored from storage by id, else set to the first team, else to
        /// the stored team itself when the list is empty. If the selected id changes,
        /// SetSelectedTeamAsync has already reloaded athletes, so loadAthletes is false and the
        /// second load is skipped. Example: stored team A and downloaded list [B, C] select B,
        /// which loads athletes for B once.
        /// </summary>
        public async Task LoadTeams(bool forceDownload = true)
        {
            var loadAthletes = true;

            try
            {
                var oldTeamId = this.SelectedTeamId;
                Log.Information("{AthleteContext}.{LoadTeams}({forceDownload}) Getting Teams", nameof(AthleteContext), nameof(LoadTeams), forceDownload);
                IEnumerable<Team> downloadedTeams = null;
                downloadedTeams = forceDownload
                    ? await this.teamService.DownloadTeamsAsync()
                    : await this.teamService.RetrieveTeamsAsync();

                // A null result from the service becomes an empty collection, so Teams is never
                // null after this point.
                if (downloadedTeams == null)
                {
                    Log.Error("{AthleteContext}.{LoadTeams}({forceDownload}) Team list is empty.", nameof(AthleteContext), nameof(LoadTeams), forceDownload);
                    Teams = new ObservableCollection<Team>();
                }
                else
                {
                    Teams = new ObservableCollection<Team>(downloadedTeams);
                }

                Log.Information("{AthleteContext}.{LoadTeams}({forceDownload}) Assign/ Re-Assign Selected Team", nameof(AthleteContext), nameof(LoadTeams), forceDownload);
                var lastUsedTeam = await this.storageService.RetrieveSecureAsync<Team>(ignoreError: true);

                // No selected team
                if (lastUsedTeam == null)
                {
                    await SetSelectedTeamAsync(Teams.FirstOrDefault(), forceDownload);
                    Log.Information("{AthleteContext}.{LoadTeams}({forceDownload}) Select Team [{team}] by default", nameof(AthleteContext), nameof(LoadTeams), forceDownload, this.SelectedTeam);
                }
                else
                {
                    await SetSelectedTeamAsync(
                        Teams.FirstOrDefault(t => t.Id == lastUsedTeam.Id)
                        ?? Teams.FirstOrDefault()
                        ?? lastUsedTeam
                        ,forceDownload);
                    Log.Information("{AthleteContext}.{LoadTeams}({forceDownload}): Try to select previous Team [{lastUsedTeam}]. Now is [{team}].", nameof(AthleteContext), nameof(LoadTeams), forceDownload, lastUsedTeam, this.SelectedTeam);

                    // Only the stored-team fallback can leave a team selected while Teams is
                    // empty; that team is added so the list shows it and TeamCount counts it.
                    if (this.Teams.Any() != true && this.SelectedTeam != null)
                    {
                        Teams.Add(this.SelectedTeam);
                        RaisePropertyChanged(nameof(Teams));
                    }
                }

                TeamCount = Teams.Count;
                loadAthletes = oldTeamId == this.SelectedTeamId;
            }
            catch (Exception x)
            {
                Log.Error(x, "{AthleteContext}.{LoadTeams}({forceDownload}) Error", nameof(AthleteContext), nameof(LoadTeams), forceDownload);
                Teams = new ObservableCollection<Team>();
                TeamCount = 0;
            }

            if (loadAthletes)
            {
                // With no teams there is nothing to load for, so the athlete collections are
                // emptied instead.
                if (Teams.Any())
                {
                    await LoadAthletes(forceDownload, false);
                }
                else
                {
                    AthleteGroups?.Clear();
                    Athletes?.Clear();
                    AthletesDetailed?.Clear();
                }
            }
        }

        /// <summary>
        /// Cancels the token of any earlier run and starts a new source, so only the latest call's
        /// token is live. Cancellation is cooperative: an earlier run's pending service call still
        /// completes, and its result is thrown away at the next token check.
        /// </summary>
        public async Task LoadAthletes(bool forceDownload = true, bool initialClear = false)
		{
            this.loadAthletesCts?.Cancel();
            this.loadAthletesCts = new CancellationTokenSource();
            await this.LoadAthletes(loadAthletesCts.Token, forceDownload, initialClear);
        }

        /// <summary>
        /// AthleteRefreshEvent is published with false at the start and true in the finally block,
        /// so listeners always see the end, even after cancellation or an error. The selected
        /// athlete id and region are captured before any await, so every fetch in this run uses the
        /// region that was current when it started. With no selected team nothing is fetched and
        /// the collections are left as they are.
        /// </summary>
        private async Task LoadAthletes(CancellationToken cancellationToken, bool forceDownload, bool initialClear)
		{
            try
			{                               
                this.eventAggregator.GetEvent<AthleteRefreshEvent>().Publish(false);
                var selectedAthleteId = this.SelectedAthlete?.Id ?? Guid.Empty;
                var selectedTeamRegion = this.SelectedTeamRegion;

                if (initialClear)
				{
                    Log.Information("{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Initial Clear Groups and Athletes", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                    this.AthleteGroups?.Clear();
                    this.Athletes?.Clear();
                    this.AthletesDetailed?.Clear();
                }

                IEnumerable<AthleteGroupItem> groups = null;

                if (this.SelectedTeam != null)
                {
                    // Cancel previous job
                    cancellationToken.ThrowIfCancellationRequested();

                    Log.Information("{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Getting Athlete Groups", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                    groups = forceDownload
                        ? await this.athleteService.DownloadGroupsAsync(selectedTeamRegion)
                        : await this.athleteService.RetrieveGroupsFromCacheAsync(selectedTeamRegion);

                    // Cancel previous job
                    cancellationToken.ThrowIfCancellationRequested();

                    Log.Information("{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Getting Athletes", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                    var downloadedAthletes = forceDownload
                        ? await this.athleteService.DownloadAthletesAsync(selectedTeamRegion)
                        : await this.athleteService.RetrieveAthletesFromCacheAsync(selectedTeamRegion);

                    // Cancel previous job
                    cancellationToken.ThrowIfCancellationRequested();

                    if (downloadedAthletes != null && downloadedAthletes.Any())
                    {
                        if (groups != null)
                        {
                            // Groups are replaced before Athletes because the Athletes setter runs
                            // UpdateAthleteList, and that rebuild must see the new groups.
                            this.AthleteGroups = new ObservableCollection<AthleteGroupItem>(groups);
                        }
                        else
                        {
                            this.AthleteGroups?.Clear();
                        }

                        // The handler moves from the old collection to the new one, and the
                        // setter's callback rebuilds AthleteList for the swap itself.
                        this.Athletes.CollectionChanged -= Athletes_CollectionChanged;

                        this.Athletes = new ObservableCollection<AthleteItem>(downloadedAthletes);

                        this.Athletes.CollectionChanged += Athletes_CollectionChanged;

                        if (selectedAthleteId != Guid.Empty)
                        {
                            // Restores the earlier selection by id; it becomes null if that
                            // athlete is no longer in the rebuilt list.
                            this.SelectedAthlete = this.AthleteList?.FirstOrDefault(a => a.Id == selectedAthleteId);
                        }

                        // Cancel previous job
                        cancellationToken.ThrowIfCancellationRequested();

                        Log.Information("{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Getting Detailed Athletes", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                        // Not awaited, so AthleteRefreshEvent(true) fires before the detailed
                        // athletes arrive. The detailed load shares this token, so a newer
                        // LoadAthletes call makes it discard its result.
                        this.BeginLoadAthletesDetailed(cancellationToken, selectedTeamRegion, forceDownload);
                    }
                    else
                    {
                        Log.Information("{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Clearing Athletes", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                        this.AthleteGroups?.Clear();
                        this.Athletes?.Clear();
                        this.AthletesDetailed?.Clear();
                    }
                }
            }
            catch (TaskCanceledException x)
			{
                Log.Warning(x, "{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Task Canceled", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                // ignore;
            }
            catch (OperationCanceledException x)
			{
                Log.Warning(x, "{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Operation Canceled", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                //ignore;
            }
            catch (Exception x)
            {
                Log.Error(x, "{AthleteContext}.{LoadAthletes}({forceDownload},{initialClear}) Error", nameof(AthleteContext), nameof(LoadAthletes), forceDownload, initialClear);
                // Any other error empties all three collections, so partial results from this run
                // do not stay.
                this.AthleteGroups?.Clear();
                this.Athletes?.Clear();
                this.AthletesDetailed?.Clear();
            }
			finally
			{                
                this.eventAggregator.GetEvent<AthleteRefreshEvent>().Publish(true);
            }
        }

        /// <summary>
        /// Async void wrapper that lets LoadAthletes start the detailed load without awaiting it.
        /// LoadAthletesDetailed catches its own exceptions.
        /// </summary>
        private async void BeginLoadAthletesDetailed(CancellationToken cancellationToken, TeamRegion teamRegion, bool forceDownload = true)
		{
            await this.LoadAthletesDetailed(cancellationToken, teamRegion, forceDownload);
		}

        private async Task LoadAthletesDetailed(CancellationToken cancellationToken, TeamRegion teamRegion, bool forceDownload = true)
        {                       
            try
            {
                 var athletes = forceDownload
                    ? await this.athleteService.DownloadAthletesDetailedAsync(teamRegion)
                    : await this.athleteService.RetrieveAthletesDetailedFromCacheAsync(teamRegion);

                // Checked after the fetch so a stale result never overwrites data from a newer
                // load.
                cancellationToken.ThrowIfCancellationRequested();

                if (athletes != null && athletes.Any())
                {
                    // A new instance is assigned, which raises an AthletesDetailed property change
                    // instead of item events.
                    AthletesDetailed = new ObservableCollection<AthleteDetail>(athletes);
                }
                else
                {
                    AthletesDetailed?.Clear();
                }
            }
            catch (TaskCanceledException x)
            {
                Log.Warning(x, "{AthleteContext}.{LoadAthletesDetailed}({forceDownload}) Task Canceled", nameof(AthleteContext), nameof(LoadAthletesDetailed), forceDownload);
                //ignore;
            }
            catch (OperationCanceledException x)
            {
                Log.Warning(x, "{AthleteContext}.{LoadAthletesDetailed}({forceDownload}) Operation Canceled", nameof(AthleteContext), nameof(LoadAthletesDetailed), forceDownload);
                //ignore;
            }
            catch (Exception x)
            {
                Log.Error(x, "{AthleteContext}.{LoadAthletesDetailed}({forceDownload}) Error", nameof(AthleteContext), nameof(LoadAthletesDetailed), forceDownload);
                AthletesDetailed?.Clear();
            }
        }

        #endregion Public Methods
        #region Private

        private async void LoginEventHandler()
        {
            // Login always downloads teams instead of reading the cache.
            await LoadTeams(forceDownload: true);
        }

        /// <summary>
        /// Clearing Athletes raises a Reset, and the handler also empties AthleteList.
        /// SetSelectedTeamAsync(null) then clears again and resets the athlete selection. The
        /// stored team is left in place because a null team writes nothing to storage.
        /// </summary>
        private async void LogoutEventHandler()
        {
            Teams?.Clear();
            Athletes?.Clear();
            AthleteList?.Clear();
            AthletesDetailed?.Clear();
            AthleteGroups?.Clear();
            await SetSelectedTeamAsync(null, false);
            SelectedAthlete = null;
        }

        private async void RefreshEventHandler()
        {
            // Refresh follows the same path as login: teams are downloaded, and athletes reload
            // through LoadTeams.
            await LoadTeams(true);
        }
        
        private void Athletes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add and Remove rebuild the whole list. Reset, which Clear raises, only empties
            // AthleteList and leaves SelectedAthlete as it is. Replace and Move are ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                    UpdateAthleteList();
                    break;

                case NotifyCollectionChangedAction.Reset:
                    AthleteList.Clear();
                    RaisePropertyChanged(nameof(AthleteList));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Keep the athlete list in groups so selection is instant in the autocompletebox control
        /// </summary>
        private void UpdateAthleteList()
        {
            Log.Debug("{AthleteContext}.{UpdateAthleteList}: Update the Athlete List showing in the UI.", nameof(AthleteContext), nameof(UpdateAthleteList));
            // The selected id is read before the list is cleared, so the selection can be found
            // again in the rebuilt list.
            var selectedAthleteId = this.SelectedAthlete?.Id ?? Guid.Empty;
            if (this.AthleteGroups?.Any() == true)
            {
                this.AthleteList.Clear();

                // Entries that are null or have an empty id are dropped, and duplicate ids are
                // reduced to one item, because ToDictionary throws on a repeated key.
                var groups = this.AthleteGroups?
                  .Where(g => g != null && g.Id != Guid.Empty)
                  .DistinctBy(g => g.Id)
                  .ToDictionary(g => g.Id, g => g);

                // SelectMany lets each athlete produce zero or more entries, one per matching
                // group. Sorting is by group name, then family name, then given name, so an entry
                // in group A named Zed comes before one in group B named Adams.
                var list = this.Athletes
                            .SelectMany(x => x.ToAthleteListItems(groups))
                            .OrderBy(x => x.GroupName)
                            .ThenBy(x => x.FamilyName)
                            .ThenBy(x => x.GivenName)
                            .AsEnumerable();
                this.AthleteList.AddRange(list);
            }
            else
            {
                this.AthleteList.Clear();
                // Without groups each athlete produces exactly one entry, sorted by family name
                // and then given name.
                var list = this.Athletes
                            .Select(x => x.ToAthleteListItem())
                            .OrderBy(x => x.FamilyName)
                            .ThenBy(x => x.GivenName)
                            .AsEnumerable();
                this.AthleteList.AddRange(list);
            }

            // Raised explicitly after the bulk add so bindings on the property re-read the rebuilt
            // list.
            RaisePropertyChanged(nameof(this.AthleteList));

            if (selectedAthleteId != Guid.Empty)
            {

                // Setting the selection here runs the SelectedAthlete callback whenever the found
                // entry is a different reference, and it becomes null if the athlete is gone.
                this.SelectedAthlete = this.AthleteList?.FirstOrDefault(a => a.Id == selectedAthleteId);
            }
        }

        #endregion Private

        private readonly IAthleteService athleteService;
        private readonly ICloudAthleteApiService cloudAthleteApiService;
        private readonly IEventAggregator eventAggregator;
        private readonly IStorageService storageService;
        private readonly ITeamService teamService;
        private readonly IThemeChangerService themeChangerService;
        private readonly IPermissionsService permissionsService;

        private ObservableCollection<AthleteItem> athletes;
        private ObservableCollection<AthleteDetail> athletesDetailed;
        private ObservableCollection<AthleteGroupItem> athleteGroups;
        private ObservableCollection<AthleteListItem> athleteList;
        private AthleteListItem selectedAthlete;
        private Team selectedTeam;
        private ObservableCollection<Team> teams;
        private int teamCount;
        private bool isInitialized;
        /// <summary>
        /// Holds the source for the most recent public LoadAthletes call. The next call cancels it
        /// and replaces it, and the detailed load started by that run shares its token.
        /// </summary>
        private CancellationTokenSource loadAthletesCts;
    }
}
