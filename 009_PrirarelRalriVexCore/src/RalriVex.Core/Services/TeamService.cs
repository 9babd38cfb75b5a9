/*
 * Keeps the user's team list under the "teams" key in the secure cache. DownloadTeamsAsync fetches
 * the list from the cloud team API and caches any non-null result. RetrieveTeamsAsync reads the
 * cache, fetching when the key is missing, and downloads again when the cached list is null or
 * empty. UpdateTeamUseMetricSystem fetches a team, changes one flag and sends it back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Serilog;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// The user's teams: downloaded from the Teams API and cached.
    /// </summary>
    public class TeamService : ITeamService
    {
        /// <summary>
        /// Caching key for the team list
        /// </summary>
        private const string TeamsKey = "teams";

        private readonly ICloudTeamApiService cloudTeamApiService;

        public TeamService(ICloudTeamApiService cloudTeamApiService)
        {
            this.cloudTeamApiService = cloudTeamApiService;
        }

        public async Task<IEnumerable<Team>> DownloadTeamsAsync()
        {
            var teams = await this.cloudTeamApiService.GetTeamsAsync();
            if (teams != null)
            {
                // A null download is not cached, so the previous list stays.
                await BlobCache.Secure.InsertObject(TeamsKey, teams);
            }

            return teams;
        }

        public async Task<IEnumerable<Team>> RetrieveTeamsAsync()
        {
            // A missing key makes GetOrFetchObject call DownloadTeamsAsync.
            var teams = await BlobCache.Secure.GetOrFetchObject(TeamsKey, this.DownloadTeamsAsync);
            if (teams == null || !teams.Any())
            {
                // For example, a cached empty list triggers a fresh download, whose result is
                // returned even when it is null.
                return await this.DownloadTeamsAsync();
            }

            return teams;
        }

        public async Task<bool> UpdateTeamsAsync(IEnumerable<Team> teams)
        {
            // A null argument stores null, which RetrieveTeamsAsync later replaces with a
            // download.
            await BlobCache.Secure.InsertObject(TeamsKey, teams?.ToList());
            return true;
        }

        public async Task<bool> UpdateTeamUseMetricSystem(TeamRegion teamRegion, bool useMetricSystem)
        {
            // The current team is fetched first, so only UseMetricSystem changes and its other
            // fields are sent back as they were; the cached team list is not touched.
            var team = await this.cloudTeamApiService.GetTeamAsync(teamRegion);
            if (team == null)
            {
                Log.Warning($"{nameof(UpdateTeamUseMetricSystem)}: team {teamRegion} not found");
                return false;
            }

            team.UseMetricSystem = useMetricSystem;
            return await this.cloudTeamApiService.UpdateTeamAsync(team);
        }
    }
}
