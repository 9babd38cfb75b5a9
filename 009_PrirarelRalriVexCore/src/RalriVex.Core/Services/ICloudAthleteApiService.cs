/*
 * Declares the contract for athlete and athlete-group operations. Each call is scoped by a
 * TeamRegion argument, and adds and removes report success as a Task<bool>. Reads return either
 * one detail or a sequence, and the list reads accept an optional ApiResponse that defaults to
 * null, so callers may omit it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface ICloudAthleteApiService
    {
        Task<bool> AddAthleteAsync(AthleteDetail athlete, TeamRegion teamRegion);

        Task<bool> AddAthleteGroupAsync(AthleteGroupItem group, TeamRegion teamRegion);

        Task<AthleteDetail> GetAthleteAsync(Guid athleteId, TeamRegion teamRegion);

        Task<IEnumerable<AthleteGroupItem>> GetAthleteGroupsAsync(TeamRegion teamRegion, ApiResponse apiResponse = null);

        Task<IEnumerable<AthleteItem>> GetAthletesAsync(TeamRegion teamRegion, ApiResponse apiResponse = null);

        Task<IEnumerable<AthleteDetail>> GetAthletesDetailedAsync(TeamRegion teamRegion, ApiResponse apiResponse = null);

        /// <summary>
        /// Takes the whole AthleteGroupItem rather than an id, whereas RemoveAthleteGroupAsync
        /// needs only the group's Guid.
        /// </summary>
        Task<IEnumerable<AthleteItem>> GetAthletesBasedOnGroupAsync(AthleteGroupItem group, TeamRegion teamRegion);

        Task<bool> RemoveAthleteAsync(Guid athleteId, TeamRegion teamRegion);

        Task<bool> RemoveAthleteGroupAsync(Guid athleteGroupId, TeamRegion teamRegion);
    }
}
