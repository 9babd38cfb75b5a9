/*
 * Keeps athlete lists, detailed athlete records and athlete groups for a team in Akavache's Secure
 * blob cache, and keeps them in step with a cloud API. Each public "Download" method always
 * fetches from the cloud and writes the result to the cache. Each "RetrieveFromCache" method reads
 * the cache first and falls back to a download when the cached value is missing or empty. Add and
 * remove operations call the cloud and rewrite the affected cached lists. The summary list and the
 * detailed list are stored under separate keys, so AddAsync and RemoveAsync rewrite both to keep
 * them consistent.
 */
using System;
using Environment = System.Environment;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <inheritdoc cref="IAthleteService" />
    public class AthleteService : IAthleteService
    {
        /// <summary>
        /// Cache key templates filled with a team id, so each team has its own entries; for
        /// example, team id 0f8fad5b-d9cb-469f-a165-70867728950e gives the key
        /// "0f8fad5b-d9cb-469f-a165-70867728950e-athletelist".
        /// </summary>
        private const string AthleteListKeyFormat = "{0}-athletelist";
        private const string AthleteDetailKeyFormat = "{0}-athletedetail";
        private const string AthleteGroupKeyFormat = "{0}-athletegroups";

        /// <summary>
        /// All remote reads and writes go through this API service; the class talks to the cloud in
        /// no other way.
        /// </summary>
        private readonly ICloudAthleteApiService cloudAthleteApiService;
        /// <summary>
        /// Used only through CheckLoggedIn, which gates every cache read so a logged-out session
        /// never sees cached team data.
        /// </summary>
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// Instantiate a new <see cref="AthleteService"/>
        /// </summary>
        /// <param name="cloudAthleteApiService"><see cref="ICloudAthleteApiService"/></param>
        /// <param name="authenticationService"><see cref="IAuthenticationService"/></param>
        public AthleteService(ICloudAthleteApiService cloudAthleteApiService, IAuthenticationService authenticationService)
        {
            this.cloudAthleteApiService = cloudAthleteApiService ?? throw new ArgumentNullException(nameof(cloudAthleteApiService));
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        }

        /// <inheritdoc cref="IAthleteService.AddAsync"/>
        public async Task<IEnumerable<AthleteDetail>> AddAsync(AthleteDetail athlete, TeamRegion teamRegion)
        {
            Serilog.Log.Debug("{AthleteService}.{AddAsync}({athlete})", nameof(AthleteService), nameof(AddAsync), athlete);

            // A null athlete or an invalid region returns null before any cloud or cache work; the
            // log then records Guid.Empty as the team id when the athlete is null.
            if (athlete == null || !teamRegion.IsValid)
            {
                Serilog.Log.Warning("{AthleteService}.{AddAsync}({athlete}) ({TeamId}): Invalid Parameters", nameof(AthleteService), nameof(AddAsync), athlete, athlete?.TeamId ?? Guid.Empty);
                return null;
            }

            // The cloud add must succeed first; on failure the cache is left untouched and null is
            // returned.
            if (!await this.cloudAthleteApiService.AddAthleteAsync(athlete, teamRegion))
            {
                Serilog.Log.Error("{AthleteService}.{AddAsync}({athlete}): Failed Adding Athlete.");
                return null;
            }

            // Reading through the Retrieve methods can trigger a download when the cache is empty,
            // and a null result becomes an empty list so the edits below always have a list to
            // work on.
            var athletes = (await this.RetrieveAthletesFromCacheAsync(teamRegion))?.ToList() ?? new List<AthleteItem>();
            var athletesDetailed = (await this.RetrieveAthletesDetailedFromCacheAsync(teamRegion))?.ToList() ?? new List<AthleteDetail>();

            var item = athletes?.FirstOrDefault(x => x.Id == athlete.Id);
            var detail = athletesDetailed?.FirstOrDefault(x => x.Id == athlete.Id);

            // An athlete found in both lists is treated as an update, and its entries are replaced
            // by fresh copies built from the given detail; in every other case a new entry is
            // appended to each list.
            if (item != null && detail != null)
            {
                athletes.Remove(item);
                athletes.Add(new AthleteItem(athlete));

                athletesDetailed.Remove(detail);
                athletesDetailed.Add(athlete);
            }
            else
            {
                athletes.Add(new AthleteItem(athlete));
                athletesDetailed.Add(athlete);
            }

            // Both lists are written back whole under keys built from the athlete's own team id,
            // overwriting the previous cached values.
            var cacheKey = string.Format(AthleteDetailKeyFormat, athlete.TeamId);
            await Akavache.BlobCache.Secure.InsertObject<IEnumerable<AthleteDetail>>(cacheKey, athletesDetailed);

            cacheKey = string.Format(AthleteListKeyFormat, athlete.TeamId);
            await Akavache.BlobCache.Secure.InsertObject<IEnumerable<AthleteItem>>(cacheKey, athletes);

            // Callers receive the updated detailed list, not the result of a fresh download.
            return athletesDetailed;
        }

        /// <inheritdoc cref="IAthleteService.DownloadAthleteAsync"/>
        public async Task<AthleteDetail> DownloadAthleteAsync(TeamRegion teamRegion, Guid athleteId)
        {
            // Fetches a single athlete straight from the cloud; nothing is read from or written to
            // the cache here.
            var result = await this.cloudAthleteApiService.GetAthleteAsync(athleteId, teamRegion);

            Serilog.Log.Debug("{AthleteService}.{DownloadAthleteAsync}({teamId},{athleteId})={athlete}", nameof(AthleteService), nameof(DownloadAthleteAsync), teamRegion.TeamId, athleteId, result);

            return result;
        }

        /// <inheritdoc cref="IAthleteService.DownloadAthletesAsync"/>
        public Task<IEnumerable<AthleteItem>> DownloadAthletesAsync(TeamRegion teamRegion)
        {
            // Public downloads pass localFallback and insertLocal as true: an empty response
            // allowed to fall back returns the cached copy, and any other result is stored in the
            // cache.
            return this.DownloadAthletesAsync(teamRegion, true, true);
        }

        /// <inheritdoc cref="IAthleteService.DownloadAthletesDetailedAsync"/>
        public Task<IEnumerable<AthleteDetail>> DownloadAthletesDetailedAsync(TeamRegion teamRegion)
        {
            return this.DownloadAthletesDetailedAsync(teamRegion, true, true);
        }

        /// <inheritdoc cref="IAthleteService.DownloadGroupsAsync"/>
        public Task<IEnumerable<AthleteGroupItem>> DownloadGroupsAsync(TeamRegion teamRegion)
        {
            return this.DownloadGroupsAsync(teamRegion, true, true);
        }

        /// <inheritdoc cref="IAthleteService.RemoveAsync(AthleteItem, TeamRegion)"/>
        public async Task<bool> RemoveAsync(AthleteItem athlete, TeamRegion teamRegion)
        {
            // Stays false when the athlete is not in the cached summary list, so the cloud is not
            // called in that case.
            bool result = false;

            var athletes = (await this.RetrieveAthletesFromCacheAsync(teamRegion))?.ToList() ?? new List<AthleteItem>();
            var athletesDetailed = (await this.RetrieveAthletesDetailedFromCacheAsync(teamRegion))?.ToList() ?? new List<AthleteDetail>();

            // Matching is by Id only; detail may be null, and List.Remove then finds nothing to
            // remove.
            var item = athletes?.FirstOrDefault(x => x.Id == athlete.Id);
            var detail = athletesDetailed?.FirstOrDefault(x => x.Id == athlete.Id);

            // Only the summary list decides whether the athlete is known; the detailed list is
            // edited along with it.
            if (item != null)
            {
                athletes.Remove(item);
                athletesDetailed.Remove(detail);

                // Both cached lists are rewritten before the cloud call, so the cache reflects the
                // removal whatever the cloud returns.
                var cacheKey = string.Format(AthleteListKeyFormat, teamRegion.TeamId);
                await Akavache.BlobCache.Secure.InsertObject<IEnumerable<AthleteItem>>(cacheKey, athletes);

                cacheKey = string.Format(AthleteDetailKeyFormat, teamRegion.TeamId);
                await Akavache.BlobCache.Secure.InsertObject<IEnumerable<AthleteDetail>>(cacheKey, athletesDetailed);

                // The method's result is the cloud removal's result.
                result = await this.cloudAthleteApiService.RemoveAthleteAsync(athlete.Id, teamRegion);

                return result;
            }

            Serilog.Log.Warning("AthleteService.RemoveAsync Error: Unable to delete athlete [" + athlete.Name + "], because s/he is not in the list");

            return result;
        }

        /// <inheritdoc cref="IAthleteService.RemoveAsync(AthleteGroupItem, TeamRegion)"/>
        public async Task<bool> RemoveAsync(AthleteGroupItem athleteGroup, TeamRegion teamRegion)
        {
            // Rejects a null group or invalid region with false before contacting the cloud.
            if (athleteGroup == null || !teamRegion.IsValid)
            {
                Serilog.Log.Warning("{Athleteservice}.{RemoveAsync}({athleteGroup},{teamId}): Invalid Parameters.", nameof(AthleteService), nameof(RemoveAsync), athleteGroup, teamRegion.TeamId);
                return false;
            }

            // The group is removed in the cloud first; the cache is changed only after this
            // succeeds.
            var result = await this.cloudAthleteApiService.RemoveAthleteGroupAsync(athleteGroup.Id, teamRegion);

            if (!result)
            {
                Serilog.Log.Error("{Athleteservice}.{RemoveAsync}({athleteGroup},{teamId}): Failed Deleting Athlete Group.", nameof(AthleteService), nameof(RemoveAsync), athleteGroup, teamRegion.TeamId);

                return false;
            }

            // Reading through RetrieveGroupsFromCacheAsync may download the groups when the cache
            // is empty; null becomes an empty list.
            var athleteGroups = (await this.RetrieveGroupsFromCacheAsync(teamRegion))?.ToList() ?? new List<AthleteGroupItem>();
            var deleteGroup = athleteGroups.FirstOrDefault(g => g.Id == athleteGroup.Id);

            // A group missing from the cache is only logged; the method still returns true because
            // the cloud removal succeeded.
            if (deleteGroup != null)
            {
                athleteGroups.Remove(deleteGroup);

                var cacheKey = string.Format(AthleteGroupKeyFormat, teamRegion.TeamId);
                await Akavache.BlobCache.Secure.InsertObject<IEnumerable<AthleteGroupItem>>(cacheKey, athleteGroups);
            }
            else
            {
                Serilog.Log.Warning("AthleteService.RemoveAsync Error: Unable to delete athlete group [" + athleteGroup.Name + "], because it is not in the list");
            }

            return result;
        }

        /// <inheritdoc cref="IAthleteService.RetrieveAthletesFromCacheAsync"/>
        public async Task<IEnumerable<AthleteItem>> RetrieveAthletesFromCacheAsync(TeamRegion teamRegion)
        {
            Serilog.Log.Information("{AthleteService}.{RetrieveAthletesFromCacheAsync}({teamId})", nameof(AthleteService), nameof(RetrieveAthletesFromCacheAsync), teamRegion.TeamId);

            // Logged-out sessions get null and trigger no download at all.
            var loggedIn = await this.authenticationService.CheckLoggedIn();
            var cacheKey = string.Format(AthleteListKeyFormat, teamRegion.TeamId);
            // GetOrFetchObject returns the cached list when present; otherwise it runs the
            // download and stores what it returns, which is why this download uses insertLocal
            // false and localFallback false.
            IEnumerable<AthleteItem> result = loggedIn
                ? await Akavache.BlobCache.Secure.GetOrFetchObject(cacheKey, () => this.DownloadAthletesAsync(teamRegion, false, false))
                : null;

            // A cached empty or null list counts as a miss: the list is downloaded again and
            // written to the cache, replacing the empty entry.
            if (loggedIn && (result == null || !result.Any()))
            {
                result = await this.DownloadAthletesAsync(teamRegion, false, true);
            }

            // The count is 0 when result is null, so this log line never throws.
            Serilog.Log.Debug("{AthleteService}.{RetrieveAthletesFromCacheAsync}({teamId}): count={count}", nameof(AthleteService), nameof(RetrieveAthletesFromCacheAsync), teamRegion.TeamId, result?.Count() ?? 0);

            return result;
        }

        /// <inheritdoc cref="IAthleteService.RetrieveAthletesDetailedFromCacheAsync"/>
        public async Task<IEnumerable<AthleteDetail>> RetrieveAthletesDetailedFromCacheAsync(TeamRegion teamRegion)
        {
            Serilog.Log.Information("{AthleteService}.{RetrieveAthletesDetailedFromCacheAsync}({teamId})", nameof(AthleteService), nameof(RetrieveAthletesDetailedFromCacheAsync), teamRegion.TeamId);

            // Same gate as the summary list: only a logged-in session reads or downloads the
            // detailed list.
            var loggedIn = await this.authenticationService.CheckLoggedIn();
            var cacheKey = string.Format(AthleteDetailKeyFormat, teamRegion.TeamId);
            // The fetch delegate runs only on a cache miss, and Akavache stores its result under
            // the detail key.
            IEnumerable<AthleteDetail> result = loggedIn
                ? await Akavache.BlobCache.Secure.GetOrFetchObject(cacheKey, () => this.DownloadAthletesDetailedAsync(teamRegion, false, false))
                : null;

            // An empty cached detail list triggers a fresh download that also overwrites the
            // cache.
            if (loggedIn && (result == null || !result.Any()))
            {
                result = await this.DownloadAthletesDetailedAsync(teamRegion, false, true);
            }

            Serilog.Log.Debug("{AthleteService}.{RetrieveAthletesDetailedFromCacheAsync}({teamId}): count={count}", nameof(AthleteService), nameof(RetrieveAthletesDetailedFromCacheAsync), teamRegion.TeamId, result?.Count() ?? 0);

            return result;
        }

        /// <inheritdoc cref="IAthleteService.RetrieveGroupsFromCacheAsync"/>
        public async Task<IEnumerable<AthleteGroupItem>> RetrieveGroupsFromCacheAsync(TeamRegion teamRegion)
        {
            Serilog.Log.Information("{AthleteService}.{RetrieveGroupsFromCacheAsync}({teamId})", nameof(AthleteService), nameof(RetrieveGroupsFromCacheAsync), teamRegion.TeamId);

            // Groups follow the same read path as athletes, keyed by the group key template.
            var loggedIn = await this.authenticationService.CheckLoggedIn();
            var key = string.Format(AthleteGroupKeyFormat, teamRegion.TeamId);
            IEnumerable<AthleteGroupItem> result = loggedIn
                ? await Akavache.BlobCache.Secure.GetOrFetchObject(key, () => this.DownloadGroupsAsync(teamRegion, false, false))
                : null;

            // A null or empty group list is downloaded again with insertLocal true so the next
            // read hits the cache.
            if (loggedIn && (result == null || !result.Any()))
            {
                result = await this.DownloadGroupsAsync(teamRegion, false, true);
            }

            Serilog.Log.Debug("{AthleteService}.{RetrieveGroupsFromCacheAsync}({teamId}): count={count}", nameof(AthleteService), nameof(RetrieveGroupsFromCacheAsync), teamRegion.TeamId, result?.Count() ?? 0);

            return result;
        }

        /// <summary>
        /// Shared download step: localFallback allows a cached copy to stand in for an empty
        /// response, and insertLocal controls whether the downloaded result is written to the
        /// cache.
        /// </summary>
        private async Task<IEnumerable<AthleteItem>> DownloadAthletesAsync(TeamRegion teamRegion, bool localFallback, bool insertLocal)
        {
            Serilog.Log.Information("{AthleteService}.{DownloadAthletesAsync}({teamId})", nameof(AthleteService), nameof(DownloadAthletesAsync), teamRegion.TeamId);

            try
            {
                var cacheKey = string.Format(AthleteListKeyFormat, teamRegion.TeamId);
                // The response object is handed to the API call and its IsOfflineFallbackAllowed
                // flag is read afterwards to decide whether the cache may stand in.
                var response = new ApiResponse();
                var result = await this.cloudAthleteApiService.GetAthletesAsync(teamRegion, response);

                // The full list is only logged when it has entries; null and empty both take the
                // else branch.
                if (result != null && result.Any())
                {
                    Serilog.Log.Debug("{AthleteService}.{DownloadAthletesAsync}({teamId})={athletes}", nameof(AthleteService), nameof(DownloadAthletesAsync), teamRegion.TeamId, string.Join(Environment.NewLine, result.Select(a => a?.ToString())));
                }
                else
                {
                    Serilog.Log.Debug("{AthleteService}.{DownloadAthletesAsync}({teamId})={athletes}", nameof(AthleteService), nameof(DownloadAthletesAsync), teamRegion.TeamId, "empty");

                    // Fallback needs both the caller's consent and the response's permission;
                    // otherwise the empty or null result continues to the insert step below.
                    if (localFallback && response.IsOfflineFallbackAllowed)
                    {
                        // Cleared so that a logged-out session returns null instead of the empty
                        // response.
                        result = null;

                        if (await this.authenticationService.CheckLoggedIn())
                        {
                            // GetOrCreateObject returns the cached list or, when nothing is
                            // cached, stores and returns null from the factory.
                            var fallback = Akavache.BlobCache.Secure.GetOrCreateObject(cacheKey, () => default(IEnumerable<AthleteItem>));

                            result = await fallback;
                        }

                        Serilog.Log.Debug("{AthleteService}.{DownloadAthletesAsync}({teamId}): fallbackCount={fallbackCount}", nameof(AthleteService), nameof(DownloadAthletesAsync), teamRegion.TeamId, result?.Count() ?? 0);

                        // The fallback path returns early, so a cached list read here is never
                        // written back over itself.
                        return result;
                    }
                }

                // When enabled this stores whatever came back, including an empty list or null
                // when fallback was not taken.
                if (insertLocal)
                {
                    await Akavache.BlobCache.Secure.InsertObject(cacheKey, result);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any failure in the API call or a cache write is logged and swallowed; the method
                // then returns null.
                Serilog.Log.Error(ex, "{AthleteService}.{DownloadAthletesAsync}({teamId}): Error", nameof(AthleteService), nameof(DownloadAthletesAsync), teamRegion.TeamId);
            }

            return default;
        }

        /// <summary>
        /// Same flow as DownloadAthletesAsync, for detailed athlete records under the detail key.
        /// </summary>
        private async Task<IEnumerable<AthleteDetail>> DownloadAthletesDetailedAsync(TeamRegion teamRegion, bool localFallback, bool insertLocal)
        {
            Serilog.Log.Information("{AthleteService}.{DownloadAthletesDetailedAsync}({teamId})", nameof(AthleteService), nameof(DownloadAthletesDetailedAsync), teamRegion.TeamId);

            try
            {
                var cacheKey = string.Format(AthleteDetailKeyFormat, teamRegion.TeamId);
                var response = new ApiResponse();
                var result = await this.cloudAthleteApiService.GetAthletesDetailedAsync(teamRegion, response);

                if (result != null && result.Any())
                {
                    Serilog.Log.Debug("{AthleteService}.{DownloadAthletesDetailedAsync}({teamId})={athletes}", nameof(AthleteService), nameof(DownloadAthletesDetailedAsync), teamRegion.TeamId, string.Join(Environment.NewLine, result.Select(a => a?.ToString())));
                }
                else
                {
                    Serilog.Log.Debug("{AthleteService}.{DownloadAthletesDetailedAsync}({teamId})={athletes}", nameof(AthleteService), nameof(DownloadAthletesDetailedAsync), teamRegion.TeamId, "empty");

                    // The cached detailed list is used only when the caller allows fallback and
                    // the response marks it as allowed.
                    if (localFallback && response.IsOfflineFallbackAllowed)
                    {
                        result = null;

                        if (await this.authenticationService.CheckLoggedIn())
                        {
                            var fallback = Akavache.BlobCache.Secure.GetOrCreateObject(cacheKey, () => default(IEnumerable<AthleteDetail>));

                            result = await fallback;
                        }

                        Serilog.Log.Debug("{AthleteService}.{DownloadAthletesDetailedAsync}({teamId}): fallbackCount={fallbackCount}", nameof(AthleteService), nameof(DownloadAthletesDetailedAsync), teamRegion.TeamId, result?.Count() ?? 0);

                        return result;
                    }
                }

                // An empty detailed result is cached too when insertLocal is set, so a later cache
                // read sees an empty list and downloads again.
                if (insertLocal)
                {
                    await Akavache.BlobCache.Secure.InsertObject(cacheKey, result);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Exceptions end in a null result, which the Retrieve and Add callers treat as an
                // empty list or a miss.
                Serilog.Log.Error(ex, "{AthleteService}.{DownloadAthletesDetailedAsync}({teamId}): Error", nameof(AthleteService), nameof(DownloadAthletesDetailedAsync), teamRegion.TeamId);
            }

            return default;
        }

        /// <summary>
        /// Same flow as DownloadAthletesAsync, for athlete groups under the group key.
        /// </summary>
        private async Task<IEnumerable<AthleteGroupItem>> DownloadGroupsAsync(TeamRegion teamRegion, bool localFallback, bool insertLocal)
        {
            Serilog.Log.Information("{AthleteService}.{DownloadGroupsAsync}({teamId})", nameof(AthleteService), nameof(DownloadGroupsAsync), teamRegion.TeamId);

            try
            {
                var cacheKey = string.Format(AthleteGroupKeyFormat, teamRegion.TeamId);
                var response = new ApiResponse();
                var result = await this.cloudAthleteApiService.GetAthleteGroupsAsync(teamRegion, response);

                if (result != null && result.Any())
                {
                    Serilog.Log.Debug("{AthleteService}.{DownloadGroupsAsync}({teamId})={groups}", nameof(AthleteService), nameof(DownloadGroupsAsync), teamRegion.TeamId, string.Join(Environment.NewLine, result.Select(g => g?.ToString())));
                }
                else
                {
                    Serilog.Log.Debug("{AthleteService}.{DownloadGroupsAsync}({teamId})={groups}", nameof(AthleteService), nameof(DownloadGroupsAsync), teamRegion.TeamId, "empty");

                    // Without fallback permission an empty group response goes on to the insert
                    // step like any other result.
                    if (localFallback && response.IsOfflineFallbackAllowed)
                    {
                        result = null;

                        if (await this.authenticationService.CheckLoggedIn())
                        {
                            var fallback = Akavache.BlobCache.Secure.GetOrCreateObject(cacheKey, () => default(IEnumerable<AthleteGroupItem>));

                            result = await fallback;
                        }

                        Serilog.Log.Debug("{AthleteService}.{DownloadGroupsAsync}({teamId}): fallbackCount={fallbackCount}", nameof(AthleteService), nameof(DownloadGroupsAsync), teamRegion.TeamId, result?.Count() ?? 0);

                        return result;
                    }
                }

                if (insertLocal)
                {
                    // Writes the downloaded groups under the team's group key, replacing any
                    // earlier entry.
                    await Akavache.BlobCache.Secure.InsertObject(cacheKey, result);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Errors are logged with the team id and produce a null result instead of
                // propagating.
                Serilog.Log.Error(ex, "{AthleteService}.{DownloadGroupsAsync}({teamId}): Error", nameof(AthleteService), nameof(DownloadGroupsAsync), teamRegion.TeamId);
            }

            return default;
        }
    }
}
