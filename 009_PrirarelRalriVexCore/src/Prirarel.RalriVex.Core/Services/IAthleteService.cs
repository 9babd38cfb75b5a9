/*
 * Contract for athlete and athlete-group data scoped to a TeamRegion. The Download methods fetch
 * by region, and the RetrieveFromCache methods return the same shapes from a cache, either as
 * summary items or as detailed records. AddAsync returns a collection of details, and RemoveAsync
 * is overloaded to take either an athlete or a group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IAthleteService
    {
        Task<IEnumerable<AthleteDetail>> AddAsync(AthleteDetail athlete, TeamRegion teamRegion);
        Task<AthleteDetail> DownloadAthleteAsync(TeamRegion teamRegion, Guid athleteId);
        Task<IEnumerable<AthleteItem>> DownloadAthletesAsync(TeamRegion teamRegion);
        Task<IEnumerable<AthleteDetail>> DownloadAthletesDetailedAsync(TeamRegion teamRegion);
        Task<IEnumerable<AthleteGroupItem>> DownloadGroupsAsync(TeamRegion teamRegion);
        Task<bool> RemoveAsync(AthleteItem athlete, TeamRegion teamRegion);
        Task<bool> RemoveAsync(AthleteGroupItem athleteGroup, TeamRegion teamRegion);
        Task<IEnumerable<AthleteItem>> RetrieveAthletesFromCacheAsync(TeamRegion teamRegion);
        Task<IEnumerable<AthleteDetail>> RetrieveAthletesDetailedFromCacheAsync(TeamRegion teamRegion);
        Task<IEnumerable<AthleteGroupItem>> RetrieveGroupsFromCacheAsync(TeamRegion teamRegion);
    }
}
