/*
 * Contract for downloading teams, retrieving stored teams, updating a set of teams, and setting
 * one team's useMetricSystem flag by TeamRegion.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ITeamService
    {
        Task<IEnumerable<Team>> DownloadTeamsAsync();

        Task<IEnumerable<Team>> RetrieveTeamsAsync();

        Task<bool> UpdateTeamsAsync(IEnumerable<Team> teams);

        Task<bool> UpdateTeamUseMetricSystem(TeamRegion teamRegion, bool useMetricSystem);
    }
}
