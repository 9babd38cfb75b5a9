/*
 * Reads the signed-in user's permissions on one team. The region code picks the API configuration
 * and its Permissions base address. One GET to the v2021q3 team permissions route returns a DTO,
 * which is mapped into a Permissions model. An invalid team region or a null DTO gives null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Prirarel.Cloud.Permissions.Core.DTO.V2021Q3;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;

namespace Prirarel.RalriVex.Core.Services
{
    /// <summary>
    /// The Permissions API: the signed-in user's permissions on a team.
    /// </summary>
    public class PermissionsApiService : IPermissionsApiService
    {
        private readonly IApiService apiService;
        private readonly IApiConfigurationService apiConfigurationService;

        public PermissionsApiService(IApiService apiService, IApiConfigurationService apiConfigurationService)
        {
            this.apiService = apiService;
            this.apiConfigurationService = apiConfigurationService;
        }

        public async Task<Permissions> GetTeamUserPermissions(TeamRegion teamRegion)
        {
            // An invalid team region makes no request at all.
            if (!teamRegion.IsValid)
            {
                Log.Warning($"{nameof(GetTeamUserPermissions)}: Parameters are empty");
                return null;
            }

            // Each region has its own configuration, and its base address starts the URL below.
            var config = await this.apiConfigurationService.GetConfigForRegionAsync(teamRegion.RegionCode).ConfigureAwait(false);

            // The URL is the base address, then /v2021q3/team/{TeamId}/permissions.
            // ConfigureAwait(false) lets the continuation run off the caller's thread.
            var dto = await this.apiService.GetAsync<TeamPermissionsDTO>(
                $"{config.PermissionsApiBaseAddress}/v2021q3/team/{teamRegion.TeamId}/permissions",
                callingMethod: nameof(GetTeamUserPermissions),
                regionCode: teamRegion.RegionCode).ConfigureAwait(false);

            // A null DTO returns null, the same result an invalid region gives.
            if (dto == null)
            {
                return null;
            }

            // The access levels are cast by numeric value into the local enums. RegionCode comes
            // from the request, not the DTO, and null GroupIds become an empty set, so GroupIds is
            // never null.
            return new Permissions
            {
                UserId = dto.UserId,
                TeamId = dto.TeamId,
                RegionCode = teamRegion.RegionCode,
                TeamPermissionLevel = (PermissionLevel)dto.TeamAccessLevel,
                GroupIds = (dto.GroupIds ?? Array.Empty<Guid>()).ToHashSet(),
                UserManagementPermission = (PermissionAccess)dto.UserManagementAccessType,
                AthleteManagementPermission = (PermissionAccess)dto.UserAccessType,
                GroupManagementPermission = (PermissionAccess)dto.CategoryGroupManagementAccessType,
                TrainingProgramPermission = (PermissionAccess)dto.TrainingProgramAccessType,
                TestPermission = (PermissionAccess)dto.TestAccessType
            };
        }
    }
}
