/*
 * Keeps one region's exercise configuration loaded and serves it through a single shared finder,
 * whose lookup data is replaced whole after each load. The public API and the team-selected,
 * logout and refresh events all go through LoadAsync. Under a lock, LoadAsync asks SetLoad whether
 * to start a new UpdateAsync or hand back the task that is already running or finished.
 * UpdateAsync gets the configs from GetExerciseConfigsAsync, which combines the BlobCache.Secure
 * cache, the API and a server version check, then swaps the finder's data and publishes
 * ExerciseConfigChangedEvent. A request level that falls back to None after a few idle seconds
 * lets repeated non-download requests for the same region share one load.
 */
using Akavache;
using Prism.Events;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    public class GroinBarExerciseConfigService : IGroinBarExerciseConfigService
    {
        private readonly IEventAggregator eventAggregator;
        private readonly IAuthenticationService authenticationService;
        private readonly IGroinBarApiService groinBarApiService;
        /// <summary>
        /// Guards loadTask, loadLevel and loadTeamRegion while LoadAsync and SetLoad decide whether
        /// to start a load.
        /// </summary>
        private readonly object locker;
        /// <summary>
        /// Created once and returned to every caller of GetExerciseConfigFinder; loads change its
        /// contents, never the instance.
        /// </summary>
        private readonly Finder finder;

        /// <summary>
        /// Highest level requested in the current window; SetLoad compares each new request with
        /// it, and ResetLoadLevel sets it back to None when the window runs out.
        /// </summary>
        private RequestLevel loadLevel;
        /// <summary>
        /// Ticks left in ResetLoadLevel's one-second countdown. It is set back to 10 whenever a
        /// request at or above the current level arrives, which extends the window.
        /// </summary>
        private int loadLevelResetCount;
        /// <summary>
        /// Region of the most recent request; Refresh_EventHandler reloads this region.
        /// </summary>
        private TeamRegion loadTeamRegion;
        /// <summary>
        /// The most recently started UpdateAsync, returned to callers whose request adds nothing
        /// new.
        /// </summary>
        private Task loadTask;

        #region Constructor

        /// <summary>
        /// Leaves the injected services null and subscribes to nothing, so only the three-argument
        /// constructor gives an instance that reacts to events.
        /// </summary>
        public GroinBarExerciseConfigService()
        {
            locker = new object();
            loadLevel = RequestLevel.None;
            loadTeamRegion = default;
            loadTask = null;
            finder = new Finder();
        }

        /// <summary>
        /// Chains to the parameterless constructor for the shared state, then subscribes to the
        /// three events that trigger loads.
        /// </summary>
        public GroinBarExerciseConfigService(IEventAggregator eventAggregator, IAuthenticationService authenticationService, IGroinBarApiService groinBarApiService)
            : this()
        {
            this.eventAggregator = eventAggregator;
            this.authenticationService = authenticationService;
            this.groinBarApiService = groinBarApiService;

            this.eventAggregator.GetEvent<TeamSelectedEvent>().Subscribe(TeamSelected_EventHandler);
            this.eventAggregator.GetEvent<LogoutEvent>().Subscribe(Logout_EventHandler);
            this.eventAggregator.GetEvent<RefreshEvent>().Subscribe(Refresh_EventHandler);
        }

        /// <summary>
        /// Removes the subscriptions made by the three-argument constructor; the null checks cover
        /// instances built with the parameterless one.
        /// </summary>
        ~GroinBarExerciseConfigService()
        {
            eventAggregator?.GetEvent<RefreshEvent>().Unsubscribe(Refresh_EventHandler);
            eventAggregator?.GetEvent<LogoutEvent>().Unsubscribe(Logout_EventHandler);
            eventAggregator?.GetEvent<TeamSelectedEvent>().Unsubscribe(TeamSelected_EventHandler);
        }

        #endregion

        #region API

        /// <summary>
        /// Maps forceDownload to Download and anything else to Get, then waits for the resulting
        /// load, new or reused, before returning the shared finder. A Get that follows another Get
        /// for the same region inside the level window just awaits the earlier task.
        /// </summary>
        public async Task<IGroinBarExerciseConfigFinder> GetExerciseConfigFinder(TeamRegion teamRegion, bool forceDownload)
        {
            await LoadAsync(teamRegion, forceDownload ? RequestLevel.Download : RequestLevel.Get).ConfigureAwait(false);
            return finder;
        }

        #endregion

        #region Event callbacks

        /// <summary>
        /// A null team maps to the default region. Without ForceDownload the request is Refresh,
        /// which a current load for the same region absorbs.
        /// </summary>
        private void TeamSelected_EventHandler((Team Team, bool ForceDownload) e)
        {
            _ = LoadAsync(e.Team?.ToTeamRegion() ?? default, e.ForceDownload ? RequestLevel.Download : RequestLevel.Refresh);
        }

        private void Logout_EventHandler()
        {
            // Reloads for the default region. When a new load starts after logout,
            // GetExerciseConfigsAsync yields no configs, so UpdateAsync clears the finder if it
            // held data.
            _ = LoadAsync(default, RequestLevel.Refresh);
        }

        private void Refresh_EventHandler()
        {
            // Forces a download for whichever region was requested last.
            _ = LoadAsync(loadTeamRegion, RequestLevel.Download);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Returns the task the caller should await: a newly started UpdateAsync, or the existing
        /// loadTask when SetLoad reports the request is already covered. The event handlers discard
        /// it.
        /// </summary>
        private Task LoadAsync(TeamRegion teamRegion, RequestLevel level)
        {
            try
            {
                lock (locker)
                {
                    var loadTask = this.loadTask;
                    if ((level > RequestLevel.None) || 
                        (loadTask == null) ||
                        !Equals(teamRegion, loadTeamRegion))
                    {
                        // False means the same region already has a load at the same or a higher
                        // level, so the existing task is shared instead of reading the cache or
                        // calling the API again.
                        if (!SetLoad(teamRegion, level))
                        {
                            return loadTask;
                        }

                        // Only Download skips the cache in GetExerciseConfigsAsync; Get and
                        // Refresh both take the cache-first path.
                        this.loadTask = loadTask = UpdateAsync(teamRegion, level == RequestLevel.Download);
                    }

                    return loadTask;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Service}.{Method} error: {Message}", nameof(GroinBarExerciseConfigService), nameof(LoadAsync), ex.Message);
                // Here loadTask is the field, because the local is scoped to the lock block; the
                // fallback keeps awaiting callers from getting null.
                return loadTask ?? Task.CompletedTask;
            }
        }

        /// <summary>
        /// Updates the level window and the region, and returns whether a new load is needed; it
        /// runs under the caller's lock. Example: with no window open, Get sets the level to Get,
        /// starts the countdown, finds no task, raises the level to Refresh and returns true. A
        /// following Get or Refresh for the same region inside the window then returns false, while
        /// Download is above Refresh and returns true.
        /// </summary>
        private bool SetLoad(TeamRegion teamRegion, RequestLevel level)
        {
            var currentLoadLevel = this.loadLevel;
            var currentLoadTeamRegion = loadTeamRegion;
            loadTeamRegion = teamRegion;

            // Requests at or above the current level keep the window open by restarting the
            // countdown; lower ones let it run out.
            if (level >= currentLoadLevel)
            {
                loadLevelResetCount = 10;
            }

            if (level > currentLoadLevel)
            {
                loadLevel = level;
            }

            // The countdown starts only when the window opens from None.
            if (currentLoadLevel == RequestLevel.None)
            {
                ResetLoadLevel();
            }

            // Same region, an existing task and no higher level means the earlier load already
            // covers this request.
            if ((loadTask != null) && Equals(currentLoadTeamRegion, teamRegion) && (level <= currentLoadLevel))
            {
                return false;
            }

            // A Get is recorded as Refresh, so later Get and Refresh requests in the window both
            // count as covered by this load.
            if (level == RequestLevel.Get)
            {
                loadLevel = RequestLevel.Refresh;
            }

            return true;
        }

        /// <summary>
        /// Counts loadLevelResetCount down once per second, then closes the window. Starting from
        /// 10 that is nine one-second waits, and each reset to 10 in the meantime extends it. As
        /// async void, it runs apart from the request that started it.
        /// </summary>
        private async void ResetLoadLevel()
        {
            while (--loadLevelResetCount > 0)
            {
                await Task.Delay(1000);
            }
            loadLevel = RequestLevel.None;
        }

        /// <summary>
        /// Returns the region's configs plus a flag; on the cache-first path the flag is true only
        /// when the fetch delegate ran. The download path stores fresh API data in the cache. When
        /// the API returns null and the user is logged in, it falls back to the cached copy.
        /// </summary>
        private async Task<Tuple<ExerciseConfigs, bool>> GetExerciseConfigsAsync(TeamRegion teamRegion, bool download, bool checkOfflineVersion)
        {
            // One cache entry per region code, shared by the download and cache-first paths.
            var key = "gb-exerciseconfigs-" + teamRegion.RegionCode;
            if (download)
            {
                var exerciseConfigs0 = await groinBarApiService.GetGroinBarExerciseConfigsAsync(teamRegion);
                if (exerciseConfigs0 == null)
                {
                    if (await authenticationService.CheckLoggedIn())
                    {
                        // The factory returns null, so a missing entry gives null instead of a
                        // fetch.
                        var exerciseConfigs1 = await BlobCache.Secure.GetOrCreateObject<ExerciseConfigs>(key, () => null).GetAwaiter();
                        return Tuple.Create(exerciseConfigs1, exerciseConfigs1 == null);
                    }
                    else
                    {
                        // Logged out with no API data: no configs at all, so UpdateAsync clears
                        // the finder.
                        return Tuple.Create<ExerciseConfigs, bool>(null, true);
                    }
                }

                // Caches the fresh copy so that later cache-first requests and failed downloads
                // can fall back to it.
                await BlobCache.Secure.InsertObject(key, exerciseConfigs0);
                return Tuple.Create(exerciseConfigs0, true);
            }
            else
            {
                var loaded = false;
                var isLoggedIn = await authenticationService.CheckLoggedIn();
                // GetOrFetchObject reads the cache first and calls the delegate only on a miss;
                // the delegate sets loaded to record that the data just came from the API.
                var exerciseConfigs = isLoggedIn ? 
                    await BlobCache.Secure.GetOrFetchObject<ExerciseConfigs>(
                        key, 
                        async () => 
                        {
                            loaded = true;
                            return await groinBarApiService.GetGroinBarExerciseConfigsAsync(teamRegion);
                        }).GetAwaiter() :
                    null;
                if ((exerciseConfigs != null) && exerciseConfigs.IsValid)
                {
                    // Cached data is checked against the server's version, and a mismatch forces a
                    // download. Data fetched just now skips the check. The recursive call takes
                    // the download branch, which never recurses, so at most one extra call
                    // happens.
                    if (!loaded && checkOfflineVersion && 
                        (await groinBarApiService.GetGroinBarExerciseConfigsVersionAsync(teamRegion) != exerciseConfigs.Version))
                    {
                        return await GetExerciseConfigsAsync(teamRegion, true, false);
                    }

                    return Tuple.Create(exerciseConfigs, loaded);
                }

                // A missing or invalid cached entry while logged in is replaced by a forced
                // download.
                if (isLoggedIn)
                {
                    return await GetExerciseConfigsAsync(teamRegion, true, false);
                }

                // Reached only when logged out, so the configs are null here.
                return Tuple.Create(exerciseConfigs, loaded);
            }
        }

        /// <summary>
        /// Swaps the finder's data and announces the change. Every exception is logged and
        /// swallowed, so the task handed out by LoadAsync does not fault.
        /// </summary>
        private async Task UpdateAsync(TeamRegion teamRegion, bool download)
        {
            try
            {
                var exerciseConfigs = (await GetExerciseConfigsAsync(teamRegion, download, checkOfflineVersion: true)).Item1;
                if ((exerciseConfigs == null) || !exerciseConfigs.IsValid)
                {
                    // An empty result clears the finder and publishes only if the finder held
                    // configs, so repeated empty loads raise no event.
                    if (finder.IsValid)
                    {
                        finder.SetConfig(null);
                        eventAggregator.GetEvent<ExerciseConfigChangedEvent>().Publish();
                    }

                    return;
                }

                // A valid result always replaces the data and publishes, even when the content is
                // unchanged.
                finder.SetConfig(exerciseConfigs);
                eventAggregator.GetEvent<ExerciseConfigChangedEvent>().Publish();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Service}.{Method} error: {Message}", nameof(GroinBarExerciseConfigService), nameof(UpdateAsync), ex.Message);
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Stable wrapper around a FinderData snapshot. SetConfig replaces the whole snapshot by
        /// reference, so each lookup reads one consistent set of maps.
        /// </summary>
        private class Finder : IGroinBarExerciseConfigFinder
        {
            private FinderData data;

            #region Constructor

            internal Finder()
            {
                data = new FinderData(null);
            }

            #endregion

            /// <summary>
            /// True when the current snapshot holds an ExerciseConfigs object, whether or not its
            /// Configs list exists.
            /// </summary>
            internal bool IsValid => data.IsValid;

            #region IGroinBarExerciseConfigFinder

            public IReadOnlyCollection<ExerciseConfig> FindExerciseConfigs(Guid testTypeId, Guid testPositionId)
            {
                return data.FindExerciseConfigs(testTypeId, testPositionId);
            }

            public ExerciseConfig FindExerciseConfig(Guid testTypeId, Guid testPositionId, Movement movement, Laterality laterality)
            {
                return data.FindExerciseConfig(testTypeId, testPositionId, movement, laterality);
            }

            public ExercisePosition FindPosition(Guid testPositionId)
            {
                return data.FindPosition(testPositionId);
            }

            public IReadOnlyCollection<Joint> FindJoints(bool filterDynoCustom)
            {
                return data.FindJoints(filterDynoCustom);
            }

            public IReadOnlyCollection<Movement> FindMovements(Joint joint)
            {
                return data.FindMovements(joint);
            }

            public IReadOnlyCollection<ExercisePosition> FindPositions(Joint joint, Movement movement)
            {
                return data.FindPositions(joint, movement);
            }

            public IReadOnlyCollection<Laterality> FindLateralities(Joint joint, Movement movement, ExercisePosition position)
            {
                return data.FindLateralities(joint, movement, position);
            }

            public ExerciseConfig FindExerciseConfig(Joint joint, Movement movement, ExercisePosition position, Laterality laterality)
            {
                return data.FindExerciseConfig(joint, movement, position, laterality);
            }

            #endregion

            /// <summary>
            /// Builds the new snapshot fully before assigning it. Null gives an empty snapshot
            /// whose lookups return empty collections, null or Invalid.
            /// </summary>
            internal void SetConfig(ExerciseConfigs exerciseConfigs)
            {
                data = new FinderData(exerciseConfigs);
            }
        }

        /// <summary>
        /// Read-only lookup snapshot. Three maps are built once from Configs for keyed queries,
        /// while the list queries scan Configs on every call.
        /// </summary>
        private class FinderData : IGroinBarExerciseConfigFinder
        {
            private readonly ExerciseConfigs exerciseConfigs;
            /// <summary>
            /// Groups configs by (TestTypeId, TestPositionId) and keeps source order within each
            /// group.
            /// </summary>
            private readonly Dictionary<Tuple<Guid, Guid>, List<ExerciseConfig>> testMap;
            /// <summary>
            /// First config for each (Joint, Movement, Position, Laterality); later duplicates are
            /// ignored.
            /// </summary>
            private readonly Dictionary<Tuple<Joint, Movement, ExercisePosition, Laterality>, ExerciseConfig> itemMap;
            /// <summary>
            /// First Position seen for each TestPositionId.
            /// </summary>
            private readonly Dictionary<Guid, ExercisePosition> positionMap;

            /// <summary>
            /// Shared empty results returned on misses.
            /// </summary>
            private static readonly IReadOnlyCollection<ExerciseConfig> EmptyExerciseConfigs = new List<ExerciseConfig>().AsReadOnly();
            private static readonly IReadOnlyCollection<Joint> EmptyJoints = new List<Joint>().AsReadOnly();
            private static readonly IReadOnlyCollection<ExercisePosition> EmptyPositions = new List<ExercisePosition>().AsReadOnly();
            private static readonly IReadOnlyCollection<Movement> EmptyMovements = new List<Movement>().AsReadOnly();
            private static readonly IReadOnlyCollection<Laterality> EmptyLateralities = new List<Laterality>().AsReadOnly();

            #region Constructor

            internal FinderData(ExerciseConfigs exerciseConfigs)
            {
                this.exerciseConfigs = exerciseConfigs;
                var configs = exerciseConfigs?.Configs;
                // A null ExerciseConfigs or a null Configs list leaves every map null, and each
                // lookup checks for that.
                if (configs == null)
                {
                    this.testMap = null;
                    this.itemMap = null;
                    this.positionMap = null;
                    return;
                }

                var testMap = new Dictionary<Tuple<Guid, Guid>, List<ExerciseConfig>>();
                foreach (var config in configs)
                {
                    var key = Tuple.Create(config.TestTypeId, config.TestPositionId);
                    if (!testMap.TryGetValue(key, out List<ExerciseConfig> items))
                    {
                        testMap[key] = items = new List<ExerciseConfig>();
                    }

                    items.Add(config);
                }
                this.testMap = testMap;

                var itemMap = new Dictionary<Tuple<Joint, Movement, ExercisePosition, Laterality>, ExerciseConfig>();
                foreach (var config in configs)
                {
                    var key = Tuple.Create(config.Joint, config.Movement, config.Position, config.Laterality);
                    // Keeps the first match, so duplicate keys in Configs neither throw nor
                    // overwrite.
                    if (!itemMap.ContainsKey(key))
                    {
                        itemMap[key] = config;
                    }
                }
                this.itemMap = itemMap;

                var positionMap = new Dictionary<Guid, ExercisePosition>();
                foreach (var config in configs)
                {
                    var key = config.TestPositionId;
                    if (!positionMap.ContainsKey(key))
                    {
                        positionMap[key] = config.Position;
                    }
                }
                this.positionMap = positionMap;
            }


            /// <summary>
            /// Depends only on the ExerciseConfigs reference, not on its own IsValid or on its
            /// Configs.
            /// </summary>
            internal bool IsValid => exerciseConfigs != null;

            #endregion

            #region IGroinBarExerciseConfigFinder

            public IReadOnlyCollection<ExerciseConfig> FindExerciseConfigs(Guid testTypeId, Guid testPositionId)
            {
                if ((testMap != null) &&
                    testMap.TryGetValue(Tuple.Create(testTypeId, testPositionId), out List<ExerciseConfig> configs))
                {
                    // Returns a read-only view of the internal group list, not a copy.
                    return configs?.AsReadOnly() ?? EmptyExerciseConfigs;
                }
                return EmptyExerciseConfigs;
            }

            public ExerciseConfig FindExerciseConfig(Guid testTypeId, Guid testPositionId, Movement movement, Laterality laterality)
            {
                if ((testMap != null) &&
                    testMap.TryGetValue(Tuple.Create(testTypeId, testPositionId), out List<ExerciseConfig> configs))
                {
                    // Picks the first config, in source order within the test group, that matches
                    // both movement and laterality, or null.
                    return configs?.Where((item) => (item.Movement == movement) && (item.Laterality == laterality)).FirstOrDefault();
                }
                return null;
            }

            public ExercisePosition FindPosition(Guid testPositionId)
            {
                if ((positionMap != null) && positionMap.TryGetValue(testPositionId, out ExercisePosition exercisePosition))
                {
                    return exercisePosition;
                }
                // Invalid, not default, marks an unknown position id.
                return ExercisePosition.Invalid;
            }

            /// <summary>
            /// Distinct joints in ascending enum order; with filterDynoCustom true, Dyno and Custom
            /// are left out.
            /// </summary>
            public IReadOnlyCollection<Joint> FindJoints(bool filterDynoCustom)
            {
                return exerciseConfigs?.Configs
                    ?.Select((c) => c.Joint)
                    .Distinct()
                    .Where((j) => !filterDynoCustom || ((j != Joint.Dyno) && (j != Joint.Custom)))
                    .OrderBy((v) => v)
                    .ToList().AsReadOnly() ?? EmptyJoints;
            }

            /// <summary>
            /// Scans Configs on each call and returns distinct movements for the joint in ascending
            /// enum order.
            /// </summary>
            public IReadOnlyCollection<Movement> FindMovements(Joint joint)
            {
                return exerciseConfigs?.Configs
                    ?.Where((c) => c.Joint == joint)
                    .Select((c) => c.Movement).Distinct()
                    .OrderBy((v) => v)
                    .ToList().AsReadOnly() ?? EmptyMovements;
            }

            public IReadOnlyCollection<ExercisePosition> FindPositions(Joint joint, Movement movement)
            {
                return exerciseConfigs?.Configs
                    ?.Where((c) => (c.Joint == joint) && (c.Movement == movement))
                    .Select((c) => c.Position).Distinct()
                    .OrderBy((v) => v)
                    .ToList().AsReadOnly() ?? EmptyPositions;
            }

            public IReadOnlyCollection<Laterality> FindLateralities(Joint joint, Movement movement, ExercisePosition position)
            {
                return exerciseConfigs?.Configs
                    ?.Where((c) => (c.Joint == joint) && (c.Movement == movement) && (c.Position == position))
                    .Select((c) => c.Laterality).Distinct()
                    .OrderBy((v) => v)
                    .ToList().AsReadOnly() ?? EmptyLateralities;
            }

            /// <summary>
            /// Keyed lookup through itemMap; when several configs share the key, the first one in
            /// Configs wins.
            /// </summary>
            public ExerciseConfig FindExerciseConfig(Joint joint, Movement movement, ExercisePosition position, Laterality laterality)
            {
                if ((itemMap != null) && itemMap.TryGetValue(Tuple.Create(joint, movement, position, laterality), out ExerciseConfig exerciseConfig))
                {
                    return exerciseConfig;
                }
                return null;
            }

            #endregion
        }

        /// <summary>
        /// Ordered by strength: SetLoad's comparisons rely on None &lt; Get &lt; Refresh &lt;
        /// Download, so reordering the members changes which requests reuse a load.
        /// </summary>
        private enum RequestLevel
        {
            None,
            Get,
            Refresh,
            Download
        }

        #endregion
    }
}
