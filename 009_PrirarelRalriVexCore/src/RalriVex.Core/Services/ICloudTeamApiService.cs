/*
 * Contract for reading and updating teams: GetTeamAsync needs a TeamRegion, while GetTeamsAsync
 * takes none and UpdateTeamAsync takes only the TeamInfo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ICloudTeamApiService
    {
        Task<TeamInfo> GetTeamAsync(TeamRegion teamRegion);

        Task<IEnumerable<Team>> GetTeamsAsync(ApiResponse apiResponse = null);

        Task<bool> UpdateTeamAsync(TeamInfo team);
    }
}
