/*
 * Contract for fetching the team user Permissions for one TeamRegion.
 */
using System.Threading.Tasks;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Services
{
    public interface IPermissionsApiService
    {
        Task<Permissions> GetTeamUserPermissions(TeamRegion teamRegion);
    }
}
