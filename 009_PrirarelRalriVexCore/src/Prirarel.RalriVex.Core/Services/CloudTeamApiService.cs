/*
 * Fetches, lists and updates teams across the data regions returned by the configuration service,
 * sending every HTTP call through the shared api service. A single-team lookup tries the team's
 * own region first and then each configured region in order, stopping at the first one that
 * returns a team. Listing queries all regions at once and merges their results by team Id. Updates
 * post to the team's own region, and each region's base address is looked up from the
 * configuration service through GetBaseUriAsync. Exceptions caught inside the try blocks are
 * logged or recorded on the caller's ApiResponse and become null or false.
 */
using Prism.Events;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using TeamDTO = Prirarel.Cloud.Team.Core.DTO.V2019Q2.TeamDTO;
using TeamItemDTO = Prirarel.Cloud.Team.Core.DTO.V2019Q2.TeamItemDTO;

namespace Prirarel.RalriVex.Core.Services
{
    public class CloudTeamApiService : ICloudTeamApiService
    {
        private readonly IApiService apiService;
        private readonly IApiConfigurationService apiConfigurationService;

        public CloudTeamApiService(IApiService apiService,
                                   IApiConfigurationService apiConfigurationService,
                                   IEventAggregator eventAggregator)
        {
            this.apiService = apiService;
            this.apiConfigurationService = apiConfigurationService;
        }

        /// <summary>
        /// Returns null for an empty TeamId or when no region yields the team. Regions are queried
        /// one after another, not in parallel, so at most one successful request is made.
        /// </summary>
        public async Task<TeamInfo> GetTeamAsync(TeamRegion teamRegion)
        {
            if (teamRegion.TeamId == Guid.Empty)
            {
                Log.Warning("GetTeamAsync: Parameters are empty");

                return null;
            }

            // Awaiting this delay with ConfigureAwait(false) makes the method yield, so the rest
            // of it resumes on a thread-pool thread instead of the caller's context.
            await Task.Delay(1).ConfigureAwait(false);

            var allRegionsConfig = await apiConfigurationService.GetConfigForAllRegionsAsync().ConfigureAwait(false);
            var fallbackRegions = allRegionsConfig.Select(config => (config.Code, isFallback: true));

            // The requested region is placed first and DistinctBy keeps the first occurrence of
            // each code. With RegionCode "EU" and configs US and EU, the search order is (EU,
            // false) then (US, true). With no RegionCode, every configured region is searched as a
            // fallback in config order.
            var regionsToSearch = (string.IsNullOrEmpty(teamRegion.RegionCode)
                                   ? fallbackRegions
                                   : Enumerable
                                       .Repeat((teamRegion.RegionCode, isFallback: false), 1)
                                       .Concat(fallbackRegions)
                                       .DistinctBy(i => i.Item1))
                .ToArray();

            foreach (var (regionCode, isFallback) in regionsToSearch)
            {
                var teamInfo = await GetTeamForRegionAsync(teamRegion.TeamId, regionCode, isFallback)
                    .ConfigureAwait(false);

                if (teamInfo != null)
                {
                    return teamInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// The optional apiResponse receives a merged status, error and queued flag. Exceptions are
        /// recorded on it and the method returns null.
        /// </summary>
        public async Task<IEnumerable<Team>> GetTeamsAsync(ApiResponse apiResponse = null)
        {
            try
            {
                await Task.Delay(1).ConfigureAwait(false);

                var allRegionsConfig = await apiConfigurationService.GetConfigForAllRegionsAsync().ConfigureAwait(false);
                // Every region request starts here and they run concurrently. Each call builds its
                // own ApiResponse, so the parallel calls never write to a shared response object.
                var tasks = allRegionsConfig
                    .Select(config => GetTeamsForRegionAsync(config.TeamsApiBaseAddress, config.Code))
                    .ToArray();
                var allTeams = await Task.WhenAll(tasks).ConfigureAwait(false);

                // The status is OK if any region answered OK, otherwise it is the first region's
                // status. If no regions are configured and apiResponse is set, First throws and
                // the catch below handles it.
                apiResponse?.SetStatusCode(
                    (allTeams.Any(r => r.apiResponse.StatusCode.GetValueOrDefault() == HttpStatusCode.OK))
                        ? HttpStatusCode.OK
                        : allTeams.First().apiResponse.StatusCode);
                // Only the first non-null region error is kept. Later errors are dropped.
                apiResponse?.SetError(allTeams.Select(r => r.apiResponse.Error).FirstOrDefault(e => e != null));
                apiResponse?.SetIsQueued(allTeams.Any(r => r.apiResponse.IsQueued));

                // Region results that are null, from an empty list or a failed request, are
                // treated as empty.
                var defaultRegionTeams = allTeams
                    .SelectMany(r => r.defaultRegionTeams ?? Enumerable.Empty<Team>())
                    .DistinctBy(team => team.Id)
                    .ToList();
                var otherTeams = allTeams
                    .SelectMany(r => r.otherTeams ?? Enumerable.Empty<Team>())
                    .DistinctBy(team => team.Id)
                    .ToList();

                // Default-region teams come before the others, so when the same Id appears in both
                // groups, DistinctBy keeps the default-region copy. The final OrderBy by Name
                // means this ordering only decides which duplicate survives, not the order of the
                // output.
                return defaultRegionTeams
                    .Concat(otherTeams)
                    .DistinctBy(team => team.Id)
                    .OrderBy(team => team.Name)
                    .ToList();
            }
            catch (Exception ex)
            {
                apiResponse?.SetError(ex);

                return null;
            }
        }

        /// <summary>
        /// Returns false for a null team or when the request throws. Otherwise it returns whatever
        /// PostAsync reports.
        /// </summary>
        public async Task<bool> UpdateTeamAsync(TeamInfo team)
        {
            if (team == null)
            {
                Log.Warning("UpdateTeamAsync: Parameters are empty");

                return false;
            }

            // Country, DefaultLanguage and Sport are read through .Value, so they must be set. A
            // null one throws here, before the try, and the exception reaches the caller. The enum
            // casts map by numeric value, so both enum types must keep matching values.
            var dto = new TeamDTO
                      {
                          AddressLine1 = team.AddressLine1,
                          AddressLine2 = team.AddressLine2,
                          Brand = (Prirarel.Cloud.Team.Core.DTO.PRIRARELBrand)team.Brand,
                          City = team.City,
                          Country = (Prirarel.Cloud.Team.Core.DTO.V2019Q2.Country)team.Country.Value,
                          DateFormat = team.DateFormat,
                          DefaultLanguage = (Prirarel.Cloud.Team.Core.DTO.V2019Q2.Language)team.DefaultLanguage.Value,
                          Id = team.Id,
                          League = team.League,
                          LegacyId = team.LegacyId,
                          Name = team.Name,
                          PostalCode = team.PostalCode,
                          Sport = (Prirarel.Cloud.Team.Core.DTO.V2019Q2.Sport)team.Sport.Value,
                          State = team.State,
                          UseMetricSystem = team.UseMetricSystem
                      };

            try
            {
                // The post goes to the team's own RegionCode only. There is no fallback to other
                // regions as there is for reads.
                var baseUri = await GetBaseUriAsync(team.RegionCode).ConfigureAwait(false);
                var result = await apiService.PostAsync(
                                 $"{baseUri}/v2019q2/team/{dto.Id}",
                                 dto,
                                 true,
                                 "UpdateTeamAsync",
                                 team.RegionCode)
                             .ConfigureAwait(false);

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"UpdateTeamAsync: Failed request {team.Id}");
            }

            return false;
        }

        /// <summary>
        /// Resolves the teams API base address for one region code from the configuration service.
        /// Both the single-team read and the update build their URLs on it.
        /// </summary>
        private async Task<string> GetBaseUriAsync(string regionCode)
        {
            await Task.Delay(1).ConfigureAwait(false);

            var config = 
            await this.apiConfigurationService
                .GetConfigForRegionAsync(regionCode)
                .ConfigureAwait(false);

            return config.TeamsApiBaseAddress;
        }

        /// <summary>
        /// Fetches one region's team list and splits it into teams whose RegionCode equals the
        /// queried region and all other teams. Both lists stay in Name order. The ApiResponse is
        /// returned even on failure so the caller can merge status and errors.
        /// </summary>
        private async Task<(List<Team> defaultRegionTeams, List<Team> otherTeams, ApiResponse apiResponse)> GetTeamsForRegionAsync(
            string baseUri,
            string regionCode)
        {
            var apiResponse = new ApiResponse();
            try
            {
                var teamDtoList = await apiService.GetAsync<List<TeamItemDTO>>($"{baseUri}/v2019q2/teams",
                                      apiResponse,
                                      "GetTeamsForRegionAsync",
                                      regionCode)
                                  .ConfigureAwait(false);

                // An empty or missing list returns nulls rather than empty lists, and
                // GetTeamsAsync coalesces those with Enumerable.Empty.
                if (teamDtoList == null || !teamDtoList.Any())
                {
                    return (null, null, apiResponse);
                }

                // Every team gets the data region of the region it was fetched from, which is
                // separate from the team's own DataRegion field.
                var dataRegion = RegionExtensions.DataRegionFromCode(regionCode);
                var orderedTeamDtoList = teamDtoList
                    .Select(t =>
                            {
                                var id = t.Id;
                                var name = t.Name;
                                var useMetricSystem = t.UseMetricSystem;
                                var logoUri = t.LogoUri;
                                var defaultRegion = t.DefaultRegion;
                                var teamDataRegion = t.DataRegion;
                                return new Team(id,
                                                name,
                                                useMetricSystem,
                                                logoUri,
                                                defaultRegion,
                                                teamDataRegion?.ToString(),
                                                dataRegion,
                                                (PRIRARELBrand)t.Brand);
                            })
                    .OrderBy(team => team.Name)
                    .ToList();

                // A team whose RegionCode matches no queried region lands in otherTeams for every
                // region that returns it. GetTeamsAsync then removes these duplicates by Id.
                var defaultRegionTeams = orderedTeamDtoList.Where(x => x.RegionCode == regionCode).ToList();
                var otherTeams = orderedTeamDtoList.Where(x => x.RegionCode != regionCode).ToList();

                return (defaultRegionTeams, otherTeams, apiResponse);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GetTeamsForRegionAsync: Failed teams request");

                return (null, null, apiResponse);
            }
        }

        /// <summary>
        /// Returns null for an empty id or region code, a null response, or an exception, which is
        /// logged. GetTeamAsync treats any of these as "not in this region" and moves on.
        /// </summary>
        private async Task<TeamInfo> GetTeamForRegionAsync(Guid teamId, string regionCode, bool isFallback)
        {
            if (teamId == Guid.Empty || string.IsNullOrEmpty(regionCode))
            {
                Log.Warning("GetTeamForRegionAsync: Parameters are invalid");

                return null;
            }

            try
            {
                var baseUri = await GetBaseUriAsync(regionCode).ConfigureAwait(false);
                // A null ApiResponse is passed, so status and error details for single-team reads
                // are not reported to any caller.
                var result = await apiService
                                 .GetAsync<TeamDTO>($"{baseUri}/v2019q2/team/{teamId}",
                                                    null,
                                                    "GetTeamForRegionAsync",
                                                    regionCode)
                                 .ConfigureAwait(false);
                
                if (result == null)
                {
                    return null;
                }

                var id = result.Id;
                var name = result.Name;
                var useMetricSystem = result.UseMetricSystem;
                var logoUri = result.LogoUri;
                var defaultRegion = result.DefaultRegion;
                var teamDataRegion = result.DataRegion;

                // The foundDataRegion comes from the region that answered, which may differ from
                // the team's own dataRegion when the team was found through a fallback region.
                return new TeamInfo(id: id,
                                    name: name,
                                    useMetricSystem: useMetricSystem,
                                    logoUri: logoUri,
                                    defaultRegion,
                                    dataRegion: teamDataRegion?.ToString(),
                                    foundDataRegion: RegionExtensions.DataRegionFromCode(regionCode),
                                    brand: (PRIRARELBrand)result.Brand,
                                    legacyId: result.LegacyId,
                                    addressLine1: result.AddressLine1,
                                    addressLine2: result.AddressLine2,
                                    city: result.City,
                                    state: result.State,
                                    country: (Country)result.Country,
                                    postalCode: result.PostalCode,
                                    sport: (Sport)result.Sport,
                                    league: result.League,
                                    defaultLanguage: (Language)result.DefaultLanguage,
                                    dateFormat: result.DateFormat);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"GetTeamForRegionAsync: Failed request for {teamId}");
            }

            return null;
        }
    }
}
